// Stand-in of the maker's BigBang library (update server access): written from this project's
// calls, handing on to WindowsAzure.Storage.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using BigBang.Delegates;
using BigBang.Enumerations;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Core.Util;

namespace BigBang.Azure
{
    public static class Utilities
    {
        /// <summary>The file's MD5 in base64, the form a blob's Content-MD5 takes.</summary>
        public static string MD5Hash(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = System.IO.File.OpenRead(path))
                return Convert.ToBase64String(md5.ComputeHash(stream));
        }
    }

    /// <summary>
    /// Reads the UIU release container: one folder a release channel, each blob carrying its
    /// program version in its "Version" metadata.
    /// </summary>
    public class UIUBlobManager
    {
        private CloudBlobContainer container;

        /// <summary>The container's shared access signature URL, from the UIU_SAS_UIU setting.</summary>
        public static string SAS_UIU => Environment.GetEnvironmentVariable("UIU_SAS_UIU");

        public event ProgressChangedDelegate ProgressChanged;

        public void InitializeContainerBySharedAccountSignature(string sharedAccessSignature)
        {
            container = string.IsNullOrWhiteSpace(sharedAccessSignature) ? null : new CloudBlobContainer(new Uri(sharedAccessSignature));
        }

        /// <summary>The blobs under prefix with their metadata, or null when the server can't be reached.</summary>
        public CloudBlockBlob[] GetBlobs(string prefix)
        {
            try
            {
                return container?.ListBlobs(prefix, true, BlobListingDetails.Metadata).OfType<CloudBlockBlob>().ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The channel's blob with the highest Version, or null when there is none or the server can't be reached.</summary>
        public CloudBlockBlob UIU5_GetLatestBlob(ReleaseChannels channel)
        {
            return GetBlobs(Enumerations.Utilities.GetDescription(channel) + "/")?
                .Where(blob => blob.Metadata.ContainsKey("Version"))
                .OrderByDescending(GetBlobVersion).FirstOrDefault();
        }

        public Version GetBlobVersion(CloudBlockBlob blob) => new Version(blob.Metadata["Version"]);

        public void DownloadBlob(CloudBlockBlob blob, string path)
        {
            long total = blob.Properties.Length;
            var progress = new Progress<StorageProgress>(p => ProgressChanged?.Invoke(p.BytesTransferred, total, false, string.Format("{0:N0} of {1:N0} KB", p.BytesTransferred / 1024, total / 1024)));
            blob.DownloadToFileAsync(path, FileMode.Create, null, null, null, progress, CancellationToken.None).GetAwaiter().GetResult();
            ProgressChanged?.Invoke(total, total, false, string.Format("{0:N0} of {0:N0} KB", total / 1024));
        }
    }
}
