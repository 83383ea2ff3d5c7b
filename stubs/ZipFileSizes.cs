// Stand-in for ZipFile.Get_OverallFileSize() and ZipFile.Get_CentralDirSize(), which SharpZipLib
// 1.3.2's ZipFile does not have. Two extension methods: the archive file's size, and the central
// directory's size as the end-of-central-directory record (or its Zip64 record) gives it.
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace AppV_Manage
{
    public static class ZipFileSizes
    {
        /// <summary>Size in bytes of the file the archive was opened from.</summary>
        public static long Get_OverallFileSize(this ZipFile zip)
        {
            return new FileInfo(zip.Name).Length;
        }

        /// <summary>
        /// Size in bytes of the central directory, read from the end-of-central-directory record
        /// (from the Zip64 record when the 32-bit field holds 0xFFFFFFFF).
        /// </summary>
        public static long Get_CentralDirSize(this ZipFile zip)
        {
            using (var stream = new FileStream(zip.Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(stream))
            {
                // The record is 22 bytes plus a comment of at most 65535 bytes, at the file's end.
                long eocd = -1;
                long lowest = System.Math.Max(0, stream.Length - 22 - 0xFFFF);
                for (long pos = stream.Length - 22; pos >= lowest && eocd < 0; pos--)
                {
                    stream.Position = pos;
                    if (reader.ReadInt32() == ZipConstants.EndOfCentralDirectorySignature)
                        eocd = pos;
                }
                if (eocd < 0)
                    throw new ZipException("End of central directory record not found");

                stream.Position = eocd + 12;
                uint size = reader.ReadUInt32();
                if (size != 0xFFFFFFFF || eocd < 20)
                    return size;

                // Zip64: the locator just before the record points to the Zip64 record, whose
                // central directory size is at offset 40.
                stream.Position = eocd - 20;
                if (reader.ReadInt32() != ZipConstants.Zip64CentralDirLocatorSignature)
                    return size;
                stream.Position = eocd - 20 + 8;
                stream.Position = reader.ReadInt64();
                if (reader.ReadInt32() != ZipConstants.Zip64CentralFileHeaderSignature)
                    throw new ZipException("Zip64 end of central directory record not found");
                stream.Position += 36;
                return reader.ReadInt64();
            }
        }
    }
}
