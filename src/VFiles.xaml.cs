/*
 * Shows, in a WPF window, a tree of the virtual files a user has for an App-V package or
 * connection group, built in one of two ways. GetPackageLVVs and GetGroupLVWs list the package's
 * installed Root folder and the user's local and roaming VFS folders, then lay them onto one tree:
 * UpdateTvi recolours a node whose path already exists and extends its tooltip, and
 * AddToBestBranchTVI grows the missing branch. UsePackage and UseGroup instead read copy-on-write
 * mappings from the machine registry for the current user's SID and walk each mapped folder on
 * disk, placing its contents under the mapping's source path. Right-clicking a node built by the
 * layering path copies its tooltip lines into the details list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Win32;
using System.Security.Principal;

namespace AppV_Manage
{
    public partial class VFiles : Window
    {

        /// <summary>
        /// Base package listing from the last GetPackageLVVs or GetGroupLVWs call; it is handed to
        /// each UserFileFolderList constructor, and its LVVFs form the first layer of the tree.
        /// </summary>
        private PackageFileFolderList LVFFPkg_List;
        /// <summary>
        /// Copy-on-write mappings collected by UsePackage or UseGroup. Neither method clears it, so
        /// entries from an earlier call on the same window stay; UseGroup compares new entries
        /// against it before adding.
        /// </summary>
        private List<UserFileRedirects> UFR_List = new List<UserFileRedirects>();
        /// <summary>
        /// Counters that UsePackage and UseGroup reset. AddPathIfNotNew adds one to BaseFolderCount
        /// or NewFolderCount for each node it creates, depending on isUserFolder, and AddFile2Tree
        /// adds one to NewFileCount per file row; the last two end up in the status label.
        /// </summary>
        private int BaseFolderCount;
        private int NewFolderCount;
        private int NewFileCount;
        /// <summary>
        /// Toggle used by MouseDownOnTreeItem: it is set once a click fills the details list, and
        /// later clicks are then ignored until one reaches a node headed "C:", which clears it.
        /// </summary>
        private bool HideAdditional;

        /// <summary>
        /// Shared brushes for node colours: white or light green for package and new entries,
        /// orange for updated ones, red for deleted ones, and dark red for the "Deleted" label of
        /// zero-length files.
        /// </summary>
        private SolidColorBrush c_SolidColorBrushBlack = new SolidColorBrush(Colors.Black);
        private SolidColorBrush c_SolidColorBrushLightGray = new SolidColorBrush(Colors.LightGray);
        private SolidColorBrush c_SolidColorBrushGray = new SolidColorBrush(Colors.Gray);
        private SolidColorBrush c_SolidColorBrushLightGreen = new SolidColorBrush(Colors.LightGreen);
        private SolidColorBrush c_SolidColorBrushRed = new SolidColorBrush(Colors.Red);
        private SolidColorBrush c_SolidColorBrushDarkRed = new SolidColorBrush(Colors.DarkRed);
        private SolidColorBrush c_SolidColorBrushOrange = new SolidColorBrush(Colors.Orange);
        private SolidColorBrush c_SolidColorBrushWhite = new SolidColorBrush(Colors.White);
        /// <summary>
        /// Left and right margin of 20 that AddFile2Tree puts around the size column of a file row.
        /// </summary>
        private Thickness c_Thickness20 = new Thickness(20, 0, 20, 0);

        /// <summary>
        /// Backing list for the details ListBox; MouseDownOnTreeItem replaces it with a fresh
        /// collection on each accepted click rather than editing it in place.
        /// </summary>
        public ObservableCollection<DetailDisplayString> _MyDetailsCollection = new ObservableCollection<DetailDisplayString>();
        public VFiles()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds the layered tree for one package. The base comes from the install root plus
        /// PackageId\VersionId\Root, and user data from PackageId under the local and roaming
        /// AppData VFS folders. Each entry of each layer is first offered to UpdateTvi, and only
        /// when no node has its path does AddToBestBranchTVI create one. The order package, local,
        /// roaming matters: a file found in all three gets a white node from the package pass and
        /// two more tooltip sections, and its final colour comes from the roaming pass. Any
        /// exception ends the build, and its message replaces the status text.
        /// </summary>
        public void GetPackageLVVs(PkgItem pItem)
        {
            MainWindow.DumpToTextLog(8, "Get List of Base Folder and Files for package " + pItem.Name);
            label1.Content = "User Virtual Files for Package \"" + pItem.Name + "\"";
            Label2.Content = "Parsing Base Virtual Files for Package \"" + pItem.Name + "\"";
            // Clearing first means nodes from a previously shown package can never match paths of
            // this one.
            treeView_Files.Items.Clear();

            try
            {
                string CCPIR = MainWindow.Get_ClientConfigPackageInstallRoot();
                string BaseFolderPath = CCPIR + "\\" + pItem.PackageId + "\\" + pItem.VersionId + "\\Root";
                MainWindow.DumpToTextLog(9, " ...parse from " + BaseFolderPath);
                LVFFPkg_List = new PackageFileFolderList(BaseFolderPath);

                MainWindow.DumpToTextLog(9, " Found " + LVFFPkg_List.BaseFolderCount.ToString() + " folders and " + LVFFPkg_List.BaseFileCount.ToString() + " files.");

                MainWindow.DumpToTextLog(8, "Get List of Local User Folder and Files for package " + pItem.Name);
                Label2.Content = "Parsing Local Virtual Files for Package \"" + pItem.Name + "\"";
                // The user folders are keyed by PackageId only, so every version of the package
                // reads the same local and roaming data.
                string LocalUserFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\AppV\\Client\\VFS\\" + pItem.PackageId;
                MainWindow.DumpToTextLog(9, " ...parse from " + LocalUserFolderPath);
                UserFileFolderList LocalUserFoldLis = new UserFileFolderList(LocalUserFolderPath, LVFFPkg_List);
                MainWindow.DumpToTextLog(9, " Found " + LocalUserFoldLis.NewFolderCount.ToString() + " folders and " + LocalUserFoldLis.NewFileCount.ToString() + "/" + LocalUserFoldLis.UpdatedFileCount.ToString() + "/" + LocalUserFoldLis.DeletedFileCount.ToString() + " New/Updated/Deleted files.");

                MainWindow.DumpToTextLog(8, "Get List of Roaming User Folder and Files for package " + pItem.Name);
                Label2.Content = "Parsing Roaming Virtual Files for Package \"" + pItem.Name + "\"";
                string RoamingUserFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\AppV\\Client\\VFS\\" + pItem.PackageId;
                MainWindow.DumpToTextLog(9, " ...parse from " + RoamingUserFolderPath);
                UserFileFolderList RoamingUserFoldLis = new UserFileFolderList(RoamingUserFolderPath, LVFFPkg_List);
                MainWindow.DumpToTextLog(9, " Found " + RoamingUserFoldLis.NewFolderCount.ToString() + " folders and " + RoamingUserFoldLis.NewFileCount.ToString() + "/" + RoamingUserFoldLis.UpdatedFileCount.ToString() + "/" + RoamingUserFoldLis.DeletedFileCount.ToString() + " New/Updated/Deleted files.");

                MainWindow.DumpToTextLog(8, "Creating the visual tree " + pItem.Name);
                Label2.Content = "Layering of User Local and Roaming Data onto Package \"" + pItem.Name + "\"";
                // Package layer first, onto an empty tree: entries create their branches through
                // AddToBestBranchTVI, and later entries reuse folder nodes already created along
                // their path.
                foreach (LocatedVirtualFileFolder lffItem in LVFFPkg_List.LVVFs)
                {
                    if (!UpdateTvi(lffItem, treeView_Files.Items, "", "APPV_PACKAGE"))
                    {
                        AddToBestBranchTVI(lffItem, "APPV_PACKAGE");
                    }
                }

                // Local layer: an entry whose path already has a node only gains a tooltip section
                // and a colour, and the rest start new branches coloured by their new, deleted or
                // modified flags.
                foreach (LocatedVirtualFileFolder lffItem in LocalUserFoldLis.LVVFs)
                {
                    if (!UpdateTvi(lffItem, treeView_Files.Items, "", "USER_LOCAL"))
                    {
                        AddToBestBranchTVI(lffItem, "USER_LOCAL");
                    }
                }

                // Roaming comes last, so on a path that local data also touched, the roaming
                // colour is the one left showing, while both tooltip sections remain.
                foreach (LocatedVirtualFileFolder lffItem in RoamingUserFoldLis.LVVFs)
                {
                    if (!UpdateTvi(lffItem, treeView_Files.Items, "", "USER_ROAMING"))
                    {
                        AddToBestBranchTVI(lffItem, "USER_ROAMING");
                    }
                }

                Label2.Content = "Done.";
            }
            catch (Exception e)
            {
                Label2.Content = e.Message;
            }
        }

        /// <summary>
        /// Group form of GetPackageLVVs. One PackageFileFolderList is filled from the Root folder
        /// of every member package, found by matching PackageId and VersionId in
        /// MainWindow._ClientPkgCollection; a member with no match adds nothing. Failures for one
        /// member, or for the whole base step, are only logged, so the user layers are still read
        /// and drawn even when the base list is partial. User VFS data is read under GroupId rather
        /// than a package id.
        /// </summary>
        public void GetGroupLVWs(ConnectionGroupItem gItem)
        {
            MainWindow.DumpToTextLog(8, "Get List of Base Folder and Files for Group " + gItem.Name);
            label1.Content = "User Virtual Files for Group \"" + gItem.Name + "\"";
            treeView_Files.Items.Clear();

            try
            {
                // Parameterless list, so that ProcessPackageToList can add several package roots
                // to the same listing.
                LVFFPkg_List = new PackageFileFolderList();

                foreach (ConnItem connitemBase in gItem.ConnItemList)
                {
                    Label2.Content = "Parsing Base Virtual Files for Package \"" + connitemBase.Name + "\"";
                    try
                    {
                        foreach (PkgItem pItem in MainWindow._ClientPkgCollection)
                        {
                            // The first client package with the same id and version is used, and
                            // break stops the scan there.
                            if (pItem.PackageId.Equals(connitemBase.PackageId) && pItem.VersionId.Equals(connitemBase.VersionId))
                            {
                                string CCPIR = MainWindow.Get_ClientConfigPackageInstallRoot();
                                string BaseFolderPath = CCPIR + "\\" + pItem.PackageId + "\\" + pItem.VersionId + "\\Root";
                                MainWindow.DumpToTextLog(9, " ...parse from " + BaseFolderPath);
                                LVFFPkg_List.ProcessPackageToList(BaseFolderPath);

                                // The counts cover every member processed so far, hence
                                // "Currently".
                                MainWindow.DumpToTextLog(9, " Currently " + LVFFPkg_List.BaseFolderCount.ToString() + " folders and " + LVFFPkg_List.BaseFileCount.ToString() + " files.");
                                break;
                            }
                        }
                    }
                    catch (Exception e) { MainWindow.DumpToTextLog(1, "GetGroupLVWs Error getting base packages details. " + e.Message); }
                }
            }
            catch (Exception e) { MainWindow.DumpToTextLog(1, "GetGroupLVWs Error getting base packages. " + e.Message); }

            try
            {
                MainWindow.DumpToTextLog(8, "Get List of Local User Folder and Files for group " + gItem.Name);
                Label2.Content = "Parsing Local Virtual Files for Group \"" + gItem.Name + "\"";
                string LocalUserFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\AppV\\Client\\VFS\\" + gItem.GroupId;
                MainWindow.DumpToTextLog(9, " ...parse from " + LocalUserFolderPath);
                UserFileFolderList LocalUserFoldLis = new UserFileFolderList(LocalUserFolderPath, LVFFPkg_List);
                MainWindow.DumpToTextLog(9, " Found " + LocalUserFoldLis.NewFolderCount.ToString() + " folders and " + LocalUserFoldLis.NewFileCount.ToString() + "/" + LocalUserFoldLis.UpdatedFileCount.ToString() + "/" + LocalUserFoldLis.DeletedFileCount.ToString() + " New/Updated/Deleted files.");

                MainWindow.DumpToTextLog(8, "Get List of Roaming User Folder and Files for group " + gItem.Name);
                Label2.Content = "Parsing Roaming Virtual Files for Group \"" + gItem.Name + "\"";
                string RoamingUserFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\AppV\\Client\\VFS\\" + gItem.GroupId;
                MainWindow.DumpToTextLog(9, " ...parse from " + RoamingUserFolderPath);
                UserFileFolderList RoamingUserFoldLis = new UserFileFolderList(RoamingUserFolderPath, LVFFPkg_List);
                MainWindow.DumpToTextLog(9, " Found " + RoamingUserFoldLis.NewFolderCount.ToString() + " folders and " + RoamingUserFoldLis.NewFileCount.ToString() + "/" + RoamingUserFoldLis.UpdatedFileCount.ToString() + "/" + RoamingUserFoldLis.DeletedFileCount.ToString() + " New/Updated/Deleted files.");

                MainWindow.DumpToTextLog(8, "Creating the visual tree " + gItem.Name);
                Label2.Content = "Layering of User Local and Roaming Data onto Group Packages \"" + gItem.Name + "\"";
                // Same three-layer pass as in GetPackageLVVs, so later layers recolour nodes from
                // earlier ones.
                foreach (LocatedVirtualFileFolder lffItem in LVFFPkg_List.LVVFs)
                {
                    if (!UpdateTvi(lffItem, treeView_Files.Items, "", "APPV_PACKAGE"))
                    {
                        AddToBestBranchTVI(lffItem, "APPV_PACKAGE");
                    }

                }

                foreach (LocatedVirtualFileFolder lffItem in LocalUserFoldLis.LVVFs)
                {
                    if (!UpdateTvi(lffItem, treeView_Files.Items, "", "USER_LOCAL"))
                    {
                        AddToBestBranchTVI(lffItem, "USER_LOCAL");
                    }
                }

                foreach (LocatedVirtualFileFolder lffItem in RoamingUserFoldLis.LVVFs)
                {

                    if (!UpdateTvi(lffItem, treeView_Files.Items, "", "USER_ROAMING"))
                    {
                        AddToBestBranchTVI(lffItem, "USER_ROAMING");
                    }
                }

                Label2.Content = "Done.";
            }
            catch (Exception e)
            {
                Label2.Content = e.Message;
            }
        }

        /// <summary>
        /// Depth-first search for the node whose path equals lffItem.PackageLocation, where a
        /// node's path is its ancestors' headers and its own joined by backslashes. On a match it
        /// keeps the node's existing tooltip lines, appends a section naming SourceArea, sets the
        /// colour and returns true at once. False means no node has the path and the caller must
        /// create one. The comparison is exact and case-sensitive.
        /// </summary>
        private bool UpdateTvi(LocatedVirtualFileFolder lffItem, ItemCollection TheItemList, string pathsofar, string SourceArea)
        {
            bool Updated = false;
            // The top-level call passes "", so root headers get no leading separator: a root "A"
            // with a child "B" gives the paths "A" and "A\B".
            string ps = pathsofar;
            if (ps.Length > 0)
            {
                ps += "\\";
            }

            foreach (TreeViewItem tvi in TheItemList)
            {
                string ps2 = ps + tvi.Header.ToString();
                List<string> NewTooltip = new List<string>();
                if (ps2.Equals(lffItem.PackageLocation))
                {
                    try
                    {
                        // Existing lines are kept so each layer adds to what earlier layers wrote.
                        // If the tooltip is not a StackPanel of TextBlocks, the cast throws, the
                        // catch keeps whatever was collected, and the node ends up with little
                        // more than the new section.
                        foreach (TextBlock tb in ((StackPanel)tvi.ToolTip).Children)
                        {
                            NewTooltip.Add(tb.Text);
                        }
                    }
                    catch { }

                    // isNew is tested before isDeleted, so an item flagged as both is shown as
                    // new, in light green.
                    if (lffItem.isNew)
                    {
                        if (lffItem.isFolder)
                        {
                            NewTooltip.Add("  [NEW FROM " + SourceArea + "] " + lffItem.UserDataLocation);
                            NewTooltip.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                            tvi.Background = c_SolidColorBrushLightGreen;
                            tvi.Foreground = c_SolidColorBrushBlack;
                        }
                        else
                        {
                            NewTooltip.Add("  [NEW FROM " + SourceArea + "]" + lffItem.UserDataLocation);
                            NewTooltip.Add("    [Size]= " + lffItem.Size.ToString() + " bytes");
                            NewTooltip.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                            tvi.Background = c_SolidColorBrushLightGreen;
                            tvi.Foreground = c_SolidColorBrushBlack;
                        }
                    }
                    else if (lffItem.isDeleted)
                    {
                        NewTooltip.Add("  [DELETED FROM " + SourceArea + "] " + lffItem.UserDataLocation);
                        NewTooltip.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                        tvi.Background = c_SolidColorBrushRed;
                        tvi.Foreground = c_SolidColorBrushBlack;
                    }
                    else
                    {
                        // Neither new nor deleted counts as updated: folders get only the source
                        // line, files also get size and date, and the node turns orange.
                        NewTooltip.Add("  [UDPATED FROM " + SourceArea + "] " + lffItem.UserDataLocation);
                        if (!lffItem.isFolder)
                        {
                            NewTooltip.Add("    [Size]= " + lffItem.Size.ToString() + " bytes");
                            NewTooltip.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                        }

                        tvi.Background = c_SolidColorBrushOrange;
                        tvi.Foreground = c_SolidColorBrushBlack;
                    }

                    StackPanel tvisp = GenToolTipForm(NewTooltip);
                    tvi.ToolTip = tvisp;

                    return true;
                }

                // The search only descends into children when this node's own path did not match,
                // and a match anywhere below ends the whole search.
                if (tvi.HasItems)
                {
                    Updated = UpdateTvi(lffItem, tvi.Items, ps2, SourceArea);
                    if (Updated)
                    {
                        return true;
                    }
                }
            }
            // This line is only reached when nothing in this collection or below matched, so the
            // value returned here is false.
            return Updated;
        }

        public ObservableCollection<DetailDisplayString> MyDetailsCollection => _MyDetailsCollection;

        /// <summary>
        /// Right-click handler attached to nodes built by AddToBestBranchTVI. It turns the clicked
        /// node's tooltip lines into rows of the details list with square brackets removed, so "
        /// [Size]= 10 bytes" becomes "    Size= 10 bytes". After one click fills the list,
        /// HideAdditional makes later calls do nothing until one arrives for a node headed "C:",
        /// which clears the flag for the next click. Errors, such as a sender that is not a
        /// TreeViewItem, are only logged.
        /// </summary>
        private void MouseDownOnTreeItem(object sender, System.Windows.Input.MouseEventArgs e)
        {

            try
            {
                TreeViewItem tvi = (TreeViewItem)sender;

                if (!HideAdditional)
                {
                    ObservableCollection<DetailDisplayString> newMyDetailsCollection = new ObservableCollection<DetailDisplayString>();
                    foreach (string tooltipline in GetToolTipsFromForm((StackPanel)tvi.ToolTip))
                    {
                        string tooltipline2 = tooltipline.Replace("[", "");
                        tooltipline2 = tooltipline2.Replace("]", "");
                        newMyDetailsCollection.Add(new DetailDisplayString(tooltipline2));
                    }
                    // The field is replaced and ItemsSource is set again to it, then refreshed, so
                    // the ListBox shows the new rows even though the old collection object was
                    // never changed.
                    _MyDetailsCollection = newMyDetailsCollection;
                    listBoxDetailDisplay.ItemsSource = MyDetailsCollection;
                    listBoxDetailDisplay.Items.Refresh();
                    HideAdditional = true;
                }
                else
                {
                    if (tvi.Header.ToString().Equals("C:"))
                    {
                        HideAdditional = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MainWindow.DumpToTextLog(2, "Error MouseDownOnTreeItem: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns tooltip lines into a vertical StackPanel of 400-wide wrapping TextBlocks.
        /// GetToolTipsFromForm and UpdateTvi read this same shape back, so all three must change
        /// together.
        /// </summary>
        private StackPanel GenToolTipForm(List<string> Tooltips)
        {
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Vertical;
            foreach (string tooltipline in Tooltips)
            {
                TextBlock tb = new TextBlock();
                tb.Text = tooltipline;
                tb.Width = 400;
                tb.TextWrapping = TextWrapping.Wrap;
                sp.Children.Add(tb);
            }

            return sp;
        }

        /// <summary>
        /// Inverse of GenToolTipForm. A null panel gives an empty list, while a child that is not a
        /// TextBlock makes the foreach cast throw.
        /// </summary>
        private List<string> GetToolTipsFromForm(StackPanel sp)
        {
            List<string> Tooltips = new List<string>();
            if (sp != null)
            {
                foreach (TextBlock tb in sp.Children)
                {
                    Tooltips.Add(tb.Text);
                }
            }
            return Tooltips;
        }

        /// <summary>
        /// Creates the missing part of lffItem.PackageLocation in the tree. It walks the
        /// backslash-separated segments from the top, reusing nodes with matching headers; from the
        /// first segment that has no node, it creates that node and every remaining one, each
        /// nested under the previous. For "A\B\C" where only "A" exists, it adds "B" under "A" and
        /// "C" under "B". Every segment but the last is drawn as a folder, and the last follows
        /// lffItem.isFolder.
        /// </summary>
        private void AddToBestBranchTVI(LocatedVirtualFileFolder lffItem, string SourceArea)
        {
            TreeViewItem tvi;
            ItemCollection ic = treeView_Files.Items;

            try
            {
                string[] splitted1 = lffItem.PackageLocation.Split('\\');
                bool isStillExisting = true;

                for (int i = 0; i < splitted1.Count(); i++)
                {
                    bool isLast = false;
                    if (i == (splitted1.Count() - 1)) { isLast = true; }

                    // Once a segment is missing, isStillExisting stays false and no lookup is done
                    // for deeper segments, because their parent is a node just created and has no
                    // children.
                    if (isStillExisting)
                    {
                        tvi = FindChildTVI(ic, splitted1[i]);

                        if (tvi != null)
                        {
                            ic = tvi.Items;
                        }
                        else
                        {
                            isStillExisting = false;
                        }
                    }

                    if (!isStillExisting)
                    {
                        tvi = new TreeViewItem();

                        // isNew only matters for user layers; for APPV_PACKAGE the colours depend
                        // on isDeleted alone.
                        bool isNew = lffItem.isNew;
                        bool isFolder = true;
                        if (isLast)
                        {
                            isFolder = lffItem.isFolder;
                        }

                        List<string> Tooltips1 = new List<string>();
                        if (isFolder)
                        {
                            Tooltips1.Add("Folder = " + splitted1[i]);
                        }
                        else
                        {
                            Tooltips1.Add("File = " + splitted1[i]);
                        }
                        Tooltips1.Add("  [FROM " + SourceArea + "]");

                        tvi.Header = splitted1[i];
                        // Package entries keep a white background, with black text or red text
                        // when deleted, and folders are bold.
                        if (SourceArea.Equals("APPV_PACKAGE"))
                        {
                            if (lffItem.isDeleted)
                            {
                                if (isFolder)
                                {
                                    Tooltips1.Add("    [DELETED Folder in PKG]");
                                    Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                    tvi.FontWeight = FontWeights.Bold;
                                    tvi.Background = c_SolidColorBrushWhite;
                                    tvi.Foreground = c_SolidColorBrushRed;
                                }
                                else
                                {
                                    Tooltips1.Add("    [DELETED File in Pkg] " + lffItem.UserDataLocation);
                                    Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                    tvi.FontWeight = FontWeights.Normal;
                                    tvi.Background = c_SolidColorBrushWhite;
                                    tvi.Foreground = c_SolidColorBrushRed;
                                }
                            }
                            else
                            {
                                if (isFolder)
                                {
                                    Tooltips1.Add("    [Folder in Pkg]");
                                    Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                    tvi.Background = c_SolidColorBrushWhite;
                                    tvi.FontWeight = FontWeights.Bold;
                                    tvi.Foreground = c_SolidColorBrushBlack;
                                }
                                else
                                {
                                    Tooltips1.Add("    [File in Pkg] " + lffItem.UserDataLocation);
                                    Tooltips1.Add("    [Size]= " + lffItem.Size.ToString() + " bytes");
                                    Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                    tvi.FontWeight = FontWeights.Normal;
                                    tvi.Background = c_SolidColorBrushWhite;
                                    tvi.Foreground = c_SolidColorBrushBlack;
                                }
                            }
                        }
                        else
                        {
                            // User-layer entries: new ones are light green, deleted ones red
                            // whether new or not, modified folders orange and modified files
                            // white. Intermediate folders created here take lffItem's flags and
                            // date too, so a new file deep in a new path marks each newly created
                            // ancestor as a new folder.
                            if (isNew)
                            {
                                if (lffItem.isDeleted)
                                {
                                    if (isFolder)
                                    {
                                        Tooltips1.Add("    [DELETED Folder]");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Bold;
                                        tvi.Background = c_SolidColorBrushRed;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                    else
                                    {
                                        Tooltips1.Add("    [DELETED File] " + lffItem.UserDataLocation);
                                        Tooltips1.Add("    [Size]= " + lffItem.Size.ToString() + " bytes");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Normal;
                                        tvi.Background = c_SolidColorBrushRed;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                }
                                else
                                {
                                    if (isFolder)
                                    {
                                        Tooltips1.Add("    [NEW Folder]");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Bold;
                                        tvi.Background = c_SolidColorBrushLightGreen;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                    else
                                    {
                                        Tooltips1.Add("    [NEW File] " + lffItem.UserDataLocation);
                                        Tooltips1.Add("    [Size]= " + lffItem.Size.ToString() + " bytes");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Normal;
                                        tvi.Background = c_SolidColorBrushLightGreen;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                }
                            }
                            else
                            {
                                if (lffItem.isDeleted)
                                {
                                    if (isFolder)
                                    {
                                        Tooltips1.Add("    [DELETED Folder]");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Bold;
                                        tvi.Background = c_SolidColorBrushRed;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                    else
                                    {
                                        Tooltips1.Add("    [DELETED File] " + lffItem.UserDataLocation);
                                        Tooltips1.Add("    [Size]= " + lffItem.Size.ToString() + " bytes");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Normal;
                                        tvi.Background = c_SolidColorBrushRed;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                }
                                else
                                {
                                    if (isFolder)
                                    {
                                        Tooltips1.Add("    [Modified Folder]");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Bold;
                                        tvi.Background = c_SolidColorBrushOrange;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                    else
                                    {
                                        Tooltips1.Add("    [Modified File] " + lffItem.UserDataLocation);
                                        Tooltips1.Add("    [Size]= " + lffItem.Size.ToString() + " bytes");
                                        Tooltips1.Add("    [LastModified]= " + lffItem.ModifiedDateTime.ToShortDateString() + " " + lffItem.ModifiedDateTime.ToShortTimeString());
                                        tvi.FontWeight = FontWeights.Normal;
                                        tvi.Background = c_SolidColorBrushWhite;
                                        tvi.Foreground = c_SolidColorBrushBlack;
                                    }
                                }
                            }
                        }
                        // Every created node, intermediate folders included, gets its own tooltip,
                        // starts expanded and gets the right-click handler, so clicking any of
                        // them fills the details list.
                        StackPanel tvisp = GenToolTipForm(Tooltips1);
                        tvi.ToolTip = tvisp;
                        tvi.IsExpanded = true;

                        tvi.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MouseDownOnTreeItem);

                        // The new node becomes the parent collection for the next segment.
                        ic.Add(tvi);
                        ic = tvi.Items;
                    }
                }
            }
            catch (Exception ex)
            {
                MainWindow.DumpToTextLog(2, "Error LocateBestBranch: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first direct child whose header text equals simplename exactly, or null. If
        /// an item is not a TreeViewItem, the foreach cast throws, the catch ends the search, and
        /// null is returned.
        /// </summary>
        private TreeViewItem FindChildTVI(ItemCollection CurrentCollection, string simplename)
        {
            try
            {

                foreach (TreeViewItem window in CurrentCollection)
                {
                    if (window.Header.ToString().Equals(simplename))
                    {
                        return window;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Fills the tree from the current user's copy-on-write mappings for one package. It
        /// follows the HKLM key ...\Packages\&lt;PackageId&gt;_&lt;VersionId&gt; with both parts
        /// upper-cased, then UserConfig, then the user's SID, then CopyOnWriteMappings; each
        /// missing step sets a message and returns false. Each mapping subkey gives source and
        /// target volume and long names, and the target folder on disk is walked with its contents
        /// shown under the source path. The method also returns false when no mapping was read or
        /// an exception escapes.
        /// </summary>
        public bool UsePackage(PkgItem pItem)
        {
            bool retVal = true;
            BaseFolderCount = 0;
            NewFolderCount = 0;
            NewFileCount = 0;

            MainWindow.DumpToTextLog(8, "Launching VFiles for package " + pItem.Name);
            label1.Content = "User Virtual Files for Package \"" + pItem.Name + "\"";
            treeView_Files.Items.Clear();

            string keyname = "Software\\Microsoft\\AppV\\MAV\\Configuration\\Packages\\" + pItem.PackageId.ToUpper() + "_" + pItem.VersionId.ToUpper();

            RegistryKey regkeyPkg = Registry.LocalMachine.OpenSubKey(keyname, false);
            if (regkeyPkg == null)
            {
                Label2.Content = "Package may not have been used yet by any user on this machine.";
                return false;
            }

            try
            {
                RegistryKey regkeyUC = regkeyPkg.OpenSubKey("UserConfig");
                if (regkeyUC == null)
                {
                    Label2.Content = "Package usage indicated, but no saved files present.";
                    return false;
                }

                string UserSidString = null;
                try
                {
                    // The SID string of the process's Windows identity names the subkey under
                    // UserConfig; it is shown briefly and replaced by later status text.
                    UserSidString = WindowsIdentity.GetCurrent().User.ToString();
                    Label2.Content = UserSidString;
                }
                catch (Exception ex)
                {
                    Label2.Content = "Could not determine User Identity: " + ex.Message;
                    return false;
                }


                RegistryKey regkeyUser = regkeyUC.OpenSubKey(UserSidString);
                if (regkeyUser == null)
                {
                    Label2.Content = "This user has no saved files for the package.";
                    return false;
                }

                RegistryKey regkeyCOM = regkeyUser.OpenSubKey("CopyOnWriteMappings", false);
                if (regkeyCOM == null)
                {
                    Label2.Content = "This package has no saved files for this user.";
                    return false;
                }

                string[] UFRkeys = regkeyCOM.GetSubKeyNames();
                // A mapping that lacks any of the four values gets null from GetValue, ToString
                // then throws, and the catch skips only that mapping.
                foreach (string s in UFRkeys)
                {
                    try
                    {
                        RegistryKey rkUFR = regkeyCOM.OpenSubKey(s, false);
                        if (rkUFR != null)
                        {
                            UserFileRedirects UFR = new UserFileRedirects();
                            UFR.SourceVolumeName = rkUFR.GetValue("SourceVolumeName").ToString();
                            UFR.SourceLongName = rkUFR.GetValue("SourceLongName").ToString();
                            UFR.TargetVolumeName = rkUFR.GetValue("TargetVolumeName").ToString();
                            UFR.TargetLongName = rkUFR.GetValue("TargetLongName").ToString();
                            UFR_List.Add(UFR);
                        }
                    }
                    catch { }
                }

                if (UFR_List.Count > 0)
                {
                    foreach (UserFileRedirects UFR in UFR_List)
                    {
                        // The new expression never yields null, so this check always passes. A
                        // missing folder makes EnumerateDirectories throw, which skips only that
                        // mapping.
                        DirectoryInfo di = new DirectoryInfo(UFR.TargetVolumeName + "\\" + UFR.TargetLongName);
                        if (di != null)
                        {
                            try
                            {
                                Add2TreeRecursive(UFR, di);
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    Label2.Content = "debug: UFR list issue";
                    retVal = false;
                }
                // This status overwrites the debug messages written while building and also the
                // "UFR list issue" text, though retVal stays false in that case.
                Label2.Content = NewFileCount.ToString() + " files in " + NewFolderCount.ToString() + " folders.";

            }
            catch (Exception ex)
            {
                Label2.Content = ex.Message;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Group form of UsePackage. The group key ...\Groups\&lt;GroupId&gt;_&lt;VersionId&gt;
        /// must exist, and each of its subkey names is opened as a key under ...\Packages to read
        /// that package's mappings for the current user. Target paths are rewritten from the
        /// package id to the group id, duplicates by target volume and long name are skipped, and
        /// for roaming AppV client paths a local variant is queued as well. All collected folders
        /// are then walked as in UsePackage.
        /// </summary>
        public bool UseGroup(ConnectionGroupItem gItem)
        {
            bool retVal = true;
            BaseFolderCount = 0;
            NewFolderCount = 0;
            NewFileCount = 0;

            MainWindow.DumpToTextLog(8, "Launching VFiles for group " + gItem.Name);
            label1.Content = "User Virtual Files for Group \"" + gItem.Name + "\"";
            treeView_Files.Items.Clear();

            string keyname = "Software\\Microsoft\\AppV\\MAV\\Configuration\\Groups\\" + gItem.GroupId.ToUpper() + "_" + gItem.VersionId.ToUpper();

            RegistryKey regkeyGroup = Registry.LocalMachine.OpenSubKey(keyname, false);
            if (regkeyGroup == null)
            {
                Label2.Content = "Packages from this group may not have been used yet by any user on this machine.";
                return false;
            }

            string UserSidString = null;
            try
            {
                UserSidString = WindowsIdentity.GetCurrent().User.ToString();
                Label2.Content = UserSidString;
            }
            catch (Exception ex)
            {
                Label2.Content = "Could not determine User Identity: " + ex.Message;
                return false;
            }

            try
            {
                // Each subkey name is used directly as a key name under ...\Packages, and names
                // that open no key there are passed over by the null check below.
                string[] packages = regkeyGroup.GetSubKeyNames();
                foreach (string package in packages)
                {
                    MainWindow.DumpToTextLog(9, "Package " + package + " being processed.");

                    RegistryKey regkeyPkg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\AppV\\MAV\\Configuration\\Packages\\" + package, false);
                    if (regkeyPkg != null)
                    {
                        // Each OpenSubKey in this chain returns null when the key is missing, so a
                        // package the user never ran yields no mappings and the scan moves on to
                        // the next package.
                        RegistryKey regkeyCOM = regkeyPkg.OpenSubKey("UserConfig")?.OpenSubKey(UserSidString)?.OpenSubKey("CopyOnWriteMappings", false);

                        string[] UFRkeys = regkeyCOM != null ? regkeyCOM.GetSubKeyNames() : new string[0];
                        foreach (string s in UFRkeys)
                        {
                            try
                            {
                                RegistryKey rkUFR = regkeyCOM.OpenSubKey(s, false);
                                if (rkUFR != null)
                                {
                                    UserFileRedirects UFR = new UserFileRedirects();
                                    UFR.SourceVolumeName = rkUFR.GetValue("SourceVolumeName").ToString();
                                    UFR.SourceLongName = rkUFR.GetValue("SourceLongName").ToString();
                                    UFR.TargetVolumeName = rkUFR.GetValue("TargetVolumeName").ToString();
                                    UFR.TargetLongName = rkUFR.GetValue("TargetLongName").ToString();
                                    // The first 36 characters of the package subkey name are taken
                                    // as the package id; a shorter name makes Substring throw and
                                    // the catch drops the mapping. Replace is case-sensitive, so
                                    // only occurrences of the id in exactly that case become the
                                    // upper-cased group id.
                                    string PkgId = package.Substring(0, 36);
                                    UFR.TargetLongName = UFR.TargetLongName.Replace(PkgId, gItem.GroupId.ToUpper());

                                    // The duplicate check is an exact, case-sensitive comparison
                                    // of both target fields against every collected entry, earlier
                                    // calls included.
                                    bool isAlreadyThere = false;
                                    foreach (UserFileRedirects ufrItem in UFR_List)
                                    {
                                        if (ufrItem.TargetVolumeName.Equals(UFR.TargetVolumeName) && ufrItem.TargetLongName.Equals(UFR.TargetLongName))
                                        {
                                            isAlreadyThere = true;
                                            break;
                                        }
                                    }
                                    if (!isAlreadyThere)
                                    {
                                        MainWindow.DumpToTextLog(9, "Add " + UFR.TargetLongName + "to search list");
                                        UFR_List.Add(UFR);
                                    }
                                    // A roaming client path also yields a variant with every
                                    // "Roaming" replaced by "Local", subject to the same duplicate
                                    // check, so a matching local folder is walked too; if that
                                    // folder is absent, the walk below skips it.
                                    if (UFR.TargetLongName.Contains("AppData\\Roaming\\Microsoft\\AppV\\Client"))
                                    {
                                        UserFileRedirects ufrEx = UFR;
                                        ufrEx.TargetLongName = ufrEx.TargetLongName.Replace("Roaming", "Local");
                                        bool isAlreadyThere2 = false;
                                        foreach (UserFileRedirects ufrItem in UFR_List)
                                        {
                                            if (ufrItem.TargetVolumeName.Equals(ufrEx.TargetVolumeName) && ufrItem.TargetLongName.Equals(ufrEx.TargetLongName))
                                            {
                                                isAlreadyThere2 = true;
                                                break;
                                            }
                                        }
                                        if (!isAlreadyThere2)
                                        {
                                            MainWindow.DumpToTextLog(9, "Add " + ufrEx.TargetLongName + "to search list, just in case");
                                            UFR_List.Add(ufrEx);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                // As in UsePackage, each mapping here is wrapped in its own try, so one missing
                // folder skips only itself.
                if (UFR_List.Count > 0)
                {
                    foreach (UserFileRedirects UFR in UFR_List)
                    {
                        try
                        {
                            DirectoryInfo di = new DirectoryInfo(UFR.TargetVolumeName + "\\" + UFR.TargetLongName);
                            if (di != null)
                            {
                                Add2TreeRecursive(UFR, di);
                            }
                        }
                        catch { }
                    }
                }
                else
                {
                    Label2.Content = "debug: UFR list issue";
                    retVal = false;
                }
                Label2.Content = NewFileCount.ToString() + " files in " + NewFolderCount.ToString() + " folders.";

            }
            catch (Exception ex)
            {
                Label2.Content = ex.Message;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Entry point for one mapping: it places the mapping's own folder in the tree under its
        /// source path and then fills it from disk.
        /// </summary>
        public void Add2TreeRecursive(UserFileRedirects UFR, DirectoryInfo di)
        {
            // isUserFolder is false here and true for subfolders, which splits the created-folder
            // counts between BaseFolderCount and NewFolderCount.
            TreeViewItem new_dirI = AddFolder2Tree(UFR, di.FullName, false);
            Add2TreeRecursive(UFR, new_dirI, di);
        }

        /// <summary>
        /// Recursion over the folder on disk: subfolders first, each placed by its full path
        /// through AddFolder2Tree, then this folder's files under dirI. A failure within one
        /// subfolder's branch is caught and skips that branch only, while a failure enumerating di
        /// itself or its files goes up to the caller.
        /// </summary>
        public void Add2TreeRecursive(UserFileRedirects UFR, TreeViewItem dirI, DirectoryInfo di)
        {
            foreach (DirectoryInfo ndi in di.EnumerateDirectories())
            {
                try
                {
                    // Each subfolder is found again from the root through its full path, so nodes
                    // already created are reused rather than duplicated.
                    TreeViewItem new_dirI = AddFolder2Tree(UFR, ndi.FullName, true);
                    Add2TreeRecursive(UFR, new_dirI, ndi);
                }
                catch { }
            }
            foreach (FileInfo nfi in di.EnumerateFiles())
            {
                AddFile2Tree(dirI, nfi);
            }
        }

        /// <summary>
        /// Maps a target folder path to its tree node: the source volume and long name give the
        /// base node, and whatever FullTargetName has beyond the target volume and long name is
        /// appended below it. With TargetVolumeName "D:" and TargetLongName "U\X", istart is 2 + 3
        /// + 1 = 6; for "D:\U\X\a\b", Substring(6) is "\a\b", and AddPathIfNotNew skips the empty
        /// first segment and adds "a" then "b". A path no longer than istart returns the base node.
        /// Failures are rethrown with both paths in the message.
        /// </summary>
        public TreeViewItem AddFolder2Tree(UserFileRedirects UFR, string FullTargetName, bool isUserFolder)
        {
            TreeViewItem lastDirI = null;
            try
            {
                // Always false here, so nodes created for the source path itself count as base
                // folders.
                TreeViewItem dirI = AddUFR2Tree(UFR, false);

                int istart = UFR.TargetVolumeName.Length + UFR.TargetLongName.Length + 1;
                if (FullTargetName.Length > istart)
                {
                    string VirtualPath = FullTargetName.Substring(istart);
                    lastDirI = AddPathIfNotNew(dirI, VirtualPath, isUserFolder);
                }
                else
                {
                    lastDirI = dirI;
                }
            }
            catch (Exception e)
            {
                throw new Exception("indexes: " + FullTargetName + " VS "
                    + UFR.TargetVolumeName + UFR.TargetLongName
                    + " : " + e.Message);
            }
            return lastDirI;
        }

        public void AddFile2Tree(TreeViewItem dirI, FileInfo nfi)
        {
            // File rows use a horizontal StackPanel header holding the name, the size or
            // "Deleted", and the write time, not a string, so the header-text comparisons
            // elsewhere never match a file node.
            TreeViewItem fileI = new TreeViewItem();
            StackPanel sp = new StackPanel();
            sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
            TextBlock tb1 = new TextBlock();
            tb1.Text = nfi.Name;
            // A zero-length file is shown as deleted: white name on red, and a dark red "Deleted"
            // label instead of a size.
            if (nfi.Length == 0)
            {
                tb1.Background = c_SolidColorBrushRed;
                tb1.Foreground = c_SolidColorBrushWhite;
            }
            else
            {
                // Non-empty files take the tree's own text colour.
                tb1.Foreground = treeView_Files.Foreground;
            }
            sp.Children.Add(tb1);
            TextBlock tb2 = new TextBlock();
            if (nfi.Length == 0)
            {
                tb2.Text = "Deleted";
                tb2.Foreground = c_SolidColorBrushDarkRed;
            }
            else
            {
                tb2.Text = nfi.Length.ToString() + " bytes";
            }
            tb2.Margin = c_Thickness20;
            sp.Children.Add(tb2);
            TextBlock tb3 = new TextBlock();
            tb3.Text = nfi.LastWriteTime.ToLongDateString() + nfi.LastWriteTime.ToLongTimeString();
            sp.Children.Add(tb3);

            fileI.Header = sp;
            fileI.ToolTip = nfi.Length.ToString() + " bytes, last wrtten " + nfi.LastWriteTime.ToLongDateString() + " " + nfi.LastWriteTime.ToLongTimeString();
            dirI.Items.Add(fileI);
            // Each call adds one row and one count, with no check for an existing row of the same
            // name.
            NewFileCount++;
            Label2.Content = "debug: add file to tree: " + nfi.Name;
        }

        /// <summary>
        /// Finds or creates the root for the source volume, then the path of the source long name
        /// below it.
        /// </summary>
        public TreeViewItem AddUFR2Tree(UserFileRedirects UFR, bool isUserFolder)
        {
            TreeViewItem rootI = AddRootIfNotNew(UFR.SourceVolumeName);
            return AddPathIfNotNew(rootI, UFR.SourceLongName, isUserFolder);
        }

        /// <summary>
        /// Roots are matched on exact header text, so there is one root per distinct volume string,
        /// and a new root starts expanded.
        /// </summary>
        public TreeViewItem AddRootIfNotNew(string volume)
        {
            TreeViewItem rootI = null;
            foreach (TreeViewItem tvi in treeView_Files.Items)
            {
                if (tvi.Header.ToString().Equals(volume))
                {
                    return tvi;
                }
            }
            rootI = new TreeViewItem();
            rootI.Header = volume;
            rootI.IsExpanded = true;
            treeView_Files.Items.Add(rootI);
            Label2.Content = "debug: root added";
            return rootI;
        }

        /// <summary>
        /// Walks longname one backslash-separated segment at a time from rootI, reusing a child
        /// with the same header text and creating an expanded one otherwise. Empty segments from
        /// leading, trailing or doubled separators are skipped, so "\a\\b\" adds at most "a" and
        /// "b". Returns the deepest node, or rootI itself when longname has no non-empty segment.
        /// </summary>
        public TreeViewItem AddPathIfNotNew(TreeViewItem rootI, string longname, bool isUserFolder)
        {
            TreeViewItem lastDirI = null;
            string[] dirs = longname.Split('\\');
            lastDirI = rootI;
            foreach (string s in dirs)
            {
                if (!s.Equals(""))
                {
                    bool foundit = false;
                    foreach (TreeViewItem tvi in lastDirI.Items)
                    {
                        if (tvi.Header.ToString().Equals(s))
                        {
                            lastDirI = tvi;
                            foundit = true;
                            break;
                        }
                    }
                    if (!foundit)
                    {
                        TreeViewItem dirI = new TreeViewItem();
                        dirI.Header = s;
                        dirI.IsExpanded = true;
                        lastDirI.Items.Add(dirI);
                        // Only newly created nodes are counted, so a folder reached again through
                        // another mapping or call does not raise the counts.
                        if (isUserFolder)
                        {
                            NewFolderCount++;
                        }
                        else
                        {
                            BaseFolderCount++;
                        }
                        lastDirI = dirI;
                        Label2.Content = "debug: folder added: " + longname;
                    }
                }
            }
            return lastDirI;
        }

        /// <summary>
        /// Keeps the tree and details list 45 units narrower than the window and the tree 265 units
        /// shorter; an 800 by 600 window gives both a width of 755 and the tree a height of 335. A
        /// window 100 wide or less, or 265 tall or less, leaves that size unchanged, which keeps
        /// the results positive.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 100)
            {
                treeView_Files.Width = e.NewSize.Width - 45;
                listBoxDetailDisplay.Width = e.NewSize.Width - 45;
            }
            if (e.NewSize.Height > 265)
            {
                treeView_Files.Height = e.NewSize.Height - 265;
            }
        }
    }
}
