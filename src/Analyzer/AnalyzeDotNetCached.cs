/*
 * Builds a per-file .NET dependency report for an unpacked package. The constructor first walks
 * the package's Root folder on disk, where ProcessFolder makes one AnalyzeDotNetCachedItem per
 * plain EXE or DLL and loads its referenced assemblies with Depends4Net. It then checks each item
 * that loaded as .NET against the application, non-application and DLL lists from
 * AnalyzeApplications. Those checks set whether each dependency and its NI image are in the
 * package, and whether the item's own NI image is missing. The shared Depends instance is reused
 * for each file and dropped once the walk ends.
 */
using Depends4Net.Types;

using System;
using System.Collections.ObjectModel;
using System.IO;


namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// One referenced assembly of a scanned file, plus two flags that the constructor's matching
    /// pass sets when a package path ends with the plain name or with its NI form.
    /// </summary>
    public class AnalyzedDependentAssembly
    {
        public AssemblyNode Dependency { get; set; }
        /// <summary>
        /// Set only by the constructor's matching pass, and only for dependencies whose file name
        /// ends in .EXE or .DLL; any other dependency keeps both flags false.
        /// </summary>
        public bool FoundInPackage { get; set; }
        public bool FoundNIInPackage { get; set; }
        /// <summary>
        /// True only when the plain file was matched but no NI image was.
        /// </summary>
        public bool MissingNIInPackage
        {
            get
            {
                if (FoundInPackage && !FoundNIInPackage)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// The reverse case: an NI image was matched but the plain file was not.
        /// </summary>
        public bool MissingRegularInPackage
        {
            get
            {
                if (!FoundInPackage && FoundNIInPackage)
                    return true;
                return false;
            }
        }
        public AnalyzedDependentAssembly()
        {
            FoundInPackage = false;
            FoundNIInPackage = false;
        }
    }
    /// <summary>
    /// Result for one EXE or DLL found under Root; ProcessFolder fills the flags, versions and
    /// dependency list, and the constructor later settles MissingNIInPackage.
    /// </summary>
    public class AnalyzeDotNetCachedItem
    {
        public string FullName { get; set; }
        /// <summary>
        /// Name of the last root assembly whose Name was non-null; stays null if none was, and the
        /// NI name check then fails for that item.
        /// </summary>
        public string InternalRootAssemblyName { get; set; }
        public bool IsExe { get; set; }
        public bool IsDll { get; set; }
        public bool IsNi { get; set; }
        public bool IsGAC { get; set; }
        public bool IsDotNet { get; set; }
        /// <summary>
        /// For .NET items the constructor sets this to true and clears it when any matching NI path
        /// turns up; for other items it stays false.
        /// </summary>
        public bool MissingNIInPackage { get; set; }
        public string ImageRuntimeVersion { get; set; }
        public bool NeedsV10 { get; set; }
        public bool NeedsV11 { get; set; }
        public bool NeedsV2 { get; set; }
        public bool NeedsV35 { get; set; }
        public bool NeedsV4 { get; set; }
        public bool NeedsV5 { get; set; }
        /// <summary>
        /// Text after the last backslash of FullName, e.g. "C:\Pkg\Root\App\Foo.dll" gives
        /// "Foo.dll"; a null FullName gives "".
        /// </summary>
        public string EndName
        {
            get
            {
                string retval = "";
                if (FullName != null)
                {
                    string[] spl = FullName.Split('\\');
                    retval = spl[spl.Length - 1];
                }
                return retval;
            }
        }

        /// <summary>
        /// Comma-joined list of the runtimes flagged, always in ascending order; e.g. NeedsV2 and
        /// NeedsV4 set gives "2, 4", and no flags give "".
        /// </summary>
        public string DependencyVString
        {
            get
            {
                string retval = "";
                if (NeedsV10)
                    retval += "1.0";
                if (NeedsV11)
                {
                    if (retval.Length > 0)
                        retval += ", ";
                    retval += "1.1";
                }
                if (NeedsV2)
                {
                    if (retval.Length > 0)
                        retval += ", ";
                    retval += "2";
                }
                if (NeedsV35)
                {
                    if (retval.Length > 0)
                        retval += ", ";
                    retval += "3.5";
                }
                if (NeedsV4)
                {
                    if (retval.Length > 0)
                        retval += ", ";
                    retval += "4";
                }
                if (NeedsV5)
                {
                    if (retval.Length > 0)
                        retval += ", ";
                    retval += "5";
                }
                return retval;
            }

        }

        /// <summary>
        /// Newline-joined names of the dependencies in list order, read through
        /// Dependency.AssemblyName, so each entry needs its Dependency set.
        /// </summary>
        public string DependencyListString
        {
            get
            {
                string retval = "";
                foreach (AnalyzedDependentAssembly ada in DepdendentAssemblies)
                {
                    if (retval.Length != 0)
                        retval += "\n";
                    retval += ada.Dependency.AssemblyName.Name;
                }
               
                return retval;
            }
        }

        /// <summary>
        /// Filled by ProcessFolder in the order the Depends assemblies are listed.
        /// </summary>
        public ObservableCollection<AnalyzedDependentAssembly> DepdendentAssemblies = new ObservableCollection<AnalyzedDependentAssembly>();
        public AnalyzeDotNetCachedItem()
        {
            IsExe = IsDll = IsNi = IsGAC = IsDotNet = false;
            NeedsV2 = NeedsV35 = NeedsV4 = NeedsV5 = false;
            NeedsV10 = NeedsV11 = false;
            MissingNIInPackage = false;
            ImageRuntimeVersion = "";
        }

    }
    public class AnalyzeDotNetCached
    {
        /// <summary>
        /// Holds the Depends instance for the file being scanned; ProcessFolder replaces it for
        /// each file.
        /// </summary>
        Depends4Net.Types.Depends _depends;

        public ObservableCollection<AnalyzeDotNetCachedItem> Items { get { return _Items; } }
        ObservableCollection<AnalyzeDotNetCachedItem> _Items = new ObservableCollection<AnalyzeDotNetCachedItem>();

        /// <summary>
        /// ProcessFolder must finish first, since the matching pass below reads the items and
        /// dependency lists it builds.
        /// </summary>
        public AnalyzeDotNetCached(PkgItem pkgitem, AnalyzeApplications apps)
        {
            DirectoryInfo dir = new DirectoryInfo(pkgitem.PackageCacheLocation + @"\Root");
            ProcessFolder(dir);
            // Drops the last file's Depends instance once every folder has been walked.
            _depends = null;

            foreach (AnalyzeDotNetCachedItem item in _Items)
            {
                if (item.IsDotNet)
                {
                    // Starts as missing; any match of the item's NI name in the lists below clears
                    // it.
                    item.MissingNIInPackage = true;
                    //see if we can find the ni associated with this
                    try
                    {                        
                        // Inserts "NI." before the last three characters, e.g. "Foo.dll" gives
                        // "FOO.NI.DLL"; a name under three characters throws and is logged by the
                        // outer catch.
                        string EndName_NI_UPper = item.EndName.Substring(0, item.EndName.Length - 3).ToUpper() + "NI." + item.EndName.Substring(item.EndName.Length - 3, 3).ToUpper();
                        // Builds the same NI name from the internal assembly name, e.g. root
                        // "Foo.Core" with "Bar.dll" gives "FOO.CORE.NI.DLL", so a renamed file can
                        // still match.
                        string Root_NI_UPper = item.InternalRootAssemblyName.ToUpper() + ".NI." + item.EndName.Substring(item.EndName.Length - 3, 3).ToUpper();

                        foreach (AnalyzedDependentAssembly Ada in item.DepdendentAssemblies)
                        {
                            try
                            {
                                string entry_upper_EndName = "";
                                string entry_upper;
                                // Uses the file name from the dependency's location when it has
                                // one, or else its Name, read through the Named cast.
                                if (Ada.Dependency.Location != null)
                                {
                                    string[] sp = Ada.Dependency.Location.Split('\\');
                                    entry_upper = sp[sp.Length - 1].ToUpper();
                                }
                                else
                                {
                                    entry_upper = ((Depends4Net.Types.Named)Ada.Dependency).Name.ToUpper();
                                }

                                // Rebuilds the name with "NI." before its last dotted piece, e.g.
                                // "BAR.DLL" gives "BAR.NI.DLL"; a name with no dot gives "NI.BAR".
                                string[] pieces = entry_upper.Split('.');
                                for (int i = 0; i < pieces.Length; i++)
                                {
                                    if(entry_upper_EndName.Length > 0)
                                        entry_upper_EndName += ".";
                                    if(i== pieces.Length - 1)
                                        entry_upper_EndName += "NI.";
                                    entry_upper_EndName += pieces[i].ToUpper();
                                }

                                // Matching uses EndsWith on upper-cased paths, so a name that is
                                // the tail of a longer file name also counts as found.
                                if (entry_upper.EndsWith(".EXE"))
                                {
                                    // Application targets can mark the plain dependency as found
                                    // and can clear the item's missing NI, but they never set
                                    // FoundNIInPackage.
                                    foreach (AnalyzedApplication anapp in apps.applist)
                                    {
                                        if (anapp.app.target.ToUpper().EndsWith(entry_upper))
                                            Ada.FoundInPackage = true;
                                        if (anapp.app.target.ToUpper().EndsWith(EndName_NI_UPper))
                                            item.MissingNIInPackage = false;
                                        if (anapp.app.target.ToUpper().EndsWith(Root_NI_UPper))
                                            item.MissingNIInPackage = false;
                                    }
                                    // The item's own NI name clears MissingNIInPackage only when
                                    // the path also ends with the dependency's NI name; the
                                    // root-based NI name needs no such match.
                                    foreach (AnalyzedNonApplication anapp in apps.nonapplist)
                                    {
                                        if (anapp.pathname.ToUpper().EndsWith(entry_upper))
                                            Ada.FoundInPackage = true;
                                        if (anapp.pathname.ToUpper().EndsWith(entry_upper_EndName))
                                        {
                                            Ada.FoundNIInPackage = true;
                                            if (anapp.pathname.ToUpper().EndsWith(EndName_NI_UPper))
                                                item.MissingNIInPackage = false;
                                        }
                                        if (anapp.pathname.ToUpper().EndsWith(Root_NI_UPper))
                                            item.MissingNIInPackage = false;
                                    }
                                    
                                    
                                    continue;
                                }
                                // DLL dependencies are checked only against the DLL list.
                                if (entry_upper.EndsWith(".DLL"))
                                {
                                    foreach (AnalyzedDll anapp in apps.dlllist)
                                    {
                                        if (anapp.pathname.ToUpper().EndsWith(entry_upper))
                                            Ada.FoundInPackage = true;
                                        if (anapp.pathname.ToUpper().EndsWith(entry_upper_EndName))
                                        {
                                            Ada.FoundNIInPackage = true;
                                            if (anapp.pathname.ToUpper().EndsWith(EndName_NI_UPper))
                                                item.MissingNIInPackage = false;
                                        }
                                        if (anapp.pathname.ToUpper().EndsWith(Root_NI_UPper))
                                            item.MissingNIInPackage = false;
                                    }
                                    continue;
                                }
                            }
                            catch (Exception ee)
                            {
                                MainWindow.DumpToTextLog(1, "Error in NonGACDotNet Analysis Dependency: " + ee.Message);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        MainWindow.DumpToTextLog(1, "Error in NonGACDotNet Analysis Component: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk that handles every file in a folder before recursing into its
        /// subfolders, so Items lists shallower files first.
        /// </summary>
        private void ProcessFolder(DirectoryInfo folder)
        {

            foreach (FileInfo file in folder.EnumerateFiles())
            {
                try
                {
                    AnalyzeDotNetCachedItem item = new AnalyzeDotNetCachedItem();
                    item.FullName = file.FullName;
                    if (file.Extension.ToUpper().EndsWith(".EXE"))
                        item.IsExe = true;
                    else if (file.Extension.ToUpper().EndsWith(".DLL"))
                        item.IsDll = true;
                    // Native images get IsNi and, like GAC files, are classified but never added
                    // to Items.
                    if (file.FullName.ToUpper().EndsWith(".NI.EXE") || file.FullName.ToUpper().EndsWith(".NI.DLL"))
                        item.IsNi = true;
                    // The GAC test needs backslashes, since these are file-system paths and not
                    // zip entry names.
                    if (file.FullName.ToUpper().Contains(@"ROOT\VFS\WINDOWS\ASSEMBLY"))
                        item.IsGAC = true;
                    if ((item.IsExe || item.IsDll))
                    {
                        if (!item.IsNi && !item.IsGAC)
                        {
                            try
                            {
                                // A new Depends is made per file; setting AssemblyName is what
                                // points it at the file to load.
                                _depends = new Depends4Net.Types.Depends();
                                _depends.AssemblyName = file.FullName;
                                // When several root assemblies exist, later ones overwrite the
                                // name and runtime version set by earlier ones.
                                foreach (AssemblyNode rootassembly in _depends.RootAssemblies)
                                {
                                    if (((Depends4Net.Types.Named)rootassembly).Name != null)
                                        item.InternalRootAssemblyName = ((Depends4Net.Types.Named)rootassembly).Name;
                                    if (rootassembly.ImageRuntimeVersion != null && rootassembly.ImageRuntimeVersion.Length > 0)
                                        item.ImageRuntimeVersion = rootassembly.ImageRuntimeVersion;
                                }
                                foreach (AssemblyNode assembly in _depends.Assemblies)
                                {
                                    AnalyzedDependentAssembly ada = new AnalyzedDependentAssembly();
                                    ada.Dependency = assembly;
                                    item.DepdendentAssemblies.Add(ada);
                                    if (assembly.ImageRuntimeVersion != null && assembly.ImageRuntimeVersion.Length > 0)
                                    {
                                        // Splits the runtime string on dots, e.g. "v4.0.30319"
                                        // gives "v4", which sets NeedsV4; unknown prefixes set no
                                        // flag.
                                        string[] numpieces = assembly.ImageRuntimeVersion.Split('.');
                                        switch (numpieces[0])
                                        {
                                            // Only v1 is split by minor version: "v1.0.3705" sets
                                            // NeedsV10 and any other "v1.x" sets NeedsV11; the
                                            // continue moves to the next assembly.
                                            case "v1": if (numpieces[1].Equals("0")) { item.NeedsV10 = true; continue; } else { item.NeedsV11 = true; continue; }
                                            case "v2": item.NeedsV2 = true; continue;
                                            case "v3": item.NeedsV35 = true; continue;
                                            case "v4": item.NeedsV4 = true; continue;
                                            case "v5": item.NeedsV5 = true; continue;
                                        }
                                    }
                                }
                                item.IsDotNet = true;
                                _Items.Add(item);
                            }
                            catch
                            {
                                // A file Depends cannot load is still added, with IsDotNet false,
                                // so the matching pass skips it but it stays in Items.
                                item.IsDotNet = false;
                                _Items.Add(item);
                            }
                        }
                    }

                }
                catch(Exception e)
                {
                    MainWindow.DumpToTextLog(5, "Error in NonGACDotNet Analysis Dependency File: " + e.Message);
                }
            }
            // Recursion depth follows the folder nesting under Root.
            foreach (DirectoryInfo subfolder in folder.EnumerateDirectories())
            {
                ProcessFolder(subfolder);
            }
        }

    }
}
