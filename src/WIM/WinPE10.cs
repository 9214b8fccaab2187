using BigBang;
using BigBang.DISM;
using BigBang.Delegates;
using BigBang.Exceptions;
using Microsoft.Dism;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UIHelpers.WIM
{
    #region Classes

    /// <summary>
    /// Windows PE 10 image builder that takes its boot files and base image from the installed
    /// Windows 10 deployment kit. CopyPE must succeed first, because it sets WinPERootDI and
    /// selects the image that the ISO and USB methods need.
    /// </summary>
    sealed class WinPE10 : WinPEBase
    {
        #region Properties

        public DirectoryInfo WADKDI { get; private set; }

        public DirectoryInfo WADKDeploymentToolsDI { get; private set; }
        public DirectoryInfo WADKPreinstallationEnvironmentDI { get; private set; }
        #endregion

        #region Initializers

        internal WinPE10(BigBang.Log.TextLog2 log, string dismLogPath) : base(log, dismLogPath)
        {
            Log?.Write("Creating new Windows PE 10.0 image.");

            // Load the Windows 10 version of the ADK.
            WADKDI = new DirectoryInfo(BigBang.DISM.Utilities.GetWADK10DismApiDllPath()).Parent.Parent.Parent.Parent;
            if (!WADKDI.Exists)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Deployment Kit (WADK) could not be located at \"{0}\".", WADKDI.FullName));
                // Dispose before throwing, because a constructor that throws never hands the
                // object to a caller who could dispose it.
                Dispose();
                throw new Exception(string.Format("The Windows Assessment and Deployment Kit (WADK) could not be located at \"{0}\".", WADKDI.FullName));
            }
            WADKDeploymentToolsDI = new DirectoryInfo(Path.Combine(WADKDI.FullName, "Deployment Tools"));
            if (!WADKDeploymentToolsDI.Exists)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKDeploymentToolsDI.FullName));
                Dispose();
                throw new Exception(string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKDeploymentToolsDI.FullName));
            }
            WADKPreinstallationEnvironmentDI = new DirectoryInfo(Path.Combine(WADKDI.FullName, "Windows Preinstallation Environment"));
            if (!WADKPreinstallationEnvironmentDI.Exists)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.WARNING, string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKPreinstallationEnvironmentDI.FullName));
                Dispose();
                throw new Exception(string.Format("The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{0}\".", WADKPreinstallationEnvironmentDI.FullName));
            }
        }

        #endregion

        #region Overrides / Event Triggers

        public override bool CopyPE(Architectures arch, string destinationPath)
        {
            // Prepare to copy the required architecture files.
            string strArch;
            switch (arch)
            {
                case Architectures.X86:
                    strArch = "X86";
                    break;

                case Architectures.AMD64:
                    strArch = "AMD64";
                    break;

                // ARM architecture is not available for Windows PE 10.0

                // Unknown/None - invalid image.
                case Architectures.ARM:
                // ARM falls through to default, so it is rejected the same way as an unknown
                // architecture.
                default:
                    Log?.Write(BigBang.Log.TextLog2.LogLevels.WARNING, "WIM40 does not currently support the requested Architecture.");
                    return false;
            }

            DirectoryInfo deploymentToolsArchDI = new DirectoryInfo(Path.Combine(WADKDeploymentToolsDI.FullName, strArch));
            DirectoryInfo winpeArchDI = new DirectoryInfo(Path.Combine(WADKPreinstallationEnvironmentDI.FullName, strArch));
            // Both architecture folders are checked before the destination is touched, so a
            // missing kit component leaves an existing destination in place.
            if (!winpeArchDI.Exists)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, string.Format("The required WADK Preinstallation Environment Architecture directory is not available: \"{0}\"", winpeArchDI.FullName));
                return false;
            }
            if (!deploymentToolsArchDI.Exists)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, string.Format("The required WADK Deployment Tools Architecture directory is not available: \"{0}\"", deploymentToolsArchDI.FullName));
                return false;
            }

            // Prepare the destinationPath for copy.
            DirectoryInfo destinationDI = new DirectoryInfo(destinationPath);
            if (destinationDI.Exists)
            {
                ReportProgress(0, 0, true, string.Format("Copying Windows PE 4.0: Removing existing directory \"{0}\"", destinationDI.FullName));
                Log?.Write(BigBang.Log.TextLog2.LogLevels.WARNING, "The provided destination path already exists. It is being removed to provide a clean environment for Windows PE 4.0.");
                try
                {
                    // The delete is recursive and clears any earlier build. If it fails, the
                    // method returns before anything new is created.
                    destinationDI.Delete(true);
                }
                catch (Exception exc)
                {
                    Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Error removing the existing provided destination path: " + exc.Message);
                    Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Copying Windows PE 10.0 failed.");
                    ReportProgress(0, 0, false, "Copying Windows PE 10.0 Failed: Error cleaning up the provided Windows PE directory.");
                    return false;
                }
            }
            Log?.Write(string.Format("Creating Windows PE 10.0 directory: \"{0}\"", destinationDI.FullName));
            destinationDI.Create();

            // Create the FWFiles directory - I created it with lower cases so the XML is right.  The WADK creates it with uppercase letters.
            destinationDI.CreateSubdirectory("fwfiles");
            destinationDI.CreateSubdirectory("media");
            destinationDI.CreateSubdirectory("mount");
            // File.Copy here does not overwrite. That is fine only because the destination was
            // just recreated empty.
            File.Copy(Path.Combine(deploymentToolsArchDI.FullName, "Oscdimg\\etfsboot.com"), Path.Combine(destinationDI.FullName, "fwfiles\\etfsboot.com"));
            File.Copy(Path.Combine(deploymentToolsArchDI.FullName, "Oscdimg\\efisys.bin"), Path.Combine(destinationDI.FullName, "fwfiles\\efisys.bin"));

            // This directory copy is recursive
            BigBang.IO.Directory.Copy(
                Path.Combine(winpeArchDI.FullName, "Media"),        // Source directory
                Path.Combine(destinationDI.FullName, "Media"),      // Destination path
                (current, total, indeterminate, message) =>
                {
                    ReportProgress(current, total, indeterminate, "Copying Windows PE...");
                },
                CancellationToken.None,
                true);

            // Need to create the directory for Media\\sources
            System.IO.Directory.CreateDirectory(Path.Combine(destinationDI.FullName, "media\\sources"));
            // Copy and rename the .WIM (Windows Image) file
            File.Copy(Path.Combine(winpeArchDI.FullName, "en-us\\winpe.wim"),
                      Path.Combine(destinationDI.FullName, "media\\sources\\boot.wim"),
                      true);

            // Copy complete.
            Log?.Write(string.Format("Created a new copy of Windows PE: {0}, \"{1}\"", arch, destinationDI.FullName));
            ReportProgress(0, 100, false, string.Format("Created a new base image of Windows PE 10.0 {0}", strArch));

            // Set before SelectWIM so the ISO and USB methods copy from this root.
            WinPERootDI = destinationDI;

            // With copied media and base Windows PE .WIM, use the new  .WIM and mount it, then load it into the UI.
            // Select this image once it has copied successfully.
            SelectWIM(Path.Combine(destinationDI.FullName, "media\\sources\\boot.wim"), destinationDI.CreateSubdirectory("mount").FullName);
            return true;
        }

        public override bool CreateISOMedia(string isoOutputPath)
        {
            Log?.StoreIndent();
            Log?.Write(string.Format("Creating .ISO Media to \"{0}\":", isoOutputPath));
            Log?.IncreaseIndent();
            Log?.Write();

            if (!WIMSelected)
            {
                // There is nothing to save, we don't have a wim selected.
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: There is no selected .WIM image.");
                Log?.RestoreIndent();
                Log?.Write();
                return false;
            }

            // The path is placed inside double quotes on a cmd command line, so a quote in it
            // would split the arguments. A null path passes this check.
            if (isoOutputPath != null && isoOutputPath.IndexOf('"') >= 0)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: The output path contains invalid characters.");
                Log?.RestoreIndent();
                Log?.Write();
                return false;
            }

            ReportProgress(0, 0, true, "Creating .ISO Media");

            // Return to command line and finish the creation of the environment.
            //  e.g.  cd "%ProgramFiles(x86)%\Windows Kits\10\Assessment and Deployment Kit\Deployment Tools\DandISetEnv.bat"
            //  e.g.  makewinpemedia.cmd /iso /f "C:\WinPE_Base" "C:\WinPE_Amd64.iso"            
            using Process process_makewinpe = new Process()
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    RedirectStandardInput = true,   // For receiving commands
                    RedirectStandardOutput = true,  // For returning output
                    RedirectStandardError = true,   // For returning errors
                    UseShellExecute = false,        // Hide the command prompt window
                    CreateNoWindow = true
                }
            };
            process_makewinpe.ErrorDataReceived += (sender, e) =>
            {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, e.Data);
                }
            };
            process_makewinpe.OutputDataReceived += (sender, e) => Log?.Write(e.Data);
            // The commands run in order in one shell. DandISetEnv.bat sets up the environment so
            // that makewinpemedia.cmd can be found by name, so it must come first.
            process_makewinpe.Start();
            // Output is drained as it comes, so the shell cannot block on a full pipe.
            process_makewinpe.BeginErrorReadLine();
            process_makewinpe.BeginOutputReadLine();

            // command line deployment tools environment initialization
            process_makewinpe.StandardInput.WriteLine(string.Format("\"{0}\"", Path.Combine(WADKDeploymentToolsDI.FullName, "DandISetEnv.bat")));
            // Construct the media.
            process_makewinpe.StandardInput.WriteLine(string.Format("makewinpemedia.cmd /iso /f \"{0}\" \"{1}\"", WinPERootDI.FullName, isoOutputPath));
            // Exit command line
            process_makewinpe.StandardInput.WriteLine("exit");
            // This blocks until cmd runs "exit", which ends the shell with makewinpemedia's result.
            process_makewinpe.WaitForExit();
            if (process_makewinpe.ExitCode != 0)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: makewinpemedia returned " + process_makewinpe.ExitCode);
                Log?.RestoreIndent();
                Log?.Write();
                return false;
            }

            Log?.Write("Created .ISO Media successfully.");
            Log?.RestoreIndent();
            Log?.Write();
            return true;
        }

        public override bool CreateUFDMedia(DriveInfo driveInfo, bool uefi)
        {
            Log?.StoreIndent();
            Log?.Write(string.Format("Creating UFD Media to \"{0}\":", driveInfo?.RootDirectory));
            Log?.IncreaseIndent();
            Log?.Write();

            if (!WIMSelected)
            {
                // There is nothing to save, we don't have a wim selected.
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Creating UFD Media failed: There is no selected .WIM image.");
                Log?.RestoreIndent();
                Log?.Write();
                return false;
            }

            if (driveInfo == null)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error locating the requested removable disk. It may have been removed or is otherwise no longer accessible.");
                Log?.RestoreIndent();
                Log?.Write();
                return false;
            }

            // A value of -1 means the drive could not be matched to a disk. Otherwise the value is
            // passed to diskpart as the disk number.
            int volumeIndex = BigBang.IO.Utilities.GetVolumeForRemovableDisk(driveInfo);
            if (volumeIndex == -1)
            {
                Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error associating the provided removable disk path with a disk volume index.");
                Log?.RestoreIndent();
                Log?.Write();
                return false;
            }

            // If removable disk is larger than 32GB, only use 32GB because Windows cannot create partitions larger than this amount.
            int sizeMB = 0;
            // The threshold is 32,000 MB of 1,048,576 bytes, the size the partition is capped at.
            // Drives at or above it get 32,000 MB. Below it, the size is bytes / 1,048,576; for
            // example, 16,000,000,000 bytes gives 15,258 MB. The size is only used when uefi is true.
            if (driveInfo.TotalSize >= (32 * 1000 * 1024 * 1024L))
            {
                sizeMB = 32 * 1000;
            }
            else
            {
                sizeMB = (int)(driveInfo.TotalSize / (1024 * 1024));
            }

            ReportProgress(0, 0, true, string.Format("Partitioning and formatting removable disk {0}", driveInfo.RootDirectory.FullName));

            // Using diskpart, create a partition to hold the Windows PE media.
            // http://technet.microsoft.com/en-us/library/cc709667.aspx
            using (Process process_diskpart = new Process())
            {
                process_diskpart.StartInfo.RedirectStandardInput = true;   // For receiving commands
                process_diskpart.StartInfo.RedirectStandardOutput = true;  // For returning errors - DO NOT ENABLE UNLESS LOG EVENT HANDLERS ARE WIRED UP!  Creates a deadlock in the thread.
                process_diskpart.StartInfo.RedirectStandardError = true;   // For returning errors - DO NOT ENABLE UNLESS LOG EVENT HANDLERS ARE WIRED UP!  Creates a deadlock in the thread.
                process_diskpart.StartInfo.UseShellExecute = false;        // Hide the command prompt window
                process_diskpart.StartInfo.CreateNoWindow = true;       // False enable viewing errors; Send via OutputDataReceived/ErrorDataReceived events
                process_diskpart.StartInfo.FileName = "diskpart.exe";
                process_diskpart.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, e.Data);
                    }
                });
                process_diskpart.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
                {
                    Log?.Write(e.Data);
                }
                );
                // Asynchronous reads start right after Start, so output is drained while commands
                // are written. Otherwise diskpart could block on a full pipe.
                process_diskpart.Start();
                process_diskpart.BeginErrorReadLine();
                process_diskpart.BeginOutputReadLine();
                // SELECT DISK uses a disk number, and CLEAN then erases every partition on that
                // disk. The index must refer to the removable disk, not a system disk.
                process_diskpart.StandardInput.WriteLine("SELECT DISK " + volumeIndex);
                process_diskpart.StandardInput.WriteLine("CLEAN");
                // UEFI media gets a sized FAT32 partition. BIOS media gets one NTFS partition
                // spanning the whole disk.
                process_diskpart.StandardInput.WriteLine(uefi ? ("CREATE PARTITION PRIMARY SIZE=" + sizeMB) : "CREATE PARTITION PRIMARY");
                process_diskpart.StandardInput.WriteLine("FORMAT QUICK FS=" + (uefi ? "FAT32" : "NTFS") + " LABEL=\"UIU_WinPE\"");
                // ACTIVE marks the partition bootable for BIOS firmware.
                process_diskpart.StandardInput.WriteLine("ACTIVE");
                process_diskpart.StandardInput.WriteLine("EXIT");
                process_diskpart.WaitForExit();
                Log?.Write();
                // The copy below runs only when diskpart succeeded.
                if (process_diskpart.ExitCode == 0)
                {
                    Log?.Write("DISKPART finished successfully.");
                }
                else
                {
                    Log?.Write(BigBang.Log.TextLog2.LogLevels.ERROR, "DISKPART encountered an error: " + process_diskpart.ExitCode);
                    Log?.RestoreIndent();
                    Log?.Write();
                    return false;
                }
                Log?.Write();
            }

            // Files go to the root of the newly formatted drive, which diskpart normally leaves
            // with the same drive letter.
            BigBang.IO.Directory.Copy(
                Path.Combine(WinPERootDI.FullName, "Media"),    // Source directory
                driveInfo.RootDirectory.FullName,               // Destination path
                (current, total, indeterminate, message) =>
                {
                    ReportProgress(current, total, false, "Copying Windows PE...");
                },
                CancellationToken.None,
                true);

            Log?.Write("Copied Windows PE files successfully.");
            Log?.RestoreIndent();

            return true;
        }

        #endregion
    }

    #endregion
}
