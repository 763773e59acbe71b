/*
 * Wraps one Azure Blob Storage account for reading, writing, listing, sizing and deleting blobs,
 * addressed by container and blob name. The account client is built once in a constructor, from a
 * connection string or a configuration or environment setting, and each method gets fresh
 * container and blob clients from it. Reads buffer the whole blob in memory, returning bytes, a
 * rewound stream, text, or bytes together with metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Extensions.Configuration;
using FileInfo = System.IO.FileInfo;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs
{
    public class BlobService : IBlobService
    {
        private readonly BlobServiceClient _blobClient;

        /// <summary>
        /// The connection string is looked up in a chain: a null or empty config key becomes
        /// "Storage:Default"; if configuration has no value under that key, an environment variable
        /// with the same name is used instead.
        /// </summary>
        public BlobService(IConfiguration configuration, string connectionStringConfig = "Storage:Default")
        {
            if (string.IsNullOrEmpty(connectionStringConfig))
            {
                connectionStringConfig = "Storage:Default";
            }

            string connectionString = configuration[connectionStringConfig];
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = Environment.GetEnvironmentVariable(connectionStringConfig);
            }

            _blobClient = new BlobServiceClient(connectionString);
        }


        public BlobService(string connectionString)
        {
            _blobClient = new BlobServiceClient(connectionString);
        }

        public async Task<byte[]> GetBytes(string container, string name)
        {
            var blobContainer = _blobClient.GetBlobContainerClient(container);
            var blob = blobContainer.GetBlobClient(name);

            using var memoryStream = new MemoryStream();
            // The whole blob is copied into memory before returning, so memory use grows with blob
            // size.
            await (await blob.DownloadAsync()).Value.Content.CopyToAsync(memoryStream);

            return memoryStream.ToArray();
        }

        /// <summary>
        /// The returned MemoryStream is rewound to position 0 so the caller can read it from the
        /// start; the caller owns it and should dispose it.
        /// </summary>
        public async Task<Stream> GetStream(string container, string name)
        {
            var blobContainer = _blobClient.GetBlobContainerClient(container);
            var blob = blobContainer.GetBlobClient(name);

            var memoryStream = new MemoryStream();
            await blob.DownloadToAsync(memoryStream);

            memoryStream.Position = 0;
            return memoryStream;
        }

        public async Task<Tuple<byte[], IDictionary<string, string>>> GetBytesWithMetadata(string container, string name)
        {
            var blobContainer = _blobClient.GetBlobContainerClient(container);
            var blob = blobContainer.GetBlobClient(name);

            // Metadata comes from this properties request and content from a separate download, so
            // the two are fetched in two round trips.
            var properties = (await blob.GetPropertiesAsync()).Value;

            var metadata = properties.Metadata;

            using var stream = new MemoryStream();
            await blob.DownloadToAsync(stream);

            stream.Position = 0;

            return new Tuple<byte[], IDictionary<string, string>>(stream.ToArray(), metadata);
        }

        /// <summary>
        /// Decodes the whole downloaded buffer with the given encoding, or UTF-8 when none is
        /// passed.
        /// </summary>
        public async Task<string> GetText(string container, string name, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            var blobContainer = _blobClient.GetBlobContainerClient(container);
            var blob = blobContainer.GetBlobClient(name);

            using var memoryStream = new MemoryStream();
            
            await (await blob.DownloadAsync()).Value.Content.CopyToAsync(memoryStream);
            
            return encoding.GetString(memoryStream.ToArray());
        }

        /// <summary>
        /// Builds the address from the client without any network call, so it does not check that
        /// the blob exists; the method has no await and completes synchronously.
        /// </summary>
        public async Task<string> GetUrl(string container, string name)
        {
            BlobContainerClient blobContainer = _blobClient.GetBlobContainerClient(container);
            BlobClient blob = blobContainer.GetBlobClient(name);
            return blob.Uri.AbsoluteUri;
        }

        public async Task<bool> Upload(string container, string Name, byte[] content, Dictionary<string, string> metadata = null)
        {
            BlobContainerClient blobContainer = _blobClient.GetBlobContainerClient(container);
            BlobClient blob = blobContainer.GetBlobClient(Name);
            
            // The null argument is the HTTP headers slot, so the blob gets no custom headers, only
            // the optional metadata. The method returns true only if the upload completes;
            // failures surface as exceptions, not false.
            await blob.UploadAsync(new MemoryStream(content), null, metadata);
            return true;
        }

        public async Task<BlobContentInfo> Upload(string container, string name, Stream content, Dictionary<string, string> metadata = null)
        {
            BlobContainerClient blobContainer = _blobClient.GetBlobContainerClient(container);
            BlobClient blob = blobContainer.GetBlobClient(name);
            
            // The caller's stream is neither rewound nor disposed here; it stays owned by the
            // caller.
            var response = await blob.UploadAsync(content, null, metadata);
            return response;
        }

        public bool Delete(string container, string name)
        {
            BlobContainerClient blobContainer = _blobClient.GetBlobContainerClient(container);
            BlobClient blob = blobContainer.GetBlobClient(name);
            // Returns false when there was no blob to delete rather than throwing.
            var response = blob.DeleteIfExists();
            return response;
        }

        public bool DeleteContainer(string container)
        {
            BlobContainerClient blobContainer = _blobClient.GetBlobContainerClient(container);
            var response = blobContainer.DeleteIfExists();
            return response;
        }

        public bool Exists(string container, string name)
        {
            BlobContainerClient blobContainer = _blobClient.GetBlobContainerClient(container);
            BlobClient blob = blobContainer.GetBlobClient(name);
            var response = blob.Exists();
            return response;
        }

        public IEnumerable<BlobItem> GetFilesDirectory(string container, string directory)
        {
            BlobContainerClient blobContainer = _blobClient.GetBlobContainerClient(container);
            // The directory is a plain name prefix, so "logs" also matches "logs2/a.txt"; ToList
            // fetches every result page before returning.
            var blobs = blobContainer.GetBlobs(prefix: directory);
            return blobs.ToList();
        }

        public List<Uri> GetFilesDirectoryUris(string container, string directory)
        {
            var files = GetFilesDirectory(container, directory);
            // Each address is the blob's own, built from the container client.
            var blobContainer = _blobClient.GetBlobContainerClient(container);
            return files.Select( file => blobContainer.GetBlobClient(file.Name).Uri ).ToList();
        }

        public long GetSize(string container)
        {
            BlobContainerClient containerClient = _blobClient.GetBlobContainerClient(container);

            // Walks every blob in the container, skips those with no reported length and adds the
            // rest in bytes; blobs of 100 and 250 bytes give 350.
            long totalSize = containerClient.GetBlobs().Where(blob => blob.Properties.ContentLength != null)
                .Sum(blob => blob.Properties.ContentLength.Value);

            return totalSize;
        }
    }
}
