/*
 * Extension helpers that read a reader or isolated-storage stream to its end into one byte array,
 * and write a byte array to an isolated-storage stream or named file.
 */
using System.IO.IsolatedStorage;

namespace Cards.Authentication.Client;

public static class BinaryReaderHelperEX
{
    public static byte[] ReadAllBytes(this BinaryReader reader)
    {
        using (var ms = new MemoryStream())
        {
            var buffer = new byte[4096];

            int len;
            // Read returns 0 only at end of stream, so a 10000-byte source takes three passes of
            // 4096, 4096 and 1808 bytes.
            while ((len = reader.Read(buffer)) != 0)
            {
                ms.Write(buffer, 0, len);
            }

            return ms.ToArray();
        }
    }

    public static byte[]? ReadAllBytes(this IsolatedStorageFileStream stream)
    {
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }

    public static void WriteAllBytes(this IsolatedStorageFileStream stream, byte[] bytes)
    {
        // Disposing the writer also closes the stream, and Write(byte[]) writes the raw bytes with
        // no length prefix.
        using (var ms = new BinaryWriter(stream))
        {
            ms.Write(bytes);
        }
    }

    /// <summary>
    /// Create truncates an existing file, so writing fewer bytes than it held leaves no old tail
    /// in place.
    /// </summary>
    public static void WriteAllBytes(this IsolatedStorageFile store, string fileName, byte[] bytes)
    {
        using (var stream = store.OpenFile(fileName, FileMode.Create, FileAccess.Write))
        {
            stream.WriteAllBytes(bytes);
        }
    }
}
