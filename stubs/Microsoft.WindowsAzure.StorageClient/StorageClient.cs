// Stand-in: the members of the Windows Azure StorageClient 1.x API that domain.client.Utils calls,
// handed on to the served WindowsAzure.Storage 9.3.3 (namespace Microsoft.WindowsAzure.Storage).
using System;
using System.IO;

namespace Microsoft.WindowsAzure
{
    public class CloudStorageAccount
    {
        private Storage.CloudStorageAccount account;
        public static CloudStorageAccount Parse(string connectionString)
        {
            return new CloudStorageAccount() { account = Storage.CloudStorageAccount.Parse(connectionString) };
        }
        public StorageClient.CloudBlobClient CreateCloudBlobClient()
        {
            return new StorageClient.CloudBlobClient(account.CreateCloudBlobClient());
        }
    }
}

namespace Microsoft.WindowsAzure.StorageClient
{
    public class CloudBlobClient
    {
        internal readonly Storage.Blob.CloudBlobClient client;
        internal CloudBlobClient(Storage.Blob.CloudBlobClient _client) { client = _client; }
    }

    public class CloudBlob
    {
        private readonly Storage.Blob.CloudBlob blob;
        // blobAddress: an absolute URI, or container/blob relative to the account's blob endpoint.
        public CloudBlob(string blobAddress, CloudBlobClient serviceClient)
        {
            Uri uri;
            if (!Uri.TryCreate(blobAddress, UriKind.Absolute, out uri) || uri.IsFile)
            {
                uri = new Uri(serviceClient.client.BaseUri.AbsoluteUri.TrimEnd('/') + "/" + blobAddress.TrimStart('/'));
            }
            blob = new Storage.Blob.CloudBlob(uri, serviceClient.client.Credentials);
        }
        public void DownloadToStream(Stream target)
        {
            blob.DownloadToStream(target);
        }
    }
}
