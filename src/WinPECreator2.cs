/*
 * Builds Windows PE media on a worker task in a fixed order: copy the kit's image into a work
 * folder, add the chosen files and start-up commands to the mounted image, commit it, then copy
 * out the .wim and build the .iso as the flags ask. Each step goes through Step, which checks the
 * Controller's cancellation token first and reports the step's text as progress. Every failure,
 * thrown or returned, ends as false with the reason in the log, and the WinPEBase object is always
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BigBang.Log;
using UIHelpers.WIM;

namespace UIHelpers
{
    /// <summary>
    /// Builds Windows PE media from the deployment kit of the platform and architecture the
    /// settings choose, with what the wizard asked to put into the image.
    /// </summary>
    public static class WinPECreator2
    {
        /// <summary>
        /// Flags combine: WIM and ISO choose the output files, ONLINE adds a net use line for the
        /// repository to startnet.cmd; WIM | ISO, the value 6, writes both files.
        /// </summary>
        [Flags]
        public enum MediaCreationFlags
        {
            ONLINE = 1,
            ISO = 2,
            WIM = 4,
        }

        public enum MediaCreationWizard
        {
            CustomWindowsPE,
        }

        private static Controller Controller => Controller.Instance;

        /// <summary>
        /// Writes the .wim and/or .iso into outputDir. Returns false, with the reason in the log,
        /// when a step fails or the build is cancelled.
        /// </summary>
        public static Task<bool> CreateMedia(MediaCreationWizard wizard, MediaCreationFlags flags, string outputDir)
        {
            return Task.Run(() =>
            {
                UIU5Registry settings = Controller.UIU5Registry;
                // WinPEPlatform3031 wins over WinPEPlatform4050, and with neither set the kit is
                // WinPE10; the same order picks the class below, so the name and the kit always
                // agree.
                string platform = settings.WinPEPlatform3031 ? "WinPE30" : settings.WinPEPlatform4050 ? "WinPE4050" : "WinPE10";
                Architectures arch = settings.WinPEArchitectureX86 ? Architectures.X86 : Architectures.AMD64;
                string workDir = Path.Combine(UIUPath.AppDataLocalTemp, "WIM_" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                string dismLog = Path.Combine(UIUPath.ProgramData, "Logs", "DISM.log");

                Controller.Log.WriteSectionHeader(string.Format("Creating {0} media ({1} {2}, {3}):", wizard, platform, arch, flags));
                WinPEBase winpe = null;
                try
                {
                    winpe = settings.WinPEPlatform3031 ? new WinPE30(Controller.Log, dismLog)
                        : settings.WinPEPlatform4050 ? (WinPEBase)new WinPE4050(Controller.Log, dismLog)
                        : new WinPE10(Controller.Log, dismLog);
                    winpe.ProgressChanged += Controller.ReportProgress;

                    // The first step fails both when CopyPE returns false and when
                    // winpe.WIMSelected is false afterwards.
                    if (!Step("Copying Windows PE...", () => winpe.CopyPE(arch, workDir) && winpe.WIMSelected))
                        return false;
                    if (!Step("Adding the selected tools to Windows PE...", () => Customize(winpe.MountPath, arch, flags)))
                        return false;
                    // Committing before the copies below is what puts the added tools and
                    // startnet.cmd lines into the written files.
                    if (!Step("Committing the Windows PE image...", winpe.SaveWIM))
                        return false;

                    // For WinPE10 on AMD64 this gives UIU_WinPE10_AMD64 in outputDir, to which
                    // .wim and .iso are added.
                    string baseName = Path.Combine(outputDir, string.Format("UIU_{0}_{1}", platform, arch));
                    if (flags.HasFlag(MediaCreationFlags.WIM) && !Step("Copying the .WIM image...", () =>
                    {
                        File.Copy(winpe.WIMPath, baseName + ".wim", true);
                        return true;
                    }))
                        return false;
                    if (flags.HasFlag(MediaCreationFlags.ISO) && !Step("Creating the .ISO image...", () => winpe.CreateISOMedia(baseName + ".iso") && File.Exists(baseName + ".iso")))
                        return false;

                    Controller.Log.Write("Media created in \"" + outputDir + "\".");
                    return true;
                }
                catch (Exception ex)
                {
                    Controller.Log.Write(ex);
                    return false;
                }
                finally
                {
                    // This finally runs on every early return as well, so the image is disposed
                    // and the log section closed whichever step stops the build.
                    winpe?.Dispose();
                    Controller.Log.WriteSectionEnd();
                }
            });
        }

        /// <summary>Runs one step unless the build was cancelled; logs why it stopped.</summary>
        private static bool Step(string message, Func<bool> step)
        {
            // Cancellation is checked only here, before a step starts; a cancel that arrives while
            // a step runs stops the build at the next Step call.
            if (Controller.CancellationTokenSource.IsCancellationRequested)
            {
                Controller.Log.Write(TextLog2.LogLevels.WARNING, "Media creation was cancelled.");
                return false;
            }
            Controller.Log.Write(message);
            Controller.ReportProgress(0, 0, true, message);
            if (step())
                return true;
            Controller.Log.Write(TextLog2.LogLevels.ERROR, "Failed: " + message);
            return false;
        }

        /// <summary>Puts the Ghost files into the image and the start-up commands into its startnet.cmd.</summary>
        private static bool Customize(string mountPath, Architectures arch, MediaCreationFlags flags)
        {
            UIU5Registry settings = Controller.UIU5Registry;
            string system32 = BigBang.IO.Utilities.ResolvePath(Path.Combine(mountPath, "Windows", "System32"));
            var startnet = new List<string>();

            if (settings.CustomWindowsPEWizard_IncludeGhostImagingTools)
            {
                string ghost = arch == Architectures.X86 ? "Ghost32.exe" : "Ghost64.exe";
                File.Copy(Path.Combine(settings.CustomWindowsPEWizard_GhostExecutablesDir, ghost), Path.Combine(system32, ghost), true);
            }
            if (settings.CustomWindowsPEWizard_IncludeGhostClient)
            {
                File.Copy(Path.Combine(settings.CustomWindowsPEWizard_GhostClientDir, "ngctw32.exe"), Path.Combine(system32, "ngctw32.exe"), true);
                if (settings.CustomWindowsPEWizard_StartGhostClientAutomatically)
                    startnet.Add("start ngctw32.exe");
            }
            if (settings.WinPEDisableFirewall)
                startnet.Add("wpeutil disablefirewall");
            // The net use line is written only with the ONLINE flag and a non-blank repository
            // path, and credentials follow only when a user is set, giving net use "<path>"
            // /user:<user> "<password>".
            if (flags.HasFlag(MediaCreationFlags.ONLINE) && !string.IsNullOrWhiteSpace(Controller.BbRegistry.RepositoryPath))
                startnet.Add(string.Format("net use \"{0}\"{1}", Controller.BbRegistry.RepositoryPath,
                    string.IsNullOrEmpty(settings.RepositoryClientDomainUser) ? string.Empty : string.Format(" /user:{0} \"{1}\"", settings.RepositoryClientDomainUser, settings.RepositoryClientPassword)));

            // Lines are appended after what startnet.cmd already holds, each ended with
            // Environment.NewLine; an empty list leaves the existing content unchanged.
            File.AppendAllLines(Path.Combine(system32, "startnet.cmd"), startnet);
            // Customize never returns false; a missing Ghost file or folder throws instead, and
            // the catch in CreateMedia turns that into false.
            return true;
        }
    }
}
