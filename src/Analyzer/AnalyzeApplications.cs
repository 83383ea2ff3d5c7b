/*
 * Opens the package as a zip archive and classifies its executables. Each manifest application
 * becomes an AnalyzedApplication, and when its target lies inside the package, the archive entry
 * matching the converted target path is read for PE bitness and subsystem and for the run level
 * and uiAccess of an embedded manifest. A second pass over all entries records each .EXE that
 * matches no application target as a non-application, with the same two reads, and each .DLL with
 * PE data only. GetManifest finds the embedded XML by byte search, FindXmlStart first and then
 * FindXmlEnd from that start.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeApplications
    {
        /// <summary>
        /// One entry per manifest application, in manifest order, whether or not its target is
        /// inside the package.
        /// </summary>
        public List<AnalyzedApplication> applist = new List<AnalyzedApplication>(); 
        /// <summary>
        /// .EXE entries whose names match no application's converted target path.
        /// </summary>
        public List<AnalyzedNonApplication> nonapplist = new List<AnalyzedNonApplication>();
        /// <summary>
        /// Every .DLL entry in the archive, with PE bitness and subsystem but no manifest data.
        /// </summary>
        public List<AnalyzedDll> dlllist = new List<AnalyzedDll>();

        /// <summary>
        /// The archive is opened from the package file path. Any exception, such as an unreadable
        /// file or a missing manifest object, is swallowed, so callers get whatever entries were
        /// added before the failure rather than an error.
        /// </summary>
        public AnalyzeApplications(PkgItem p)
        {
            try
            {
                using (ZipFile zf = new ZipFile((p.FilePathName)))
                {
                    foreach (AppV_Manage.AppVManifest.Application app in p.PkgAppxManifest.manifest.Applications)
                    {
                        AnalyzedApplication aa = new AnalyzedApplication(app);
                        // Only in-package targets are looked up in the archive; other applications
                        // are still added, but without PE or manifest data from this method.
                        if (app.targetinpackage)
                        {
                            string targetpath = AnalStatics.Convert_FilepathToArchiveRef(app.target);
                            // The scan has no break, so if two entries match the target
                            // case-insensitively, the last one's data overwrites the first.
                            foreach (ZipEntry theEntry in zf)
                            {
                                if (theEntry.IsFile)
                                {
                                    if (theEntry.Name.ToUpper().Equals(targetpath.ToUpper()))
                                    {
                                        aa.bitwin = GetPEInfo(zf, theEntry);
                                        aa.AnalyzedExeManifest = GetManifest(zf, theEntry);
                                    }
                                }
                            }
                        }
                        this.applist.Add(aa);
                    }
                    // The second pass re-enumerates the whole archive from the start and is
                    // independent of the first pass's matches.
                    foreach (ZipEntry theEntry in zf)
                    {
                        if (theEntry.IsFile)
                        {
                            if (theEntry.Name.ToUpper().EndsWith(".EXE"))
                            {
                                bool IsApp = false;
                                foreach (AnalyzedApplication aa in this.applist)
                                {
                                    // The converter already returns upper case, so only the entry
                                    // name needs upper-casing here. Every application is compared,
                                    // including those whose target is outside the package.
                                    if (theEntry.Name.ToUpper().Equals(AnalStatics.Convert_FilepathToArchiveRef(aa.app.target)))
                                    {
                                        IsApp = true;
                                        break;
                                    }
                                }
                                if (!IsApp)
                                {
                                    AnalyzedNonApplication naa = new AnalyzedNonApplication(theEntry.Name);
                                    naa.bitwin = GetPEInfo(zf, theEntry);
                                    naa.AnalyzedExeManifest = GetManifest(zf, theEntry);
                                    this.nonapplist.Add(naa);
                                }
                            }
                            else if (theEntry.Name.ToUpper().EndsWith(".DLL"))
                            {
                                AnalyzedDll ad = new AnalyzedDll(theEntry.Name);
                                ad.bitwin = GetPEInfo(zf, theEntry);
                                this.dlllist.Add(ad);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Uses PEAnalyzer to map the machine field, plus the COR20 flags for .NET images, to a
        /// bitness, and the optional header's subsystem to Native, Gui or Console. Fields the
        /// switches do not reach keep the values a new BitWin starts with.
        /// </summary>
        private BitWin GetPEInfo(ZipFile zf, ZipEntry theEntry)
        {
            BitWin exebits = new BitWin();
            // Any exception from PEAnalyzer or the header reads is swallowed, and the returned
            // BitWin keeps whatever fields were set before it.
            try
            {
                uint issues = 0;
                PEAnalyzer pea = new PEAnalyzer(zf, theEntry);
                if (pea.ImageDosHeader.HeaderValidated)
                {

                    if (pea.PESignatureVerified)
                    {
                        switch (pea.pecoff_header.machine)
                        {
                            // For a 32-bit machine type, a .NET image is judged by its COR20
                            // flags. 0x2 is tested first, so flags 0x3 map to x86; 0x1 alone maps
                            // to AnyCPU.
                            case 0x14c: //x86
                                if (pea.pecoff_header.Cor20 != null) //Dotnet assembly
                                {
                                    if ((pea.pecoff_header.Cor20.Flags & 0x2u) != 0) //x86
                                        exebits.exebittype = ExeBitType.x86;
                                    else if ((pea.pecoff_header.Cor20.Flags & 0x1u) != 0) //AnyCPU
                                        exebits.exebittype = ExeBitType.AnyCPU;
                                    else
                                    {
                                        // With neither flag set, the entry path decides: a .NI.DLL
                                        // or .NI.EXE under ASSEMBLY/NATIVEIMAGES_V... becomes x86
                                        // if the path contains "_32/", otherwise x64 if it
                                        // contains "_64/". Because "_32/" is tested first, a path
                                        // containing both gives x86, and anything else stays
                                        // Unknown.
                                        exebits.exebittype = ExeBitType.Unknown;
                                        string tname = theEntry.Name.ToUpper();
                                        if ((tname.EndsWith(".NI.DLL") || (tname.EndsWith(".NI.EXE"))) && (tname.Contains("ASSEMBLY/NATIVEIMAGES_V")))
                                        {
                                            if (tname.Contains("_32/"))
                                                exebits.exebittype = ExeBitType.x86;
                                            else if (tname.Contains("_64/"))
                                                exebits.exebittype = ExeBitType.x64;
                                        }
                                    }
                                }
                                else //non dotnet native
                                    exebits.exebittype = ExeBitType.x86;
                                break;
                            // On a 64-bit machine type a .NET image still maps to x86 or AnyCPU by
                            // the same flag order; only a flag value with neither bit set, or a
                            // native image, gives x64.
                            case 0x8664: //x64
                                if (pea.pecoff_header.Cor20 != null) //Dotnet assembly
                                {
                                    if ((pea.pecoff_header.Cor20.Flags & 0x2u) != 0) //x86
                                        exebits.exebittype = ExeBitType.x86;
                                    else if ((pea.pecoff_header.Cor20.Flags & 0x1u) != 0) //AnyCPU
                                        exebits.exebittype = ExeBitType.AnyCPU;
                                    else
                                        exebits.exebittype = ExeBitType.x64;
                                }
                                else //non dotnet native
                                    exebits.exebittype = ExeBitType.x64;
                                break;
                            // This machine value is also reported as x64.
                            case 0x200: // ia64
                                exebits.exebittype = ExeBitType.x64;
                                break;
                            // Other machine values leave exebittype as BitWin initialised it.
                            default:
                                issues = 4;
                                break;
                        }
                        // The subsystem comes from whichever optional-header form PEAnalyzer
                        // filled, with OH_Wnotplus checked first. Values 1, 2 and 3 map to Native,
                        // Gui and Console; any other value leaves exewintype unchanged.
                        if (pea.pecoff_header.OH_Wnotplus != null)
                        {
                            switch (pea.pecoff_header.OH_Wnotplus.Subsystem)
                            {
                                case 1:
                                    exebits.exewintype = ExeWinType.Native;
                                    break;
                                case 2:
                                    exebits.exewintype = ExeWinType.Gui;
                                    break;
                                case 3:
                                    exebits.exewintype = ExeWinType.Console;
                                    break;
                                default:
                                    issues = 5;
                                    break;
                            }
                        }
                        else if (pea.pecoff_header.OH_Wplus != null)
                        {
                            switch (pea.pecoff_header.OH_Wplus.Subsystem)
                            {
                                case 1:
                                    exebits.exewintype = ExeWinType.Native;
                                    break;
                                case 2:
                                    exebits.exewintype = ExeWinType.Gui;
                                    break;
                                case 3:
                                    exebits.exewintype = ExeWinType.Console;
                                    break;
                            }
                        }
                        else
                            issues = 3;
                    }
                    else
                        issues = 2;
                }
                else
                {
                    // An invalid DOS header marks both fields NOTPEFORMAT, so callers can tell
                    // non-PE entries from unrecognised PE values.
                    issues = 1;
                    exebits.exebittype = ExeBitType.NOTPEFORMAT;
                    exebits.exewintype = ExeWinType.NOTPEFORMAT;
                }
                issues += (uint)pea.pecoff_header.SectionHeaders.Count;
            }
            catch { }
            return exebits;
        }

        /// <summary>
        /// Reads the whole entry into memory, locates the embedded manifest XML by raw byte search
        /// and parses it with XmlReader, taking the level and uiAccess attributes of
        /// requestedExecutionLevel. When no XML is found or the read is short, the result is
        /// returned as constructed.
        /// </summary>
        private AnalyzedExeManifest GetManifest(ZipFile zf, ZipEntry theEntry)
        {
            AnalyzedExeManifest AnalyzedExeManifest = new AnalyzedExeManifest();
            try
            {
                byte[] buff = null;
                int blen = -1;
                using (Stream ozs = zf.GetInputStream(theEntry))
                {
                    // The buffer is sized from the entry's declared uncompressed size. A single
                    // Read may return fewer bytes than requested; the blen check below then
                    // rejects the entry instead of parsing a partial buffer.
                    buff = new byte[theEntry.Size];
                    blen = ozs.Read(buff, 0, (int)theEntry.Size);
                }
                if ((buff != null) && (blen == theEntry.Size))
                {
                    // FindXmlStart returns the index of the opening tag's '<', or -1 when neither
                    // tag form occurs.
                    long xmlstart = FindXmlStart(buff, theEntry.Size);
                    if (xmlstart >= 0)
                    {
                        long xmlend = FindXmlEnd(buff, theEntry.Size, xmlstart);
                        if (xmlend >= 0)
                        {
                            // The slice runs from the opening '<' to the closing '>' inclusive.
                            // For example, a start of 100 and an end of 149 give a 50-byte stream.
                            using (MemoryStream ms = new MemoryStream(buff, (int)xmlstart, (int)(xmlend - xmlstart + 1)))
                            {
                                try
                                {
                                    using (XmlReader mxml = XmlReader.Create(ms))
                                    {
                                        // This is set before any node is read, so a parse error
                                        // later still leaves ManifestType Internal, along with any
                                        // levels already recorded.
                                        AnalyzedExeManifest.ManifestType = ManifestTypes.Internal;
                                        while (mxml.Read())
                                        {
                                            switch (mxml.NodeType)
                                            {
                                                case XmlNodeType.Element:
                                                    // XmlReader.Name includes any namespace prefix, so
                                                    // only an unprefixed requestedExecutionLevel element
                                                    // matches, in any letter case.
                                                    if ((mxml.Name.ToUpper() == "REQUESTEDEXECUTIONLEVEL") && (mxml.HasAttributes))
                                                    {
                                                        try
                                                        {
                                                            // GetAttribute returns null for a missing attribute,
                                                            // and the ToString call then throws. This inner
                                                            // catch absorbs that, so a missing level still lets
                                                            // uiAccess be read. Unrecognised values leave the
                                                            // field unchanged.
                                                            switch (mxml.GetAttribute("level").ToString().ToUpper())
                                                            {
                                                                case "ASINVOKER":
                                                                    AnalyzedExeManifest.ManifestHasElevation = ManifestRunLevels.AsInvoker;
                                                                    break;
                                                                case "HIGHESTAVAILABLE":
                                                                    AnalyzedExeManifest.ManifestHasElevation = ManifestRunLevels.HighestAvailable;
                                                                    break;
                                                                case "REQUIREADMINISTRATOR":
                                                                    AnalyzedExeManifest.ManifestHasElevation = ManifestRunLevels.RequireAdministrator;
                                                                    break;
                                                            }
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            // Only the values "true" and "false" are recognised,
                                                            // in any letter case; anything else or a missing
                                                            // attribute leaves ManifestUIAccess as constructed.
                                                            switch (mxml.GetAttribute("uiAccess").ToString().ToUpper())
                                                            {
                                                                case "FALSE":
                                                                    AnalyzedExeManifest.ManifestUIAccess = ManifestUIAcccesses.False;
                                                                    break;
                                                                case "TRUE":
                                                                    AnalyzedExeManifest.ManifestUIAccess = ManifestUIAcccesses.True;
                                                                    break;
                                                            }
                                                        }
                                                        catch { }
                                                    }
                                                    break;
                                                // All node kinds other than Element are passed over
                                                // without effect.
                                                case XmlNodeType.Attribute:
                                                    break;
                                                case XmlNodeType.Text:
                                                    break;
                                                case XmlNodeType.CDATA:
                                                    break;
                                                case XmlNodeType.EntityReference:
                                                    break;
                                                case XmlNodeType.Entity:
                                                    break;
                                                case XmlNodeType.ProcessingInstruction:
                                                    break;
                                                case XmlNodeType.Whitespace:
                                                    break;
                                                case XmlNodeType.SignificantWhitespace:
                                                    break;
                                                case XmlNodeType.EndElement:
                                                    break;
                                                case XmlNodeType.EndEntity:
                                                    break;
                                                case XmlNodeType.XmlDeclaration:
                                                    break;
                                            }
                                        }
                                    }
                                }
                                catch(Exception xex)
                                {
                                    // Reaching this block means XmlReader failed part-way through
                                    // the document; fields set before the failure stay in the
                                    // returned object.
                                    char[] ca = new char[xmlend - xmlstart + 1];
                                    for (int p = 0; p < xmlend - xmlstart + 1; p++)
                                        ca[p] = (char)buff[p + xmlstart];
                                    string faileddoc = xex.Message;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors opening or reading the entry end here, and the object is still returned
                // with whatever it holds.
                string emsg = ex.Message;
            }
            return AnalyzedExeManifest;
        }

        /// <summary>
        /// Searches raw bytes for an opening "&lt;assembly" or "&lt;asmv1:assembly" tag and returns
        /// the index of its '&lt;', or -1. Each byte is lowered as a single char, so only a
        /// single-byte-encoded tag in any letter case matches. Each tag form keeps its own running
        /// match count, which resets to 0 on any mismatch.
        /// </summary>
        private long FindXmlStart(byte[] buff, long length)
        {
            long ret = -1;
            string tagstart = "<assembly";
            string tagstart2 = "<asmv1:assembly";
            // The last tenth is scanned first. Example: for a 1000-byte entry, the first pass
            // covers bytes 900 to 999 and the second covers 0 to 908.
            long nineninths = (length * 9) / 10;
            int count = 0, count2 = 0;
            for (long p = nineninths; p < length; p++)
            {
                if (char.ToLower((char)buff[p]) == tagstart[count])
                {
                    count++;
                    if (count == tagstart.Length)
                        return p - count + 1;
                }
                else
                    count = 0;
                if (char.ToLower((char)buff[p]) == tagstart2[count2])
                {
                    count2++;
                    if (count2 == tagstart2.Length)
                        return p - count2 + 1;
                }
                else
                    count2 = 0;
            }
            // Both counts are reset so a partial match at the end of the buffer does not carry
            // over into byte 0.
            count = 0;
            count2 = 0;
            // The second pass runs 9 bytes, the length of "<assembly", past the boundary, so that
            // tag can still be found if it starts just before the boundary and ends after it.
            for (long p = 0; p < nineninths + tagstart.Length; p++)
            {
                if (char.ToLower((char)buff[p]) == tagstart[count])
                {
                    count++;
                    if (count == tagstart.Length)
                        return p - count + 1;
                }
                else
                    count = 0;
                if (char.ToLower((char)buff[p]) == tagstart2[count2])
                {
                    count2++;
                    if (count2 == tagstart2.Length)
                        return p - count2 + 1;
                }
                else
                    count2 = 0;
            }
            return ret;
        }

        /// <summary>
        /// Scans forward from start for "&lt;/assembly&gt;" or "&lt;/asmv1:assembly&gt;",
        /// case-insensitively, and returns the index of the closing '&gt;', so the end tag is
        /// included in the caller's slice. Example: a "&lt;/assembly&gt;" at bytes 200 to 210
        /// returns 210. Returns -1 if start is out of range or no end tag follows.
        /// </summary>
        private long FindXmlEnd(byte[] buff, long length, long start)
        {
            string tagend = "</assembly>";
            string tagend2 = "</asmv1:assembly>";
            long ret = -1;
            // Start must lie inside the buffer and before its last byte; otherwise no scan is
            // made.
            if ((start >= 0) && (start < length - 1))
            {
                int count = 0, count2 = 0;
                for (long p = start; p < length; p++)
                {
                    if (char.ToLower((char)buff[p]) == tagend[count])
                    {
                        count++;
                        if (count == tagend.Length)
                            return p;
                    }
                    else
                        count = 0;
                    if (char.ToLower((char)buff[p]) == tagend2[count2])
                    {
                        count2++;
                        if (count2 == tagend2.Length)
                            return p;
                    }
                    else
                        count2 = 0;
                }
            }
            return ret;
        }
    }
}
