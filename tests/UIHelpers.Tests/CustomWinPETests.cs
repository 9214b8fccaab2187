/*
 * Drives the Custom Windows PE wizard through the shared main window on its UI thread, and calls
 * WinPECreator2 and the kit classes directly, to check the built .wim and .iso, the start-up
 * script, when Create Media is enabled, cancellation, a missing DISM and the cleanup of stale
 * mounts. The constructor resets the shared settings so one test's choices do not leak into the
 * next, and most tests end by checking that no work folder or mount is left under the local temp
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Dism;
using UIHelpers.Controls.Utilities;
using Xunit;

namespace UIHelpers.Tests
{
    /// <summary>The Custom Windows PE wizard as the main window hosts it, and the media builds behind it.</summary>
    public class CustomWinPETests
    {
        /// <summary>
        /// Three new folders per test: the build output, a Ghost folder holding Ghost32.exe and
        /// Ghost64.exe, and a client folder holding ngctw32.exe; the files hold only short text, as
        /// only their names and presence are checked.
        /// </summary>
        private readonly string output = Support.TempDir();
        private readonly string ghost = Support.TempDir();
        private readonly string client = Support.TempDir();

        public CustomWinPETests()
        {
            File.WriteAllText(Path.Combine(ghost, "Ghost32.exe"), "ghost32");
            File.WriteAllText(Path.Combine(ghost, "Ghost64.exe"), "ghost64");
            File.WriteAllText(Path.Combine(client, "ngctw32.exe"), "client");
            UIU5Registry settings = Controller.Instance.UIU5Registry;
            // Settings live on the shared Controller, so each test starts from WinPE10 on AMD64
            // with the firewall left on and no Ghost files.
            settings.WinPEPlatform3031 = settings.WinPEPlatform4050 = settings.WinPEArchitectureX86 = settings.WinPEDisableFirewall = false;
            settings.CustomWindowsPEWizard_IncludeGhostImagingTools = settings.CustomWindowsPEWizard_IncludeGhostClient = false;
        }

        private static T Control<T>(CustomWinPE wizard, string name) => Support.Field<T>(wizard, name);

        /// <summary>Opens Custom Windows PE from the main window's menu, walks its tabs, and runs the body on the Create Media tab.</summary>
        private void InMainWindow(Action<UIU5.MainForm, CustomWinPE> body)
        {
            // WinForms controls may only be used on the thread that made them, so the whole walk
            // runs on the UI thread.
            Support.OnUiThread(() =>
            {
                UIU5.MainForm mainWindow = Support.MainWindow();
                // Item 1 is Custom Windows PE; clicking it creates the wizard on first use, which
                // is why the field is read only afterwards.
                Support.Field<MenuStrip>(mainWindow, "menu").Items[1].PerformClick();
                var wizard = Support.Field<CustomWinPE>(mainWindow, "customWinPE");
                var tabs = Control<TabControl>(wizard, "tabControl");
                // The main window is shared between tests, so the walk starts from the first tab
                // whatever an earlier test left. The five Next buttons then move it from tab 0 to
                // tab 5, DoEvents letting pending messages run before each click, and button5, the
                // Back button of the last tab, returns it to 4.
                tabs.SelectedIndex = 0;
                // Next walks the six tabs, Back returns one.
                foreach (string next in new[] { "button1", "button2", "button7", "buttonTabGhostNext", "button8" })
                {
                    int index = tabs.SelectedIndex;
                    Application.DoEvents();
                    Control<Button>(wizard, next).PerformClick();
                    Assert.Equal(index + 1, tabs.SelectedIndex);
                }
                Application.DoEvents();
                Control<Button>(wizard, "button5").PerformClick();
                Assert.Equal(4, tabs.SelectedIndex);
                tabs.SelectedIndex = 5;
                Choose(wizard);
                Application.DoEvents();
                body(mainWindow, wizard);
            });
        }

        /// <summary>Makes the wizard's choices as a user does: the Ghost folders (none when null), both formats, this test's output folder.</summary>
        private void Choose(CustomWinPE wizard, string tools = null, string ghostClient = null)
        {
            Control<CheckBox>(wizard, "checkBoxIncludeGhostImagingTools").Checked = tools != null;
            Control<TextBox>(wizard, "textBoxGhostExecutablesDir").Text = tools ?? string.Empty;
            Control<CheckBox>(wizard, "checkBoxIncludeGhostClient").Checked = ghostClient != null;
            Control<CheckBox>(wizard, "checkBoxStartGhostClientAutomatically").Checked = ghostClient != null;
            Control<TextBox>(wizard, "textBoxGhostClientPath").Text = ghostClient ?? string.Empty;
            Control<CheckBox>(wizard, "checkBoxCreateWIMImage").Checked = true;
            Control<CheckBox>(wizard, "checkBoxCreateISOImage").Checked = true;
            Control<TextBox>(wizard, "textBoxMediaCreationOutputDir").Text = output;
        }

        /// <summary>Clicks Create Media, lets the build run, and returns the message it ends with.</summary>
        private static string CreateMedia(CustomWinPE wizard, Action whileBusy = null)
        {
            string result = null;
            // Only the build's closing messages contain the word media, such as Built Custom
            // Windows PE media successfully. or Media creation failed. Please review the log.; the
            // step texts do not, so result ends up as the closing message.
            BigBang.Delegates.ProgressChangedDelegate handler = (current, total, indeterminate, message) =>
            {
                if (message.IndexOf("media", StringComparison.OrdinalIgnoreCase) >= 0)
                    result = message;
            };
            Controller.Instance.ProgressChanged += handler;
            try
            {
                Control<Button>(wizard, "buttonCreateMedia").PerformClick();
                whileBusy?.Invoke();
                // Waiting also for IsBusy to clear means the controls have been re-enabled before
                // the caller asserts on them.
                Assert.True(Support.PumpUntil(() => result != null && !Controller.Instance.IsBusy), "the build did not end");
                return result;
            }
            finally
            {
                // The handler is removed even on failure, as the Controller and its event are
                // shared by all tests.
                Controller.Instance.ProgressChanged -= handler;
            }
        }

        private static string[] ImageFiles(string wim) =>
            Support.Run("wimlib-imagex", "/", "dir", wim).Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();

        private static string Startnet(string wim)
        {
            string dir = Support.TempDir();
            Support.Run("wimlib-imagex", dir, "extract", wim, "1", "/Windows/System32/startnet.cmd", "--dest-dir=" + dir, "--no-acls");
            return File.ReadAllText(Path.Combine(dir, "startnet.cmd"));
        }

        private static void AssertNothingLeftMounted()
        {
            Assert.DoesNotContain(DismApi.GetMountedImages(), image => image.MountPath.Contains(UIUPath.AppDataLocalTemp));
            // CreateMedia names its work folders WIM_ and a timestamp, so any folder matching
            // *WIM* here is one a build left behind.
            Assert.Empty(Directory.Exists(UIUPath.AppDataLocalTemp) ? Directory.GetDirectories(UIUPath.AppDataLocalTemp, "*WIM*") : new string[0]);
        }

        [Fact]
        public void CreateMediaBuildsTheWimAndIsoWithTheChosenToolsWhileThePageIsBusy()
        {
            UIU5Registry settings = Controller.Instance.UIU5Registry;
            settings.WinPEDisableFirewall = true;
            settings.RepositoryClientDomainUser = @"DOMAIN\deploy";
            settings.RepositoryClientPassword = "pw";
            string repository = @"\\server\" + Path.GetFileName(output);
            var busy = new List<bool>();
            object recap = null;

            InMainWindow((form, wizard) =>
            {
                Choose(wizard, ghost, client);
                // The Deployment Settings tab follows the settings.
                Controller.Instance.BbRegistry.RepositoryPath = repository;
                recap = Support.Field<object>(Control<Controls.DeploymentSettingsRecapControl>(wizard, "deploymentSettingsRecapControl"), "deploymentSettingsState");

                // During the build the menu and Create Media are expected disabled and Cancel
                // enabled, hence false, false, true below.
                Assert.Equal("Built Custom Windows PE media successfully.", CreateMedia(wizard, () => busy.AddRange(new[] {
                    Support.Field<MenuStrip>(form, "menu").Enabled, Control<Button>(wizard, "buttonCreateMedia").Enabled, Control<Button>(wizard, "buttonCancel").Enabled })));
                Assert.True(Support.Field<MenuStrip>(form, "menu").Enabled);
                Assert.False(Control<Button>(wizard, "buttonCancel").Enabled);
            });

            Assert.Equal(new[] { false, false, true }, busy);
            // The recap's state object reports the settings used: Windows PE 10, amd64, the
            // firewall setting and the domain user.
            Assert.Equal(new object[] { "Windows PE 10", "amd64", true, @"DOMAIN\deploy" },
                new[] { "WinPEPlatform", "WinPEArchitecture", "WinPEDisableFirewall", "DomainUser" }.Select(name => recap.GetType().GetProperty(name).GetValue(recap)));
            Assert.Equal(ghost, settings.CustomWindowsPEWizard_GhostExecutablesDir);
            Assert.Equal(output, settings.CustomWindowsPEWizard_WinPEOutputDir);
            string wim = Path.Combine(output, "UIU_WinPE10_AMD64.wim");
            Assert.Contains("/Windows/System32/Ghost64.exe", ImageFiles(wim));
            Assert.Contains("/Windows/System32/ngctw32.exe", ImageFiles(wim));
            // The kit's own wpeinit line, with a Windows line ending, comes first, and the
            // appended lines end in a bare newline; the net use line shows that the wizard passes
            // the ONLINE flag.
            Assert.Equal("wpeinit\r\nstart ngctw32.exe\nwpeutil disablefirewall\nnet use \"" + repository + "\" /user:DOMAIN\\deploy \"pw\"\n", Startnet(wim));
            // isoinfo lists the ISO's files with Rock Ridge names, and the Windows PE image must
            // be at /sources/boot.wim.
            Assert.Contains("/sources/boot.wim", Support.Run("isoinfo", output, "-f", "-R", "-i", Path.Combine(output, "UIU_WinPE10_AMD64.iso")));
            AssertNothingLeftMounted();
        }

        [Theory]
        [InlineData(true, false, true, "UIU_WinPE30_X86")]
        [InlineData(true, false, false, "UIU_WinPE30_AMD64")]
        [InlineData(false, true, true, "UIU_WinPE4050_X86")]
        [InlineData(false, true, false, "UIU_WinPE4050_AMD64")]
        [InlineData(false, false, true, "UIU_WinPE10_X86")]
        [InlineData(false, false, false, "UIU_WinPE10_AMD64")]
        public async System.Threading.Tasks.Task EachPlatformAndArchitectureGivesAWimAndAnIso(bool winpe3031, bool winpe4050, bool x86, string name)
        {
            UIU5Registry settings = Controller.Instance.UIU5Registry;
            settings.WinPEPlatform3031 = winpe3031;
            settings.WinPEPlatform4050 = winpe4050;
            settings.WinPEArchitectureX86 = x86;
            // ACancelledBuildFailsAndLeavesNoMount leaves the shared token cancelled, and without
            // a new one the first Step would stop the build.
            Controller.Instance.CancellationTokenSource = new CancellationTokenSource();

            // The platform flags follow CreateMedia's precedence, so true, false, true gives
            // WinPE30 on X86 and the files UIU_WinPE30_X86.wim and .iso.
            Assert.True(await WinPECreator2.CreateMedia(WinPECreator2.MediaCreationWizard.CustomWindowsPE, WinPECreator2.MediaCreationFlags.WIM | WinPECreator2.MediaCreationFlags.ISO, output));

            Assert.Contains("/Windows/System32/startnet.cmd", ImageFiles(Path.Combine(output, name + ".wim")));
            Assert.True(new FileInfo(Path.Combine(output, name + ".iso")).Length > 0);
            Assert.DoesNotContain(DismApi.GetMountedImages(), image => image.MountPath.Contains(UIUPath.AppDataLocalTemp));
        }

        [Theory]
        [InlineData("WinPE30")]
        [InlineData("WinPE4050")]
        [InlineData("WinPE10")]
        public async System.Threading.Tasks.Task IsoCreationReadsTheKitsToolOutputAndFailsWhenTheToolFails(string platform)
        {
            // The kit's tools may write more than a pipe holds before they read their commands.
            string noisy = Support.TempDir();
            // The 100000 characters exceed the 64 KiB a Linux pipe holds by default, so a caller
            // that waits for exit before reading the output would hang; the script then hands over
            // to the cmd.exe under Support.Root.
            File.WriteAllText(Path.Combine(noisy, "cmd.exe"), "#!/bin/sh\nhead -c 100000 /dev/zero | tr '\\0' x\necho\nexec '" + Path.Combine(Support.Root, "stubs/windows/cmd.exe") + "'\n");
            Support.Run("chmod", noisy, "+x", "cmd.exe");
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending the folder makes this cmd.exe the one found first; the old PATH is put
            // back in finally.
            Environment.SetEnvironmentVariable("PATH", noisy + ":" + path);
            // The platform class is made from its name through its non-public constructor, with
            // the log and a DISM log path.
            var winpe = (WIM.WinPEBase)Activator.CreateInstance(typeof(WIM.WinPEBase).Assembly.GetType("UIHelpers.WIM." + platform),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { Controller.Instance.Log, Path.Combine(output, "DISM.log") }, null);
            try
            {
                Assert.True(winpe.CopyPE(WIM.Architectures.AMD64, Path.Combine(output, "pe")));
                var iso = System.Threading.Tasks.Task.Run(() => winpe.CreateISOMedia(Path.Combine(output, "winpe.iso")));
                // Racing the ISO task against a 60-second delay turns a hang into a failed
                // assertion instead of a stuck test.
                Assert.True(await System.Threading.Tasks.Task.WhenAny(iso, System.Threading.Tasks.Task.Delay(60000)) == iso && await iso, "the ISO was not made");
                Assert.False(winpe.CreateISOMedia(Path.Combine(output, "missing", "winpe.iso")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                winpe.Dispose();
            }
        }

        [Fact]
        public void CreateMediaIsEnabledOnlyWithTheGhostFilesAndAnOutputFolder()
        {
            string onlyGhost32 = Support.TempDir();
            File.WriteAllText(Path.Combine(onlyGhost32, "Ghost32.exe"), "ghost32");

            InMainWindow((form, wizard) =>
            {
                Button create = Control<Button>(wizard, "buttonCreateMedia");
                TextBox outputDir = Control<TextBox>(wizard, "textBoxMediaCreationOutputDir");
                Assert.True(create.Enabled);

                Control<CheckBox>(wizard, "checkBoxIncludeGhostClient").Checked = true;
                // The Ghost folder has no ngctw32.exe, so the client choice disables the button
                // until the client folder is given.
                Control<TextBox>(wizard, "textBoxGhostClientPath").Text = ghost;
                Assert.False(create.Enabled);
                Control<TextBox>(wizard, "textBoxGhostClientPath").Text = client;
                Assert.True(create.Enabled);

                Control<CheckBox>(wizard, "checkBoxIncludeGhostImagingTools").Checked = true;
                // The client folder has no Ghost executables; a folder holding only Ghost32.exe is
                // enough to enable the button again.
                Control<TextBox>(wizard, "textBoxGhostExecutablesDir").Text = client;
                Assert.False(create.Enabled);
                Control<TextBox>(wizard, "textBoxGhostExecutablesDir").Text = onlyGhost32;
                Assert.True(create.Enabled);

                outputDir.Text = Path.Combine(output, "missing");
                Assert.False(create.Enabled);
                outputDir.Text = string.Empty;
                Assert.False(create.Enabled);
            });
        }

        [Fact]
        public void ACancelledBuildFailsAndLeavesNoMount()
        {
            var confirmed = new ManualResetEventSlim();
            BigBang.Delegates.ProgressChangedDelegate holdBuild = (current, total, indeterminate, message) =>
            {
                // The progress handler runs on the build's thread, so waiting here holds the build
                // just before it adds the tools, until Cancel has been clicked; the 30-second
                // limit keeps a failed test from holding it forever.
                if (message == "Adding the selected tools to Windows PE...")
                    confirmed.Wait(30000);
            };
            Controller.Instance.ProgressChanged += holdBuild;
            try
            {
                InMainWindow((form, wizard) =>
                {
                    // The confirmation box is answered OK as soon as it shows.
                    var answer = new System.Windows.Forms.Timer { Interval = 100 };
                    // The Forms timer ticks on the UI thread, and keeps ticking while the
                    // confirmation box runs its modal loop inside the Cancel click.
                    answer.Tick += (sender, e) =>
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Cancel Windows PE Build");
                        box?.Controls.OfType<Button>().First(button => button.Text == "OK").PerformClick();
                    };
                    answer.Start();
                    Assert.Equal("Media creation failed. Please review the log.", CreateMedia(wizard, () =>
                    {
                        Control<Button>(wizard, "buttonCancel").PerformClick();
                        // The build is released only after the cancel: Step has already passed its
                        // check for the tools step, so the tools are added, the commit step then
                        // stops the build, and no .wim is written.
                        confirmed.Set();
                    }));
                    answer.Stop();
                });
            }
            finally
            {
                Controller.Instance.ProgressChanged -= holdBuild;
                confirmed.Set();
            }

            // The token stays cancelled after the test, which is why the platform theory makes a
            // new one.
            Assert.True(Controller.Instance.CancellationTokenSource.IsCancellationRequested);
            Assert.False(File.Exists(Path.Combine(output, "UIU_WinPE10_AMD64.wim")));
            AssertNothingLeftMounted();
        }

        [Fact]
        public void WithoutDismTheBuildReportsFailure()
        {
            // The value behind Controller.DISM is set to false by reflection and put back in
            // finally, so the build runs as on a PC without DISM.
            FieldInfo dism = typeof(Controller).GetField("<DISM>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
            dism.SetValue(Controller.Instance, false);
            try
            {
                InMainWindow((form, wizard) => Assert.Equal("Media creation failed. Please review the log.", CreateMedia(wizard)));
            }
            finally
            {
                dism.SetValue(Controller.Instance, true);
            }
            Assert.Empty(Directory.GetFiles(output));
        }

        [Fact]
        public void CleanupMountpointsUnmountsAStaleMountAndRemovesItsFolder()
        {
            string stale = Path.Combine(UIUPath.AppDataLocalTemp, "WIM_stale");
            Directory.CreateDirectory(stale);
            string wim = Path.Combine(stale, "boot.wim");
            // The kit's AMD64 winpe.wim is found relative to the folder of the DLL that
            // GetWADK10DismApiDllPath returns, and copied into a folder named like a build's work
            // folder.
            File.Copy(BigBang.IO.Utilities.ResolvePath(Path.Combine(Path.GetDirectoryName(BigBang.DISM.Utilities.GetWADK10DismApiDllPath()), "../../../Windows Preinstallation Environment/AMD64/en-us/winpe.wim")), wim);
            DismApi.MountImage(wim, Path.Combine(stale, "mount"), 1);

            // CleanupMountpoints must report success, and the check after it needs both the mount
            // gone and the WIM_stale folder removed.
            Assert.True(Classes.UIU.CleanupMountpoints());

            AssertNothingLeftMounted();
        }
    }
}
