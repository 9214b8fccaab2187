// Stand-in of the maker's BigBang library (Windows image handling): written from this project's
// calls, over the Microsoft.Dism stand-in.
using System;
using System.IO;
using BigBang.Delegates;
using BigBang.Log;
using Microsoft.Dism;

namespace BigBang.DISM
{
    /// <summary>Where the Windows deployment kits are installed: the WINDOWS_KITS_ROOT setting, or "Windows Kits" in the local application data.</summary>
    public static class Utilities
    {
        private static string KitsRoot => Environment.GetEnvironmentVariable("WINDOWS_KITS_ROOT")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Windows Kits");

        public static string GetWAIKDismApiDllPath() => Path.Combine(KitsRoot, "Windows AIK", "Tools", "Servicing", "dismapi.dll");

        public static string GetWADK80DismApiDllPath() => WADKDismApiDllPath("8.0");

        public static string GetWADK81DismApiDllPath() => WADKDismApiDllPath("8.1");

        public static string GetWADK10DismApiDllPath() => WADKDismApiDllPath("10");

        private static string WADKDismApiDllPath(string version) =>
            Path.Combine(KitsRoot, version, "Assessment and Deployment Kit", "Deployment Tools", "AMD64", "DISM", "dismapi.dll");
    }

    /// <summary>A Windows image that can be mounted, changed and committed.</summary>
    public abstract class WIM40Base : IDisposable
    {
        protected WIM40Base(TextLog2 log, string dismLogPath)
        {
            Log = log;
        }

        public event ProgressChangedDelegate ProgressChanged;

        public TextLog2 Log { get; }

        public bool WIMSelected { get; private set; }

        public string WIMPath { get; private set; }

        /// <summary>The folder the selected image is mounted at.</summary>
        public string MountPath { get; private set; }

        /// <summary>Mounts image 1 of the .wim at mountPath; logs and returns false when it can't.</summary>
        public bool SelectWIM(string wimPath, string mountPath)
        {
            try
            {
                WIMPath = IO.Utilities.ResolvePath(wimPath);
                MountPath = IO.Utilities.ResolvePath(mountPath);
                Log?.Write(string.Format("Mounting \"{0}\" at \"{1}\".", WIMPath, MountPath));
                DismApi.MountImage(WIMPath, MountPath, 1, false, Report("Mounting .WIM"));
                WIMSelected = true;
            }
            catch (DismException ex)
            {
                Log?.Write(TextLog2.LogLevels.ERROR, "Mounting the .WIM failed: " + ex.Message);
            }
            return WIMSelected;
        }

        /// <summary>Commits the changes made in the mounted image to its .wim; it stays mounted.</summary>
        public bool SaveWIM()
        {
            try
            {
                DismApi.CommitImage(MountPath, false, Report("Committing .WIM"));
                return true;
            }
            catch (DismException ex)
            {
                Log?.Write(TextLog2.LogLevels.ERROR, "Committing the .WIM failed: " + ex.Message);
                return false;
            }
        }

        protected void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message)
        {
            ProgressChanged?.Invoke(currentStep, totalSteps, indeterminate, message);
        }

        /// <summary>Unmounts the image without committing what was not saved.</summary>
        public void Dispose()
        {
            if (!WIMSelected)
                return;
            try
            {
                DismApi.UnmountImage(MountPath, false, Report("Unmounting .WIM"));
            }
            catch (DismException ex)
            {
                Log?.Write(TextLog2.LogLevels.ERROR, "Unmounting the .WIM failed: " + ex.Message);
            }
            WIMSelected = false;
        }

        private DismProgressCallback Report(string message) => progress => ReportProgress(progress.Current, progress.Total, false, message);
    }
}
