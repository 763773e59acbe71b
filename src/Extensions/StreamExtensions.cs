/*
 * Convenience extensions on Stream for copying to bytes, files, other streams or a new
 * MemoryStream, writing and reading text with UTF-8 as the default encoding, and rewinding. Each
 * one works from the stream's current position.
 */
using System;
using System.IO;
using System.Text;

namespace LORVELOR.Guru.Framework.Base.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] ToByteArray(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Copies only from the current position, so a stream already read to its end gives
                // an empty array.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static void WriteText(this Stream stream, string text, Encoding encoding = null)
        {
            encoding ??= Encoding.UTF8;
            byte[] bytes = encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static string ReadToEnd(this Stream stream, Encoding encoding = null)
        {
            encoding ??= Encoding.UTF8;
            // The reader is created without leaveOpen, so disposing it also disposes the given
            // stream.
            using (var reader = new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        public static void CopyToStream(this Stream source, Stream destination, int bufferSize = 4096)
        {
            byte[] buffer = new byte[bufferSize];
            int bytesRead;
            // Read returns 0 at the end of the stream, which ends the loop; each write uses
            // bytesRead because the last chunk may be shorter than the buffer.
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, bytesRead);
            }
        }

        public static void SaveAsFile(this Stream source, string filePath)
        {
            // FileMode.Create replaces an existing file at filePath.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                source.CopyTo(fileStream);
            }
        }

        public static void ResetPosition(this Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
        }

        public static MemoryStream AsMemoryStream(this Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            // Rewound so that the caller can read the copy from its start; the caller owns the
            // returned stream and should dispose it.
            memoryStream.ResetPosition();
            return memoryStream;
        }
    }
}
