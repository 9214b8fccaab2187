using BigBang.Log;
using BigBang.DISM;
using BigBang.Delegates;
using System.Collections.Generic;
using System.IO;

namespace UIHelpers.WIM
{
	/// <summary>
	/// A base for managing WinPE images.
	/// </summary>
	public abstract class WinPEBase : WIM40Base
	{
		#region Methods

		/// <summary>
		/// Create a copy of the configured Windows PE image to a temporary or permanent location.
		/// The copied Windows PE environment will have its own directory structure, mount
		/// point subdirectory, and default *.wim image file selected for use.
		/// </summary>
		/// <param name="arch">The architecture to initialize the copied working Windows PE environment with.</param>
		/// <param name="destinationPath">The root path where the Windows PE folder should be created.</param>
		public abstract bool CopyPE(Architectures arch, string destinationPath);

		/// <summary>
		/// Create .ISO image media containing the current configured Windows PE image.
		/// </summary>
		/// <param name="isoOutputPath">The path of where to create the .ISO image.</param>
		public abstract bool CreateISOMedia(string isoOutputPath);

		/// <summary>
		/// Creates UFD image media containing the current configured Windows PE image.
		/// </summary>
		/// <param name="driveInfo">An existing removable disk, such as UFD media to create the bootable media on.</param>
		/// <param name="uefi">Whether to create the removable disk as a UEFI boot environment.</param>
		public abstract bool CreateUFDMedia(DriveInfo driveInfo, bool uefi);
		#endregion

		#region Properties
		/// <summary>
		/// The working Windows PE image root directory.
		/// </summary>
		public DirectoryInfo WinPERootDI
		{
			get; protected set;
		}

		/// <summary>
		/// Detect all current removable drives.
		/// </summary>
		public List<DriveInfo> RemovableDrives
		{
			get
			{
				List<DriveInfo> ret = new List<DriveInfo>();
				// This is evaluated again on every read, so each access returns a new list that
				// reflects drives attached or removed since.
				foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
				{
					// Only drives Windows reports as Removable are listed, which can leave out USB
					// disks that show up as fixed drives.
					if (driveInfo.DriveType == DriveType.Removable)
					{
						ret.Add(driveInfo);
					}
				}
				return ret;
			}
		}
		#endregion

		#region Core Methods
		/// <summary>
		/// The constructor for the Windows PE object.
		/// Here the object prepares itself for use.
		/// </summary>
		/// <param name="log">The log file where all log items are written to for the Windows PE image. This may not be null.</param>
		/// <param name="dismLogPath">The log file where DISM should write all log items to for the Windows PE image. This may be null.</param>
		internal WinPEBase(TextLog2 log, string dismLogPath) : base(log, dismLogPath)
		{
		}
		#endregion
	}
}
