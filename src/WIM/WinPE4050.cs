using BigBang.Log;
using BigBang.DISM;
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace UIHelpers.WIM
{
	/// <summary>
	/// A class to manage WinPE 4.0/5.0 image aspects.
	/// </summary>
	internal sealed class WinPE4050 : WinPEBase
	{
		#region Properties

		/// The root directory of the Windows PE 4.0\5.0 WADK environment.
		public DirectoryInfo WADKDI { get; private set; }

		/// The deployment tools path within WADK.
		public DirectoryInfo WADKDeploymentToolsDI { get; private set; }

		/// The Windows Preinstallation Environment path within WADK.
		public DirectoryInfo WADKPreinstallationEnvironmentDI { get; private set; }
		#endregion

		#region Core Methods
		/// <summary>
		/// The default constructor for the WinPE 4.0/5.0 object.
		/// Here the object prepares itself for use.
		/// </summary>
		/// <param name="log">The log file where all log items are written to for the WinPE 4.0/5.0 image.</param>
		/// <param name="dismLogPath">The log file where DISM should write all log items to for the WinPE 4.0/5.0 image.</param>
		internal WinPE4050(TextLog2 log, string dismLogPath) : base(log, dismLogPath)
		{
			Log?.Write("Creating new Windows PE 4.0/5.0 image.");

			// Verify dependencies exist
			string exampleDismApiDll = null;
			if (File.Exists(Utilities.GetWADK80DismApiDllPath())) {
				exampleDismApiDll = Utilities.GetWADK80DismApiDllPath();
			}
			if (File.Exists(Utilities.GetWADK81DismApiDllPath()))
			{
				exampleDismApiDll = Utilities.GetWADK81DismApiDllPath();
			}
			// The DLL sits four levels below the kit root (kit\Deployment
			// Tools\arch\DISM\dismapi.dll); the 8.1 path is checked second, so it wins when both
			// kits exist. If neither exists, exampleDismApiDll stays null and the DirectoryInfo
			// constructor throws.
			WADKDI = new DirectoryInfo(exampleDismApiDll).Parent.Parent.Parent.Parent; // Windows Kits\version\Assessment and Deployment Kit\Deployment Tools\arch\DISM\dismapi.dll
			if (!WADKDI.Exists)
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Deployment Kit (WADK) could not be located at \"{WADKDI.FullName}\".");
				// Disposing before throwing releases base resources, because a throwing
				// constructor returns no instance to dispose.
				Dispose();
				throw new Exception($"The Windows Assessment and Deployment Kit (WADK) could not be located at \"{WADKDI.FullName}\".");
			}
			WADKDeploymentToolsDI = new DirectoryInfo(Path.Combine(WADKDI.FullName, "Deployment Tools"));
			if (!WADKDeploymentToolsDI.Exists)
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKDeploymentToolsDI.FullName}\".");
				Dispose();
				throw new Exception($"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKDeploymentToolsDI.FullName}\".");
			}
			WADKPreinstallationEnvironmentDI = new DirectoryInfo(Path.Combine(WADKDI.FullName, "Windows Preinstallation Environment"));
			if (!WADKPreinstallationEnvironmentDI.Exists)
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKPreinstallationEnvironmentDI.FullName}\".");
				Dispose();
				throw new Exception($"The Windows Assessment and Deployment Kit (WADK) is missing components located at \"{WADKPreinstallationEnvironmentDI.FullName}\".");
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Create a copy of the configured Windows PE image to a temporary or permanent location.
		/// The copied Windows PE environment will have its own directory structure, mount
		/// point subdirectory, and default *.wim image file selected for use.
		/// </summary>
		/// <param name="arch">The architecture to initialize the copied working Windows PE environment with.</param>
		/// <param name="destinationPath">The root path where the Windows PE folder should be created.</param>
		public override bool CopyPE(Architectures arch, string destinationPath)
		{
			string archString;
			switch (arch)
			{
				case Architectures.X86:
					archString = "X86";
					break;
				case Architectures.AMD64:
					archString = "AMD64";
					break;
				case Architectures.ARM:
				default:
					Log?.Write(TextLog2.LogLevels.WARNING, "WinPE 4.0/4.1 does not currently support the requested Architecture.");
					return false;
			}
			// Both architecture folders are checked before the destination is touched, so a
			// missing kit component leaves any existing directory in place.
			DirectoryInfo diDeploymentTools = new DirectoryInfo(Path.Combine(WADKDeploymentToolsDI.FullName, archString));
			DirectoryInfo diPreinstallationEnvironment = new DirectoryInfo(Path.Combine(WADKPreinstallationEnvironmentDI.FullName, archString));
			if (!diPreinstallationEnvironment.Exists)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"The required WADK Preinstallation Environment Architecture directory is not available: \"{diPreinstallationEnvironment.FullName}\"");
				return false;
			}
			if (!diDeploymentTools.Exists)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"The required WADK Deployment Tools Architecture directory is not available: \"{diDeploymentTools.FullName}\"");
				return false;
			}

			// Create a copy of Windows PE
			DirectoryInfo di = new DirectoryInfo(destinationPath);
			if (di.Exists)
			{
				ReportProgress(0, 0, true, $"Copying Windows PE 4.0: Removing existing directory \"{di.FullName}\"");
				Log?.Write(TextLog2.LogLevels.WARNING, "The provided destination path already exists. It is being removed to provide a clean environment for Windows PE 4.0.");
				try
				{
					di.Delete(true);
				}
				catch (Exception e)
				{
					Log?.Write(TextLog2.LogLevels.ERROR, "Error removing the existing provided destination path: " + e.Message);
					Log?.Write(TextLog2.LogLevels.ERROR, "Copying Windows PE 4.0 failed.");
					ReportProgress(0, 0, false, "Copying Windows PE 4.0 Failed: Error cleaning up the provided Windows PE directory.");
					return false;
				}
			}
			Log?.Write($"Creating Windows PE 4.0 directory: \"{di.FullName}\"");
			di.Create();
			di.CreateSubdirectory("fwfiles");
			di.CreateSubdirectory("media");
			di.CreateSubdirectory("mount");

			// WinPE4.0/5.0 Internals
			File.Copy(Path.Combine(diDeploymentTools.FullName, @"Oscdimg\etfsboot.com"), Path.Combine(di.FullName, @"fwfiles\etfsboot.com"));
			File.Copy(Path.Combine(diDeploymentTools.FullName, @"Oscdimg\efisys.bin"), Path.Combine(di.FullName, @"fwfiles\efisys.bin"));

			BigBang.IO.Directory.Copy(Path.Combine(diPreinstallationEnvironment.FullName, "Media"), Path.Combine(di.FullName, "Media"), (long current, long total, bool indeterminate, string message) => {
				ReportProgress(current, total, false, $"Copying Windows PE...");
			});
			// The copied Media tree may not include a sources folder, and File.Copy needs the
			// target directory to exist.
			Directory.CreateDirectory(Path.Combine(di.FullName, @"media\sources"));
			// Only the en-us winpe.wim is used; overwrite is set in case the Media copy already
			// brought a boot.wim.
			File.Copy(Path.Combine(diPreinstallationEnvironment.FullName, @"en-us\winpe.wim"), Path.Combine(di.FullName, @"media\sources\boot.wim"), true); //overwrite

			Log?.Write($"Created a new copy of Windows PE: {arch}, \"{di.FullName}\"");
			ReportProgress(0, 100, false, $"Created a new base image of Windows PE 4.0 {archString}");

			//UIU changes
			WinPERootDI = di;
			// The working image is media\sources\boot.wim itself, so later ISO and UFD output
			// carry its edits with no extra copy step.
			SelectWIM(Path.Combine(di.FullName, @"media\sources\boot.wim"), di.CreateSubdirectory("mount").FullName);

			return true;
		}

		/// <summary>
		/// Create .ISO image media containing the current configured Windows PE image.
		/// </summary>
		/// <param name="isoOutputPath">The path of where to create the .ISO image.</param>
		public override bool CreateISOMedia(string isoOutputPath)
		{
			Log?.StoreIndent();
			Log?.Write($"Creating .ISO Media to \"{isoOutputPath}\":");
			Log?.IncreaseIndent();

			// Safety
			if (!WIMSelected)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			// A double quote would break the quoted arguments passed to makewinpemedia, so such
			// paths are refused.
			if (isoOutputPath != null && isoOutputPath.Contains("\""))
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: The provided output path is not valid.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			ReportProgress(0, 0, true, "Creating .ISO Media");

			// Execute the Microsoft Windows PE CMD environment and execute the commands to create the .ISO
			using Process p = new Process();
			p.StartInfo = new ProcessStartInfo
			{
				FileName = "cmd.exe",
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				CreateNoWindow = true,
			};
			p.ErrorDataReceived += (sender, e) =>
			{
				if (!string.IsNullOrEmpty(e.Data))
				{
					Log?.Write(TextLog2.LogLevels.ERROR, e.Data);
				}
			};
			p.OutputDataReceived += (sender, e) => Log?.Write(e.Data);
			p.Start();
			// Output is drained as it comes, so the shell cannot block on a full pipe.
			p.BeginErrorReadLine();
			p.BeginOutputReadLine();
			// DandISetEnv.bat puts makewinpemedia.cmd on the path for this cmd session, so it must
			// run first.
			p.StandardInput.WriteLine($"\"{Path.Combine(WADKDeploymentToolsDI.FullName, "DandISetEnv.bat")}\"");
			// /f forces makewinpemedia to overwrite an existing ISO without asking, since no one
			// can answer a prompt on the redirected input.
			p.StandardInput.WriteLine($"makewinpemedia.cmd /iso /f \"{WinPERootDI.FullName}\" \"{isoOutputPath}\"");
			p.StandardInput.WriteLine("exit");
			// "exit" ends the shell with makewinpemedia's result.
			p.WaitForExit();
			if (p.ExitCode != 0)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: makewinpemedia returned " + p.ExitCode.ToString());
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			Log?.Write("Created .ISO Media successfully.");
			Log?.RestoreIndent();
			Log?.Write();
			return true;
		}

		/// <summary>
		/// Create .UFD image media containing the current configured Windows PE image.
		/// </summary>
		/// <param name="driveInfo">An existing removable disk, such as UFD media to create the bootable media on.</param>
		/// <param name="uefi">Whether to create the removable disk as a UEFI boot environment.</param>
		public override bool CreateUFDMedia(DriveInfo driveInfo, bool uefi)
		{
			Log?.StoreIndent();
			Log?.Write($"Creating UFD Media to \"{driveInfo?.RootDirectory}\":");
			Log?.Write();

			// Safety
			if (!WIMSelected)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			// Locate the physical disk for the associated drive
			if (driveInfo == null)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error locating the requested removable disk. It may have been removed or is otherwise no longer accessible.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			int volumeIndex = BigBang.IO.Utilities.GetVolumeForRemovableDisk(driveInfo);
			if (volumeIndex == -1)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating UFD Media failed: Error associating the provided removable disk path with a disk volume index.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			int sizeMB = 0;
			// UEFI partitions are capped at 32000 MB (of 1,048,576 bytes) for FAT32; e.g. a
			// 16,000,000,000-byte drive gives 15258 MB.
			if (driveInfo.TotalSize >= 32000L * 1024 * 1024)
			{
				sizeMB = 32000;
			}
			else
			{
				sizeMB = (int)(driveInfo.TotalSize / 1024) / 1024;
			}

			// Create the partition
			using (Process p = new Process())
			{
				p.StartInfo.RedirectStandardInput = true;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.RedirectStandardError = true;
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.CreateNoWindow = true;

				p.StartInfo.FileName = "diskpart.exe";

				p.ErrorDataReceived += (sender, e) =>
				{
					if (!string.IsNullOrEmpty(e.Data))
					{
						Log?.Write(TextLog2.LogLevels.ERROR, e.Data);
					}
				};
				p.OutputDataReceived += (sender, e) =>
				{
					Log?.Write(e.Data);
				};

				// Dynamicaly create the partition
				p.Start();
				p.BeginErrorReadLine();
				p.BeginOutputReadLine();

				// Select the associated disk
				p.StandardInput.WriteLine("SELECT DISK " + volumeIndex.ToString());
				// Clean the entire drive
				p.StandardInput.WriteLine("CLEAN");
				// Create a primary partition
				p.StandardInput.WriteLine(uefi?"CREATE PARTITION PRIMARY SIZE=" + sizeMB.ToString() : "CREATE PARTITION PRIMARY");
				// Format the parition to FAT32 or NTFS
				p.StandardInput.WriteLine("FORMAT QUICK FS=" + (uefi?"FAT32" : "NTFS") + " LABEL=\"UIU_WinPE\"");
				// Activiate the primary partition
				p.StandardInput.WriteLine("ACTIVE");
				// Exit
				p.StandardInput.WriteLine("EXIT");

				// Stop the process
				p.WaitForExit();

				Log?.Write();
				if (p.ExitCode == 0)
				{
					Log?.Write("DISKPART finished successfully.");
				}
				else
				{
					// The drive is not prepared, so nothing is copied to it.
					Log?.Write(TextLog2.LogLevels.ERROR, "DISKPART encountered an error: " + p.ExitCode.ToString());
					Log?.RestoreIndent();
					Log?.Write();
					return false;
				}
				Log?.Write();
			}

			// Copy the WinPE files to the drive
			BigBang.IO.Directory.Copy(Path.Combine(WinPERootDI.FullName, "Media"), driveInfo.RootDirectory.FullName, (long current, long total, bool indeterminate, string message) => {
				ReportProgress(current, total, false, $"Copying Windows PE...");
			});
			Log?.Write("Copied Windows PE files successfully.");
			Log?.RestoreIndent();
			return true;
		}
		#endregion
	}
}
