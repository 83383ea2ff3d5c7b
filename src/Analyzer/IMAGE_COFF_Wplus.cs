/*
 * Reads the same Windows-specific optional-header fields as IMAGE_COFF_OH_Wnotplus, but in the
 * layout whose image base and four stack and heap sizes are 64 bits wide. The constructor moves a
 * cursor through the fields in file order using BitConverter in the host's byte order. It leaves
 * the end position in nextOffset for the caller's next read.
 */
namespace AppV_Manage.Analyzer
{
    public class IMAGE_COFF_Wplus
    {
        public ulong Imagebase;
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
        public ulong SizeOfStackReserve;
        public ulong SizeofStackCommit;
        public ulong SizeOfHeapReserve;
        public ulong SizeOfHeapCommit;
        public uint LoaderFlags;
        public uint NumberOfRvaAndSizes;
        /// <summary>
        /// Position after NumberOfRvaAndSizes, where the data directory table follows in the
        /// standard layout. It remains 0 if the constructor's guard rejects the buffer.
        /// </summary>
        public int nextOffset;

        /// <summary>
        /// startOffset must point at Imagebase. The guard uses LengthOfBuffer, while each
        /// BitConverter call checks against buffer.Length and throws when a field would run past
        /// the array.
        /// </summary>
        public IMAGE_COFF_Wplus(byte[] buffer, int LengthOfBuffer, int startOffset)
        {
            // If this test fails, no field is set and all stay 0. Example: with LengthOfBuffer
            // 200, startOffset 115 passes (199 < 200) and 116 is rejected.
            if ((startOffset + 84) < LengthOfBuffer)
            {
                int seeker = startOffset;

                // The image base is 8 bytes here rather than 4, which places every later field 4
                // bytes further along than in IMAGE_COFF_OH_Wnotplus.
                this.Imagebase = System.BitConverter.ToUInt64(buffer, seeker);
                seeker += 8;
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
                // These four sizes are 8 bytes each. Together with the wider image base they make
                // the fields 88 bytes long, so startOffset 24 gives nextOffset 112.
                this.SizeOfStackReserve = System.BitConverter.ToUInt64(buffer, seeker);
                seeker += 8;
                this.SizeofStackCommit = System.BitConverter.ToUInt64(buffer, seeker);
                seeker += 8;
                this.SizeOfHeapReserve = System.BitConverter.ToUInt64(buffer, seeker);
                seeker += 8;
                this.SizeOfHeapCommit = System.BitConverter.ToUInt64(buffer, seeker);
                seeker += 8;
                this.LoaderFlags = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                this.NumberOfRvaAndSizes = System.BitConverter.ToUInt32(buffer, seeker);
                seeker += 4;
                nextOffset = seeker;
            }
        }
    }
}
