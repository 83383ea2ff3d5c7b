/*
 * Counts driver-related content in an App-V package by scanning its zip entries and two registry
 * data files, sorting each hit into a device, UDMF or print name list. The constructor does
 * everything in one pass: first zip paths under the VFS driver, driver-store, spooler and INF
 * folders, then driver services from the supplied AnalyzeServices whose image path did not match a
 * packaged .sys file, then printer subkeys under two Print\Printers keys in each registry file.
 * Every list addition also bumps DriverCount, so the count equals the three list sizes summed, and
 * any nonzero count raises issue 39.
 */
using AppV_Manage.AppVManifest;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeDrivers
    {
        /// <summary>
        /// Incremented alongside every list addition in the constructor; read-only from outside
        /// through DriverCount.
        /// </summary>
        private int _DriverCount = 0;
        public int DriverCount
        {
            get { return _DriverCount; }
        }
        public List<string> DeviceDriverNames
        {
            get { return _DeviceDriverNames; }
        }
        public List<string> UDMFDriverNames
        {
            get { return _UDMFDriverNames; }
        }
        public List<string> PrintDriverNames
        {
            get { return _PrintDriverNames; }
        }

        /// <summary>
        /// Entries come both from zip entry names (original case, with the Root/VFS prefix) and
        /// from raw service image paths, so the list mixes two path formats.
        /// </summary>
        private List<string> _DeviceDriverNames = new List<string>();
        private List<string> _UDMFDriverNames = new List<string>();
        private List<string> _PrintDriverNames = new List<string>();


        /// <summary>
        /// All scanning sits in one try whose catch swallows every exception, so a failure part way
        /// keeps whatever was gathered so far and still reaches the issue check at the end.
        /// </summary>
        public AnalyzeDrivers(string FilePathName, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, AnalyzeServices analyzedservices, Analyze_IssueTracking IssueTrack)
        {
            try
            {
                using (ZipFile zipFile = new ZipFile(FilePathName))
                {
                    foreach (ZipEntry zipEntry in zipFile)
                    {
                        if (zipEntry.IsFile)
                        {
                            // Prefix and suffix tests use the upper-cased name so they ignore
                            // case, while the stored name keeps the case found in the zip.
                            if (zipEntry.Name.ToUpper().StartsWith("ROOT/VFS/SYSTEMX86/DRIVERS") || zipEntry.Name.ToUpper().StartsWith("ROOT/VFS/SYSWOW64/DRIVERS"))
                            {
                                // Within the driver folders a .sys file counts as a device driver
                                // and a .dll as a UDMF driver; other files there are ignored.
                                if (zipEntry.Name.ToUpper().EndsWith(".SYS"))
                                {
                                    _DriverCount++;
                                    _DeviceDriverNames.Add(zipEntry.Name);
                                }
                                if (zipEntry.Name.ToUpper().EndsWith(".DLL"))
                                {
                                    _DriverCount++;
                                    _UDMFDriverNames.Add(zipEntry.Name);
                                }
                            }
                            else if (zipEntry.Name.ToUpper().StartsWith("ROOT/VFS/APPVSYSTEM32DRIVERSTORE") || zipEntry.Name.ToUpper().StartsWith("ROOT/VFS/APPVSYSTEM32DRIVERSSTORE"))
                            {
                                // Both spellings of the driver-store folder in the prefix test
                                // above get the same .sys/.dll split as the driver folders.
                                if (zipEntry.Name.ToUpper().EndsWith(".SYS"))
                                {
                                    _DriverCount++;
                                    _DeviceDriverNames.Add(zipEntry.Name);
                                }
                                if (zipEntry.Name.ToUpper().EndsWith(".DLL"))
                                {
                                    _DriverCount++;
                                    _UDMFDriverNames.Add(zipEntry.Name);
                                }
                            }
                            else if (zipEntry.Name.ToUpper().StartsWith("ROOT/VFS/APPVSYSTEM32SPOOL/DRIVERS"))
                            {
                                if (zipEntry.Name.ToUpper().EndsWith(".DLL"))
                                {
                                    _DriverCount++;
                                    _PrintDriverNames.Add(zipEntry.Name);
                                }
                            }
                            else if (zipEntry.Name.ToUpper().StartsWith("ROOT/VFS/WINDOWS/INF"))
                            {
                                // INF and PNF files under Windows/INF are recorded in the print
                                // list, not the device list.
                                if (zipEntry.Name.ToUpper().EndsWith(".INF") || zipEntry.Name.ToUpper().EndsWith(".PNF"))
                                {
                                    _DriverCount++;
                                    _PrintDriverNames.Add(zipEntry.Name);
                                }
                            }
                        }
                    }
                }
                // Each driver service is added only if its image path does not match a packaged
                // .sys file found above, so one driver is not counted twice.
                foreach (VDriverService p in analyzedservices.VRegistryDriverServiceList)
                {
                    bool FoundinSystemPath = false;
                    string searchName;
                    // Example: \??\[{AppVSystem32DriverStore}]\x.sys becomes
                    // /AppVSystem32DriverStore/x.sys, because Substring(3) keeps the fourth
                    // character, a backslash, and the brackets are dropped before backslashes turn
                    // into slashes.
                    if (p.ImagePath.StartsWith("\\??\\"))
                    {
                        searchName = p.ImagePath.Substring(3).Replace("[{", "").Replace("}]", "").Replace("\\","/"); 
                    }else
                    {
                        searchName = p.ImagePath;
                    }
                    foreach (string s in DeviceDriverNames)
                    {
                        // Substring(8) drops the eight-character Root/VFS prefix but keeps its
                        // trailing slash, so both sides start with "/"; Equals is case-sensitive,
                        // and image paths not in the \??\ form are compared as stored.
                        if (searchName.Equals(s.Substring(8)))
                        {
                            FoundinSystemPath = true;
                            break;
                        }
                    }
                    if (!FoundinSystemPath)
                    {
                        _DriverCount++;
                        _DeviceDriverNames.Add(p.ImagePath);
                    }
                }
                if (RegdFile_SeqNative != null)
                {
                    // Each subkey of Control\Print\Printers adds only its bare key name to the
                    // print list.
                    RKey PrintDriverNodes_ = RegdFile_SeqNative.OpenKey("Registry\\Machine\\System\\CurrentControlSet\\Control\\Print\\Printers");
                    if (PrintDriverNodes_ != null)
                    {
                        if (PrintDriverNodes_.ChildNodes != null)
                        {
                            foreach (RKey rk in PrintDriverNodes_.ChildNodes)
                            {
                                _DriverCount++;
                                _PrintDriverNames.Add(rk.Name);
                            }
                        }
                    }
                }
                if (RegdFile_SeqWow != null)
                {
                    RKey PrintDriverNodes_ = RegdFile_SeqWow.OpenKey("Registry\\Machine\\System\\CurrentControlSet\\Control\\Print\\Printers"); //No Key Redirect for this entry
                    if (PrintDriverNodes_ != null)
                    {
                        if (PrintDriverNodes_.ChildNodes != null)
                        {
                            foreach (RKey rk in PrintDriverNodes_.ChildNodes)
                            {
                                _DriverCount++;
                                _PrintDriverNames.Add(rk.Name);
                            }
                        }
                    }
                }
                if (RegdFile_SeqNative != null)
                {
                    // Subkeys here are stored with the full key path prefixed, unlike the
                    // Control\Print\Printers entries, so the two sources can be told apart in the
                    // list.
                    RKey PrintDriverNodes_ = RegdFile_SeqNative.OpenKey("Registry\\Machine\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Print\\Printers");
                    if (PrintDriverNodes_ != null)
                    {
                        if (PrintDriverNodes_.ChildNodes != null)
                        {
                            foreach (RKey rk in PrintDriverNodes_.ChildNodes)
                            {
                                _DriverCount++;
                                _PrintDriverNames.Add("Registry\\Machine\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Print\\Printers\\" + rk.Name);
                            }
                        }
                    }
                }
                if (RegdFile_SeqWow != null)
                {
                    RKey PrintDriverNodes_ = RegdFile_SeqWow.OpenKey("Registry\\Machine\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Print\\Printers");
                    if (PrintDriverNodes_ != null)
                    {
                        if (PrintDriverNodes_.ChildNodes != null)
                        {
                            foreach (RKey rk in PrintDriverNodes_.ChildNodes)
                            {
                                _DriverCount++;
                                _PrintDriverNames.Add("Registry\\Machine\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Print\\Printers\\" + rk.Name);
                            }
                        }
                    }
                }

            }
            catch
            {

            }
            // Runs outside the try, so issue 39 is raised from partial results even after an
            // exception.
            if (_DriverCount > 0)
            {
                IssueTrack.AddIssue(39);
            }
        }
    }
}
