// Stand-in of the maker's BigBang library (UIU Repository management): written from this
// project's calls. A repository is a folder holding driver databases (*.udb, SQLite files with a
// DriverFiles(FilePath, FileSize, Crc32) table), their driver files under DriverFiles\, and the
// UIUPrep components; updates come from the update server's "<channel>/Repository/<path>" blobs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BigBang.Azure;
using BigBang.Dat;
using BigBang.Delegates;
using BigBang.Enumerations;
using BigBang.Exceptions;

namespace BigBang.Dat
{
    /// <summary>One driver file a driver database refers to.</summary>
    public class UdbRow
    {
        public string FilePath { get; set; }
        public long FileSize { get; set; }
        public string Crc32 { get; set; }
    }
}

namespace BigBang.Repository
{
    public class RepositoryManager
    {
        private readonly List<UdbRow> rows = new List<UdbRow>();
        private string path;

        public event ProgressChangedDelegate ProgressChanged;

        public bool Connected { get; private set; }
        public ReleaseChannels ReleaseChannel { get; set; }
        public bool Multithreaded { get; set; }
        public CancellationToken CancellationToken { get; set; }

        private string DriverFilesPath => System.IO.Path.Combine(path, "DriverFiles");

        /// <summary>Joins the repository folder; throws, leaving Connected false, when it can't be reached.</summary>
        public void Connect(string repositoryPath, string domainUser, string password)
        {
            Connected = false;
            if (string.IsNullOrWhiteSpace(repositoryPath) || !System.IO.Directory.Exists(repositoryPath))
                throw new RepositoryException(string.Format("The Repository \"{0}\" could not be reached: the folder does not exist or access is denied.", repositoryPath));
            path = repositoryPath;
            Connected = true;
        }

        /// <summary>Reads the driver files every driver database of the repository refers to.</summary>
        public bool UDBs_Analyze()
        {
            try
            {
                rows.Clear();
                string[] udbs = System.IO.Directory.GetFiles(path, "*.udb");
                for (int i = 0; i < udbs.Length; i++)
                {
                    ProgressChanged?.Invoke(i, udbs.Length, false, "Analyzing " + System.IO.Path.GetFileName(udbs[i]));
                    using (var connection = new SqlCeConnection("Data Source='" + udbs[i] + "'"))
                    {
                        connection.Open();
                        using (SqlCeCommand command = connection.CreateCommand())
                        {
                            command.CommandText = "SELECT FilePath, FileSize, Crc32 FROM DriverFiles";
                            using (SqlCeDataReader reader = command.ExecuteReader())
                                while (reader.Read())
                                    rows.Add(new UdbRow { FilePath = reader[0].ToString(), FileSize = Convert.ToInt64(reader[1]), Crc32 = reader[2].ToString() });
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<bool> UIUPrep_CheckForUpdates() => Task.Run(() => Download(name => !name.EndsWith(".udb") && !name.StartsWith("DriverFiles/")) >= 0);

        /// <summary>True when a newer driver database was downloaded.</summary>
        public Task<bool> UDBs_CheckForUpdates() => Task.Run(() => Download(name => name.EndsWith(".udb")) > 0);

        /// <summary>The driver files that are missing, of the wrong size or, with crc, of the wrong CRC-32.</summary>
        public ConcurrentBag<UdbRow> Repository_VerifyIntegrity(bool crc)
        {
            var failed = new ConcurrentBag<UdbRow>();
            Parallel.ForEach(rows, new ParallelOptions { MaxDegreeOfParallelism = Multithreaded ? Environment.ProcessorCount : 1 }, row =>
            {
                var file = new FileInfo(System.IO.Path.Combine(DriverFilesPath, row.FilePath.Replace('\\', '/')));
                if (!file.Exists || file.Length != row.FileSize)
                    failed.Add(row);
                else if (crc)
                    using (FileStream stream = file.OpenRead())
                        if (new Ionic.Crc.CRC32().GetCrc32(stream).ToString("X8") != row.Crc32.ToUpperInvariant())
                            failed.Add(row);
            });
            return failed;
        }

        public Task<bool> Repository_DownloadDriverFiles(ConcurrentBag<UdbRow> packages)
        {
            var wanted = new HashSet<string>(packages.Select(row => "DriverFiles/" + row.FilePath.Replace('\\', '/')));
            return Task.Run(() => Download(wanted.Contains) == wanted.Count);
        }

        /// <summary>Deletes the driver files no driver database refers to.</summary>
        public void Repository_Cleanup()
        {
            var referenced = new HashSet<string>(rows.Select(row => System.IO.Path.GetFullPath(System.IO.Path.Combine(DriverFilesPath, row.FilePath.Replace('\\', '/')))));
            if (System.IO.Directory.Exists(DriverFilesPath))
                foreach (string file in System.IO.Directory.GetFiles(DriverFilesPath, "*", SearchOption.AllDirectories).Where(f => !referenced.Contains(System.IO.Path.GetFullPath(f))))
                    System.IO.File.Delete(file);
        }

        /// <summary>
        /// Downloads each wanted update blob whose copy in the repository is missing or differs.
        /// Returns how many were downloaded, or -1 when the update server can't be reached.
        /// </summary>
        private int Download(Func<string, bool> wanted)
        {
            var blobManager = new UIUBlobManager();
            blobManager.ProgressChanged += (current, total, indeterminate, message) => ProgressChanged?.Invoke(current, total, indeterminate, message);
            blobManager.InitializeContainerBySharedAccountSignature(UIUBlobManager.SAS_UIU);
            string prefix = Enumerations.Utilities.GetDescription(ReleaseChannel) + "/Repository/";
            var blobs = blobManager.GetBlobs(prefix);
            if (blobs == null)
                return -1;
            int downloaded = 0;
            foreach (var blob in blobs.Where(b => wanted(b.Name.Substring(prefix.Length))))
            {
                CancellationToken.ThrowIfCancellationRequested();
                string target = System.IO.Path.Combine(path, blob.Name.Substring(prefix.Length));
                if (System.IO.File.Exists(target) && Azure.Utilities.MD5Hash(target) == blob.Properties.ContentMD5)
                    continue;
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                blobManager.DownloadBlob(blob, target);
                downloaded++;
            }
            return downloaded;
        }
    }
}
