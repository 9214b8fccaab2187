// Stand-in of the maker's BigBang library (file and archive helpers): written from this project's calls.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BigBang.Delegates;
using Ionic.Zip;

namespace BigBang.IO
{
    public static class Directory
    {
        /// <summary>Copies the files of source (and its subfolders when recursive) into destination, one report a file.</summary>
        public static void Copy(string source, string destination, ProgressChangedDelegate progress = null, CancellationToken cancellationToken = default(CancellationToken), bool recursive = true)
        {
            source = Utilities.ResolvePath(source);
            destination = Utilities.ResolvePath(destination);
            string[] files = System.IO.Directory.GetFiles(source, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            System.IO.Directory.CreateDirectory(destination);
            for (int i = 0; i < files.Length; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                string relative = files[i].Substring(source.TrimEnd('/').Length + 1);
                string target = Path.Combine(destination, relative);
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target));
                System.IO.File.Copy(files[i], target, true);
                progress?.Invoke(i + 1, files.Length, false, "Copying " + relative);
            }
        }
    }

    public static class File
    {
        public static void Copy(string source, string destination, ProgressChangedDelegate progress = null)
        {
            destination = Utilities.ResolvePath(destination);
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(destination));
            System.IO.File.Copy(Utilities.ResolvePath(source), destination, true);
            progress?.Invoke(1, 1, false, "Copied " + Path.GetFileName(destination));
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// Turns a Windows path into this machine's form: '\' becomes '/', and each part that does
        /// not exist as written is matched to an existing one whatever its case, as Windows does.
        /// </summary>
        public static string ResolvePath(string path)
        {
            string resolved = path.Replace('\\', '/');
            string current = resolved.StartsWith("/") ? "/" : string.Empty;
            foreach (string part in resolved.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(current, part);
                if (!System.IO.File.Exists(next) && !System.IO.Directory.Exists(next) && System.IO.Directory.Exists(current == string.Empty ? "." : current))
                {
                    string match = System.IO.Directory.EnumerateFileSystemEntries(current == string.Empty ? "." : current)
                        .Select(Path.GetFileName).FirstOrDefault(name => string.Equals(name, part, StringComparison.OrdinalIgnoreCase));
                    if (match != null)
                        next = Path.Combine(current, match);
                }
                current = next;
            }
            return current;
        }

        /// <summary>
        /// The index of the removable disk that holds the drive, in the order the kernel lists
        /// block devices, or -1 when the drive is on no removable disk.
        /// </summary>
        public static int GetVolumeForRemovableDisk(DriveInfo driveInfo)
        {
            string mount = driveInfo.RootDirectory.FullName.TrimEnd('/');
            string device = System.IO.File.ReadAllLines("/proc/mounts").Select(line => line.Split(' '))
                .Where(fields => fields.Length > 1 && fields[1] == (mount.Length == 0 ? "/" : mount))
                .Select(fields => Path.GetFileName(fields[0])).FirstOrDefault();
            string[] disks = System.IO.Directory.GetDirectories("/sys/block").Select(Path.GetFileName).OrderBy(name => name).ToArray();
            for (int i = 0; device != null && i < disks.Length; i++)
            {
                if (device.StartsWith(disks[i]) && System.IO.File.ReadAllText(Path.Combine("/sys/block", disks[i], "removable")).Trim() == "1")
                    return i;
            }
            return -1;
        }
    }

    public static class DotNetZip
    {
        /// <summary>Extracts every entry of the password-protected zip into destination, reporting each.</summary>
        public static void ParallelExtract(string zipPath, string destination, string password, CancellationToken cancellationToken, ProgressChangedDelegate progress)
        {
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                zip.Password = password;
                int done = 0;
                foreach (ZipEntry entry in zip.Entries.ToList())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    entry.Extract(destination, ExtractExistingFileAction.OverwriteSilently);
                    progress?.Invoke(++done, zip.Count, false, "Extracting " + entry.FileName);
                }
            }
        }
    }
}
