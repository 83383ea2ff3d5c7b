using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Finds the Visual C++ runtime DLLs in the package and classifies each by its file version.
    /// Raises issue 49 for a runtime in a system folder, 50 for a known vulnerability and 51 for a
    /// runtime in WinSxS, which is installed natively when the package is published.
    /// </summary>
    public class AnalyzeVcRuntimes
    {
        public List<anal_vcRuntimeFile> anal_vcRuntimeFiles = new List<anal_vcRuntimeFile>();

        // For example msvcr100.dll, msvcp140_1.dll, mfc140u.dll, vcruntime140.dll, atl110.dll.
        private static readonly Regex VcRuntimeName = new Regex(@"^(msvc[pr]|mfcm?|atl|vcomp|vcamp|vcruntime|vccorlib|concrt|msdia)\d+[a-z0-9_]*\.dll$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Any failure opening the archive is swallowed; a single entry that cannot be read is
        /// skipped.
        /// </summary>
        public AnalyzeVcRuntimes(PkgItem p, Analyze_IssueTracking IssueTrack)
        {
            bool InCommonFolder = false;
            try
            {
                using (ZipFile zf = new ZipFile(p.FilePathName))
                {
                    foreach (ZipEntry zite in zf)
                    {
                        if (zite.IsFile && VcRuntimeName.IsMatch(Path.GetFileName(zite.Name)))
                        {
                            // FileVersionInfo only reads files on disk, so the entry is copied out
                            // to a temporary file first.
                            string tmpfile = Path.GetTempFileName();
                            try
                            {
                                using (Stream zs = zf.GetInputStream(zite))
                                using (FileStream fs = File.Create(tmpfile))
                                {
                                    zs.CopyTo(fs);
                                }
                                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(tmpfile);
                                bool is64 = false;
                                PEAnalyzer pea = new PEAnalyzer(zf, zite);
                                if (pea.PESignatureVerified && pea.pecoff_header.machine == 0x8664)
                                    is64 = true;
                                // anal_vcRuntimeFile matches folders with backslashes.
                                anal_vcRuntimeFiles.Add(new anal_vcRuntimeFile(zite.Name.Replace('/', '\\'), fvi, is64));

                                string uname = zite.Name.ToUpper();
                                if (uname.StartsWith("ROOT/VFS/SYSTEMX86/") || uname.StartsWith("ROOT/VFS/SYSTEM/"))
                                    InCommonFolder = true;
                            }
                            catch { }
                            finally
                            {
                                try { File.Delete(tmpfile); } catch { }
                            }
                        }
                    }
                }
            }
            catch { }

            bool Vulnerable = false;
            bool InWinSxS = false;
            foreach (anal_vcRuntimeFile vcf in anal_vcRuntimeFiles)
            {
                if (vcf.KnownVulnerability)
                    Vulnerable = true;
                if (vcf.Incompatible)
                    InWinSxS = true;
            }
            if (InCommonFolder)
                IssueTrack.AddIssue(49);
            if (Vulnerable)
                IssueTrack.AddIssue(50);
            if (InWinSxS)
                IssueTrack.AddIssue(51);
        }
    }
}
