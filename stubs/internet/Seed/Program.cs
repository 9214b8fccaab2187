using System;
using System.Collections.Generic;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Seed
{
    /// <summary>
    /// Usage: Seed [CHANNEL VERSION FILE]. Puts FILE into the stand-in update server's "uiu"
    /// container as CHANNEL/UIU5-VERSION.exe, with VERSION in its metadata and its Content-MD5;
    /// with no arguments it only makes sure the container exists. Prints the container's
    /// read-and-list SAS URL.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            CloudBlobContainer container = CloudStorageAccount.Parse("UseDevelopmentStorage=true").CreateCloudBlobClient().GetContainerReference("uiu");
            container.CreateIfNotExists();
            if (args.Length == 3)
            {
                CloudBlockBlob blob = container.GetBlockBlobReference(string.Format("{0}/UIU5-{1}.exe", args[0], args[1]));
                blob.Metadata["Version"] = args[1];
                blob.UploadFromFile(args[2], null, new BlobRequestOptions { StoreBlobContentMD5 = true });
            }
            string sas = container.GetSharedAccessSignature(new SharedAccessBlobPolicy
            {
                Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.List,
                SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddYears(1),
            });
            Console.WriteLine(container.Uri + sas);
        }
    }
}
