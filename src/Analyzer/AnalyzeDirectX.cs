using ICSharpCode.SharpZipLib.Zip;

using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;



namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Detects bundled DirectX components by scanning zip entry names only, without unpacking the
    /// package.
    /// </summary>
    public class AnalyzeDirectX
    {

        public bool HasDirectX = false;
        public bool HasDotNetVersions = false;


        // ROOT/VFS/WINDOWS/ASSEMBLY/DotNet/DirectX.Capture.dll
        public List<string> versions = new List<string>();  // keep a list of all the versions of dlls found, just for debugging

        /// <summary>
        /// Any failure opening or reading the archive is swallowed, so a broken package reports no
        /// DirectX and no issue.
        /// </summary>
        public AnalyzeDirectX(PkgItem p, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            // I decided to just open the zipfile, rather than create the PkgFileContents tree as the cost of that creation is much more than we need

            try
            {
                
                using (ZipFile zf = new ZipFile(p.FilePathName))
                {
                    foreach (ZipEntry zite in zf)
                    {
                        if (zite.IsFile)
                        {
                            // Names are upper-cased before matching, so casing in the archive does
                            // not matter.
                            if (zite.Name.ToUpper().Contains(".DIRECTX."))
                            {
                                //if it meets this simple criteria....
                                if (zite.Name.ToUpper().Contains("VFS/WINDOWS/ASSEMBLY/GAC") && zite.Name.ToUpper().EndsWith(".DLL"))
                                {
                                    //meets the criteria
                                    HasDirectX = true;
                                    //we need to peep inside the Zip, only reading in a certain amount to get the version
                                    string fv = GetFileVersion(zf, zite);
                                    // Keeps versions unique; a null version from an unreadable
                                    // header can still be added once.
                                    bool found = false;
                                    foreach (string mys in versions)
                                    {
                                        if (mys.Equals(fv))
                                            found = true;
                                    }
                                    if (!found)
                                        versions.Add(fv);
                                }
                            }
                            else if (zite.Name.ToUpper().Contains("-DIRECTX-") && zite.Name.ToUpper().Contains("VFS/WINDOWS/WINSXS") && zite.Name.ToUpper().EndsWith(".MANIFEST"))
                            {
                                // A WinSxS DirectX manifest sets both flags without reading any
                                // version.
                                HasDirectX = true;
                                HasDotNetVersions = true;
                            }
                        }
                    }
                }
                
            }
            catch { }

            // Issue 43 is raised once, whichever of the two paths found DirectX.
            if (HasDirectX)
                IssueTrack.AddIssue(43);
        }

        /// <summary>
        /// Reads at most the first 8 KB of the entry and returns "major.minor" from the PE optional
        /// header, or null when no PE signature is found.
        /// </summary>
        private string GetFileVersion(ZipFile zf, ZipEntry theEntry)
        {
            using(Stream reader = zf.GetInputStream(theEntry))
            {
                //we'll read in 8192 bytes, hopefully we'll have all the data we want in that 8k
                ushort read_amount = 0x2000;
                // Entries under 8 KB are read at their own size; Size always fits in a ushort here
                // because it is below 0x2000.
                if(theEntry.Size < read_amount)
                    read_amount = (ushort)theEntry.Size;
                byte[] buffer = new byte[read_amount];
                reader.Read(buffer, 0, read_amount);
                //find the "PE\0\0" signature via the NT headers pointer
                Int32 pe_spot = BitConverter.ToInt32(buffer, 0x3c);
                // The PE signature must be at the offset stored at 0x3c. Example: 0x80 there means
                // "PE\0\0" is at 0x80..0x83.
                if (buffer[pe_spot] == 'P' && buffer[pe_spot + 1] == 'E' && buffer[pe_spot + 2] == 0 && buffer[pe_spot + 3] == 0)
                {
                    // Skips when SizeOfOptionalHeader, 16 bytes into the COFF header, is zero.
                    if (BitConverter.ToUInt16(buffer, pe_spot + 4 + 16) > 0)
                    {
                        // loc points past the signature (4), the COFF header (18) and the optional
                        // header magic (2). Example: pe_spot 0x80 gives loc 0x98.
                        int loc = pe_spot + 4 + 18 + 2;
                        // With that base, +44 and +46 land on the image version fields at optional
                        // header offsets 44 and 46.
                        ushort FileVersionMajor = BitConverter.ToUInt16(buffer, loc + 44);
                        ushort FileVersionMinor = BitConverter.ToUInt16(buffer, loc + 46);
                        string retval = FileVersionMajor.ToString() + "." + FileVersionMinor.ToString();
                        return retval;
                    }
                }

            }


            return null;
        }
    }
}
