/*
 * Reads the start of a file stored in a zip archive and parses its Windows Portable Executable
 * headers from that one in-memory buffer: the DOS header, the "PE\0\0" signature, the COFF file
 * header, the optional header with its data directories, the section table and, for files with a
 * CLR data directory, a runtime header. Each header class takes the buffer, its length and a start
 * offset, checks that its fixed size fits, and otherwise leaves its fields at default values.
 * Parsing starts at the DOS header's e_lfanew, and each later step begins where the previous one
 * ended. Nothing past the first 16384 bytes of the entry is examined.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// The public fields show how far parsing got: HeaderValidated on the DOS header, then
    /// PESignatureVerified, then pecoff_header, which stays null when the signature check fails.
    /// </summary>
    public class PEAnalyzer
    {
        public IMAGE_DOS_HEADER ImageDosHeader;
        public Boolean PESignatureVerified;
        public IMAGE_PECOFF_HEADER pecoff_header;

        List<byte[]> barr = new List<byte[]>();

        public PEAnalyzer(ZipFile zf, ZipEntry theEntry)
        {

            using (Stream zipstream = zf.GetInputStream(theEntry))
            {
                // Only a prefix of the entry is read: up to 16384 bytes, or the whole entry when
                // it is smaller (a 5000-byte entry gets a 5000-byte buffer). Headers that lie past
                // the buffer are treated as absent by the header classes.
                Int32 BufferLen = 16384;
                if (theEntry.Size < BufferLen)
                {
                    BufferLen = (int)theEntry.Size;
                }
                byte[] Buffer = new byte[BufferLen];
                barr.Add(Buffer);
                // Reads from the start of the decompressed stream; every later offset is a
                // position in this buffer.
                zipstream.Read(Buffer, 0, BufferLen);

                ImageDosHeader = new IMAGE_DOS_HEADER(Buffer, BufferLen, 0);
                // e_lfanew + 3 < BufferLen keeps all four signature bytes inside the buffer; with
                // 16384 bytes, an e_lfanew of 16380 passes and 16381 does not.
                if (ImageDosHeader.HeaderValidated &&
                    ImageDosHeader.e_lfanew >= 0 &&
                    ImageDosHeader.e_lfanew + 3 < BufferLen)
                {
                    if (Buffer[ImageDosHeader.e_lfanew] == 'P' &&
                        Buffer[ImageDosHeader.e_lfanew + 1] == 'E' &&
                        Buffer[ImageDosHeader.e_lfanew + 2] == 0 &&
                        Buffer[ImageDosHeader.e_lfanew + 3] == 0)
                    {
                        PESignatureVerified = true;
                        // The COFF header starts right after the four signature bytes, so an
                        // e_lfanew of 0x80 (128) puts it at offset 132.
                        pecoff_header = new IMAGE_PECOFF_HEADER(Buffer, BufferLen, ImageDosHeader.e_lfanew + 4);
                    }
                }
            }
        }






    }

    /// <summary>
    /// Parsed COFF file header plus the optional header, data directories, section table and, when
    /// found, the CLR runtime header. HasValidImage, HasOptionalHeader and HasPE32Plus record which
    /// parts were read.
    /// </summary>
    public class IMAGE_PECOFF_HEADER
    {

        public Boolean HasValidImage = false;
        public Boolean HasOptionalHeader = false;
        public ushort machine;
        public ushort NumberOfSections;
        public uint TimeDateStamp;
        public uint PointerToSymbolTable;
        public uint NumberOfSymbols;
        public ushort SizeOfOptionalHeader;
        public ushort Characteristics;
        public Boolean HasPE32Plus = false;
        public UInt16 OH_S_PE32Magic;
        public byte OH_S_MajorLinkerVersion;
        public byte OH_S_MinorLinkerVersion;
        public UInt32 OH_S_SizeOfCode;
        public UInt32 OH_S_SizeOfInitializedData;
        public UInt32 OH_S_SizeOfUnintializedData;
        public UInt32 OH_S_AddressOfEntryPoint;
        public UInt32 OH_S_BaseOfCode;
        public UInt32 OH_Sn_BaseOfData;
        public IMAGE_COFF_Wplus OH_Wplus;
        public IMAGE_COFF_OH_Wnotplus OH_Wnotplus;

        public List<IMAGE_DATA_DIRECTORY> datadirs = new List<IMAGE_DATA_DIRECTORY>();
        public List<IMAGE_SECTION_HEADER> SectionHeaders = new List<IMAGE_SECTION_HEADER>();

        public IMAGE_COR20HEADER Cor20 = null;


        public IMAGE_PECOFF_HEADER(byte[] buffer, Int32 LengthOfBuffer, Int32 startOffset)
        {
            // The COFF header is 20 bytes (2+2+4+4+4+2+2); if it does not fit, every field stays
            // zero and both lists stay empty.
            if (startOffset + 20 < LengthOfBuffer)
            {
                IMAGE_SECTION_HEADER SectionHeader = null;
                int offset = startOffset;
                machine = BitConverter.ToUInt16(buffer, offset); offset += 2;
                NumberOfSections = BitConverter.ToUInt16(buffer, offset); offset += 2;
                TimeDateStamp = BitConverter.ToUInt32(buffer, offset); offset += 4;
                PointerToSymbolTable = BitConverter.ToUInt32(buffer, offset); offset += 4;
                NumberOfSymbols = BitConverter.ToUInt32(buffer, offset); offset += 4;
                SizeOfOptionalHeader = BitConverter.ToUInt16(buffer, offset); offset += 2;
                Characteristics = BitConverter.ToUInt16(buffer, offset); offset += 2;
                // Bit 0x0002 of Characteristics is the executable-image flag; when it is clear,
                // neither the optional header nor the sections are read.
                if ((Characteristics & 0x0002) != 0)
                {
                    HasValidImage = true;
                    if (SizeOfOptionalHeader > 0)
                    {
                        HasOptionalHeader = true;
                        // The optional header is parsed only if its declared size fits in the
                        // buffer; otherwise HasOptionalHeader is true but its fields stay zero.
                        if (startOffset + 20 + SizeOfOptionalHeader < LengthOfBuffer)
                        {
                            OH_S_PE32Magic = BitConverter.ToUInt16(buffer, offset); offset += 2;
                            // 0x20B marks a PE32+ image, which has no BaseOfData field; that is
                            // why the field is read only in the other branch.
                            if (OH_S_PE32Magic == 0x20B) { HasPE32Plus = true; }
                            OH_S_MajorLinkerVersion = buffer[offset++];
                            OH_S_MinorLinkerVersion = buffer[offset++];
                            OH_S_SizeOfCode = BitConverter.ToUInt32(buffer, offset); offset += 4;
                            OH_S_SizeOfInitializedData = BitConverter.ToUInt32(buffer, offset); offset += 4;
                            OH_S_SizeOfUnintializedData = BitConverter.ToUInt32(buffer, offset); offset += 4;
                            OH_S_AddressOfEntryPoint = BitConverter.ToUInt32(buffer, offset); offset += 4;
                            OH_S_BaseOfCode = BitConverter.ToUInt32(buffer, offset); offset += 4;
                            uint numbers = 0;
                            // A different class parses the rest of the optional header for each
                            // format; each reports nextOffset, where the data directories begin,
                            // and NumberOfRvaAndSizes, how many 8-byte entries to read.
                            if (!HasPE32Plus)
                            {
                                OH_Sn_BaseOfData = BitConverter.ToUInt32(buffer, offset); offset += 4;
                                OH_Wnotplus = new IMAGE_COFF_OH_Wnotplus(buffer, LengthOfBuffer, offset);
                                offset = OH_Wnotplus.nextOffset;
                                numbers = OH_Wnotplus.NumberOfRvaAndSizes;
                            }
                            else
                            {
                                OH_Wplus = new IMAGE_COFF_Wplus(buffer, LengthOfBuffer, offset);
                                offset = OH_Wplus.nextOffset;
                                numbers = OH_Wplus.NumberOfRvaAndSizes;
                            }
                            // Directories are consecutive 8-byte entries, so 16 entries take 128
                            // bytes and leave offset at the first section header.
                            for (uint i = 0; i < numbers; i++)
                            {
                                datadirs.Add(new IMAGE_DATA_DIRECTORY(buffer, LengthOfBuffer, offset));
                                offset += 8;
                            }



                        }
                    }
                    // Section headers are read as consecutive 40-byte records from the current
                    // offset; a record that does not fit keeps zeroed fields and an all-zero Name.
                    for (int i = 0; i < NumberOfSections; i++)
                    {
                        SectionHeader = new IMAGE_SECTION_HEADER(buffer, LengthOfBuffer, offset);
                        SectionHeaders.Add(SectionHeader);
                        offset += 40;
                    }



                    // Only the first section named exactly ".text" followed by a zero byte is
                    // examined; the loop ends there whether or not a runtime header is built.
                    foreach(IMAGE_SECTION_HEADER isec in SectionHeaders)
                    {
                        if (isec.Name[0] == (byte)'.'
                            && isec.Name[1] == (byte)'t'
                            && isec.Name[2] == (byte)'e'
                            && isec.Name[3] == (byte)'x'
                            && isec.Name[4] == (byte)'t'
                            && isec.Name[5] == (byte)'\0')
                        {
                            // this is the text section (the default typically); we only deal with the text section for .net

                            if (this.datadirs.Count <= 14 || this.datadirs[14].Size == 0)
                            {
                                // not a clr assembly; abort
                                break;
                            }

                            // Data directory 14 is the CLR runtime header entry of the PE format.
                            // The header is read at this section's raw-data offset within the
                            // buffer; if that offset plus 80 is not below the buffer length,
                            // Cor20's fields stay zero.
                            Cor20 = new IMAGE_COR20HEADER(buffer, LengthOfBuffer, (Int32)isec.PointerToRawData);
                            break;
                        }
                    }
                }


            }
        }
    }

    /// <summary>
    /// Holds values read at a given buffer offset: an 8-byte prefix kept in clrloaderstub, then the
    /// header size, runtime version, metadata location and size, flags, token and further 32-bit
    /// words.
    /// </summary>
    public class IMAGE_COR20HEADER
    {
        /// <summary>
        /// Header versioning
        /// </summary>
        public uint clrHeaderSize;
        public ushort ClrMajorVersion;
        public ushort ClrMinorVersion;
        /// <summary>
        /// Symbol table and startup information  
        /// </summary>
        public uint RVAMetadata;
        public uint SizeMetadata;
        public uint Flags;

        public byte[] clrloaderstub = new byte[8];
        public byte[] Unknown = new byte[40];

        public uint Token;
        public uint Reserved1;
        public uint Reserved2;
        public uint RVAstrongsighash;

        public IMAGE_COR20HEADER(byte[] buffer, Int32 LengthOfBuffer, Int32 startOffset)
        {
            // Needs more than 80 bytes from startOffset to the buffer's end; otherwise every field
            // stays zero and both byte arrays stay zero-filled.
            if (startOffset + 80 < LengthOfBuffer)
            {
                int offset = startOffset;

                for (int k = 0; k < 8; k++)
                {
                    clrloaderstub[k] = buffer[startOffset + k];
                }

                // After the 8-byte prefix the fields follow one another, so clrHeaderSize is at
                // startOffset+8, RVAMetadata at +16, Flags at +24 and RVAstrongsighash at +40.
                offset += 8; // skip over the binary loader stub


                clrHeaderSize = BitConverter.ToUInt32(buffer, offset); offset += 4;
                ClrMajorVersion = BitConverter.ToUInt16(buffer, offset); offset += 2;
                ClrMinorVersion = BitConverter.ToUInt16(buffer, offset); offset += 2;
                RVAMetadata = BitConverter.ToUInt32(buffer, offset); offset += 4;
                SizeMetadata = BitConverter.ToUInt32(buffer, offset); offset += 4;
                Flags = BitConverter.ToUInt32(buffer, offset); offset += 4;
                Token = BitConverter.ToUInt32(buffer, offset); offset += 4;
                Reserved1 = BitConverter.ToUInt32(buffer, offset); offset += 4;
                Reserved2 = BitConverter.ToUInt32(buffer, offset); offset += 4;
                RVAstrongsighash = BitConverter.ToUInt32(buffer, offset); offset += 4;

                for (int i = 0; i < 40; i++)
                {
                    Unknown[i] = buffer[startOffset + i];
                }

                offset += 40;


            }



        }
    }

    /// <summary>
    /// One 40-byte section table record: 8 name bytes, six 32-bit values, two 16-bit counts and a
    /// 32-bit flags word (8+24+4+4 = 40).
    /// </summary>
    public class IMAGE_SECTION_HEADER
    {
        /// <summary>
        /// Raw name bytes, not decoded text; a name that uses all 8 bytes has no terminating zero.
        /// </summary>
        public byte[] Name = new byte[8];
        public UInt32 VirtualSize;
        public UInt32 Virtualaddress;
        public UInt32 SizeOfRawData;
        public UInt32 PointerToRawData;
        public UInt32 PointerToRelocations;
        public UInt32 PointerToLineNumbers;
        public UInt16 NumberOfRelocations;
        public UInt16 NumberOfLineNumbers;
        public UInt32 Characteristics;

        public IMAGE_SECTION_HEADER(byte[] buffer, Int32 LengthOfBuffer, Int32 startOffset)
        {
            // The strict comparison means a record that ends exactly at the buffer's end is left
            // zeroed.
            if (startOffset + 40 < LengthOfBuffer)
            {

                int offset = startOffset;
                for (int i = 0; i < 8; i++)
                {
                    Name[i] = buffer[startOffset + i];
                }

                offset += 8;
                VirtualSize = BitConverter.ToUInt32(buffer, offset); offset += 4;
                Virtualaddress = BitConverter.ToUInt32(buffer, offset); offset += 4;
                SizeOfRawData = BitConverter.ToUInt32(buffer, offset); offset += 4;
                PointerToRawData = BitConverter.ToUInt32(buffer, offset); offset += 4;
                PointerToRelocations = BitConverter.ToUInt32(buffer, offset); offset += 4;
                PointerToLineNumbers = BitConverter.ToUInt32(buffer, offset); offset += 4;
                NumberOfRelocations = BitConverter.ToUInt16(buffer, offset); offset += 2;
                NumberOfLineNumbers = BitConverter.ToUInt16(buffer, offset); offset += 2;
                Characteristics = BitConverter.ToUInt32(buffer, offset); offset += 4;


            }
        }
    }


    /// <summary>
    /// Address and size of one optional-header data directory; both stay zero when the 8 bytes do
    /// not fit strictly inside the buffer.
    /// </summary>
    public class IMAGE_DATA_DIRECTORY
    {
        public UInt32 VirtualAddress;
        public UInt32 Size;

        public IMAGE_DATA_DIRECTORY(byte[] buffer, Int32 LengthOfBuffer, Int32 startOffset)
        {
            if (startOffset + 8 < LengthOfBuffer)
            {
                int offset = startOffset;
                VirtualAddress = BitConverter.ToUInt32(buffer, (int)offset); offset += 4;
                Size = BitConverter.ToUInt32(buffer, (int)offset); offset += 4;
            }
        }
    }

    /// <summary>
    /// The 64-byte DOS header. HeaderValidated is set only when the bytes at startOffset are "MZ",
    /// and e_lfanew gives the file offset of the PE signature.
    /// </summary>
    public class IMAGE_DOS_HEADER
    {
        public byte[] e_magic_byte = new byte[2];
        public UInt16 e_cblp;
        public UInt16 e_cp;
        public UInt16 e_crlc;
        public UInt16 e_cparhdr;
        public UInt16 e_minalloc;
        public UInt16 e_maxalloc;
        public UInt16 e_ss;
        public UInt16 e_sp;
        public UInt16 e_csum;
        public UInt16 e_ip;
        public UInt16 e_cs;
        public UInt16 e_lfarlc;
        public UInt16 e_ovno;
        public UInt16[] e_res1 = new UInt16[4];
        public UInt16 e_oemid;
        public UInt16 e_oeminfo;
        public UInt16[] e_res2 = new UInt16[10];
        public Int32 e_lfanew;

        public Boolean HeaderValidated = false;

        public IMAGE_DOS_HEADER(byte[] buffer, Int32 LengthOfBuffer, Int32 startOffset)
        {

            // Needs more than 64 bytes of buffer after startOffset, so a file of exactly 64 bytes
            // never validates and parsing stops there.
            if (startOffset + 64 < LengthOfBuffer)
            {
                int offset = startOffset;
                e_magic_byte[0] = buffer[offset++];
                e_magic_byte[1] = buffer[offset++];
                if (e_magic_byte[0] == (byte)'M' && e_magic_byte[1] == (byte)'Z') { HeaderValidated = true; }
                e_cblp = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_cp = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_crlc = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_cparhdr = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_minalloc = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_maxalloc = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_ss = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_sp = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_csum = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_ip = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_cs = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_lfarlc = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_ovno = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_res1[0] = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_res1[1] = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_res1[2] = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_res1[3] = BitConverter.ToUInt16(buffer, offset); offset += 2;


                e_oemid = BitConverter.ToUInt16(buffer, offset); offset += 2;
                e_oeminfo = BitConverter.ToUInt16(buffer, offset); offset += 2;
                for (int x = 0; x < 10; x++)
                {
                    e_res2[x] = BitConverter.ToUInt16(buffer, offset); offset += 2;
                }
                // The fields before this take 60 bytes (the 2-byte magic, thirteen 16-bit fields,
                // then sixteen 16-bit reserved and OEM words), so e_lfanew is the signed 32-bit
                // value at offset 60.
                e_lfanew = BitConverter.ToInt32(buffer, offset); offset += 4;
            }
        }
    }

}
