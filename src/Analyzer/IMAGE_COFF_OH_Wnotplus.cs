/*
 * Reads the Windows-specific fields of a PE optional header from a byte buffer at a given offset,
 * in the layout whose image base and stack and heap sizes are 32 bits wide. All the work happens
 * in the constructor. It moves a cursor through the fields in file order using BitConverter, which
 * reads in the host's byte order. It then stores the cursor's end position in nextOffset so the
 * caller can continue parsing from there. IMAGE_COFF_Wplus reads the same fields with 64-bit
 * widths.
 */
namespace AppV_Manage.Analyzer
{
    public class IMAGE_COFF_OH_Wnotplus
    {
        public uint Imagebase;
        public uint SectionAlignment;
        public uint FileAlignment;
        public ushort MajorOperatingSystemVersion;
        public ushort MinorOperatingSystemVersion;
        public ushort MajorImageVersion;
        public ushort MinorImageVersion;
        public ushort MajorSubsystemVersion;
        public ushort MinorSubsystemVersion;
        public uint Win32VersionValue;
        public uint SizeOfImage;
        public uint SizeOfHeaders;
        public uint Checksum;
        public ushort Subsystem;
        public ushort DllCharacteristics;
        public uint SizeOfStackReserve;
        public uint SizeofStackCommit;
        public uint SizeOfHeapReserve;
        public uint SizeOfHeapCommit;
        public uint LoaderFlags;
        public uint NumberOfRvaAndSizes;
        /// <summary>
        /// Offset just past NumberOfRvaAndSizes, where the PE data directory table starts in the
        /// standard layout. It stays 0 when the constructor's guard rejects the buffer.
        /// </summary>
        public int nextOffset;

        /// <summary>
        /// startOffset must point at Imagebase, not at the start of the optional header.
        /// LengthOfBuffer is used only by the guard. Each BitConverter call checks against
        /// buffer.Length and throws if a field would run past the array.
        /// </summary>
        public IMAGE_COFF_OH_Wnotplus(byte[] buffer, int LengthOfBuffer, int startOffset)
        {
            // When this test fails, nothing is read and every field keeps its default of 0.
            // Example: with LengthOfBuffer 100, startOffset 35 passes (99 < 100) and 36 or more is
            // rejected.
            if ((startOffset + 64) < LengthOfBuffer)
            {
                int seeker = startOffset;

                this.Imagebase = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.SectionAlignment = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.FileAlignment = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.MajorOperatingSystemVersion = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.MinorOperatingSystemVersion = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.MajorImageVersion = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.MinorImageVersion = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.MajorSubsystemVersion = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.MinorSubsystemVersion = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.Win32VersionValue = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.SizeOfImage = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.SizeOfHeaders = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.Checksum = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.Subsystem = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.DllCharacteristics = System.BitConverter.ToUInt16(buffer, seeker);
                seeker += 2;
                this.SizeOfStackReserve = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.SizeofStackCommit = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.SizeOfHeapReserve = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.SizeOfHeapCommit = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.LoaderFlags = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.NumberOfRvaAndSizes = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                // The fields read above take 68 bytes, so startOffset 24 yields nextOffset 92.
                nextOffset = seeker;
            }
        }
    }
}
