/*
 * Runs the uiu5 program with console switches in a fresh temporary folder and checks what it
 * prints, mostly the order rules: help outranks everything, a refused licence key or an integrity
 * check ends the run before later switches, and passwords and keys are not echoed.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace UIHelpers.Tests
{
    /// <summary>The console's jobs, run as ./uiu5 with switches, and the order rules they rest on.</summary>
    public class ConsoleTests
    {
        private readonly string folder = Support.TempDir();

        [Fact]
        public void HelpPrintsTheHeaderAndEverySwitchIncludingClassicMode()
        {
            string output = Support.Uiu5(folder, "-help");

            Assert.Contains("Universal Imaging Utility Console", output);
            Assert.Contains("Version: 5.0.0.0", output);
            // Each entry is the start of one help line, so the test pins the listed switches
            // without fixing their full descriptions.
            foreach (string name in new[] { "-licensekey \"key\"", "-proxy address:port", "-changerepository \"", "-update [components", "-cmcli (UIU 5 Classic Mode)", "-cmsysprepreboot", "-cmshutdown (UIU 5", "-help (-h, /help, /h)" })
                Assert.Contains(name, output);
        }

        [Fact]
        public void HelpWinsOverEveryOtherSwitch()
        {
            // /h comes last yet still wins: neither the licence key nor the integrity check is
            // processed.
            string output = Support.Uiu5(folder, "-licensekey", "ABC-123", "-cmic", "/h");

            Assert.Contains("-cmshutdown (UIU 5", output);
            Assert.DoesNotContain("License Key:", output);
            Assert.DoesNotContain("Integrity Check", output);
        }

        [Fact]
        public void UIUPMModeListsOnlyTheSharedSwitches()
        {
            // Not disposed: Dispose frees the console and sends Enter to the active window, which
            // here may be the tests' shared main window.
            var console = new UIUConsole(UIUConsole.UIUConsoleModes.UIUPM);
            // With the finalizer suppressed, the undisposed console is not cleaned up by the
            // garbage collector's finalization either.
            GC.SuppressFinalize(console);

            // Only the switches UIUPM shares are registered, in this order; the Classic Mode
            // switches are left out.
            Assert.Equal(new[] { "-licensekey", "-proxy", "-changerepository", "-update", "-help" }, console.Arguments.Keys);
        }

        [Fact]
        public void RefusedLicenseKeyStopsEveryLaterSwitch()
        {
            string output = Support.Uiu5(folder, "-licensekey", "ABC-123", "-changerepository", folder, "-update", "components");

            Assert.Contains("Error updating License Key: ", output);
            // The key is looked for in lower case so that it is absent from the output in any
            // casing.
            Assert.DoesNotContain("abc-123", output.ToLowerInvariant());
            Assert.DoesNotContain("Changing Repository", output);
            Assert.DoesNotContain("Updating Repository", output);
        }

        [Fact]
        public void ChangeRepositoryConnectsWithMaskedPassword()
        {
            string output = Support.Uiu5(folder, "-changerepository", folder, "DOMAIN\\user", "secret");

            Assert.Contains("Domain\\Username:\tDOMAIN\\user", output);
            Assert.Contains("Password:\t\t********", output);
            Assert.DoesNotContain("secret", output);
            Assert.Contains("Connected to Repository \"" + folder + "\" successfully.", output);
        }

        [Fact]
        public void ChangeRepositoryToAMissingFolderGivesTheReasonAndFails()
        {
            // A path under the test's own folder that is never created, so the repository cannot
            // be reached.
            string missing = folder + "/missing";
            string output = Support.Uiu5(folder, "-changerepository", missing);

            Assert.Contains("could not be reached", output);
            Assert.Contains("Failed to connect to Repository \"" + missing + "\"", output);
        }

        [Fact]
        public void ChangeRepositoryTakesAFollowingSwitchAsNoValue()
        {
            string output = Support.Uiu5(folder, "-changerepository", folder, "-update", "database");

            // With carriage returns removed, an empty value after the tab shows that -update was
            // not taken as the user name, and the update choices still print below.
            Assert.Contains("Domain\\Username:\t\n", output.Replace("\r", ""));
            Assert.Contains("Connected to Repository", output);
            Assert.Contains("Database:\tTrue", output);
        }

        [Fact]
        public void UpdatePrintsTheChoicesThenStopsAtTheLicenseCheck()
        {
            string output = Support.Uiu5(folder, "-update", "components", "database", "driverfiles", "crc", "cleanup");

            foreach (string choice in new[] { "Components:\tTrue", "Database:\tTrue", "Driver Files:\tTrue", "CRC:\t\tTrue", "Cleanup:\tTrue" })
                Assert.Contains(choice, output);
            Assert.Contains("The License Key provided (or registered on this PC) is invalid or has expired.", output);
        }

        [Fact]
        public void IntegrityCheckReportsPendingRestartsAndReturnsBeforeTheRepositorySwitches()
        {
            string output = Support.Uiu5(folder, "-cmic", "-changerepository", folder, "-update", "database");
            Assert.Contains("No restarts pending.", output);
            Assert.Contains("Integrity check complete.", output);
            Assert.DoesNotContain("Changing Repository", output);
            Assert.DoesNotContain("Updating Repository", output);

            // The Windows Update RebootRequired key under HKLM marks a pending restart; the test
            // creates it for the second run and deletes it in finally so later runs see none.
            const string marker = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(marker))
                key.Flush();
            try
            {
                Assert.Contains("Restarts are pending.", Support.Uiu5(folder, "-cmic"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(marker);
                Registry.LocalMachine.Flush();
            }
        }
    }
}
