/*
 * Shows the results of a .NET analysis of a package's cached files in two grids, and can write a
 * PowerShell script that runs ngen on the files flagged as missing a native image. The constructor
 * binds the item list. The script button walks every flagged item. It finds the matching entries
 * in the analyzed application, non-application and DLL lists by comparing normalized path endings.
 * For each match it writes one ngen call, using the item's runtime version, the bitness of the
 * match, and an install-time path. NativeStringForFile, ReplaceVfsVariable and
 * TranslateBracketToRootForm convert between cache paths, package-root paths and real install
 * locations.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using AppV_Manage.Analyzer;
using Microsoft.Win32;

namespace AppV_Manage;

/// <summary>
///     Interaction logic for AnalyzedDotNetView.xaml
/// </summary>
public partial class AnalyzedDotNetView : Window
{
    /// <summary>
    /// The analyzed cached files shown in the main grid; the script generator also walks this same
    /// collection.
    /// </summary>
    public ObservableCollection<AnalyzeDotNetCachedItem> Items;

    /// <summary>
    /// Source of the package's file location, name, PVAD folder and the sequencing bitness used
    /// when VFS tokens are mapped.
    /// </summary>
    private PkgItem pkgitem;
    /// <summary>
    /// Provides the applist, nonapplist and dlllist collections that flagged files are matched
    /// against to decide bitness.
    /// </summary>
    private AnalyzeApplications analyzedApplications;

    public AnalyzedDotNetView(ObservableCollection<AnalyzeDotNetCachedItem> Items, PkgItem pkgitem,
        AnalyzeApplications analyzedApplications)
    {
        this.Items = Items;
        this.pkgitem = pkgitem;
        this.analyzedApplications = analyzedApplications;
        InitializeComponent();
        // Binding the collection itself means later changes to it appear in the grid without
        // rebinding.
        DG_NonGAC.ItemsSource = this.Items;
        InformationLabel.Content = Items.Count + " files analyzed.";
    }

    private void Button_Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Button_GenScript_Click(object sender, RoutedEventArgs e)
    {
        var saveFileDialog1 = new SaveFileDialog();
        // Uses the folder of the package file as the dialog's starting folder; a path with no
        // backslash, or one only at index 0, leaves the dialog default.
        var lastslash = pkgitem.FilePathName.LastIndexOf('\\');
        if (lastslash > 0) saveFileDialog1.InitialDirectory = pkgitem.FilePathName.Substring(0, lastslash);
        saveFileDialog1.FileName = pkgitem.Name + "PostInstall_ExtraNgen";
        saveFileDialog1.DefaultExt = ".ps1";
        saveFileDialog1.Filter = "PowerShell Script (.ps1)|*.ps1";
        if (saveFileDialog1.ShowDialog() == true)
        {
            // The wait cursor is cleared on both the error path and after the block, so it never
            // outlives the click.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                using (var file = File.CreateText(saveFileDialog1.FileName))
                {
                    // The emitted function picks Framework or Framework64 under the Windows folder
                    // from $isx64, then the runtime version subfolder. If that ngen.exe is missing
                    // and the version is not v4.x, it falls back to the v4.0.30319 ngen. It queues
                    // the install at priority 3.
                    file.WriteLine("Function Compile-NativeInterface([int]$isx64, [string]$DotNetVerStr, [string]$file)");
                    file.WriteLine("{");
                    file.WriteLine("   $cmdb = $Env:windir");
                    file.WriteLine("   $cmdb = $cmdb  + \"\\Microsoft.NET\\Framework\"");
                    file.WriteLine("   if ($isx64 -eq 1) { $cmdb = $cmdb + \"64\"}");
                    file.WriteLine("   $cmd = $cmdb + \"\\\" + $DotNetVerStr + \"\\ngen.exe\"");
                    file.WriteLine("   if (!(Test-Path -Path $cmd) -and !($DotNetVerStr -like \"v4.*\")) { $cmd = $cmdb + \"\\v4.0.30319\\ngen.exe\" } ");
                    file.WriteLine("   write-host Compiling  `\"$file`\" ");
                    file.WriteLine("   $err = Start-Process -Wait $cmd -ArgumentList \"Install\", `\"$file`\",\"/Queue:3\" *>&1");
                    file.WriteLine("   Write-host $err ");
                    file.WriteLine("}");
                    file.WriteLine();

                    file.WriteLine("Write-host Perform additional Native Image generation for DotNet.");

                    // Items with an unflagged native image still go through path normalization
                    // here, but they produce no output.
                    foreach (var item in Items)
                    {
                        // An item path with no "Root\" makes Substring(-1) throw. The catch below
                        // then reports the error, and the lines already written stay in the file.
                        var i = item.FullName.IndexOf("Root\\");
                        var compareFileName = item.FullName.Substring(i);
                        // Normalizes to the form used for matching: forward slashes, %-encoded
                        // space and braces, upper case. Example: "C:\c\Root\VFS\ProgramFilesX86\My
                        // App\a.exe" becomes "ROOT/VFS/PROGRAMFILESX86/MY%20APP/A.EXE".
                        compareFileName = compareFileName.Replace('\\', '/').Replace(" ", "%20").Replace("{", "%7B")
                            .Replace("}", "%7D").ToUpper();
                        if (item.MissingNIInPackage)
                        {
                            // Computed once per flagged item and reused by every matching line
                            // below; it can be null when the path has no "\Root\" segment.
                            var nativeFileName = NativeStringForFile(item.FullName);

                            // Only .EXE files are compared against applications and
                            // non-applications. Each entry whose path ends the item path writes
                            // its own line, so several matches give repeated ngen calls.
                            if (compareFileName.EndsWith(".EXE"))
                            {
                                //look through the exes
                                foreach (var app in analyzedApplications.applist)
                                {
                                    // Application targets are in bracket-token form, so they are
                                    // first rewritten to the Root form. Then they get the same
                                    // encoding as the item path, so that EndsWith compares like
                                    // with like.
                                    var appMatchName = TranslateBracketToRootForm(app.app.target).Replace('\\', '/')
                                        .Replace(" ", "%20").Replace("{", "%7B").Replace("}", "%7D").ToUpper();
                                    if (compareFileName.EndsWith(appMatchName))
                                    {
                                        var x64 = 0;
                                        // && binds tighter than ||, so this reads as x64, or
                                        // AnyCPU while this tool runs as a 64-bit process; x86 and
                                        // everything else stay 0.
                                        if (app.bitwin.exebittype == ExeBitType.x64 || app.bitwin.exebittype == ExeBitType.AnyCPU && Environment.Is64BitProcess) x64 = 1;
                                        // The runtime version goes in unquoted, as the
                                        // $DotNetVerStr argument. The path is double-quoted, so
                                        // any $Env: prefix from ReplaceVfsVariable is expanded by
                                        // PowerShell when the script runs.
                                        file.WriteLine("Compile-NativeInterface {0} {1} \"{2}\"", x64,
                                            item.ImageRuntimeVersion, nativeFileName);
                                    }
                                }

                                //now the non apps
                                foreach (var nonapp in analyzedApplications.nonapplist)
                                {
                                    // Non-app paths are archive entry names, already slash- and
                                    // %-encoded, so they are only upper-cased.
                                    if (compareFileName.EndsWith(nonapp.pathname.ToUpper()))
                                    {
                                        var x64 = 0;
                                        // Same bitness rule as for applications.
                                        if (nonapp.bitwin.exebittype == ExeBitType.x64 || nonapp.bitwin.exebittype == ExeBitType.AnyCPU && Environment.Is64BitProcess) x64 = 1;
                                        file.WriteLine("Compile-NativeInterface {0} {1} \"{2}\"", x64,
                                            item.ImageRuntimeVersion, nativeFileName);
                                    }
                                }
                            }

                            // DLLs are matched only against the DLL list, whose path names are
                            // encoded here the same way as the item path.
                            if (compareFileName.EndsWith(".DLL"))
                                foreach (var adll in analyzedApplications.dlllist)
                                {
                                    var dllMatch = adll.pathname.Replace('\\', '/').Replace(" ", "%20")
                                        .Replace("{", "%7B").Replace("}", "%7D").ToUpper();
                                    if (compareFileName.EndsWith(dllMatch))
                                    {
                                        var x64 = 0;
                                        // Same bitness rule as for applications.
                                        if (adll.bitwin.exebittype == ExeBitType.x64 || adll.bitwin.exebittype == ExeBitType.AnyCPU && Environment.Is64BitProcess) x64 = 1;
                                        file.WriteLine("Compile-NativeInterface {0} {1} \"{2}\"", x64,
                                            item.ImageRuntimeVersion, nativeFileName);
                                    }
                                }
                        }
                    }

                    file.WriteLine("Write-host Native Image generations complete.");
                    // Pauses the script for five seconds at the end, after the completion message.
                    file.WriteLine("Sleep 5");
                    file.Flush();
                }
            }
            catch (Exception ex)
            {
                // The cursor is reset before the modal message box so that the box does not show a
                // wait cursor.
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message, "Analyzer Script Generation Error");
            }

            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// Maps a cache path to where the file lives once installed. Example:
    /// "C:\c\Root\VFS\ProgramFilesX86\App\a.dll" gives "C:\Program Files (x86)\App\a.dll" on an
    /// x64-sequenced package. A non-VFS path "C:\c\Root\bin\a.dll" gives
    /// "C:\&lt;PVAD&gt;\bin\a.dll".
    /// </summary>
    private string NativeStringForFile(string FullCacheFileName)
    {
        string ret = null;
        // A missing "\Root\" gives -1 + 6 = 5. A match at index 0 gives 6. Both return null
        // through the check below.
        var i = FullCacheFileName.IndexOf("\\Root\\") + 6;
        if (i <= 6) return ret;

        var compareFileName = FullCacheFileName.Substring(i);

        if (compareFileName.StartsWith("VFS\\"))
        {
            var vfs = compareFileName.Substring(4); //drop off the VFS\
            // The first segment after "VFS\" is the token. A VFS path with no further backslash
            // makes l -1, and Substring throws.
            var l = vfs.IndexOf('\\');
            // An unknown token maps to null, and concatenating null leaves only the "\rest" part
            // of the path.
            ret = ReplaceVfsVariable(vfs.Substring(0, l)) + vfs.Substring(l);
        }
        else
        {
            // Files outside VFS are placed under the package's PVAD folder on drive C.
            ret = "C:\\" + pkgitem.Archive_PVAD + "\\" + compareFileName;
        }

        return ret;
    }

    /// <summary>
    /// The switch is case-sensitive, so a token differing only in case falls through to default.
    /// X86 folders depend on whether the package was sequenced on x64. Per-user and shared
    /// locations are returned as $Env: expressions for PowerShell to expand, while fixed folders
    /// are returned as literal C: paths.
    /// </summary>
    private string ReplaceVfsVariable(string varString) //only one of these for all variations
    {
        switch (varString)
        {
            case "AppVPackageRoot":
                return "C:\\" + pkgitem.Archive_PVAD;
            case "ProgramFilesX64":
            case "ProgramFiles":
                return @"C:\Program Files";
            case "ProgramFilesX86":
                // On a package sequenced on x86, ProgramFilesX86 content lands in plain Program
                // Files.
                if (pkgitem.PkgAppxManifest.manifest.prerequisites.SequencedOnX64) return @"C:\Program Files (x86)";
                return @"C:\Program Files";
            case "ProgramFilesCommon":
            case "ProgramFilesCommonx64":
            case "ProgramFilesCommonX64":
                return @"C:\Program Files\Common Files";
            case "ProgramFilesCommonX86":
                if (pkgitem.PkgAppxManifest.manifest.prerequisites.SequencedOnX64) return @"C:\Program Files (x86)\Common Files";
                return @"C:\Program Files\Common Files";
            case "Common AppData":
                return @"$Env:ALLUSERSPROFILE";
            case "Device Metadata Store":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\DeviceMetaDataStore";
            case "PublicGameTasks":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\GameExplorer";
            case "CommonRingtones":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\Ringtones";
            case "Common Start Menu":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\Start Menu";
            case "Common Programs":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\Start Menu\Programs";
            case "Common Administrative Tools":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\Start Menu\Programs\Administrative Tools";
            case "Common Startup":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\Start Menu\Programs\Startup";
            case "Common Templates":
                return @"$Env:ALLUSERSPROFILE\Microsoft\Windows\Templates";
            case "UserProfiles":
                return @"C:\Users";
            case "AppVAllUsersDir":
                return @"C:\Users\All Users";
            case "Public":
                return @"C:\Users\Public";
            case "Common Desktop":
                return @"C:\Users\Public\Desktop";
            case "Common Documents":
                return @"C:\Users\Public\Documents";
            case "CommonDownloads":
                return @"C:\Users\Public\Downloads";
            case "CommonLibraries":
                return @"C:\Users\Public\Libraries";
            case "RecordedTVLibrary":
                return @"C:\Users\Public\RecordedTV.library-ms";
            case "CommonMusic":
                return @"C:\Users\Public\Music";
            case "SampleMusic":
                return @"C:\Users\Public\Music\Samples";
            case "CommonPictures":
                return @"C:\Users\Public\Pictures";
            case "SamplePictures":
                return @"C:\Users\Public\Pictures\Samples";
            case "CommonVideo":
                return @"C:\Users\Public\Videos";
            case "SampleVideos":
                return @"C:\Users\Public\Videos\Samples";
            case "Profile":
                return @"$Env:USERPROFILE";
            case "Local AppData":
                return @"$Env:LocalAppData";
            case "Local AppDataLow":
                return @"$Env:USERPROFILE\AppData\LocalLow";
            case "Original Images":
                return @"$Env:LocalAppData\Microsoft\Windows Photo Gallery\Original Images";
            case "CD Burning":
                return @"$Env:LocalAppData\Microsoft\Windows\Burn\Burn";
            case "GameTasks":
                return @"$Env:LocalAppData\Microsoft\Windows\GameExplorer";
            case "History":
                return @"$Env:LocalAppData\Microsoft\Windows\History";
            case "Ringtones":
                return @"$Env:LocalAppData\Microsoft\Windows\Ringtones";
            case "Cache":
                return @"$Env:LocalAppData\Microsoft\Windows\Temporary Internet Files";
            case "UserProgramFiles":
                return @"$Env:LocalAppData\Programs";
            case "UserProgramFilesCommon":
                return @"$Env:LocalAppData\Programs\Common";
            case "AppData":
                return @"$Env:AppData";
            case "CredentialManager":
                return @"$Env:AppData\Microsoft\Credentials";
            case "Quick Launch":
                return @"$Env:AppData\Microsoft\Internet Explorer\Quick Launch";
            case "User Pinned":
                return @"$Env:AppData\Microsoft\Internet Explorer\Quick Launch\User Pinned";
            case "ImplicitAppShortcuts":
                return @"$Env:AppData\Microsoft\Internet Explorer\Quick Launch\User Pinned\ImplicitAppShortcuts";
            case "DpapiKeys":
                return @"$Env:AppData\Microsoft\Protect";
            case "SystemCertificates":
                return @"$Env:AppData\Microsoft\SystemCertificates";
            case "Cookies":
                return @"$Env:AppData\Microsoft\Windows\Cookies";
            case "Libraries":
                return @"$Env:AppData\Microsoft\Windows\Libraries";
            case "DocumentsLibrary":
                return @"$Env:AppData\Microsoft\Windows\Libraries\Documents.library-ms";
            case "MusicLibrary":
                return @"$Env:AppData\Microsoft\Windows\Libraries\Music.library-ms";
            case "PicturesLibrary":
                return @"$Env:AppData\Microsoft\Windows\Libraries\Pictures.library-ms";
            case "VideosLibrary":
                return @"$Env:AppData\Microsoft\Windows\Libraries\Videos.library-ms";
            case "NetHood":
                return @"$Env:AppData\Microsoft\Windows\Network Shortcuts";
            case "PrintHood":
                return @"$Env:AppData\Microsoft\Windows\Printer Shortcuts";
            case "Recent":
                return @"$Env:AppData\Microsoft\Windows\Recent";
            case "SendTo":
                return @"$Env:AppData\Microsoft\Windows\SendTo";
            case "Start Menu":
                return @"$Env:AppData\Microsoft\Windows\Start Menu";
            case "Programs":
                return @"$Env:AppData\Microsoft\Windows\Start Menu\Programs";
            case "Administrative Tools":
                return @"$Env:AppData\Microsoft\Windows\Start Menu\Programs\Administrative Tools";
            case "Startup":
                return @"$Env:AppData\Microsoft\Windows\Start Menu\Programs\Startup";
            case "Templates":
                return @"$Env:AppData\Microsoft\Windows\Templates";
            case "Contacts":
                return @"$Env:USERPROFILE\Contacts";
            case "Desktop":
                return @"$Env:USERPROFILE\Desktop";
            case "ThisPCDesktopFolder":
                return @"$Env:USERPROFILE\Desktop";
            case "Personal":
                return @"$Env:USERPROFILE\Documents";
            case "Downloads":
                return @"$Env:USERPROFILE\Downloads";
            case "Favorites":
                return @"$Env:USERPROFILE\Favorites";
            case "Links":
                return @"$Env:USERPROFILE\Links";
            case "My Music":
                return @"$Env:USERPROFILE\Music";
            case "Playlists":
                return @"$Env:USERPROFILE\Music\Playlists";
            case "My Pictures":
                return @"$Env:USERPROFILE\Pictures";
            case "PhotoAlbums":
                return @"$Env:USERPROFILE\Pictures\Slide Shows";
            case "SavedGames":
                return @"$Env:USERPROFILE\Saved Games";
            case "Searches":
                return @"$Env:USERPROFILE\Searches";
            case "My Videos":
                return @"$Env:USERPROFILE\Videos";
            case "Windows":
                return @"$Env:windir";
            case "Fonts":
                return @"$Env:windir\Fonts";
            case "SystemX86":
                // A package sequenced on x64 keeps 32-bit system files in SysWOW64; otherwise they
                // go to system32.
                if (pkgitem.PkgAppxManifest.manifest.prerequisites.SequencedOnX64)
                    return @"$Env:windir\SysWOW64";
                return @"$Env:windir\system32";
            case "ResourceDir":
                return @"$Env:windir\resources";
            case "System":
                return @"$Env:windir\system32";
            case "AppVSystem32CatRoot":
                return @"$Env:windir\system32\catroot";
            case "AppVSystem32CatRoot2":
                return @"$Env:windir\system32\catroot2";
            case "AppVSystem32DriversEtc":
                return @"$Env:windir\system32\drivers\etc";
            case "AppVSystem32DriverStore":
                return @"$Env:windir\system32\driverstore";
            case "AppVSystem32Logfiles":
                return @"$Env:windir\system32\logfiles";
            case "AppVSystem32Spool":
                return @"$Env:windir\system32\spool";

            default:
                // Callers receive null for any token not listed.
                return null;
        }
    }

    /// <summary>
    /// Expects a target shaped like "[{Token}]\rest": the two characters at the front and the two
    /// around "}" are dropped. Example: "[{ProgramFilesX86}]\App\a.exe" becomes
    /// "Root\VFS\ProgramFilesX86\App\a.exe", and "[{AppVPackageRoot}]\a.exe" becomes "Root\a.exe".
    /// </summary>
    private string TranslateBracketToRootForm(string targetstring)
    {
        // A target without '}' gives i = -1 and Substring(2, -3) throws; in the script generator
        // the catch reports it.
        var i = targetstring.IndexOf('}');
        if (targetstring.Substring(2, i - 2) == "AppVPackageRoot") return "Root" + targetstring.Substring(i + 2);
        return "Root\\VFS\\" + targetstring.Substring(2, i - 2) + targetstring.Substring(i + 2);
    }

    private void DG_NonGAC_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var lb = (System.Windows.Controls.DataGrid)sender;
        var i = lb.SelectedIndex;
        // SelectedIndex is -1 when nothing is selected, for example after the rows are cleared, so
        // the detail grid is emptied instead of showing stale rows.
        if (i < 0)
        {
            DG_NonGAC_Detail.ItemsSource = null;
            return;
        }
        // SelectedItem is the bound item itself, so the view's sort order does not matter.
        DG_NonGAC_Detail.ItemsSource = ((AnalyzeDotNetCachedItem)lb.SelectedItem).DepdendentAssemblies;
    }
}
