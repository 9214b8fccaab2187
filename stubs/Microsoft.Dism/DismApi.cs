// Stand-in of the Windows DISM API (Microsoft.Dism): only the members this project calls.
// An image is "mounted" by applying it into the mount folder with wimlib-imagex and committed by
// capturing that folder back into the .wim; mounts are kept in a state file, so a later run sees
// what an earlier one left mounted, as Windows does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Microsoft.Dism
{
    public enum DismLogLevel { LogErrors, LogErrorsWarnings, LogErrorsWarningsInfo }

    public delegate void DismProgressCallback(DismProgress progress);

    public class DismProgress
    {
        internal DismProgress(int current, int total) { Current = current; Total = total; }

        public int Current { get; }
        public int Total { get; }
    }

    public class DismException : Exception
    {
        public DismException(string message) : base(message) { }
    }

    public class DismMountedImageInfo
    {
        internal DismMountedImageInfo(string mountPath, string imageFilePath, int imageIndex)
        {
            MountPath = mountPath;
            ImageFilePath = imageFilePath;
            ImageIndex = imageIndex;
        }

        public string MountPath { get; }
        public string ImageFilePath { get; }
        public int ImageIndex { get; }
    }

    public class DismMountedImageInfoCollection : ReadOnlyCollection<DismMountedImageInfo>
    {
        internal DismMountedImageInfoCollection(IList<DismMountedImageInfo> list) : base(list) { }
    }

    public static class DismApi
    {
        private static readonly object sync = new object();
        private static string lastError = string.Empty;

        private static string StatePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft.Dism", "mounts.txt");

        /// <summary>Fails when wimlib-imagex, which does the image work, cannot be run.</summary>
        public static void Initialize(DismLogLevel logLevel)
        {
            // logLevel is ignored in this stub, while the real DismApi.Initialize hands it to DISM
            // to set how much its log records.
            Run("--version");
        }

        /// <summary>
        /// Empty in this stub, unlike the real DismApi.Shutdown, which ends the DISM session that
        /// Initialize opened.
        /// </summary>
        public static void Shutdown() { }

        public static string GetLastErrorMessage() => lastError;

        public static void MountImage(string imageFilePath, string mountPath, int imageIndex, bool readOnly = false, DismProgressCallback progressCallback = null)
        {
            if (GetMountedImages().Any(mi => mi.MountPath == mountPath))
                throw Fail("An image is already mounted at " + mountPath);
            Directory.CreateDirectory(mountPath);
            if (Directory.EnumerateFileSystemEntries(mountPath).Any())
                throw Fail("The mount folder is not empty: " + mountPath);
            // readOnly is ignored and only 0 and 100 are ever reported here; the real DismApi
            // mounts read-only when asked and passes on DISM's progress as it goes.
            progressCallback?.Invoke(new DismProgress(0, 100));
            Run("apply", imageFilePath, imageIndex.ToString(), mountPath);
            File.AppendAllLines(StatePath, new[] { string.Join("\t", mountPath, imageFilePath, imageIndex) });
            progressCallback?.Invoke(new DismProgress(100, 100));
        }

        /// <summary>Captures the mount folder as the image's new content.</summary>
        public static void CommitImage(string mountPath, bool append, DismProgressCallback progressCallback = null)
        {
            DismMountedImageInfo image = Find(mountPath);
            progressCallback?.Invoke(new DismProgress(0, 100));
            // append is ignored: the capture always replaces the image file's content, whereas the
            // real CommitImage with append set adds the changes to the .wim as a new image.
            string captured = image.ImageFilePath + ".commit";
            Run("capture", mountPath, captured, "Microsoft Windows PE");
            File.Copy(captured, image.ImageFilePath, true);
            File.Delete(captured);
            progressCallback?.Invoke(new DismProgress(100, 100));
        }

        /// <summary>Commits first when asked, then empties the mount folder and forgets the mount.</summary>
        public static void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback = null)
        {
            Find(mountPath);
            if (commitChanges)
                CommitImage(mountPath, false, progressCallback);
            if (Directory.Exists(mountPath))
            {
                foreach (string directory in Directory.GetDirectories(mountPath))
                    Directory.Delete(directory, true);
                foreach (string file in Directory.GetFiles(mountPath))
                    File.Delete(file);
            }
            lock (sync)
                File.WriteAllLines(StatePath, File.ReadAllLines(StatePath).Where(line => line.Split('\t')[0] != mountPath));
            progressCallback?.Invoke(new DismProgress(100, 100));
        }

        public static DismMountedImageInfoCollection GetMountedImages()
        {
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
                return new DismMountedImageInfoCollection((File.Exists(StatePath) ? File.ReadAllLines(StatePath) : new string[0])
                    .Select(line => line.Split('\t')).Where(fields => fields.Length == 3)
                    .Select(fields => new DismMountedImageInfo(fields[0], fields[1], int.Parse(fields[2]))).ToList());
            }
        }

        private static DismMountedImageInfo Find(string mountPath)
        {
            return GetMountedImages().FirstOrDefault(mi => mi.MountPath == mountPath) ?? throw Fail("No image is mounted at " + mountPath);
        }

        private static DismException Fail(string message)
        {
            lastError = message;
            return new DismException(message);
        }

        private static void Run(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo("wimlib-imagex", string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw Fail("wimlib-imagex " + arguments[0] + " failed: " + error.Trim());
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw Fail("wimlib-imagex could not be started: " + ex.Message);
            }
        }
    }
}
