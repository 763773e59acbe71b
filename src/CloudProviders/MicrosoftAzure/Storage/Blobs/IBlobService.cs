/*
 * Declares Azure Blob Storage access by container and blob name: reads as bytes, a stream, text,
 * or bytes with metadata; URL lookup; upload from bytes or a stream with optional metadata;
 * delete, existence checks and directory listings. Reads and uploads are asynchronous, while
 * delete, exists, listing and GetSize are synchronous. The Upload overloads return different
 * types: bool for bytes and BlobContentInfo for a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs
{
    public interface IBlobService
    {
        Task<byte[]> GetBytes(string container, string name);
        Task<Stream> GetStream(string container, string name);
        Task<Tuple<byte[], IDictionary<string, string>>> GetBytesWithMetadata(string container, string name);
        Task<string> GetText(string container, string name, Encoding encoding = null);
        Task<string> GetUrl(string container, string name);
        Task<bool> Upload(string container, string Name, byte[] content, Dictionary<string, string> metadata = null);
        Task<BlobContentInfo> Upload(string container, string name, Stream content, Dictionary<string, string> metadata = null);
        bool Delete(string container, string name);
        bool DeleteContainer(string container);
        bool Exists(string container, string name);
        IEnumerable<BlobItem> GetFilesDirectory(string container, string directory);
        List<Uri> GetFilesDirectoryUris(string container, string directory);
        long GetSize(string container);
    }
}
