/*
 * Reads ZIP archives into named byte arrays and builds ZIP archives from them, all in memory.
 * GetFiles returns each non-empty entry under its full path. The two create methods write one
 * entry per supplied name and return the finished archive bytes.
 */
using System.Collections.Concurrent;
using System.IO.Compression;

namespace LORVELOR.Guru.Framework.Base.Helpers;

public class ZipHelper
{
    public static async Task<List<Tuple<string, byte[]>>> GetFiles(byte[] zipBytes)
    {
        var result = new List<Tuple<string, byte[]>>();

        await using var inputStream = new MemoryStream(zipBytes);
        using var zipArchive = new ZipArchive(inputStream, ZipArchiveMode.Read);
        var entries = zipArchive.Entries
            .Where(x => !(x.FullName.Contains("/.") || x.FullName.Contains("__MACOSX") ||
                          x.FullName.Contains("DS_Store")));
        foreach (var archiveEntry in entries)
        {
            var docStream = new MemoryStream();
            await using var entryStream = archiveEntry.Open();
            await entryStream.CopyToAsync(docStream);

            // Zero-length entries, including folder entries, are dropped.
            if (docStream.ToArray().Length != 0)
            {
                result.Add(new Tuple<string, byte[]>(archiveEntry.FullName, docStream.ToArray()));
            }
        }

        return result;
    }

    public static async Task<byte[]> CreateZipFile(Dictionary<string, byte[]> files)
    {
        await using var ms = new MemoryStream();

        // leaveOpen is true so the stream outlives the archive. The archive must be disposed
        // before reading the stream, because its central directory is written only on dispose.
        using var zip = new ZipArchive(ms, ZipArchiveMode.Create, true);
        foreach (var (key, value) in files)
        {
            var zipFile = zip.CreateEntry(key, CompressionLevel.Optimal);
            await using var zipEntryStream = zipFile.Open();
            await new MemoryStream(value).CopyToAsync(zipEntryStream);
        }

        zip.Dispose();
        ms.Position = 0;

        return ms.ToArray();
    }

    public static async Task<byte[]> CreateZipFileTuple(ConcurrentBag<Tuple<string, byte[]>> files)
    {
        await using var ms = new MemoryStream();

        using var zip = new ZipArchive(ms, ZipArchiveMode.Create, true);
        // ConcurrentBag does not guarantee enumeration order, so the entry order can differ from
        // insertion order. Entries here use the default compression level.
        foreach (var (key, value) in files)
        {
            var zipFile = zip.CreateEntry(key);
            await using var zipEntryStream = zipFile.Open();
            await new MemoryStream(value).CopyToAsync(zipEntryStream);
        }

        zip.Dispose();
        ms.Position = 0;

        return ms.ToArray();
    }
}
