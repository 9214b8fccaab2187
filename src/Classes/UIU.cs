/*
 * Runs the utility's top-level jobs against the shared Controller: testing a proxy and making it
 * the process default, updating the driver repository, preparing this Windows install for imaging,
 * staging a post-setup command line, and unmounting leftover WIM images. Every method logs through
 * Controller.Log and reports status through Controller.ReportProgress. UpdateRepository and
 * Universalize report failure by returning false, after writing to the console or showing a
 * message box depending on their console flag. StageUIUPrep throws instead. Universalize calls
 * StageUIUPrep only after Sysprep leaves its success tag, so the registry command line is written
 * onto an already generalized install.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BigBang;
using BigBang.Dat;
using BigBang.Delegates;
using BigBang.Enumerations;
using BigBang.IO;
using BigBang.Log;
using BigBang.Repository;
using Ionic.Zip;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace UIHelpers.Classes
{
    public class UIU
    {
        /// <summary>
        /// Password for the .IMP zip package. It is used both when probing the package's .udb
        /// entries and when extracting the whole package.
        /// </summary>
        private const string PackagePassword = "<package-password>";
        /// <summary>
        /// Password placed in the SQL Server Compact connection string, with encryption turned on,
        /// when reading a .udb database taken from the package.
        /// </summary>
        private const string UdbPassword = "<udb-password>";

        /// <summary>
        /// Reads Controller.Instance on every access rather than keeping a copy, so each call below
        /// works against whatever that property returns at that moment.
        /// </summary>
        private static Controller Controller
        {
            get { return Controller.Instance; }
        }

        /// <summary>
        /// Logs the proxy settings held by BbRegistry, showing the password as one bullet per
        /// character. It then downloads a test resource through a fresh WebClient. The result is
        /// true only for a non-blank response, and only then does that client's proxy become the
        /// process-wide default for later web requests.
        /// </summary>
        public static bool ConfigureProxy()
        {
            Controller.Log.WriteSectionHeader("Configuring Proxy:");
            Controller.Log.Write("Address:\t" + (string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyAddress) ? "None" : Controller.BbRegistry.ProxyAddress));
            Controller.Log.Write("Port:\t\t" + (string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyPort) ? "None" : Controller.BbRegistry.ProxyPort));
            Controller.Log.Write("Username:\t" + (string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyUserName) ? "None" : Controller.BbRegistry.ProxyUserName));
            Controller.Log.Write("Password:\t" + (string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyPassword) ? "None" : new string('•', Controller.BbRegistry.ProxyPassword.Length)));
            Controller.Log.Write();
            Controller.ReportProgress(0, 0, true, "Testing connection...");

            try
            {
                // Clearing the default first means the test client has no inherited proxy. With no
                // address or port configured, the test therefore runs as a direct connection, and
                // that is what gets kept on success.
                WebRequest.DefaultWebProxy = null;
                using (WebClient testClient = new WebClient())
                {
                    // A proxy is built only when both address and port are present. Credentials
                    // are attached only when both username and password are present; otherwise the
                    // proxy is used without credentials.
                    if (!string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyAddress) && !string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyPort))
                    {
                        // int.Parse throws on a port that is not a whole number, for example
                        // "80a". The catch below turns that into a false result and shows the
                        // parse message.
                        WebProxy customProxy = new WebProxy(Controller.BbRegistry.ProxyAddress, int.Parse(Controller.BbRegistry.ProxyPort));

                        if (!string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyUserName) && !string.IsNullOrWhiteSpace(Controller.BbRegistry.ProxyPassword))
                        {
                            customProxy.Credentials = new NetworkCredential(Controller.BbRegistry.ProxyUserName, Controller.BbRegistry.ProxyPassword);
                        }

                        testClient.Proxy = customProxy;
                    }

                    // A response that is empty or only whitespace is treated as a failed
                    // connection, the same as an exception.
                    if (!string.IsNullOrWhiteSpace(testClient.DownloadString("https://driverstore.example/driverfiles/01/aphelp01.01/3087649647.01")))
                    {
                        Controller.Log.Write("Connected successfully.");
                        Controller.Log.WriteSectionEnd();
                        Controller.ReportProgress(0, 0, false, "Connected successfully.");

                        // The default proxy is set only on this success path. After a blank
                        // response or an exception, it stays cleared from the start of the method.
                        WebRequest.DefaultWebProxy = testClient.Proxy;
                        return true;
                    }
                    else
                    {
                        Controller.Log.Write("Connection failed.");
                        Controller.Log.WriteSectionEnd();
                        Controller.ReportProgress(0, 0, false, "Connection failed.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network errors, proxy authentication errors and the port parse error all end
                // here. The short message goes to progress and the full exception to the log.
                Controller.Log.Write("Connection failed.");
                Controller.Log.Write(ex);
                Controller.Log.WriteSectionEnd();
                Controller.ReportProgress(0, 0, false, "Connection failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the selected update steps in a fixed order: connect, analyze the driver databases,
        /// check component updates, check database updates, verify and download driver files, then
        /// clean up. A cancellation check sits between the steps. The method returns false at the
        /// first failure or cancellation, and true once every selected step has run.
        /// </summary>
        public static bool UpdateRepository(bool console, bool components, bool database, bool driverfiles, bool crc, bool cleanup)
        {
            // A missing key, or one whose expiration date is earlier than today, stops the update
            // before anything is touched. A key that expires today still passes.
            if (Controller.LicenseKey == null || Controller.LicenseKey.ExpirationDate < DateTime.Today)
            {
                if (console == true)
                {
                    Console.WriteLine("The License Key provided (or registered on this PC) is invalid or has expired. The License Key can be updated from the Console with the -licensekey switch.");
                    Console.WriteLine();
                }
                else
                {
                    MessageBox.Show("The License Key registered on this PC is invalid or has expired.\r\n\r\nThe License Key registered on this PC can be updated from the Main Menu's \"Licensing\" option.", "Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return false;
            }

            Controller.ReportProgress(0, 0, true, "Checking for Repository updates...");

            Controller.Log.StoreIndent();
            Controller.Log.Write("Repository Management - Updating:");
            Controller.Log.Write();
            Controller.Log.IncreaseIndent();

            Controller.Log.Write("CRC Validation:\t" + (crc == true ? "Yes" : "No"));
            Controller.Log.Write();

            // Copies the release channel, threading mode and cancellation token onto the shared
            // manager on every call, so settings changed since the last update are used.
            Controller.RepositoryManager.ReleaseChannel = Controller.ReleaseChannel;
            Controller.RepositoryManager.Multithreaded = Controller.BbRegistry.Multithreaded;
            Controller.RepositoryManager.CancellationToken = Controller.CancellationTokenSource.Token;

            // An existing connection is reused. Repository path and admin credentials from the
            // registry are applied only when the manager is not yet connected.
            if (!Controller.RepositoryManager.Connected)
            {
                try
                {
                    Controller.RepositoryManager.Connect(
                        Controller.BbRegistry.RepositoryPath,
                        Controller.BbRegistry.RepositoryAdminDomainUser,
                        Controller.BbRegistry.RepositoryAdminPassword);
                }
                catch (Exception ex)
                {
                    // Log is accessed null-conditionally here, so a connect failure with no log
                    // still reaches the console or progress report below.
                    Controller.Log?.Write(ex);

                    if (console == true)
                    {
                        Console.WriteLine(ex.Message);
                        Console.WriteLine();
                    }
                    else
                    {
                        Controller.ReportProgress(0, 0, false, "Unable to connect to the Repository. Review the log for details.");
                    }

                    return false;
                }
            }

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Repository Update cancelled.");
                return false;
            }

            // Analysis runs only when databases or driver files were requested. A false result
            // stops the update before any download is attempted.
            if ((database || driverfiles) && !Controller.RepositoryManager.UDBs_Analyze())
            {
                if (console == true)
                {
                    Console.WriteLine("Error analyzing driver databases.");
                    Console.WriteLine();
                }
                else
                {
                    Controller.ReportProgress(0, 0, false, "Error analyzing driver databases.");
                }

                return false;
            }

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Repository Update cancelled.");
                return false;
            }

            if (components)
            {
                // The async check is waited on synchronously through GetAwaiter().GetResult().
                // This keeps the method synchronous, and any exception surfaces as itself rather
                // than wrapped in an AggregateException.
                if (!Controller.RepositoryManager.UIUPrep_CheckForUpdates().GetAwaiter().GetResult())
                {
                    if (console == true)
                    {
                        Console.WriteLine("Error checking for Component updates.");
                        Console.WriteLine();
                    }
                    else
                    {
                        Controller.ReportProgress(0, 0, false, "Error checking for Component updates.");
                    }

                    return false;
                }
            }

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Repository Update cancelled.");
                return false;
            }

            if (database)
            {
                // A true result means a database update was downloaded, so the databases are
                // analyzed again before the driver file step. A false result just skips the
                // reanalysis and is not treated as an error.
                if (Controller.RepositoryManager.UDBs_CheckForUpdates().GetAwaiter().GetResult())
                {
                    Controller.Log.Write("A UDB update was downloaded. Reanalyzing UDBs:");
                    Controller.Log.Write();
                    Controller.Log.IncreaseIndent();
                    Controller.RepositoryManager.UDBs_Analyze();
                    Controller.Log.DecreaseIndent();
                }
            }

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Repository Update cancelled.");
                return false;
            }

            if (driverfiles)
            {
                // Package verification includes CRC checks only when crc is true. The packages it
                // returns are what the download step works from.
                ConcurrentBag<UdbRow> checkedPackages = Controller.RepositoryManager.Repository_VerifyIntegrity(crc);
                if (!Controller.RepositoryManager.Repository_DownloadDriverFiles(checkedPackages).GetAwaiter().GetResult())
                {
                    if (console == true)
                    {
                        Console.WriteLine("Error downloading driver file(s).");
                        Console.WriteLine();
                    }
                    else
                    {
                        Controller.ReportProgress(0, 0, false, "Error downloading driver file(s).");
                    }
                    return false;
                }
            }

            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.ReportProgress(0, 0, false, "Repository Update cancelled.");
                return false;
            }

            if (cleanup)
            {
                // The cleanup result does not affect the return value; reaching this point already
                // means success.
                Controller.RepositoryManager.Repository_Cleanup();
            }

            Controller.ReportProgress(1, 1, false, "Finished updating the Repository.");
            return true;
        }

        /// <summary>
        /// Prepares this install for imaging. It can import a .IMP package into the ProgramData
        /// repository after checking that the package's database is covered by the license, copy
        /// custom drivers, and update the repository online through its own RepositoryManager. It
        /// then runs Sysprep, stages UIUPrep and optionally restarts or powers off. Awaiting
        /// happens only on the online update path; everything else runs synchronously on the
        /// caller's thread.
        /// </summary>
        public static async Task<bool> Universalize(bool console, string repositoryImportPath, string customPath, bool onlineUpdate, bool signedDriversOnly, bool promptForComputerName, string advancedSwitches, bool skipSysprep, string sysprepAnswerFilePath, bool sysprepMaintainDefaultAdminProfile, bool sysprepQuiet, bool sysprepShutdown, bool sysprepReboot)
        {
            Controller.Log.WriteSectionHeader("Universalizing this image:");

            // StageUIUPrep builds the same path, so the staged command line points at the files
            // imported into this folder.
            DirectoryInfo repository = new DirectoryInfo(Path.Combine(UIUPath.ProgramData, "Repository"));

            Controller.Log.Write("UIU Repository: " + repositoryImportPath);
            Controller.Log.Write("Custom Repository: " + customPath);
            Controller.Log.Write("Update Repository online: " + (onlineUpdate == true ? "True" : "False"));
            Controller.Log.Write("Signed Drivers Only: " + (signedDriversOnly == true ? "True" : "False"));
            Controller.Log.Write("Prompt for Computer Name: " + (promptForComputerName == true ? "True" : "False"));
            Controller.Log.Write();

            // QUICK CHECK IF .IMP DB IS VALID FOR LICENSE KEY //

            bool validIMP = false;

            // The license check and import run only when an import path is given. Without one,
            // validIMP stays false, and the online update check below then depends on the key's
            // own expiration date.
            if (!string.IsNullOrWhiteSpace(repositoryImportPath))
            {
                using (ZipFile zipFile = new ZipFile(repositoryImportPath))
                {
                    zipFile.Password = PackagePassword;

                    foreach (ZipEntry zipEntry in zipFile.Entries)
                    {
                        // Every entry whose name contains ".udb" is checked. One passing entry is
                        // enough to set validIMP, and later entries cannot clear it.
                        if (zipEntry.FileName.Contains(".udb"))
                        {
                            // The entry is written to the temp folder so SQL Server Compact can
                            // open it by file path. It is deleted right after its version label is
                            // read.
                            zipEntry.Extract(Path.GetTempPath());

                            string version = null;

                            using (System.Data.SqlServerCe.SqlCeConnection connection = new System.Data.SqlServerCe.SqlCeConnection("Data Source='" + Path.Combine(Path.GetTempPath(), zipEntry.FileName) + "'; Password='" + UdbPassword + "'; Encrypt = TRUE"))
                            {
                                connection.Open();
                                using (System.Data.SqlServerCe.SqlCeCommand cm = connection.CreateCommand())
                                {
                                    cm.CommandText = "SELECT Value FROM UdbProperties WHERE Name ='DbVersionReleaseLabel'";
                                    // The label is upper-cased; if no matching row exists, version
                                    // stays null.
                                    version = cm.ExecuteScalar()?.ToString().ToUpper();
                                }
                                connection.Close();
                            }

                            // A failed delete, a null label, a label without the "DB-" prefix, a
                            // date that does not parse, or a missing license key all fall into the
                            // empty catch. That entry then simply does not count as licensed.
                            try
                            {
                                File.Delete(Path.Combine(Path.GetTempPath(), zipEntry.FileName));

                                if (version.StartsWith("DB-", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // With "DB-" at indices 0 to 2, Substring(3, 8) takes indices
                                    // 3 to 10. These are exactly the eight characters of the
                                    // yy-MM-dd pattern.
                                    DateTime udbDate = DateTime.ParseExact(version.Substring(3, 8), "yy-MM-dd", null);

                                    // The database is licensed only when the key expires strictly
                                    // after the database date; equal dates do not pass.
                                    if (Controller.LicenseKey.ExpirationDate > udbDate)
                                    {
                                        validIMP = true;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // The result is checked inside the using block, so returning here still
                    // disposes the zip file.
                    if (validIMP == false)
                    {
                        if (console == true)
                        {
                            Console.WriteLine("The Import file (*.IMP) provided does not contain a licensed UIU Driver Database based upon the provided UIU License Key.");
                            Console.WriteLine("Please contact Support.");
                        }
                        else
                        {
                            MessageBox.Show("The Import file (*.IMP) provided does not contain a licensed UIU Driver Database based upon the provided UIU License Key.\r\n\r\nPlease contact Support.", "Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        return false;
                    }
                }

                // The whole package is extracted only after the license check has passed. The
                // default token means the extraction cannot be cancelled, and its progress goes
                // straight to Controller.ReportProgress.
                DotNetZip.ParallelExtract(repositoryImportPath, repository.FullName, PackagePassword, default(CancellationToken), Controller.ReportProgress);

                Controller.Log.Write("Import successful.");
                Controller.ReportProgress(1, 1, false, "Repository import completed successfully.");
            }

            // Custom drivers are copied into Repository\Custom, which CreateSubdirectory creates
            // if needed. A blank path or a folder that does not exist is skipped without a
            // message.
            if (!string.IsNullOrWhiteSpace(customPath) && Directory.Exists(customPath))
            {
                BigBang.IO.Directory.Copy(customPath, repository.CreateSubdirectory("Custom").FullName, Controller.ReportProgress, default(CancellationToken), true);
            }

            if (onlineUpdate)
            {
                try
                {
                    // Opening the stream is only a reachability probe; nothing is read. Any
                    // exception stops the whole operation before online updating or Sysprep
                    // starts.
                    using (WebClient testClient = new WebClient())
                    using (testClient.OpenRead("http://clients3.google.com/generate_204"))
                    {
                        // Connection Available
                    }
                }
                catch // Online Resource Unavailable, so return false
                {
                    if (console == true)
                    {
                        Console.WriteLine("Unable to check for updates: An internet connection is not available.");
                        Console.WriteLine("Classic Mode has been cancelled.");
                    }
                    else
                    {
                        MessageBox.Show("Unable to check for updates: An internet connection is not available.\r\n\r\nClassic Mode has been cancelled.", "Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    return false;
                }

                // Online updating is refused when no licensed .IMP database was found and the key
                // has reached its expiration time. A licensed .IMP database lets the update go
                // ahead even with an expired key.
                if (validIMP == false && DateTime.Now >= Controller.LicenseKey.ExpirationDate)
                {
                    if (DateTime.Now >= Controller.LicenseKey.ExpirationDate)
                    {
                        if (console == true)
                        {
                            Console.WriteLine("The provided License Key has expired and is not eligible for online updates.");
                            Console.WriteLine("Please contact Support.");
                        }
                        else
                        {
                            MessageBox.Show("The provided License Key has expired and is not eligible for online updates.\r\n\r\nPlease contact Support.", "Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        return false;
                    }
                    else
                    {
                        if (console == true)
                        {
                            Console.WriteLine("The provided License Key has expired and is not eligible for online updates.");
                            Console.WriteLine("Please contact Support.");
                        }
                        else
                        {
                            MessageBox.Show("The provided License Key has expired and is not eligible for online updates. A valid licensed database is present in the .IMP database.\r\n\r\nClassic Mode will continue using the .IMP driver database. Please contact Support.", "Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }

                // This is a separate manager from the Controller's shared one. It is connected to
                // the local repository with empty credentials and always runs multithreaded.
                RepositoryManager rm = new RepositoryManager();

                rm.ReleaseChannel = ReleaseChannels.Stable;
                // The channel comes from raw command-line arguments. Contains compares whole
                // arguments exactly, so only an argument equal to "beta" or "development" counts,
                // and "beta" wins when both are present. Otherwise the channel is Stable.
                if (Environment.GetCommandLineArgs().Contains("beta"))
                {
                    rm.ReleaseChannel = ReleaseChannels.Beta;
                }
                else if (Environment.GetCommandLineArgs().Contains("development"))
                {
                    rm.ReleaseChannel = ReleaseChannels.Development;
                }

                rm.Multithreaded = true;
                // Every progress message from this manager is prefixed before it reaches the
                // shared progress report.
                rm.ProgressChanged += ((long currentStep, long totalSteps, bool indeterminate, string message) => Controller.ReportProgress(currentStep, totalSteps, indeterminate, "Updating Driver Database: " + message));

                rm.Connect(repository.FullName, string.Empty, string.Empty);
                rm.UDBs_Analyze();

                await rm.UIUPrep_CheckForUpdates();
                await rm.UDBs_CheckForUpdates();

                // Analysis runs again after the update checks, matching the reanalysis
                // UpdateRepository does after a database update.
                rm.UDBs_Analyze();

                // Verification here passes false for the CRC option, so no CRC validation is
                // requested.
                ConcurrentBag<UdbRow> checkedPackages = rm.Repository_VerifyIntegrity(false);
                await rm.Repository_DownloadDriverFiles(checkedPackages);
            }

            if (!skipSysprep)
            {
                Controller.Log.Write("Invoking Sysprep...");
                Controller.ReportProgress(0, 0, true, "Invoking Sysprep...");

                if (sysprepMaintainDefaultAdminProfile)
                {
                    // Windows runs SetupComplete.cmd from this folder at the end of setup. The
                    // written line therefore turns the built-in administrator account on after the
                    // image is deployed.
                    string setupScripts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Setup", "Scripts");

                    // CreateDirectory does nothing if the folder already exists, and the writer
                    // appends, so any existing script lines are kept.
                    Directory.CreateDirectory(setupScripts);
                    using (StreamWriter sw = new StreamWriter(Path.Combine(setupScripts, "SetupComplete.cmd"), true))
                    {
                        sw.WriteLine("net user administrator /active:yes");
                    }
                }

                using Process sysprep = new Process();

                sysprep.StartInfo.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "sysprep\\sysprep.exe");
                sysprep.StartInfo.Arguments = "/generalize /oobe";
                sysprep.StartInfo.UseShellExecute = false;
                sysprep.EnableRaisingEvents = true;

                if (sysprepQuiet)
                {
                    sysprep.StartInfo.Arguments += " /quiet";
                }

                // Sysprep quits without powering off, so UIUPrep is staged below before this PC
                // reboots or shuts down.
                sysprep.StartInfo.Arguments += " /quit";

                // Surrounding quotes are trimmed and then added back, so a quoted or unquoted path
                // becomes exactly one quoted argument.
                if (!string.IsNullOrWhiteSpace(sysprepAnswerFilePath))
                {
                    sysprep.StartInfo.Arguments += " /unattend:\"" + sysprepAnswerFilePath.Trim('"') + "\"";
                }

                sysprep.Start();

                // WaitForExit blocks the calling thread until Sysprep has finished, even inside
                // this async method.
                sysprep.WaitForExit();

                Controller.Log.Write("Sysprep Exited with Exit Code: " + sysprep.ExitCode.ToString());
                Controller.ReportProgress(0, 0, false, string.Empty);

                // Success is judged by Sysprep's tag file in the system folder. The exit code is
                // only logged.
                if (!File.Exists(Path.Combine(Environment.SystemDirectory, "sysprep\\Sysprep_succeeded.tag")))
                {
                    Controller.Log.Write("An error occurred while running Sysprep.");
                    return false;
                }

                // The custom-drivers flag depends only on customPath being non-blank, not on
                // whether the folder existed when the copy was tried. An exception from staging
                // propagates out of this method.
                StageUIUPrep(!string.IsNullOrWhiteSpace(customPath), promptForComputerName, signedDriversOnly, advancedSwitches);

                // Reboot takes precedence over shutdown; with neither, this PC stays on.
                if (sysprepReboot || sysprepShutdown)
                {
                    // The shutdown command is started and its process handle disposed at once; the
                    // method does not wait for it and returns true.
                    Process.Start("shutdown", sysprepReboot ? "/r" : "/s").Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the command line for uiuprep.exe and writes it to the CmdLine value under
        /// HKLM\SYSTEM\Setup, which Windows Setup runs during setup. A failure is logged and
        /// rethrown, wrapped with the original as InnerException. The section end is written in all
        /// cases.
        /// </summary>
        public static void StageUIUPrep(bool customDrivers, bool promptComputerName, bool signedDriversOnly, string advancedSwitches)
        {
            Controller.Log.WriteSectionHeader("Staging UIUPrep:");

            DirectoryInfo repository = new DirectoryInfo(Path.Combine(UIUPath.ProgramData, "Repository"));
            StringBuilder commandLine = new StringBuilder();

            commandLine.Append(Path.Combine(repository.FullName, (Environment.Is64BitOperatingSystem ? "amd64" : "x86") + "\\uiuprep.exe"));
            commandLine.Append(" -classic");
            // Dereferences Controller.LicenseKey, so staging needs a key to be set. The key goes
            // in its encrypted form, wrapped in quotes.
            commandLine.Append(" -licensekey \"" + Controller.LicenseKey.EncryptedKey + "\"");

            if (customDrivers)
            {
                // CreateSubdirectory makes sure the Custom folder exists and returns it; its path
                // is appended as it stands.
                commandLine.Append(" -custompackagepath " + repository.CreateSubdirectory("Custom").FullName);
            }

            if (promptComputerName)
            {
                commandLine.Append(" -computername");
            }

            if (signedDriversOnly)
            {
                commandLine.Append(" -signeddriversonly");
            }

            if (!string.IsNullOrEmpty(advancedSwitches))
            {
                // Extra switches are appended verbatim after a single space, with no checking.
                commandLine.Append(" " + advancedSwitches);
            }

            try
            {
                // Writing needs the Setup key opened writable. A missing key makes OpenSubKey
                // return null and the next call throw. That exception, like a denied write, is
                // caught and wrapped below.
                using (Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default))
                {
                    using (Microsoft.Win32.RegistryKey system = hklm.OpenSubKey("SYSTEM"))
                    using (Microsoft.Win32.RegistryKey setup = system.OpenSubKey("Setup", true))
                        setup.SetValue("CmdLine", commandLine.ToString());
                }
                Controller.Log.Write("UIUPrep staged successfully.");
            }
            catch (Exception ex)
            {
                Controller.Log.Write("Error staging UIUPrep:");
                Controller.Log.Write(ex);
                throw new Exception("Error staging UIUPrep: " + ex.Message, ex);
            }
            finally
            {
                Controller.Log.WriteSectionEnd();
            }
        }

        /// <summary>
        /// When Controller.DISM is set, unmounts images mounted under the local temp folder without
        /// committing changes. It then deletes temp subfolders whose path contains "WIM". The
        /// result is false if any unmount, deletion or DISM query fails. With DISM off, nothing is
        /// done beyond the pause and the method returns true.
        /// </summary>
        public static bool CleanupMountpoints()
        {
            Controller.Log?.StoreIndent();
            Controller.Log?.Write("Cleaning Mountpoints:");
            Controller.Log?.Write();

            Controller.ReportProgress(0, 0, true, "Checking Mountpoints...");

            bool cleanupSucceeded = true;

            // The two-second pause happens on every call, including when DISM is off.
            Thread.Sleep(2000);

            if (Controller.DISM)
            {
                try
                {
                    Microsoft.Dism.DismMountedImageInfoCollection miic = Microsoft.Dism.DismApi.GetMountedImages();

                    int count = 0;
                    // count tracks only images this method handles, while miic.Count covers every
                    // mounted image on the machine.
                    if (miic.Count > 0)
                    {
                        Controller.Log.Write("Mounted Images:\t" + miic.Count.ToString());

                        foreach (Microsoft.Dism.DismMountedImageInfo mi in miic)
                        {
                            // Only images mounted somewhere under the local temp folder are
                            // unmounted; other images are left alone but still count toward the
                            // total shown.
                            if (mi.MountPath.Contains(UIUPath.AppDataLocalTemp))
                            {
                                count++;
                                // The label compares handled images with all mounted images. For
                                // example, with three images mounted and one under temp, it reads
                                // 1 / 3.
                                Controller.ReportProgress(0, 0, true, string.Format("Unmounting .WIM ({0} / {1}) at: ", count, miic.Count.ToString()) + mi.MountPath);

                                try
                                {
                                    // Passing false means changes made inside the mounted image
                                    // are discarded rather than committed.
                                    Microsoft.Dism.DismApi.UnmountImage(mi.MountPath, false,
                                        new Microsoft.Dism.DismProgressCallback(
                                            (Microsoft.Dism.DismProgress progress) =>
                                                Controller.ReportProgress(progress.Current, progress.Total, false,
                                                    string.Format("Unmounting .WIM ({0} / {1}) at: ", count,
                                                        miic.Count.ToString()) + mi.MountPath)));
                                }
                                catch (Microsoft.Dism.DismException ex)
                                {
                                    // One failed unmount is logged and marks the result false, but
                                    // the loop continues with the remaining images.
                                    Controller.Log.Write(TextLog2.LogLevels.ERROR, "Error unmounting image.");
                                    Controller.Log.Write(ex);
                                    Controller.Log.Write();
                                    cleanupSucceeded = false;
                                }
                            }
                        }
                    }

                    Controller.ReportProgress(0, 0, true, "Cleaning up...");

                    if (Directory.Exists(UIUPath.AppDataLocalTemp))
                    {
                        DirectoryInfo[] oldWimTempDirectories = new DirectoryInfo(UIUPath.AppDataLocalTemp).GetDirectories();

                        foreach (DirectoryInfo oldWimTempDirectory in oldWimTempDirectories)
                        {
                            // Any subfolder whose full path contains "WIM", matched
                            // case-sensitively, is deleted with all its contents.
                            if (oldWimTempDirectory.FullName.Contains("WIM"))
                            {
                                Controller.ReportProgress(0, 0, true, "Cleaning up: " + oldWimTempDirectory.FullName);
                                Controller.Log.Write("Removing Directory: " + oldWimTempDirectory.FullName);

                                try
                                {
                                    oldWimTempDirectory.Delete(true);
                                }
                                catch (Exception ex)
                                {
                                    Controller.Log.Write(ex);
                                    cleanupSucceeded = false;
                                }
                                // count keeps growing here, even when a deletion fails. The final
                                // figure is therefore unmounted images plus attempted folder
                                // removals.
                                count++;
                            }
                        }
                    }

                    Controller.ReportProgress(1, 1, false, string.Format("Cleaned Mountpoints: " + count.ToString()));
                }
                catch (Microsoft.Dism.DismException ex)
                {
                    // DISM failures also log DismApi's last error message for extra detail.
                    Controller.Log.Write(TextLog2.LogLevels.ERROR, "Error Cleaning Mountpoints");
                    Controller.Log.Write(ex);
                    Controller.Log.Write(TextLog2.LogLevels.ERROR, Microsoft.Dism.DismApi.GetLastErrorMessage());
                    Controller.Log.Write();
                    cleanupSucceeded = false;
                    Controller.ReportProgress(0, 0, false, string.Empty);
                }
                catch (Exception ex)
                {
                    Controller.Log.Write("Error Cleaning Mountpoints");
                    Controller.Log.Write(ex);
                    Controller.Log.Write();
                    cleanupSucceeded = false;
                    Controller.ReportProgress(0, 0, false, string.Empty);
                }
                finally
                {
                    // RestoreIndent runs on every exit from the DISM branch, matching the
                    // StoreIndent call made at the start of the method.
                    Controller.Log.RestoreIndent();
                    Controller.Log.Write();
                }
            }

            return cleanupSucceeded;
        }
    }
}
