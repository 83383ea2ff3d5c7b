/*
 * Builds a PowerShell fix-up script for an analyzed App-V package from analysis results already
 * held on this window. GenerateTheBigFixScript decides which sections to produce from the analysis
 * flags and the checked radio buttons, and calls one generator per section. It then hands the
 * resulting line lists to SaveTheBigFixScriptFile_Passive, which writes a fixed header and then
 * the sections in a fixed order. Each generator wraps PassiveInstall module commands in start and
 * end lines, and translates package-relative paths into paths or environment expressions for the
 * machine that runs the script. The .NET section matches cached assemblies to analyzed files
 * through TranslateBracketToRootForm, and builds their file names through NativeStringForFile and
 * ReplaceVfsVariable.
 */
namespace AppV_Manage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Gat.Controls;
    using Microsoft.Win32;
    using ICSharpCode.SharpZipLib.Zip;
    using Path = System.IO.Path;
    using AppV_Manage.Analyzer;


    public partial class PkgStatsPopup : Window
    {
        /// <summary>
        /// Produces the App Path section: one New-PassiveAppPathSearch line for each in-package
        /// .exe application whose file name matches an AppPath entry in the package manifest.
        /// </summary>
        private List<string> GenerateAppPathList_Passive(bool ForUserPub)
        {
            // The list opens with a blank line, a marker comment and a Write-Host so that the
            // section stands apart in the saved script; matching closing lines are added after the
            // loop.
            List<string> Alltheapppaths = new List<string>();

            Alltheapppaths.Add(" ");
            Alltheapppaths.Add("##### Start of AppPath for StartMenu Search Fixups.");
            Alltheapppaths.Add("Write-Host \"Starting AppPath for StartMenu Search Fixups.\"");
            Alltheapppaths.Add(" ");

            foreach (AnalyzedApplication app in analyzed_applications.applist)
            {
                // Only targets inside the package that end in .EXE qualify, compared
                // case-insensitively through ToUpper; any other application adds no line.
                if (app.app.targetinpackage && app.app.target.ToUpper().EndsWith(".EXE"))
                {
                    String target = app.app.target;
                    String target_psi = MainWindow.StringTranslationClass.translatepaths(pkgitem, target, false);
                    string[] segarray = target_psi.Split('\\');

                    // The file name after the last backslash, so "C:\Program Files\Foo\foo.exe"
                    // gives "foo.exe"; with no backslash LastIndexOf returns -1 and the whole
                    // string is kept.
                    string appname = target_psi.Substring(target_psi.LastIndexOf("\\") + 1);
                    foreach (AppPath ap in pkgitem.PkgAppxManifest.manifest.extensions.ManifestAppPathList._AppPathList)
                    {
                        // string.Equals is ordinal and case-sensitive, so a manifest name
                        // "Foo.exe" does not match "foo.exe"; a name listed twice in the manifest
                        // yields two identical lines.
                        if (appname.Equals(ap.Name))
                        {
                            // The alias is the last backslash segment of target_psi, which is the
                            // same text as appname.
                            Alltheapppaths.Add("New-PassiveAppPathSearch  -Target " + DoubleQuoteMe(target_psi) + " -Alias " + DoubleQuoteMe(segarray[segarray.Length - 1]) );
                        }
                    }
                }
            }


            Alltheapppaths.Add("Write-Host \"Ending AppPath for StartMenu Search Fixups.\"");
            Alltheapppaths.Add("##### End of AppPath for StartMenu Search Fixups.");
            Alltheapppaths.Add(" ");

            return Alltheapppaths;
        }

        /// <summary>
        /// Produces the .NET native-image section. For each cached assembly flagged as missing its
        /// native image, it finds every analyzed executable, non-application executable or DLL with
        /// the same package path. For each match it emits an Optimize-PassiveNgenCompileFile line
        /// carrying that file's bitness, its runtime version and its path on the machine that runs
        /// the script.
        /// </summary>
        private List<string> GenerateDotNetList_Passive()
        {
            List<string> DotNetNIList = new List<string>();

            DotNetNIList.Add(" ");
            DotNetNIList.Add("##### Start of NGEN Compilation Fixups.");
            DotNetNIList.Add("Write-host Perform additional Native Image generation for DotNet.");
            DotNetNIList.Add(" ");

            // Compile lines are buffered in cacheit rather than added directly. The PVAD detection
            // block defines $PVAD, which those lines use, so it must be written before them, and
            // whether it is needed is only known after the whole loop.
            List<string> cacheit = new List<string>();
            bool FoundPVAD = false;
            foreach (AnalyzeDotNetCachedItem cacheitem in analyzed_DotNetFilesCached.Items)
            {
                // The key starts at the first case-sensitive "Root\" in the cache path, so
                // everything before the package root is dropped.
                int RootFormPlace = cacheitem.FullName.IndexOf("Root\\");
                String RootFormPathName = cacheitem.FullName.Substring(RootFormPlace);
                // Normalizes the key: backslashes become slashes, spaces and braces are
                // percent-encoded, and the text is upper-cased. For example
                // "...\Root\VFS\ProgramFilesX86\My App\a.exe" becomes
                // "ROOT/VFS/PROGRAMFILESX86/MY%20APP/A.EXE".
                RootFormPathName = RootFormPathName.Replace('\\', '/').Replace(" ", "%20").Replace("{", "%7B").Replace("}", "%7D").ToUpper();

                if (cacheitem.MissingNIInPackage)
                {
                    // nativefile is the path the script hands to the compile command when it runs;
                    // see NativeStringForFile for how it is formed.
                    String nativefile = NativeStringForFile(cacheitem.FullName);

                    // Files outside the VFS folder are addressed through $PVAD, and seeing one
                    // makes the script include the PVAD detection block below.
                    if (nativefile.StartsWith("$($PVAD)\\")) { FoundPVAD = true; }

                    // Executables are looked up among both applications and non-application
                    // executables, and DLLs only among analyzed DLLs; a file ending in neither
                    // gets no line.
                    if (RootFormPathName.EndsWith(".EXE"))
                    { 
                        // Go through analyzed apps.
                        foreach(AnalyzedApplication app in analyzed_applications.applist)
                        {
                            // Converts the target to root form and normalizes it exactly like
                            // RootFormPathName. For example "[{ProgramFilesX86}]\My App\a.exe"
                            // gives "Root\VFS\ProgramFilesX86\My App\a.exe" and then
                            // "ROOT/VFS/PROGRAMFILESX86/MY%20APP/A.EXE", which equals the cache
                            // key above.
                            string RootForm = TranslateBracketToRootForm(app.app.target);
                            RootForm = RootForm.Replace('\\', '/').Replace(" ", "%20").Replace("{", "%7B").Replace("}", "%7D").ToUpper();
                            // A suffix test, so a target with no bracket form still matches when
                            // it is the tail of the cache path. Each matching application adds its
                            // own line, so a file matched by two applications yields two lines.
                            if (RootFormPathName.EndsWith(RootForm))
                            {
                                int i64 = 0;
                                // -Is64Bit is 1 for x64 images, and for AnyCPU images only when
                                // this tool itself runs as a 64-bit process; x86 and other types
                                // get 0.
                                if (app.bitwin.exebittype == ExeBitType.x64 || (app.bitwin.exebittype == ExeBitType.AnyCPU && Environment.Is64BitProcess)) { i64 = 1; }
                                // The runtime version and file name are wrapped in literal double
                                // quotes, so spaces in the path survive and the $(...)
                                // subexpression in a $PVAD path is expanded when PowerShell runs
                                // the line.
                                cacheit.Add("Optimize-PassiveNgenCompileFile -Is64Bit " + i64.ToString() + " -VersionString \"" + cacheitem.ImageRuntimeVersion + "\" -FileName \"" + nativefile + "\"");
                            }
                        }

                        // Go through analyzed nonapps.
                        foreach (AnalyzedNonApplication nonapp in analyzed_applications.nonapplist)
                        {
                            // Same normalization and suffix match as for applications, applied to
                            // non-application executables through their pathname.
                            string RootForm = TranslateBracketToRootForm(nonapp.pathname);
                            RootForm = RootForm.Replace('\\', '/').Replace(" ", "%20").Replace("{", "%7B").Replace("}", "%7D").ToUpper();
                            if (RootFormPathName.EndsWith(RootForm))
                            {
                                int i64 = 0;
                                if (nonapp.bitwin.exebittype == ExeBitType.x64 || (nonapp.bitwin.exebittype == ExeBitType.AnyCPU && Environment.Is64BitProcess)) { i64 = 1; }
                                cacheit.Add("Optimize-PassiveNgenCompileFile -Is64Bit " + i64.ToString() + " -VersionString \"" + cacheitem.ImageRuntimeVersion + "\" -FileName \"" + nativefile + "\"");
                            }
                        }
                    }

                    if (RootFormPathName.EndsWith(".DLL"))
                    {
                        // Go through analyzed dlls.
                        foreach (AnalyzedDll nonapp in analyzed_applications.dlllist)
                        {
                            // Same normalization and suffix match, applied to analyzed DLLs; a DLL
                            // name never matches an application or non-application entry.
                            string RootForm = TranslateBracketToRootForm(nonapp.pathname);
                            RootForm = RootForm.Replace('\\', '/').Replace(" ", "%20").Replace("{", "%7B").Replace("}", "%7D").ToUpper();
                            if (RootFormPathName.EndsWith(RootForm))
                            {
                                int i64 = 0;
                                if (nonapp.bitwin.exebittype == ExeBitType.x64 || (nonapp.bitwin.exebittype == ExeBitType.AnyCPU && Environment.Is64BitProcess)) { i64 = 1; }
                                cacheit.Add("Optimize-PassiveNgenCompileFile -Is64Bit " + i64.ToString() + " -VersionString \"" + cacheitem.ImageRuntimeVersion + "\" -FileName \"" + nativefile + "\"");
                            }
                        }
                    }
                }
            }
            if (FoundPVAD)
            {
                DotNetNIList.Add("### Determine PVAD Folder");
                // The emitted script starts from the default C:\PVAD.
                DotNetNIList.Add("$PVAD = \"C:\\PVAD\"");
                DotNetNIList.Add("$possiblePvadDirs=get-childitem -Directory \"C:\\\"");
                // For each top-level folder under C:\ whose name contains a hyphen, the script
                // overwrites $PVAD, so the last such folder listed wins; with none, the default
                // stays.
                DotNetNIList.Add("foreach ($dir in $possiblePvadDirs) { if ($dir.Name.Contains('-')) { $PVAD = $dir.FullName } }");
                DotNetNIList.Add(" ");   
            }

            // Compile lines follow the PVAD block so that $PVAD is defined before any line that
            // uses it.
            foreach(string s in cacheit) { DotNetNIList.Add(s); }

            DotNetNIList.Add("Write-host Ending Native Image generations.");
            DotNetNIList.Add(" ");

            return DotNetNIList;
        }

        /// <summary>
        /// Turns a cached file's full path into the form written to the script. The part after
        /// "\ROOT\" is either a VFS path, whose first folder token is replaced through
        /// ReplaceVfsVariable, or a package-root path, which is placed under $($PVAD).
        /// </summary>
        private string NativeStringForFile(string FullCacheFileName)
        {
            string returnstring = null;
            // The search is case-insensitive through ToUpper, and +6 skips the six characters of
            // "\ROOT\". When the text is absent, IndexOf gives -1 and place becomes 5.
            int place = FullCacheFileName.ToUpper().IndexOf("\\ROOT\\") + 6;
            // place of 6 or less covers both a missing "\ROOT\" (5) and one found at index 0 (6);
            // either case returns null.
            if (place <= 6) return returnstring;
            string subpathfile = FullCacheFileName.Substring(place);
            // For example "D:\x\Root\VFS\ProgramFilesX86\Foo\a.dll" leaves subpathfile
            // "VFS\ProgramFilesX86\Foo\a.dll". The "VFS\" prefix test is case-sensitive.
            if (subpathfile.StartsWith("VFS\\"))
            {
                string subpath = subpathfile.Substring(4);
                int firstslash = subpath.IndexOf('\\');
                // The token "ProgramFilesX86" becomes "C:\Program Files (x86)" on an x64-sequenced
                // package, giving "C:\Program Files (x86)\Foo\a.dll"; the remainder keeps its
                // leading backslash. An unknown token maps to null, and the concatenation then
                // leaves only the remainder.
                returnstring = ReplaceVfsVariable(subpath.Substring(0, firstslash)) + subpath.Substring(firstslash);
            }
            else
            {
                // For example "D:\x\Root\bin\a.dll" becomes "$($PVAD)\bin\a.dll", which PowerShell
                // resolves from the $PVAD variable the script sets earlier.
                returnstring = "$($PVAD)\\" + subpathfile;
            }

            return returnstring;
        }

        /// <summary>
        /// Maps a VFS folder token to the matching location on the machine that runs the script.
        /// Fixed folders are written as literal C: paths, while per-user and Windows folders are
        /// written as $($Env:...) subexpressions that PowerShell resolves when the script runs.
        /// Tokens must match exactly, including case and spaces, and an unlisted token returns
        /// null.
        /// </summary>
        private string ReplaceVfsVariable(string varString)
        {
            switch (varString)
            {
                case ("AppVPackageDrive"):
                    return "C:";
                case ("AppVPackageRoot"):
                    // The package root resolves to a folder directly under C:\ named by the
                    // package's Archive_PVAD value.
                    return "C:\\" + pkgitem.Archive_PVAD;
                case ("ProgramFilesX64"):
                case ("ProgramFiles"):
                    return "C:\\Program Files";
                case ("ProgramFilesX86"):
                    // The x86 tokens depend on the package manifest: when sequenced on x64 they
                    // point to the (x86) folders, otherwise to the plain Program Files folders.
                    if (pkgitem.PkgAppxManifest.manifest.prerequisites.SequencedOnX64) { return "C:\\Program Files (x86)"; }
                    return "C:\\Program Files";
                case ("ProgramFilesCommon"):
                case ("ProgramFilesCommonx64"):
                    return "C:\\Program Files\\Common Files";
                case ("ProgramFilesCommonX86"):
                    if (pkgitem.PkgAppxManifest.manifest.prerequisites.SequencedOnX64) { return "C:\\Program Files (x86)\\Common Files"; }
                    return "C:\\Program Files\\Common Files";
                case ("Common AppData"):
                    return "$($Env:ALLUSERSPROFILE)";
                case ("Device Metadata Store"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\DeviceMetaDataStore";
                case ("PublicGameTasks"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\GameExplorer";
                case ("CommonRingtones"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\Ringtones";
                case ("Common Start Menu"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\Start Menu";
                case ("Common Programs"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\Start Menu\\Programs";
                case ("Common Administrative Tools"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\Start Menu\\Programs\\Administrative Tools";
                case ("Common Startup"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\Start Menu\\Programs\\Startup";
                case ("Common Templates"):
                    return "$($Env:ALLUSERSPROFILE)\\Microsoft\\Windows\\Templates";
                case ("UserProfiles"):
                    return "C:\\Users";
                case ("AppVAllUsersDir"):
                    return "C:\\Users\\All Users";
                case ("Public"):
                    return "C:\\Users\\Public";
                case ("Common Desktop"):
                    return "C:\\Users\\Public\\Desktop";
                case ("Common Documents"):
                    return "C:\\Users\\Public\\Documents";
                case ("CommonDownloads"):
                    return "C:\\Users\\Public\\Downloads";
                case ("CommonLibraries"):
                    return "C:\\Users\\Public\\Libraries";
                case ("RecordedTVLibrary"):
                    return "C:\\Users\\Public\\RecordedTV.library-ms";
                case ("CommonMusic"):
                    return "C:\\Users\\Public\\Music";
                case ("SampleMusic"):
                    return "C:\\Users\\Public\\Music\\Samples";
                case ("CommonPictures"):
                    return "C:\\Users\\Public\\Pictures";
                case ("SamplePictures"):
                    return "C:\\Users\\Public\\Pictures\\Samples";
                case ("CommonVideo"):
                    return "C:\\Users\\Public\\Videos";
                case ("SampleVideos"):
                    return "C:\\Users\\Public\\Videos\\Samples";
                case ("Profile"):
                    return "$($Env:USERPROFILE)";
                case ("Local AppData"):
                    return "$($Env:LocalAppData)";
                case ("Local AppDataLow"):
                    return "$($Env:USERPROFILE)\\AppData\\LocalLow";
                case ("Original Images"):
                    return "$($Env:LocalAppData)\\Microsoft\\Windows Photo Gallery\\Original Images";
                case ("CD Burning"):
                    return "$($Env:LocalAppData)\\Microsoft\\Windows\\Burn\\Burn";
                case ("GameTasks"):
                    return "$($Env:LocalAppData)\\Microsoft\\Windows\\GameExplorer";
                case ("History"):
                    return "$($Env:LocalAppData)\\Microsoft\\Windows\\History";
                case ("Ringtones"):
                    return "$($Env:LocalAppData)\\Microsoft\\Windows\\Ringtones";
                case ("Cache"):
                    return "$($Env:LocalAppData)\\Microsoft\\Windows\\Temporary Internet Files";
                case ("UserProgramFiles"):
                    return "$($Env:LocalAppData)\\Programs";
                case ("UserProgramFilesCommon"):
                    return "$($Env:LocalAppData)\\Programs\\Common";
                case ("AppData"):
                    return "$($Env:AppData)";
                case ("CredentialManager"):
                    return "$($Env:AppData)\\Microsoft\\Credentials";
                case ("Quick Launch"):
                    return "$($Env:AppData)\\Microsoft\\Internet Explorer\\Quick Launch";
                case ("User Pinned"):
                    return "$($Env:AppData)\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned";
                case ("ImplicitAppShortcuts"):
                    return "$($Env:AppData)\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\ImplicitAppShortcuts";
                case ("DpapiKeys"):
                    return "$($Env:AppData)\\Microsoft\\Protect";
                case ("SystemCertificates"):
                    return "$($Env:AppData)\\Microsoft\\SystemCertificates";
                case ("Cookies"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Cookies";
                case ("Libraries"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Libraries";
                case ("DocumentsLibrary"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Libraries\\Documents.library-ms";
                case ("MusicLibrary"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Libraries\\Music.library-ms";
                case ("PicturesLibrary"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Libraries\\Pictures.library-ms";
                case ("VideosLibrary"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Libraries\\Videos.library-ms";
                case ("NetHood"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Network Shortcuts";
                case ("PrintHood"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Printer Shortcuts";
                case ("Recent"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Recent";
                case ("SendTo"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\SendTo";
                case ("Start Menu"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Start Menu";
                case ("Programs"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Start Menu\\Programs";
                case ("Administrative Tools"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Start Menu\\Programs\\Administrative Tools";
                case ("Startup"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Start Menu\\Programs\\Startup";
                case ("Templates"):
                    return "$($Env:AppData)\\Microsoft\\Windows\\Templates";
                case ("Contacts"):
                    return "$($Env:USERPROFILE)\\Contacts";
                case ("Desktop"):
                    return "$($Env:USERPROFILE)\\Desktop";
                case ("ThisPCDesktopFolder"):
                    return "$($Env:USERPROFILE)\\Desktop";
                case ("Personal"):
                    return "$($Env:USERPROFILE)\\Documents";
                case ("Downloads"):
                    return "$($Env:USERPROFILE)\\Downloads";
                case ("Favorites"):
                    return "$($Env:USERPROFILE)\\Favorites";
                case ("Links"):
                    return "$($Env:USERPROFILE)\\Links";
                case ("My Music"):
                    return "$($Env:USERPROFILE)\\Music";
                case ("Playlists"):
                    return "$($Env:USERPROFILE)\\Music\\Playlists";
                case ("My Pictures"):
                    return "$($Env:USERPROFILE)\\Pictures";
                case ("PhotoAlbums"):
                    return "$($Env:USERPROFILE)\\Pictures\\Slide Shows";
                case ("SavedGames"):
                    return "$($Env:USERPROFILE)\\Saved Games";
                case ("Searches"):
                    return "$($Env:USERPROFILE)\\Searches";
                case ("My Videos"):
                    return "$($Env:USERPROFILE)\\Videos";
                case ("Windows"):
                    return "$($Env:windir)";
                case ("Fonts"):
                    return "$($Env:windir)\\Fonts";
                case ("SystemX86"):
                    // Likewise SystemX86 is SysWOW64 for an x64-sequenced package and system32
                    // otherwise.
                    if (pkgitem.PkgAppxManifest.manifest.prerequisites.SequencedOnX64) { return "$($Env:windir)\\SysWOW64"; }
                    return "$($Env:windir)\\system32";
                case ("ResourceDir"):
                    return "$($Env:windir)\\resources";
                case ("System"):
                    return "$($Env:windir)\\system32";
                case ("AppVSystem32CatRoot"):
                    return "$($Env:windir)\\system32\\catroot";
                case ("AppVSystem32CatRoot2"):
                    return "$($Env:windir)\\system32\\catroot2";
                case ("AppVSystem32DriversEtc"):
                    return "$($Env:windir)\\system32\\drivers\\etc";
                case ("AppVSystem32DriverStore"):
                    return "$($Env:windir)\\system32\\driverstore";
                case ("AppVSystem32Logfiles"):
                    return "$($Env:windir)\\system32\\logfiles";
                case ("AppVSystem32Spool"):
                    return "$($Env:windir)\\system32\\spool";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts a bracketed target into root form. For example "[{ProgramFilesX86}]\Foo\a.exe"
        /// becomes "Root\VFS\ProgramFilesX86\Foo\a.exe", and "[{AppVPackageRoot}]\bin\a.exe"
        /// becomes "Root\bin\a.exe". A string with no '}' is returned unchanged.
        /// </summary>
        private string TranslateBracketToRootForm(string targetstring)
        {
            string returnstring = targetstring;
            int placebracketclose = targetstring.IndexOf('}');

            if (placebracketclose >= 0)
            {
                // Substring(2, close - 2) reads the token between the leading "[{" and the '}',
                // and Substring(close + 2) skips "}]", so the rest keeps its leading backslash.
                // The layout expects "[{" at position 0.
                if (targetstring.Substring(2, placebracketclose - 2) == "AppVPackageRoot") { returnstring = "Root" + targetstring.Substring(placebracketclose + 2); }
                else { returnstring = "Root\\VFS\\" + targetstring.Substring(2, placebracketclose - 2) + targetstring.Substring(placebracketclose + 2); }
            }

            return returnstring;
        }


        /// <summary>
        /// Click handler: shows the wait cursor, reads the user-publishing radio button (an unset
        /// state counts as false) and generates the script with a save dialog.
        /// </summary>
        private void Button_GenerateBigFixClick(object sender, RoutedEventArgs e)
        {
            String shortname = pkgitem.Name;

            // The wait cursor is cleared in GenerateTheBigFixScript just before the save dialog
            // opens.
            Mouse.OverrideCursor = Cursors.Wait;
            bool ForUserPub = Rad_Fix4HKCU.IsChecked.GetValueOrDefault();
            GenerateTheBigFixScript(false, ForUserPub);
        }

        /// <summary>
        /// Collects each fix section and saves the script, either through a Save dialog when
        /// autosave is false or directly beside the package file when it is true. ForUserPub is
        /// passed to the capabilities, app path and path generators and to the header, and it is
        /// true when the argument is omitted.
        /// </summary>
        private void GenerateTheBigFixScript(bool autosave, bool ForUserPub = true)
        {

            // Shortcut Lists
            List<string> Script_ShortcutFix = new List<string>();

            // ApplicationCapabilities for FTA
            List<string> Script_AppCapabilitiesFix = new List<string>(); ;

            // AppPath Lists
            List<string> Script_AppPathFixup = new List<string>();

            // Apppath Search
            List<string> Script_PathToAppPathFixup = new List<string>();

            // Service Accounts
            List<string> Script_ServiceAccounts = new List<string>();

            // Policies
            List<string> Script_Policies = new List<string>();

            // File cache deletion
            List<string> Script_InstallerCacheFix = new List<string>();

            // DotNet
            List<string> Script_DotNetFix = new List<string>();


            // Each section is generated only when the analysis found a possible fix of that kind
            // and its radio button is checked; "== true" treats an unset state as unchecked. A
            // skipped section stays an empty list, and the saver writes nothing for it.
            if (HavePossibleFixes.HavePossibleShortcutFix && Rad_FixShortcut.IsChecked == true)
            {
                Script_ShortcutFix = GenerateShortcutList_Passive();
            }

            if (HavePossibleFixes.HavePossibleApplicationCapabilitiesFix && Rad_FixApplicationCapabilities.IsChecked == true)
            {
                Script_AppCapabilitiesFix = GenerateAppCapabilitiesList_Passive(pkgitem.Name, ForUserPub);
            }

            if (HavePossibleFixes.HavePossibleAppPathFix && Rad_FixAppPath.IsChecked == true)
            {
                Script_AppPathFixup = GenerateAppPathList_Passive(ForUserPub);
            }


            if (HavePossibleFixes.HavePossibleEnvFix && Rad_FixPath.IsChecked == true)
            {
                Script_PathToAppPathFixup = GeneratePathList_Passive(ForUserPub);
            }

            if (HavePossibleFixes.HavePossibleServiceAccountsFix && Rad_FixServiceAccounts.IsChecked == true)
            {
                Script_ServiceAccounts = GenerateServiceAccountsList_Passive();
            }
            if (HavePossibleFixes.HavePossiblePoliciesFix && Rad_FixPolicies.IsChecked == true)
            {
                Script_Policies = GeneratePoliciesList_Passive();
            }

            if (HavePossibleFixes.HavePossibleInstallerCacheFix && Rad_FixInstallerCache.IsChecked == true)
            {
                Script_InstallerCacheFix = GenerateInstallerCacheList_Passive();
            }

            if (HavePossibleFixes.HavePossibleDotNetFix && Rad_FixDotNet.IsChecked == true)
            {
                Script_DotNetFix = GenerateDotNetList_Passive();
            }

            string folder = pkgitem.FilePathName;
            int lastslashplace = pkgitem.FilePathName.LastIndexOf('\\');
            // The default folder is the package file's directory; when the only backslash is at
            // position 0, or there is none, the full FilePathName is used instead.
            if (lastslashplace > 0) { folder = pkgitem.FilePathName.Substring(0, lastslashplace); }

            string shortname = pkgitem.Name;

            // No separator is added, so a package named "MyPkg" gives "MyPkgApply_AutomatedFixes".
            string fileonly = shortname + "Apply_AutomatedFixes";


            if (autosave == false)
            {
                // The cursor is reset before the modal dialog so that the user sees the normal
                // pointer. On the autosave path it is not reset here.
                Mouse.OverrideCursor = null;
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.InitialDirectory = folder;
                dlg.FileName = fileonly;
                dlg.DefaultExt = ".ps1";
                dlg.Filter = "PowerShell Script .ps1)|*.ps1";
                Nullable<bool> result = dlg.ShowDialog();
                // ShowDialog returns false or null when the user cancels; only true saves, and
                // otherwise no file is written.
                if (result == true)
                {
                    SaveTheBigFixScriptFile_Passive(dlg.FileName, ForUserPub, Script_ShortcutFix, Script_AppCapabilitiesFix, Script_AppPathFixup, Script_PathToAppPathFixup, Script_ServiceAccounts, Script_Policies, Script_InstallerCacheFix, Script_DotNetFix);
                }
            }
            else
            {
                // Autosave writes "<folder>\<name>Apply_AutomatedFixes.ps1" without prompting;
                // File.CreateText replaces any existing file of that name.
                SaveTheBigFixScriptFile_Passive(folder + "\\" + fileonly + ".ps1", ForUserPub, Script_ShortcutFix, Script_AppCapabilitiesFix, Script_AppPathFixup, Script_PathToAppPathFixup, Script_ServiceAccounts, Script_Policies, Script_InstallerCacheFix, Script_DotNetFix);
            }
        }


        /// <summary>
        /// Writes the script: a comment header naming this assembly's version and the publishing
        /// mode, the module import and elevation lines, then each section's lines verbatim. The
        /// order is shortcuts, capabilities, app paths, path, policies, service accounts, installer
        /// cache and .NET, so policies come before service accounts, unlike the parameter order.
        /// </summary>
        private void SaveTheBigFixScriptFile_Passive(string fullpathname, bool ForUserPub, List<string> ShortcutScript, List<string> AppCapabilitiesScript, List<string> AppPathScript, List<string> PathScript, List<string> ServiceAccountsScript, List<string> PoliciesScript, List<string> InstallCacheScript, List<string> DotNetScript)
        {
            // Any exception, for example from an invalid or inaccessible path, is caught and
            // discarded below. The caller gets no sign of it, and lines written before the failure
            // stay in the file.
            try
            {
                string text = "";

                // The using block disposes the writer and closes the file even when a write
                // throws.
                using (StreamWriter writer = File.CreateText(fullpathname))
                {
                    writer.WriteLine("# This PowerShell script generated by AppV_Manage Analyzer version " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    if (ForUserPub) { writer.WriteLine("# Script to improve the packages functionality and performance (for User Publishing)."); }
                    else { writer.WriteLine("# Script to improve the packages functionality and performance (for Machine/Global Publishing)."); }
                    writer.WriteLine("# This might include:");
                    writer.WriteLine("#     Generate Fixes for Shortcuts.");
                    writer.WriteLine("#     Generate Registered Appliction Capabilities for FTAs.");
                    writer.WriteLine("#     Generate Fixes for AppPath for Start Menu Search.");
                    writer.WriteLine("#     Generate Fixes for Path to AppPath.");
                    writer.WriteLine("#     Generate Fixes for Service Accounts.");
                    writer.WriteLine("#     Generate Fixes for Policies.");
                    writer.WriteLine("#     Generate Fixes for removing unneeded Installer Cache Files.");
                    writer.WriteLine("#     Generate Fixes for DotNet (NGEN) Optimization.");
                    writer.WriteLine("# Use this script after installation of associated installer during packaging.");
                    writer.WriteLine("# ");
                    // Every section command comes from the PassiveInstall module, which is
                    // imported from a fixed path, and elevation is requested before any section
                    // runs.
                    writer.WriteLine("Import-module \"C:\\Program Files\\WindowsPowerShell\\Modules\\PassiveInstall\\PassiveInstall.dll\"");
                    writer.WriteLine("Approve-PassiveElevation -AsAdmin");
                    writer.WriteLine("");

                    foreach (string line in ShortcutScript) 
                    { 
                        writer.WriteLine(line);
                        text += line + "\n";
                    }

                    foreach (string line in AppCapabilitiesScript)
                    {
                        writer.WriteLine(line);
                        text += line + "\n";
                    }
                    foreach (string line in AppPathScript)
                    {
                        writer.WriteLine(line);
                        text += line + "\n";
                    }
                    foreach (string line in PathScript)
                    {
                        writer.WriteLine(line);
                        text += line + "\n";
                    }
                    foreach (string line in PoliciesScript)
                    {
                        writer.WriteLine(line);
                        text += line + "\n";
                    }
                    foreach (string line in ServiceAccountsScript)
                    {
                        writer.WriteLine(line);
                        text += line + "\n";
                    }

                    foreach (string line in InstallCacheScript)
                    {
                        writer.WriteLine(line);
                        text += line + "\n";
                    }

                    foreach (string line in DotNetScript)
                    {
                        writer.WriteLine(line);
                        text += line + "\n";
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Installer-cache section that defines two PowerShell helper functions inside the script
        /// itself instead of calling the PassiveInstall cmdlets. Unreferenced files below a
        /// subfolder are removed by exact path, and unreferenced top-level files are left to a
        /// date-based helper that is called once at the end.
        /// </summary>
        private List<string> GenerateInstallerCacheList()
        {
            List<string> LinesToReturn = new List<string>();
            LinesToReturn.Add(" ");
            LinesToReturn.Add("##### Start of Installer Cache File Fixups.");
            LinesToReturn.Add("Write-Host \"Starting Installer Cache File Fixups.\"");

            LinesToReturn.Add("# Utility function to remove file from installer cache if present.");
            LinesToReturn.Add("# Sometimes they go away, like an ico file when exe is removed.");
            // The helper tests the path first, so a file that is already gone is skipped without
            // an error.
            LinesToReturn.Add("function Remove-FileIfPresent {");
            LinesToReturn.Add("    Param( $fpath )");
            LinesToReturn.Add("    if (Test-Path \"$fpath\") {");
            LinesToReturn.Add("        Write-host \"Removing $($fpath)  -Force\"");
            LinesToReturn.Add("        rm \"$($fpath)\" -Force");
            LinesToReturn.Add("    }");
            LinesToReturn.Add("}");
            LinesToReturn.Add(" ");
            LinesToReturn.Add("# Utility function to remove any top-level installer file by date.");
            LinesToReturn.Add("# This is needed becuase often the original msi is cached as a random filename here with creation/lastwrite dates of orig installer and lastaccess of today.");
            // The helper removes each item directly under C:\Windows\Installer whose last access
            // date is today. When it is passed $true, folders are skipped and only files are
            // removed.
            LinesToReturn.Add("function Remove-RecentInstallerFilesTopLevelIfToday {");
            LinesToReturn.Add("  Param( $SkipFolder ) ");
            LinesToReturn.Add("    $today = Get-Date");
            LinesToReturn.Add("    foreach ($x in Get-ChildItem \"C:\\Windows\\Installer\") { ");
            LinesToReturn.Add("        if (!$x.FullName.Substring(21).Contains(\"\\\")) {");
            LinesToReturn.Add("            if ($x.LastAccessTime.Date.Equals($today.Date)) {");
            LinesToReturn.Add("                if (!$x.PSIsContainer -or !$SkipFolder) {");
            LinesToReturn.Add("                   Write-host \"Removing $($x.FullName)\" -Force");
            LinesToReturn.Add("                   rm \"$($x.FullName)\" -Force");
            LinesToReturn.Add("                }");
            LinesToReturn.Add("            }");
            LinesToReturn.Add("        } ");
            LinesToReturn.Add("    } ");
            LinesToReturn.Add("}");
            LinesToReturn.Add(" ");


            // Both flags only decide whether and how the date-based helper is called after the
            // loop.
            bool TopMSIFilesToProccess = false;
            bool TopLevelDirsOrFilesProcessed = false;

            foreach (anal_InstallerCacheFile installercachefile in analyzed_installercachefiles.InstallerCacheFiles)
            {
                if (!installercachefile.ReferencedBySomething)
                {
                    // The path is translated to its machine form and upper-cased. "%24" becomes
                    // "`$" because the path is placed in double quotes, where PowerShell would
                    // otherwise expand "$" as a variable.
                    String psipath = MainWindow.StringTranslationClass.translateRootFormPath(pkgitem, installercachefile.Path, false).ToUpper();

                    // Now we need to quote a powershell escape character
                    psipath = psipath.Replace("%24", "`$");

                    // The same 21-character skip that the generated helper uses decides depth: a
                    // further backslash means the file is below a subfolder and is removed by
                    // exact path.
                    if (psipath.Substring(21).Contains("\\"))
                    {
                        LinesToReturn.Add("Remove-FileIfPresent \"" + psipath + "\"");
                    }
                    else
                    {
                        //skip, process top level files with powershell funct, to do a date check.
                        TopMSIFilesToProccess = true;
                    }
                }
                else
                {
                    // Set by any referenced entry, whatever its depth; it makes the helper skip
                    // folders.
                    TopLevelDirsOrFilesProcessed = true;
                }
            }

            // The helper is called at most once, and only when an unreferenced top-level file was
            // seen.
            if (TopMSIFilesToProccess)
            {
                if (TopLevelDirsOrFilesProcessed)
                {
                    LinesToReturn.Add("Remove-RecentInstallerFilesTopLevelIfToday $true");
                }
                else
                {
                    LinesToReturn.Add("Remove-RecentInstallerFilesTopLevelIfToday $false");
                }
            }

            LinesToReturn.Add("Write-Host \"Ending Installer Cache File Fixups.\"");
            LinesToReturn.Add("##### End of Installer Cache File Fixups.");
            LinesToReturn.Add(" ");

            return LinesToReturn;
        }

        /// <summary>
        /// Installer-cache section built from PassiveInstall cmdlets. Unreferenced files below a
        /// subfolder are removed by folder and exact name, and their folders are queued for removal
        /// afterwards. Unreferenced top-level files are grouped into wildcard removals limited to
        /// today, or else removed by exact name.
        /// </summary>
        private List<string> GenerateInstallerCacheList_Passive()
        {
            List<string> LinesToReturn = new List<string>();
            LinesToReturn.Add(" ");
            LinesToReturn.Add("##### Start of Installer Cache File Fixups.");
            LinesToReturn.Add("Write-Host \"Starting Installer Cache File Fixups.\"");
            LinesToReturn.Add(" ");

            bool done_installmsifiles = false;
            bool done_installmspfiles = false;
            bool done_sourcehashfolder = false;
            // CheckFoldersAtEnd is a field shared with AppendToCheckListIfNew; it is reset at the
            // start of each call and cleared again after use.
            CheckFoldersAtEnd = new List<string>();

            foreach (anal_InstallerCacheFile installercachefile in analyzed_installercachefiles.InstallerCacheFiles)
            {
                if (!installercachefile.ReferencedBySomething)
                {
                    String psipath = MainWindow.StringTranslationClass.translateRootFormPath(pkgitem, installercachefile.Path, false).ToUpper();

                    // Now we need to quote a powershell escape character
                    psipath = psipath.Replace("%24", "`$");

                    if (psipath.Substring(21).Contains("\\"))
                    {
                        int lastslashplace = psipath.LastIndexOf('\\');
                        // For example "C:\WINDOWS\INSTALLER\SUB\A.ICO" gives -Folder
                        // "C:\WINDOWS\INSTALLER\SUB" and -Pattern "A.ICO".
                        LinesToReturn.Add("Remove-PassiveInstallerCacheFilePattern  -Folder " + DoubleQuoteMe(psipath.Substring(0, lastslashplace)) + " -Pattern " + DoubleQuoteMe(psipath.Substring(lastslashplace + 1)));

                        // append, unless already in list.
                        AppendToCheckListIfNew(psipath.Substring(0, lastslashplace));
                    }
                    else
                    {
                        // SourceHash, .msi and .msp top-level files each produce one wildcard line
                        // with -IfToday, the first time one of them is seen. The done flags keep
                        // later files of the same kind from adding duplicate lines.
                        if (psipath.Substring(21).ToUpper().StartsWith("SOURCEHASH"))
                        {
                            if (!done_sourcehashfolder)
                            {
                                LinesToReturn.Add("Remove-PassiveInstallerCacheFilePattern -Folder " + SingleQuoteMe("C:\\Windows\\Installer") + " -Pattern " + DoubleQuoteMe("SourceHash*") + " -IfToday");
                            }
                            done_sourcehashfolder = true;
                        }
                        else if (psipath.Substring(21).ToUpper().EndsWith(".MSI"))
                        {
                            if (!done_installmsifiles)
                            {
                                LinesToReturn.Add("Remove-PassiveInstallerCacheFilePattern -Folder " + SingleQuoteMe("C:\\Windows\\Installer") + " -Pattern " + DoubleQuoteMe("*.msi") + " -IfToday");
                            }
                            done_installmsifiles = true;
                        }
                        else if (psipath.Substring(21).ToUpper().EndsWith(".MSP"))
                        {
                            if (!done_installmspfiles)
                            {
                                LinesToReturn.Add("Remove-PassiveInstallerCacheFilePattern -Folder " + SingleQuoteMe("C:\\Windows\\Installer") + " -Pattern " + DoubleQuoteMe("*.msp") + " -IfToday");
                            }
                            done_installmspfiles = true;
                        }
                        else
                        {
                            // Any other top-level file is removed by exact name, without -IfToday,
                            // from the folder before its last backslash.
                            int lastslashplace = psipath.LastIndexOf('\\');
                            LinesToReturn.Add("Remove-PassiveInstallerCacheFilePattern  -Folder " + DoubleQuoteMe(psipath.Substring(0, lastslashplace)) + " -Pattern " + DoubleQuoteMe(psipath.Substring(lastslashplace + 1)));
                        }
                    }
                }
            }

            // Folder removals come after every file removal so that -IfEmpty is tested once the
            // files are gone. Each folder appears once, newest first, because
            // AppendToCheckListIfNew inserts at the front.
            foreach (string folder in CheckFoldersAtEnd)
            {
                LinesToReturn.Add("Remove-PassiveInstallerCacheFolders -Folder " + DoubleQuoteMe(folder) + " -IfEmpty -IfToday");
            }
            CheckFoldersAtEnd.Clear();

            LinesToReturn.Add("Write-Host \"Ending Installer Cache File Fixups.\"");
            LinesToReturn.Add("##### End of Installer Cache File Fixups.");
            LinesToReturn.Add(" ");

            return LinesToReturn;
        }

        /// <summary>
        /// Adds a folder at the front of CheckFoldersAtEnd unless an equal string is already
        /// present; the comparison is ordinal and case-sensitive, by a linear scan.
        /// </summary>
        private void AppendToCheckListIfNew(string item)
        {
            foreach(string placed_item in CheckFoldersAtEnd)
            {
                if (item.Equals(placed_item)) {return;}
            }
            CheckFoldersAtEnd.Insert(0, item);
        }

        /// <summary>
        /// Path section: each application inside the package, or with a target beginning
        /// "[{AppVPackageDrive}]", gets an App Path search whose -Path is the package's first
        /// recorded PATH change. The section then emits script lines that strip that change's
        /// folders from $Env:Path.
        /// </summary>
        private List<string> GeneratePathList_Passive(bool ForUserPub)
        {
            List<string> AllThePathFixes = new List<string>();

            AllThePathFixes.Add(" ");
            AllThePathFixes.Add("##### Start of Path to AppPath Fixups.");
            AllThePathFixes.Add("Write-Host \"Starting Path to AppPath Fixups.\"");
            AllThePathFixes.Add(" ");

            foreach (AnalyzedApplication app in analyzed_applications.applist)
            {
                if (app.app.targetinpackage || app.app.target.StartsWith("[{AppVPackageDrive}]"))
                {
                    String target = app.app.target;

                    String target_psi = MainWindow.StringTranslationClass.translatepaths(pkgitem, target, false);
                    string[] segarray = target_psi.Split('\\');

                    // Only anal_PathChange[0] is read, and after translation its leading
                    // semicolons are trimmed, so ";C:\Pkg\bin" becomes "C:\Pkg\bin".
                    String searchfolder_psi = MainWindow.StringTranslationClass.translatepaths(pkgitem, analyzed_envvars.anal_PathChange[0].Value, false);
                    searchfolder_psi = searchfolder_psi.TrimStart(';');

                    AllThePathFixes.Add("New-PassiveAppPathSearch  -Target " + DoubleQuoteMe(target_psi) + " -Alias " + DoubleQuoteMe(segarray[segarray.Length - 1]) + " -Path " + DoubleQuoteMe(searchfolder_psi));
                }
            }

            // Experiment:  See if we can remove the path when done...
            string[] pathsasarray = analyzed_envvars.anal_PathChange[0].Value.Split(';');
            // The script copies $Env:Path, removes each translated entry by plain text
            // replacement, turns ";;" into ";" and writes the result back. For example
            // "C:\A;C:\Pkg\bin;C:\B" becomes "C:\A;;C:\B" and then "C:\A;C:\B". Setting $Env:Path
            // changes only the running PowerShell process.
            AllThePathFixes.Add("$TmpPath = $Env:Path");
            foreach (string path in pathsasarray)
            {
                // Empty segments, from leading, trailing or doubled semicolons, are skipped so
                // that no line tries to replace an empty string.
                if (path.Length > 0)
                {
                    string actualpath = MainWindow.StringTranslationClass.translatepaths(pkgitem, path, false);
                    AllThePathFixes.Add("$TmpPath = $TmpPath.Replace(\"" + actualpath + "\", \"\")");
                }
            }
            AllThePathFixes.Add("$TmpPath = $TmpPath.Replace(\";;\", \";\")");
            AllThePathFixes.Add("$Env:Path = $TmpPath");

            AllThePathFixes.Add("Write-Host \"Ending AppPath for StartMenu Search Fixups.\"");
            AllThePathFixes.Add("##### End of AppPath for StartMenu Search Fixups.");
            AllThePathFixes.Add(" ");

            return AllThePathFixes;
        }

        /// <summary>
        /// Policies section: one Remove-PassiveRegistryItem line for each policy in the removal
        /// list, with the hive chosen from the item's prefix.
        /// </summary>
        private List<string> GeneratePoliciesList_Passive()
        {
            List<string> AllThePolicyFixes = new List<string>();

            AllThePolicyFixes.Add(" ");
            AllThePolicyFixes.Add("##### Start of Policies Fixups.");
            AllThePolicyFixes.Add("Write-Host \"Starting Policies Fixups.\"");
            AllThePolicyFixes.Add(" ");

            foreach (anal_policy policy in analyzed_policies.anal_RemovePolicies)
            {
                // An item beginning "MACHINE" goes to HKLM, and Substring(8) drops those seven
                // letters plus the following separator, so "MACHINE\Software\Policies\Foo" gives
                // "Software\Policies\Foo".
                if (policy.RegItem.StartsWith("MACHINE"))
                {
                    AllThePolicyFixes.Add("Remove-PassiveRegistryItem -Hive " + DoubleQuoteMe("HKLM") + " -Item " + DoubleQuoteMe(policy.RegItem.Substring(8)));
                }
                else
                {
                    // Any other item goes to HKCU, and its first five characters are dropped.
                    AllThePolicyFixes.Add("Remove-PassiveRegistryItem -Hive " + DoubleQuoteMe("HKCU") + " -Item " + DoubleQuoteMe(policy.RegItem.Substring(5)));
                }
            }

            AllThePolicyFixes.Add("Write-Host \"Ending Policies Fixups.\"");
            AllThePolicyFixes.Add("##### End of Policies Fixups.");
            AllThePolicyFixes.Add(" ");

            return AllThePolicyFixes;
        }
    }
}
