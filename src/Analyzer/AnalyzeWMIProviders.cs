using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// One WMI provider registered by a MOF file of the package: its COM class id, and whether its
    /// COM server is the .NET runtime.
    /// </summary>
    public class AnalyzeWMIProvider
    {
        public string GUID { get; set; }
        public string DotNetDependency { get; set; }

        /// <summary>
        /// Looks the class up under the machine Classes keys of both registry files. An
        /// InprocServer32 served by mscoree.dll, or naming an Assembly, gives "Yes"; a class found
        /// otherwise gives "No"; a class the package does not register gives "Unknown".
        /// </summary>
        public AnalyzeWMIProvider(string guid, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow)
        {
            GUID = guid;
            DotNetDependency = "Unknown";
            foreach (RegDatFile RegdFile in new RegDatFile[] { RegdFile_SeqNative, RegdFile_SeqWow })
            {
                foreach (string classes in new string[] { "Registry\\MACHINE\\Software\\Classes\\CLSID\\", "Registry\\MACHINE\\Software\\Wow6432Node\\Classes\\CLSID\\" })
                {
                    try
                    {
                        RKey clsid = (RegdFile != null) ? RegdFile.OpenKey(classes + guid) : null;
                        if (clsid != null)
                        {
                            if (!DotNetDependency.Equals("Yes"))
                                DotNetDependency = "No";
                            RKey inproc = clsid.FindSubkey("InprocServer32");
                            if (inproc != null && inproc.ChildValues != null)
                            {
                                RValue server = inproc.FindValueName("");
                                RValue assembly = inproc.FindValueName("Assembly");
                                if (assembly != null ||
                                    (server != null && server.GetAsString() != null && server.GetAsString().ToLower().EndsWith("mscoree.dll")))
                                {
                                    DotNetDependency = "Yes";
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }
    }

    /// <summary>
    /// Finds the MOF files in the package and the WMI providers they register. Virtual WMI
    /// providers do not work, so any found raises issue 34.
    /// </summary>
    public class AnalyzeWMIProviders
    {
        public List<AnalyzeWMIProvider> ProviderList = new List<AnalyzeWMIProvider>();
        public List<string> MofList = new List<string>();

        // A provider registration in MOF looks like
        //   instance of __Win32Provider as $P { Name = "MyProv"; Clsid = "{...}"; };
        // The body runs to the first '}' outside a quoted string, as the class id holds braces.
        private static readonly Regex ProviderInstance = new Regex(@"instance\s+of\s+__Win32Provider\b[^{]*\{(?<body>(?:[^}""]|""[^""]*"")*)\}", RegexOptions.IgnoreCase);
        private static readonly Regex ProviderClsid = new Regex(@"\bclsid\s*=\s*""(?<guid>[^""]*)""", RegexOptions.IgnoreCase);

        /// <summary>
        /// Any failure opening the archive is swallowed, leaving the lists as far as they were
        /// filled; a MOF file that cannot be read is still listed.
        /// </summary>
        public AnalyzeWMIProviders(string FilePathName, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            try
            {
                using (ZipFile zf = new ZipFile(FilePathName))
                {
                    foreach (ZipEntry zite in zf)
                    {
                        if (zite.IsFile && zite.Name.ToUpper().EndsWith(".MOF"))
                        {
                            MofList.Add(zite.Name);
                            try
                            {
                                string moftext;
                                // MOF files are often UTF-16; the reader follows the byte order mark.
                                using (StreamReader sr = new StreamReader(zf.GetInputStream(zite), true))
                                {
                                    moftext = sr.ReadToEnd();
                                }
                                foreach (Match m in ProviderInstance.Matches(moftext))
                                {
                                    Match g = ProviderClsid.Match(m.Groups["body"].Value);
                                    if (g.Success)
                                    {
                                        string guid = g.Groups["guid"].Value;
                                        bool found = false;
                                        foreach (AnalyzeWMIProvider wp in ProviderList)
                                        {
                                            if (wp.GUID.ToUpper().Equals(guid.ToUpper()))
                                                found = true;
                                        }
                                        if (!found)
                                            ProviderList.Add(new AnalyzeWMIProvider(guid, RegdFile_SeqNative, RegdFile_SeqWow));
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }

            if (ProviderList.Count > 0 || MofList.Count > 0)
            {
                IssueTrack.AddIssue(34);
            }
        }
    }
}
