/*
 * A dialog that sets up a debug launch: the user picks one of a package's shortcuts or browses for
 * an executable, then edits the command, arguments and working directory and sets elevation and a
 * time limit. InitializeMe loads the manifest shortcuts, passing targets and working directories
 * through StringTranslationClass.translatepaths, and selects the first. Apply copies the controls
 * into the public Do* fields and sets ExitCode to 0; cancel sets it to -1. RequestResultsState
 * holds a DebugAppResultsState whose flags are all true by default.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using static AppV_Manage.MainWindow;

namespace AppV_Manage
{
    public class DebugAppResultsState
    {
        public bool DoVCOM = true;
        public bool DoVSVC = true;
        public bool DoSUBS = true;
        public bool DoProcs = true;
        public bool DoProcsKernelStartStop = true;
        public bool DoProcsKernelImageLoad = true;
        public bool DoProcsClientAppLaunch = true;
        public bool DoAPPS = true;
        /// <summary>
        /// True when at least one flag is set, so it returns true with the defaults.
        /// </summary>
        public bool AreAnyEnabled()
        {
            if (DoVCOM || DoVSVC || DoSUBS || DoProcs || DoProcsKernelStartStop || DoProcsKernelImageLoad || DoProcsClientAppLaunch  || DoAPPS)
            {
                return true;
            }
            return false;
        }
    }
    public class AppDebugShortcut
    {
        public string ShortcutName { get; set; }
        public string Target { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public AppDebugShortcut(string name, string target, string arguments, string description, string workingdirectory)
        {
            ShortcutName = name;
            Target = target;
            Arguments = arguments;
            Description = description;
            WorkingDirectory = workingdirectory;
        }
    }
    public partial class DebugApp : Window
    {
        public bool DoElevated;
        /// <summary>
        /// Stays 0 unless apply parses a whole number above zero from the time limit box.
        /// </summary>
        public int DoLimitSec;
        public ObservableCollection<AppDebugShortcut> DbgAppShortcuts
        {
            get { return _DbgAppShortcuts; }
        }
        private ObservableCollection<AppDebugShortcut> _DbgAppShortcuts = new ObservableCollection<AppDebugShortcut>();
        public int ExitCode = -1; // 0==Clicked RUN, -1==Clicked CANCEL
        public DebugAppResultsState RequestResultsState = new DebugAppResultsState();
        public string DoTarget = "";
        public string DoArguments = "";
        public string DoWorkingDirectory = "";
        /// <summary>
        /// PkgId and PkgVerId come from InitializeMe and are only used to point the browse dialog
        /// into the package folder; when PkgId is null the dialog keeps its own default folder.
        /// </summary>
        private string PkgId;
        private string PkgVerId;

        public DebugApp()
        {
            InitializeComponent();
        }

        public void InitializeMe(PkgItem p)
        {
            this.Title = "Debug Application Launcher: Package=" + p.Name;
            this.PkgId = p.PackageId;
            this.PkgVerId = p.VersionId;
            // The null and count checks guard the reads of element 0 below. With no shortcuts, the
            // text boxes and list stay empty.
            if (p.PkgAppxManifest != null && p.PkgAppxManifest.manifest.extensions.ShortcutList != null && p.PkgAppxManifest.manifest.extensions.ShortcutList.Count > 0)
            {
                foreach (AppVManifest.Shortcut sc in p.PkgAppxManifest.manifest.extensions.ShortcutList)
                {
                    string scname = sc.file;
                    string sctarget = sc.target;
                    string scarg = sc.arguments;
                    string scworkingdirectory = "";
                    // A null working directory becomes an empty string before translation.
                    if (sc.workingdirectory != null)
                    {
                        scworkingdirectory = sc.workingdirectory;
                    }
                    // Target and working directory are passed through the shared translatepaths
                    // with true; arguments and description are kept as written.
                    sctarget = MainWindow.StringTranslationClass.translatepaths(p, sc.target, true);
                    scworkingdirectory = MainWindow.StringTranslationClass.translatepaths(p, scworkingdirectory, true);
                    _DbgAppShortcuts.Add(new AppDebugShortcut(scname, sctarget, scarg, sc.description, scworkingdirectory));
                }
                // The first shortcut fills the boxes, and ScrollToEnd keeps the end of a long
                // command path in view.
                DbgApp_Cmd.Text = _DbgAppShortcuts[0].Target;
                DbgApp_Cmd.ScrollToEnd();
                DbgApp_Arg.Text = _DbgAppShortcuts[0].Arguments;
                DbgApp_WorkingDirectory.Text = _DbgAppShortcuts[0].WorkingDirectory;
                DbgApp_listBoxOfShortcuts.ItemsSource = this.DbgAppShortcuts;
                DbgApp_listBoxOfShortcuts.Items.Refresh();
                DbgApp_listBoxOfShortcuts.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Turns a path that begins with a [{token}] into a path under the package's Root folder.
        /// For example, [{AppVPackageRoot}] (19 characters) followed by \a.exe becomes &lt;install
        /// root&gt;\&lt;PackageId&gt;\&lt;VersionId&gt;\Root\ plus \a.exe. Any other token goes
        /// under Root\VFS\ with its brackets removed, so [{ProgramFilesX86}]\App\a.exe gives
        /// ...\Root\VFS\ProgramFilesX86\App\a.exe. Null returns an empty string, and text that does
        /// not begin with [{ is returned unchanged.
        /// </summary>
        private string translatepaths(PkgItem p, string inputstring)
        {
            string tempfixvar = inputstring;
            if (inputstring == null)
            {
                return "";
            }
            if (inputstring.StartsWith("[{"))
            {
                if (inputstring.StartsWith("[{AppVPackageRoot}]"))
                {
                    tempfixvar = MainWindow.Get_ClientConfigPackageInstallRoot() + @"\" + p.PackageId + @"\" + p.VersionId + @"\Root\";
                    if (inputstring.Length > 19)
                    {
                        tempfixvar = tempfixvar + inputstring.Substring(19);
                    }
                }
                else
                {
                    string first = inputstring.Substring(2);
                    int indxOfFirstEnd = first.IndexOf('}');
                    string second = first.Substring(0, indxOfFirstEnd);
                    if (first.Length > indxOfFirstEnd + 2)
                    {
                        second = second + first.Substring(indxOfFirstEnd + 2);
                    }
                    tempfixvar = MainWindow.Get_ClientConfigPackageInstallRoot() + @"\" + p.PackageId + @"\" + p.VersionId + "\\Root\\VFS\\" + second;
                    // When that VFS path exists as neither a file nor a folder, the first
                    // AV5SubList entry whose variablized text begins the input replaces that
                    // prefix with its real value. With no match, the VFS path is kept.
                    if (!System.IO.File.Exists(tempfixvar) && !System.IO.Directory.Exists(tempfixvar))
                    {
                        var av5sublist = new AV5SubList();
                        foreach (AV5SubListItem sub in av5sublist.Items)
                        {
                            if (inputstring.StartsWith(sub.variablized))
                            {
                                tempfixvar = sub.real + inputstring.Substring(sub.variablized.Length);
                                break;
                            }
                        }
                    }
                }
            }
            return tempfixvar;
        }

        /// <summary>
        /// The range check skips -1 (no selection) and any index past the list. A valid selection
        /// overwrites whatever was typed in the three boxes.
        /// </summary>
        private void DbgApp_listBoxOfShortcuts_Selected(object sender, RoutedEventArgs e)
        {
            if (DbgApp_listBoxOfShortcuts.SelectedIndex >= 0 && DbgApp_listBoxOfShortcuts.SelectedIndex < _DbgAppShortcuts.Count)
            {
                DbgApp_Cmd.Text = _DbgAppShortcuts[DbgApp_listBoxOfShortcuts.SelectedIndex].Target;
                DbgApp_Arg.Text = _DbgAppShortcuts[DbgApp_listBoxOfShortcuts.SelectedIndex].Arguments;
                DbgApp_WorkingDirectory.Text = _DbgAppShortcuts[DbgApp_listBoxOfShortcuts.SelectedIndex].WorkingDirectory;
            }
        }

        private void DbgApp_BrowseBt_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (PkgId != null)
            {
                // Starts the dialog at <install root>\<PackageId>\<VersionId>\Root, the same
                // layout used for shortcut paths.
                openFileDialog.InitialDirectory = MainWindow.Get_ClientConfigPackageInstallRoot() + @"\" + PkgId + @"\" + PkgVerId + "\\Root";
            }
            openFileDialog.DefaultExt = ".exe";
            openFileDialog.Filter = "Executable Files (.exe)|*.exe|All Files|*.*";
            // Picking a file clears the arguments and working directory, so values from the
            // previous shortcut are not carried over to the new command.
            if (openFileDialog.ShowDialog() == true && openFileDialog.FileName.Length > 0)
            {
                DbgApp_Cmd.Text = openFileDialog.FileName;
                DbgApp_Arg.Text = "";
                DbgApp_WorkingDirectory.Text = "";
            }
        }
        private void DbgApp_CancelBt_Click(Object sender, RoutedEventArgs e)
        {
            this.ExitCode = -1;
            this.DialogResult = false;
        }
        private void DbgApp_ApplyBt_Click(Object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) checkbox state leaves DoElevated at its prior value.
            if (DbgAppCB_Elevate.IsChecked.HasValue)
            {
                DoElevated = (bool)DbgAppCB_Elevate.IsChecked;
            }
            try
            {
                // Parse errors are swallowed: "30" sets 30, while "abc", "" or "0" leave the prior
                // limit.
                int newlimit = Convert.ToInt32(TimeLimitSec.Text);
                if (newlimit > 0)
                {
                    DoLimitSec = newlimit;
                }
            }
            catch { }
            DoTarget = DbgApp_Cmd.Text;
            // Only a leading quote is checked: C:\a b\x.exe becomes "C:\a b\x.exe", and text that
            // already starts with a quote is kept as typed.
            if (!DoTarget.StartsWith("\""))
            {
                DoTarget = ("\"" + DoTarget + "\"");
            }
            DoArguments = DbgApp_Arg.Text;
            DoWorkingDirectory = DbgApp_WorkingDirectory.Text;
            this.ExitCode = 0;
            this.DialogResult = true;
        }
        private void FrameSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list box follows the window, taking its width less 30 and its height less 185. A
            // dimension at or below its margin leaves that size of the list unchanged.
            bool redoit = false;
            const double minwid = 30.0;
            const double minhei = 185.0;
            if (e.WidthChanged)
            {
                if (e.NewSize.Width > minwid)
                {
                    DbgApp_listBoxOfShortcuts.Width = e.NewSize.Width - minwid;
                    redoit = true;
                }
            }
            if (e.HeightChanged)
            {
                if (e.NewSize.Height > minhei)
                {
                    DbgApp_listBoxOfShortcuts.Height = e.NewSize.Height - minhei;
                    redoit = true;
                }
            }
            if (redoit)
            {
                this.UpdateLayout();
            }
        }
    }
}
