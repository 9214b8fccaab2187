using BigBang.Log;
using BigBang.DISM;
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace UIHelpers.WIM
{
	/// <summary>
	/// A class to manage WinPE 3.0 image aspects.
	/// </summary>
	internal sealed class WinPE30 : WinPEBase
	{
		#region Properties
		/// The root directory of the Windows PE 3.0/3.1 WAIK environment.
		public DirectoryInfo WAIKDI { get; private set; }

		/// The Tools\PETools path within WAIK.
		public DirectoryInfo WAIKDIToolsPETools { get; private set; }
		#endregion

		#region Core Methods
		/// <summary>
		/// The default constructor for the WinPE 3.0 object.
		/// Here the object prepares itself for use.
		/// </summary>
		/// <param name="log">The log file where all log items are written to for the WinPE 3.0 image.</param>
		/// <param name="dismLogPath">The log file where DISM should write all log items to for the WinPE 3.0 image.</param>
		internal WinPE30(TextLog2 log, string dismLogPath) : base(log, dismLogPath)
		{
			Log?.Write("Creating new Windows PE 3.0/3.1 image.");

			// Verify dependencies exist
			WAIKDI = new DirectoryInfo(Utilities.GetWAIKDismApiDllPath()).Parent.Parent.Parent;
			if (!WAIKDI.Exists)
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Installation Kit (WAIK) could not be located at \"{WAIKDI.FullName}\".");
				// Disposing before throwing releases what the base constructor set up, since a
				// constructor that throws hands no instance back to the caller.
				Dispose();
				throw new Exception($"The Windows Assessment and Installation Kit (WAIK) could not be located at \"{WAIKDI.FullName}\".");
			}
			WAIKDIToolsPETools = new DirectoryInfo(Path.Combine(WAIKDI.FullName, @"Tools\PETools"));
			if (!WAIKDIToolsPETools.Exists)
			{
				Log?.Write(TextLog2.LogLevels.WARNING, $"The Windows Assessment and Installation Kit (WAIK) is missing components located at \"{WAIKDIToolsPETools.FullName}\".");
				Dispose();
				throw new Exception($"The Windows Assessment and Installation Kit (WAIK) is missing components located at \"{WAIKDIToolsPETools.FullName}\".");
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
			// Only X86 and AMD64 map to a PETools subfolder; ARM and any other value fail here
			// with false before anything on disk is touched.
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
					Log?.Write(TextLog2.LogLevels.WARNING, "WinPE 3.0/3.1 does not currently support the requested Architecture.");
					return false;
			}
			DirectoryInfo diPreinstallationEnvironment = new DirectoryInfo(Path.Combine(WAIKDIToolsPETools.FullName, archString));
			if (!diPreinstallationEnvironment.Exists)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, $"The required WAIK Preinstallation Environment Architecture directory is not available: \"{diPreinstallationEnvironment.FullName}\"");
				return false;
			}

			// Create a copy of Windows PE
			DirectoryInfo di = new DirectoryInfo(destinationPath);
			// An existing destination is deleted recursively so no files from an earlier run
			// remain; if the delete fails, the method returns false and the directory is left as
			// it was.
			if (di.Exists)
			{
				ReportProgress(0, 0, true, $"Copying Windows PE 3.0: Removing existing directory \"{di.FullName}\"");
				Log?.Write(TextLog2.LogLevels.WARNING, "The provided destination path already exists. It is being removed to provide a clean environment for Windows PE 3.0.");
				try
				{
					di.Delete(true);
				}
				catch (Exception e)
				{
					Log?.Write(TextLog2.LogLevels.ERROR, "Error removing the existing provided destination path: " + e.Message);
					Log?.Write(TextLog2.LogLevels.ERROR, "Copying Windows PE 3.0 failed.");
					ReportProgress(0, 0, false, "Copying Windows PE 3.0 Failed: Error cleaning up the provided Windows PE directory.");
					return false;
				}
			}
			Log?.Write($"Creating Windows PE 3.0 directory: \"{di.FullName}\"");
			di.Create();
			// ISO\sources has to exist now because CreateISOMedia later copies boot.wim into it
			// without creating the folder.
			di.CreateSubdirectory("ISO").CreateSubdirectory("sources");
			di.CreateSubdirectory("mount");

			// WinPE3.0/3.1 Internals
			File.Copy(Path.Combine(diPreinstallationEnvironment.FullName, @"boot\etfsboot.com"), Path.Combine(di.FullName, "etfsboot.com"));
			File.Copy(Path.Combine(diPreinstallationEnvironment.FullName, "winpe.wim"), Path.Combine(di.FullName, "winpe.wim"));
			BigBang.IO.File.Copy(Path.Combine(diPreinstallationEnvironment.FullName, "bootmgr"), Path.Combine(di.FullName, @"ISO\bootmgr"));
			BigBang.IO.Directory.Copy(Path.Combine(diPreinstallationEnvironment.FullName, "boot"), Path.Combine(di.FullName, @"ISO\boot"), recursive: true);
			BigBang.IO.Directory.Copy(Path.Combine(diPreinstallationEnvironment.FullName, "efi"), Path.Combine(di.FullName, @"ISO\EFI"), recursive: true);

			// UIU Changes
			WinPERootDI = di;
			// CreateSubdirectory on the existing "mount" folder returns it without error, so this
			// only fetches its full path for SelectWIM.
			SelectWIM(Path.Combine(di.FullName, "winpe.wim"), di.CreateSubdirectory("mount").FullName);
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
			Log?.Write();

			// Safety
			if (!WIMSelected)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: There is no selected .WIM image.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}
			// A double quote would end the quoted argument in the oscdimg command line built
			// below, so such paths are rejected; a null path is passed through.
			if (isoOutputPath != null && isoOutputPath.Contains("\""))
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: The provided output path is not valid.");
				Log?.RestoreIndent();
				Log?.Write();
				return false;
			}

			ReportProgress(0, 0, true, "Creating .ISO Media");

			// The working winpe.wim is copied over ISO\sources\boot.wim every time, so the disc
			// always carries the current state of the working image.
			File.Copy(Path.Combine(WinPERootDI.FullName, "winpe.wim"), Path.Combine(WinPERootDI.FullName, @"ISO\sources\boot.wim"), true);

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
			// pesetenv.cmd sets up the PE tools environment in this cmd session, so it has to run
			// before oscdimg, which is invoked without a path.
			p.StandardInput.WriteLine($"\"{Path.Combine(WAIKDIToolsPETools.FullName, "pesetenv.cmd")}\"");
			p.StandardInput.WriteLine($"oscdimg -n -b\"{Path.Combine(WinPERootDI.FullName, "etfsboot.com")}\" \"{Path.Combine(WinPERootDI.FullName, "ISO")}\" \"{isoOutputPath}\"");
			p.StandardInput.WriteLine("exit");
			// "exit" ends the cmd session with oscdimg's result.
			p.WaitForExit();
			if (p.ExitCode != 0)
			{
				Log?.Write(TextLog2.LogLevels.ERROR, "Creating .ISO Media failed: oscdimg returned " + p.ExitCode.ToString());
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
		/// Creates UFD image media containing the current configured Windows PE image.
		/// </summary>
		/// <param name="driveInfo">An existing removable disk, such as UFD media to create the bootable media on.</param>
		/// <param name="uefi">Whether to create the removable disk as a UEFI boot environment.</param>
		public override bool CreateUFDMedia(DriveInfo driveInfo, bool uefi)
		{
			Log?.StoreIndent();
			Log?.Write($"Creating UFD Media to \"{driveInfo?.RootDirectory}\":");
			Log?.IncreaseIndent();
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
			// UEFI partitions are capped at 32000 MB (of 1,048,576 bytes), keeping the FAT32 volume
			// formattable by diskpart; e.g. a 64 GB stick gets SIZE=32000, while an
			// 8,000,000,000-byte stick gets 7629 MB.
			if (driveInfo.TotalSize >= 32000L * 1024 * 1024)
			{
				sizeMB = 32000;
			}
			else
			{
				// Dividing by 1024 twice converts bytes to MiB; the cast happens after the first
				// division, so a drive under 32 GB fits in int.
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
				// Both streams are read asynchronously so diskpart cannot block on a full output
				// buffer while commands are still being written.
				p.BeginErrorReadLine();
				p.BeginOutputReadLine();

				// Select the associated disk
				p.StandardInput.WriteLine("SELECT DISK " + volumeIndex.ToString());
				// Clean the entire drive
				p.StandardInput.WriteLine("CLEAN");
				// Create a primary partition
				p.StandardInput.WriteLine(uefi ? "CREATE PARTITION PRIMARY SIZE=" + sizeMB.ToString() : "CREATE PARTITION PRIMARY");
				// Format the parition to FAT32 or NTFS
				p.StandardInput.WriteLine("FORMAT QUICK FS=" + (uefi ? "FAT32" : "NTFS") + " LABEL=\"UIU_WinPE\"");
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
			BigBang.IO.Directory.Copy(Path.Combine(WinPERootDI.FullName, "ISO"), driveInfo.RootDirectory.FullName, (long current, long total, bool indeterminate, string message) => {
				ReportProgress(current, total, false, $"Copying Windows PE...");
			});
			// The image goes under Sources\boot.wim on the drive, the file name the copied boot
			// files load.
			BigBang.IO.File.Copy(Path.Combine(WinPERootDI.FullName, "winpe.wim"), Path.Combine(driveInfo.RootDirectory.FullName, @"Sources\boot.wim"), (long current, long total, bool indeterminate, string message) => {
				ReportProgress(current, total, false, $"Copying Windows PE...");
			});
			Log?.Write("Copied Windows PE files successfully.");
			Log?.RestoreIndent();
			return true;
		}
		#endregion
	}
}
