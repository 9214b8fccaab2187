/*
 * Runs the uiu5 program with Classic Mode switches in a new temporary folder per test and checks
 * its console output, the files it leaves, and the Sysprep switches it records. Several runs are
 * meant to stop at the licence check, and the tests check both the work done before that point and
 * that completion is not reported when it stops.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ionic.Zip;
using Xunit;

namespace UIHelpers.Tests
{
    /// <summary>Classic Mode from the console (-cmcli), with the Sysprep stand-in; the licence check stays in force.</summary>
    public class ClassicModeTests
    {
        private readonly string folder = Support.TempDir();

        /// <summary>What the Sysprep stand-in recorded, in the file literally named "sysprep\setupact.log".</summary>
        private string[] SysprepSwitches => Support.Run("cat", folder, "sysprep\\setupact.log").TrimEnd('\n').Split('\n');

        [Fact]
        public void AutoImportWithoutAnImportFileStops()
        {
            string output = Support.Uiu5(folder, "-cmcli", "-cmautoimportrepository");

            Assert.Contains("Error auto-importing Repository: Unable to locate a UIU Repository Import (*.IMP) file.", output);
            Assert.Contains("Classic Mode does not continue automatically", output);
            Assert.DoesNotContain("Classic Mode has completed.", output);
        }

        [Fact]
        public void AnExplicitImportFileWinsOverAutoImportAndIsReadUpToTheLicenseCheck()
        {
            string udb = Path.Combine(folder, "drivers.udb");
            // Python's sqlite3 builds a one-row UdbProperties table, giving an SQLite .udb with a
            // release label but no licence, so the import stops at the licence check.
            Support.Run("python3", folder, "-c", "import sqlite3,sys; c=sqlite3.connect(sys.argv[1]); c.execute('create table UdbProperties(Name, Value)'); c.execute(\"insert into UdbProperties values('DbVersionReleaseLabel', 'DB-24-03-15-A')\"); c.commit()", udb);
            string imp = Path.Combine(Support.TempDir(), "repository.imp");
            using (var zip = new ZipFile())
            {
                // The package password is read from the private static field of Classes.UIU, so
                // the zip is protected the way the program expects to open it.
                zip.Password = (string)typeof(Classes.UIU).GetField("PackagePassword", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                zip.AddFile(udb, string.Empty);
                zip.Save(imp);
            }
            File.Delete(udb);
            // The run folder also holds a .imp that is not a zip; the explicit path given below is
            // the one the output must name.
            File.WriteAllText(Path.Combine(folder, "decoy.imp"), "not a zip");

            string output = Support.Uiu5(folder, "-cmcli", "-cmautoimportrepository", "-cmrepositoryimportpath", imp, "-cmskipsysprep");

            Assert.Contains("UIU Repository Import (*.IMP) path:\t" + imp, output);
            Assert.Contains("does not contain a licensed UIU Driver Database", output);
            Assert.Contains("Classic Mode has completed.", output);
        }

        [Fact]
        public async Task CustomDriversAreCopiedAndCompletionIsNotified()
        {
            string custom = Path.Combine(Support.TempDir(), "drivers");
            // The drivers sit under a subfolder named like this test's folder, and the copy is
            // expected under that same name in Repository\Custom.
            string name = Path.GetFileName(folder);
            Directory.CreateDirectory(Path.Combine(custom, name, "net"));
            File.WriteAllText(Path.Combine(custom, name, "net", "e1000.inf"), "[Version]");
            // The dialog's OK button is clicked once it shows.
            Task<string> clickOK = Task.Run(() => Support.Run("timeout", folder, "60", "xdotool", "search", "--sync", "--onlyvisible", "--name", "^Universal Imaging Utility$", "mousemove", "--window", "%1", "230", "80", "click", "1"));

            // The clicking task started above waits up to 60 seconds for a visible window titled
            // exactly Universal Imaging Utility, then clicks at 230,80 in it, on the completion
            // dialog's OK button, while this run is still going.
            string output = Support.Uiu5(folder, "-cmcli", "-cmcustompath", custom, "-cmskipsysprep", "-cmnotifycomplete");

            await clickOK;
            Assert.Contains("Custom drivers path:\t\t\t" + custom, output);
            Assert.Contains("Classic Mode has completed.", output);
            string copied = Path.Combine(UIUPath.ProgramData, "Repository", "Custom", name, "net", "e1000.inf");
            Assert.Equal("[Version]", File.ReadAllText(copied));
            // The copied drivers are in the shared ProgramData folder, so they are removed to keep
            // later runs from finding them.
            Directory.Delete(Path.Combine(UIUPath.ProgramData, "Repository", "Custom", name), true);
        }

        [Fact]
        public void SysprepRunsWithTheChosenSwitchesThenStagingNeedsALicenseKey()
        {
            string answerFile = Path.Combine(folder, "answer file.xml");
            // The answer file path has a space and is passed in quotes; the recorded /unattend
            // switch is expected without them.
            string output = Support.Uiu5(folder, "-cmcli", "-cmsysprepquiet", "-cmsysprepshutdown", "-cmsysprepanswerfilepath", "\"" + answerFile + "\"", "-cmsysprepmaintaindefaultadminprofile");

            // Sysprep quits rather than shuts down, so UIUPrep can be staged before this PC goes down.
            Assert.Equal(new[] { "/generalize", "/oobe", "/quiet", "/quit", "/unattend:" + answerFile }, SysprepSwitches);
            // Keeping the default administrator profile shows up as one command in
            // SetupComplete.cmd that makes the administrator account active.
            Assert.Equal("net user administrator /active:yes", File.ReadAllText(Path.Combine(folder, "Setup", "Scripts", "SetupComplete.cmd")).Trim());
            Assert.Contains("No valid License Key is registered on this PC", output);
            Assert.DoesNotContain("Classic Mode has completed.", output);
        }

        [Fact]
        public void ShutdownStopsForWantOfALicenseKey()
        {
            string output = Support.Uiu5(folder, "-cmcli", "-cmshutdown");

            Assert.Contains("Finalizing this universal image and shutting down. Please wait...", output);
            Assert.Contains("No valid License Key is registered on this PC", output);
        }
    }
}
