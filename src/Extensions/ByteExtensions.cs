/*
 * Extension methods on byte arrays: Base64 text, writing to a file, a lowercase hex SHA-256
 * digest, and gzip compression and decompression. Each works on the whole array in one call and
 * keeps no state, and Decompress reverses Compress.
 */
using System.IO.Compression;
using System.Security.Cryptography;

namespace LORVELOR.Guru.Framework.Base.Extensions
{
    public static class ByteExtensions
    {
        #region Methods
        /// <summary>
        /// The conversion runs synchronously, so the returned Task is already complete.
        /// </summary>
        public static Task<string> ConvertFileToBase64(this byte[] file)
        {
            string base64String = Convert.ToBase64String(file);
            return Task.FromResult(base64String);
        }

        public static async Task SaveToFileAsync(this byte[] data, string filePath)
        {
            await File.WriteAllBytesAsync(filePath, data);
        }

        public static string ToSha256Hash(this byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(data);
                // A SHA-256 digest is 32 bytes. BitConverter gives "AB-01-..." style text, and
                // removing the dashes and lowercasing yields a 64-character string such as
                // "ab01...".
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }
        /// <summary>
        /// Zips the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static byte[] Compress(this byte[] data)
        {
            using var output = new MemoryStream();
            // The gzip stream is disposed in its own block before ToArray so that it flushes its
            // final block and footer into output. Reading output any earlier would return
            // truncated data.
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            return output.ToArray();

        }

        public static byte[] Decompress(this byte[] data)
        {
            using var input = new MemoryStream(data);
            using var gzip = new GZipStream(input, CompressionMode.Decompress);
            using var output = new MemoryStream();
            byte[] buffer = new byte[4096];
            int bytesRead;
            while ((bytesRead = gzip.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }

            return output.ToArray();

        }
        #endregion
    }
}
