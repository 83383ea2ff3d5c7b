/*
 * Shows a package's virtual registry as a WPF tree. It reads one base list and four
 * personalization lists from registry paths built from the package id, the version id and the
 * current user's SID, then layers each list onto the tree in a fixed order. Each node is coloured
 * by whether its entry is original, new, deleted or updated, and its source is recorded in the
 * tooltip. Tooltips are stored as StackPanels of TextBlocks so that later layers, and the
 * right-click handler that fills the detail list, can read the lines back and extend them. A
 * second group of methods reuses the same tree to show the folders and files of a redirected user
 * location, counting what it adds, and resizing the window resizes the tree and the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppV_Manage {
    /// <summary>
    /// Interaction logic for VRegs.xaml
    /// </summary>
    public partial class VRegs : Window {
        /// <summary>
        /// These brushes and the margin are created once per window and shared by every tree item.
        /// The scheme is: white background with gray text for the base path chain, light green for
        /// new entries, red for deleted ones, orange or dark orange for updated ones, and red or
        /// dark red text for deleted originals and zero-length files.
        /// </summary>
        private SolidColorBrush c_SolidColorBrushBackgroundFromPkg = new SolidColorBrush(Colors.White);
        private SolidColorBrush c_SolidColorBrushBackgroundNew = new SolidColorBrush(Colors.LightGreen);
        private SolidColorBrush c_SolidColorBrushBackgroundDeleted = new SolidColorBrush(Colors.Red);
        private SolidColorBrush c_SolidColorBrushBackgroundUpdated = new SolidColorBrush(Colors.Orange);
        private SolidColorBrush c_SolidColorBrushBackgroundUpdated2 = new SolidColorBrush(Colors.DarkOrange);
        private SolidColorBrush c_SolidColorBrushForegroundFromPkg = new SolidColorBrush(Colors.Gray);
        private SolidColorBrush c_SolidColorBrushForegroundDeleted = new SolidColorBrush(Colors.White);
        private SolidColorBrush c_SolidColorBrushForegroundDeleted2 = new SolidColorBrush(Colors.Red);
        private SolidColorBrush c_SolidColorBrushForegroundDeleted3 = new SolidColorBrush(Colors.DarkRed);
        private SolidColorBrush c_SolidColorBrushBlack = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// A left and right margin of 20 around the size text in a file row, separating it from the
        /// file name and the timestamp.
        /// </summary>
        private Thickness c_Thickness20 = new Thickness(20, 0, 20, 0);
        /// <summary>
        /// The parsed base registry of the package version. GetPackageLVVs layers it first, walking
        /// from the tree root.
        /// </summary>
        private PackageRegistryList LVRegList;
        /// <summary>
        /// Each personalization list is marked roaming or non-roaming before
        /// ProcessPersonizationToList fills it, and that mark picks the source label written into
        /// tooltips. The FromCUClasses "M" list and FromLMMs are layered under the base chain's
        /// last node; the two "U" lists go under its USER child.
        /// </summary>
        private PackageRegistryList LVPersMRegList_FromCUClasses;
        private PackageRegistryList LVPersURegList_FromCUClasses;
        private PackageRegistryList LVPersURegList_FromCUMs;
        private PackageRegistryList LVPersMRegList_FromLMMs;


        /// <summary>
        /// These counters belong to the file view. BaseKeyCount counts folder nodes created for
        /// non-user paths, NewKeyCount counts those created for user folders, and NewNameCount
        /// counts file rows. UsePackage and UseGroup reset all three to zero.
        /// </summary>
        private int BaseKeyCount = 0;
        private int NewKeyCount = 0;
        private int NewNameCount = 0;
        /// <summary>
        /// Set once a right-click has filled the detail list, so that the same click, re-raised on
        /// each ancestor TreeViewItem, does not overwrite it. It is cleared when the click reaches
        /// a node headed HKEY_LOCAL_MACHINE.
        /// </summary>
        private bool HideAdditional = false;


        public VRegs() {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the tree for one package. It clears the tree, parses five registry lists,
        /// creates the node chain for the package's base path, then layers the lists in a fixed
        /// order so that later layers restyle and annotate nodes added by earlier ones. Each parse
        /// and each layering step has its own try, so a failing source is logged and the others
        /// still show. The outer try catches anything else, and the status label gets its final
        /// text either way.
        /// </summary>
        public void GetPackageLVVs(PkgItem pItem) {
            MainWindow.DumpToTextLog(8, "Get List of Base Registry Key and Name/Values for package " + pItem.Name);
            this.label1.Content = "Virtual Registry for Package \"" + pItem.Name + "\"";
            this.Label2.Content = "Parsing Base Virtual Registry for Package \"" + pItem.Name + "\"";
            // Clearing here also removes any file-view nodes, because both views share
            // treeView_Registry.
            this.treeView_Registry.Items.Clear();

            try {
                // The base list comes from the package's Versions\<VersionId>\Registry key under
                // HKEY_LOCAL_MACHINE. The same string is later split by CreateBaseTVI into the
                // visible chain of base nodes.
                string sPackageBasePath = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\AppV\\Client\\Packages\\" + pItem.PackageId + "\\Versions\\" + pItem.VersionId + "\\Registry";


                try {
                    MainWindow.DumpToTextLog(9, " ...parse from " + sPackageBasePath);
                    // The constructor that takes a path parses the base keys and values directly;
                    // the log then reports its BaseKeyCount and BaseNameCount.
                    this.LVRegList = new PackageRegistryList(sPackageBasePath);
                    MainWindow.DumpToTextLog(9, " Found " + this.LVRegList.BaseKeyCount.ToString() + " keys and " + this.LVRegList.BaseNameCount.ToString() + " items.");
                    MainWindow.DumpToTextLog(8, "Get List of Personalized Keys and Values for package " + pItem.Name);
                    this.Label2.Content = "Parsing Personalized Keys and Values for Package \"" + pItem.Name + "\"";
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(1a): " + eX.Message);
                }


                try {
                    // Machine-level personalization sits under HKEY_LOCAL_MACHINE at the package
                    // id and then the current user's SID. This list is marked non-roaming before
                    // parsing, while the three HKEY_CURRENT_USER lists below are marked roaming.
                    string sPersonalize_Machine_FromLMMs = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\AppV\\Client\\Packages\\" + pItem.PackageId + "\\" +
                            System.Security.Principal.WindowsIdentity.GetCurrent().User.Value + "\\Registry";
                    MainWindow.DumpToTextLog(9, " ...parse from " + sPersonalize_Machine_FromLMMs);
                    this.LVPersMRegList_FromLMMs = new PackageRegistryList();
                    this.LVPersMRegList_FromLMMs.MarkSourceNonRoaming();
                    this.LVPersMRegList_FromLMMs.ProcessPersonizationToList(sPersonalize_Machine_FromLMMs);
                    MainWindow.DumpToTextLog(9, " Found " + this.LVPersMRegList_FromLMMs.BaseKeyCount.ToString() + " keys and " + this.LVPersMRegList_FromLMMs.BaseNameCount.ToString() + "values");

                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(1b): " + eX.Message);
                }


                try {
                    // This is the per-user classes copy of the package registry, with no version
                    // id in the path. It is layered together with the machine list under the base
                    // chain's last node.
                    string sPersonalize_Machine_FromCUClasses = "HKEY_CURRENT_USER\\Software\\Classes\\AppV\\Client\\Packages\\" + pItem.PackageId + "\\REGISTRY";
                    MainWindow.DumpToTextLog(9, " ...parse from " + sPersonalize_Machine_FromCUClasses);
                    this.LVPersMRegList_FromCUClasses = new PackageRegistryList();
                    this.LVPersMRegList_FromCUClasses.MarkSourceRoaming();
                    this.LVPersMRegList_FromCUClasses.ProcessPersonizationToList(sPersonalize_Machine_FromCUClasses);
                    MainWindow.DumpToTextLog(9, " Found " + this.LVPersMRegList_FromCUClasses.BaseKeyCount.ToString() + " keys and " + this.LVPersMRegList_FromCUClasses.BaseNameCount.ToString() + "values");

                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(1c): " + eX.Message);
                }

                try {
                    // This is version-specific data for the current user's SID. It is layered
                    // under the USER node rather than directly under the base node.
                    string sPersonalize_User_FromCU = "HKEY_CURRENT_USER\\Software\\Classes\\AppV\\Client\\Packages\\" + pItem.PackageId + "\\Versions\\" + pItem.VersionId +
                            "\\REGISTRY\\USER\\" + System.Security.Principal.WindowsIdentity.GetCurrent().User.Value;

                    MainWindow.DumpToTextLog(9, " ...parse from " + sPersonalize_User_FromCU);
                    this.LVPersURegList_FromCUClasses = new PackageRegistryList();
                    this.LVPersURegList_FromCUClasses.MarkSourceRoaming();
                    this.LVPersURegList_FromCUClasses.ProcessPersonizationToList(sPersonalize_User_FromCU);
                    MainWindow.DumpToTextLog(9, " Found " + this.LVPersURegList_FromCUClasses.BaseKeyCount.ToString() + " keys and " + this.LVPersURegList_FromCUClasses.BaseNameCount.ToString() + "values");
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(1d): " + eX.Message);
                }

                try {
                    // Same SID-based user path as above, but under Software\Microsoft instead of
                    // Software\Classes and without a version id.
                    string sPersonalize_User_FromCUMs = "HKEY_CURRENT_USER\\Software\\Microsoft\\AppV\\Client\\Packages\\" + pItem.PackageId +
                            "\\REGISTRY\\USER\\" + System.Security.Principal.WindowsIdentity.GetCurrent().User.Value;
                    MainWindow.DumpToTextLog(9, " ...parse from " + sPersonalize_User_FromCUMs);
                    this.LVPersURegList_FromCUMs = new PackageRegistryList();
                    this.LVPersURegList_FromCUMs.MarkSourceRoaming();
                    this.LVPersURegList_FromCUMs.ProcessPersonizationToList(sPersonalize_User_FromCUMs);
                    MainWindow.DumpToTextLog(9, " Found " + this.LVPersURegList_FromCUMs.BaseKeyCount.ToString() + " keys and " + this.LVPersURegList_FromCUMs.BaseNameCount.ToString() + "values");
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(1e): " + eX.Message);
                }


                MainWindow.DumpToTextLog(8, "Creating the visual tree " + pItem.Name);
                this.Label2.Content = "Layering of User Local and Roaming Data onto Package \"" + pItem.Name + "\"";


                // CreateBaseTVI returns the deepest node of the base path, which anchors the
                // personalization layers. It runs before the base list is layered, so base items
                // whose ParentDestLocation starts with the same segments merge into these nodes
                // (matched case-insensitively) instead of starting a second branch.
                TreeViewItem TVIbase = CreateBaseTVI(sPackageBasePath);


                try {
                    foreach (LocatedVirtualRegistryKeyOrName LFItem in this.LVRegList.LVVRKoNs) {
                        // A null destination makes AddToBestBranchTVI walk ParentDestLocation from
                        // the tree root, and every tooltip line this layer writes names
                        // APPV_PACKAGE as the source area.
                        AddToBestBranchTVI(LFItem, "APPV_PACKAGE", null);
                    }
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(2a): " + eX.Message);
                }

                // The source label is chosen separately for each list from IsSourceNonRoaming, so
                // it follows the roaming mark given to that list before parsing rather than being
                // fixed.
                string path4usersource;
                try {
                    if (this.LVPersMRegList_FromLMMs.IsSourceNonRoaming()) { path4usersource = "PERSONAL-NON-ROAMING"; }
                    else { path4usersource = "PERSONAL-ROAMING"; }
                    foreach (LocatedVirtualRegistryKeyOrName LFItem in this.LVPersMRegList_FromLMMs.LVVRKoNs) {
                        // Machine personalization is resolved relative to TVIbase: its
                        // ParentDestLocation segments are looked up among that node's children,
                        // not from the tree root.
                        AddToBestBranchTVI(LFItem, path4usersource, TVIbase);
                    }
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(2b): " + eX.Message);
                }

                try {
                    if (this.LVPersMRegList_FromCUClasses.IsSourceNonRoaming()) { path4usersource = "PERSONAL-NON-ROAMING"; }
                    else { path4usersource = "PERSONAL-ROAMING"; }
                    foreach (LocatedVirtualRegistryKeyOrName LFItem in this.LVPersMRegList_FromCUClasses.LVVRKoNs) {
                        AddToBestBranchTVI(LFItem, path4usersource, TVIbase);
                    }
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(2c): " + eX.Message);
                }

                //Find the USER tvi and keep it to link USER data from the lists
                TreeViewItem TVIbaseuser = TVIbase;
                foreach (TreeViewItem TVIbaseuserchild in (TVIbase.Items)) {
                    // The match is case-insensitive and only among TVIbase's direct children; if
                    // no USER child exists, the user layers fall back to TVIbase itself. This
                    // search runs after the machine layers, so a USER key created by those layers
                    // is found too.
                    if (TVIbaseuserchild.Header.ToString().ToUpper().Equals("USER")) {
                        TVIbaseuser = TVIbaseuserchild;
                        break;
                    }
                }


                try {
                    if (this.LVPersURegList_FromCUClasses.IsSourceNonRoaming()) { path4usersource = "PERSONAL-NON-ROAMING"; }
                    else { path4usersource = "PERSONAL-ROAMING"; }
                    foreach (LocatedVirtualRegistryKeyOrName LFItem in this.LVPersURegList_FromCUClasses.LVVRKoNs) {
                        // User lists are rooted at the USER node, so a ParentDestLocation such as
                        // "Software\Vendor" lands under the base chain's USER\Software\Vendor.
                        AddToBestBranchTVI(LFItem, path4usersource, TVIbaseuser);
                    }
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(2d): " + eX.Message);
                }

                try {
                    if (this.LVPersURegList_FromCUMs.IsSourceNonRoaming()) { path4usersource = "PERSONAL-NON-ROAMING"; }
                    else { path4usersource = "PERSONAL-ROAMING"; }
                    foreach (LocatedVirtualRegistryKeyOrName LFItem in this.LVPersURegList_FromCUMs.LVVRKoNs) {
                        AddToBestBranchTVI(LFItem, path4usersource, TVIbaseuser);
                    }
                }
                catch (Exception eX) {
                    MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(2e): " + eX.Message);
                }


            }
            catch (Exception eX) {
                MainWindow.DumpToTextLog(2, "Error GetPackgeLWs(3): " + eX.Message);
            }

            this.Label2.Content = "Done.  NOTE: Virtual Registry display is a work in progress at this time.";
        }

        public void GetGroupLVWs(ConnectionGroupItem gItem) {

        }

        /// <summary>
        /// Searches a subtree depth-first for the node whose full header path equals the item's
        /// ParentDestLocation plus "\" plus its Name. It rebuilds that node's tooltip with change
        /// lines in front of the old lines and returns true at the first match. pathsofar is the
        /// header path of the collection's parent, empty at the tree root. The comparison is
        /// case-sensitive, unlike AddToBestBranchTVI.
        /// </summary>
        private bool UpdateTvi(LocatedVirtualRegistryKeyOrName lffItem, ItemCollection TheItemList, string pathsofar, string SourceArea) {
            bool bDone = false;
            if (lffItem.Name.Equals("USER")) { bDone = false; }
            string newSoFar = pathsofar;
            // The separator is added only once a prefix exists, so at the root the full name is
            // just the header. For example, pathsofar "HKEY_LOCAL_MACHINE" and header "Software"
            // give "HKEY_LOCAL_MACHINE\Software".
            if (newSoFar.Length > 0) { newSoFar += "\\"; }
            foreach (TreeViewItem viewItem in (TheItemList)) {
                string TheFullName = newSoFar + viewItem.Header.ToString();
                List<string> toolTips = new List<string>();

                // A match needs the whole path from the collection's root down to this node, so a
                // node with the right name under a different parent is passed over.
                if (TheFullName.Equals(lffItem.ParentDestLocation + "\\" + lffItem.Name)) {
                    string Update = viewItem.ToolTip.ToString();
                    // Old tooltip lines are kept only when the tooltip is a StackPanel of
                    // TextBlocks. With any other tooltip type the cast throws, the error is
                    // ignored, and the new tooltip holds only the lines inserted below.
                    try {
                        foreach (TextBlock tb in ((StackPanel)(viewItem.ToolTip)).Children) {
                            toolTips.Add(tb.Text);
                        }
                    }
                    catch { }
                    // New entries are bolded. New values also get a light green background; new
                    // keys keep their background but get the source, Type and Value lines inserted
                    // at positions 0 to 2.
                    if (lffItem.isNew) {
                        viewItem.FontWeight = FontWeights.Bold;
                        if (!lffItem.isAKey) {
                            Update = "[NEW " + SourceArea + "] " + Update; ;
                            toolTips.Insert(0, "[NEW " + SourceArea + "]" + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                            viewItem.Background = c_SolidColorBrushBackgroundNew;
                        }
                        else {
                            Update = "[FROM " + SourceArea + "] " + Update; ;
                            toolTips.Insert(0, "[FROM " + SourceArea + "] " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                            toolTips.Insert(1, "[Type] " + lffItem.TypeOfValue);
                            toolTips.Insert(2, "[Value] " + lffItem.ValueValue);
                        }
                    }
                    else if (lffItem.isDeleted) {
                        viewItem.FontWeight = FontWeights.Bold;
                        viewItem.Background = c_SolidColorBrushBackgroundDeleted;
                        Update = "[DELETED " + SourceArea + "] " + Update; ;
                        toolTips.Insert(0, "[DELETED " + SourceArea + "] " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                    }
                    else {// updated
                        Update = "[UDPATED " + SourceArea + "] " + Update; ;
                        toolTips.Insert(0, "[UDPATED " + SourceArea + "] " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        // The UPDATED line is inserted first. For values, a FROM line, a Type line
                        // and a Value line are then inserted ahead of it, so the final order is
                        // FROM, Type, Value, UPDATED, then the old lines.
                        if (!lffItem.isAKey) {
                            viewItem.FontWeight = FontWeights.Bold;
                            toolTips.Insert(0, "[FROM " + SourceArea + "] " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                            toolTips.Insert(1, "[Type] " + lffItem.TypeOfValue);
                            toolTips.Insert(2, "[Value] " + lffItem.ValueValue);
                        }
                    }

                    // The rebuilt panel uses the same 400-wide wrapping TextBlock layout as
                    // GenToolTipForm, so GetToolTipsFromForm can read it back later.
                    StackPanel newtooltips = new StackPanel();
                    newtooltips.Orientation = Orientation.Vertical;
                    foreach (String t in toolTips) {
                        TextBlock newelement = new TextBlock();
                        newelement.Text = t;
                        newelement.Width = 400;
                        newelement.TextWrapping = TextWrapping.Wrap;
                        newtooltips.Children.Add(newelement);
                    }

                    viewItem.ToolTip = newtooltips;

                    return true;//we did what we need to do, no need to recurse
                }
                else if (viewItem.HasItems) {
                    bDone = UpdateTvi(lffItem, viewItem.Items, TheFullName, SourceArea);
                    if (bDone) { return true; }
                }
            }
            return bDone;
        }


        /// <summary>
        /// Splits the path on backslashes and builds a single chain of new nodes: the first goes at
        /// the tree root and each next one is a child of the previous. It returns the last node, or
        /// the last node built before an exception, or null. Existing nodes are never reused, so a
        /// second call adds a second chain. For example, "A\B\C" gives root A, then B, then C, and
        /// returns C.
        /// </summary>
        private TreeViewItem CreateBaseTVI(string path) {
            TreeViewItem lastTVI = null;
            try {
                string[] parts = path.Split('\\');
                // An empty path still yields one node with an empty header, because Split returns
                // a single empty string.
                for (int i = 0; i < parts.Count(); i++) {
                    TreeViewItem tvi = new TreeViewItem();
                    List<string> toolTips = new List<string>();
                    tvi.Header = parts[i];
                    tvi.Background = c_SolidColorBrushBackgroundFromPkg;
                    tvi.Foreground = c_SolidColorBrushForegroundFromPkg;
                    tvi.FontWeight = System.Windows.FontWeights.Bold;
                    toolTips.Add("[BASE CLIENT Registry key]");
                    toolTips.Add("    [Source]= (none)");
                    tvi.ToolTip = GenToolTipForm(toolTips);
                    // Every base node gets the right-click handler that copies its tooltip lines
                    // into the detail list.
                    tvi.MouseRightButtonDown += new MouseButtonEventHandler(MouseDownOnTreeItem);
                    tvi.IsExpanded = true;
                    if (lastTVI == null) {
                        this.treeView_Registry.Items.Add(tvi);
                    }
                    else {
                        lastTVI.Items.Add(tvi);
                    }
                    lastTVI = tvi;

                }
            }
            catch (Exception eX) {
                MainWindow.DumpToTextLog(2, "Error CreateBaseTVI: " + eX.Message);
            }
            return lastTVI;
        }

        /// <summary>
        /// Places one parsed key or value in the tree. It walks ParentDestLocation from
        /// DestinationBaseItem (or from the tree root when that is null), creating any missing key
        /// nodes, then either annotates an existing child with the same Name or adds a new child.
        /// Header matching is case-insensitive throughout. Errors are logged and that item is
        /// skipped.
        /// </summary>
        private void AddToBestBranchTVI(LocatedVirtualRegistryKeyOrName lffItem, string SourceArea, TreeViewItem DestinationBaseItem) {
            try {
                string[] parts2 = new string[0];
                // An empty ParentDestLocation leaves no segments, so the item is matched directly
                // among the children of the base node.
                if (lffItem.ParentDestLocation.Length > 0) { parts2 = lffItem.ParentDestLocation.Split('\\'); }
                TreeViewItem currItem = DestinationBaseItem;
                ItemCollection currCollection = null;
                // currItem and currCollection move down together: currCollection is always the
                // child list of currItem, or the root collection while currItem is null.
                if (currItem != null) { currCollection = currItem.Items; }
                else { currCollection = this.treeView_Registry.Items; }
                string pathSoFar = "";
                for (int i = 0; i < parts2.Count(); i++) {
                    bool isPartFound = false;
                    foreach (TreeViewItem viewItem in (currCollection)) {
                        // Upper-casing both sides makes "software" and "SOFTWARE" the same node,
                        // so layers that differ only in case merge into one branch.
                        if (viewItem.Header.ToString().ToUpper().Equals(parts2[i].ToUpper())) {
                            isPartFound = true;
                            currItem = viewItem;
                            currCollection = viewItem.Items;
                            break;
                        }
                    }
                    if (!isPartFound) {
                        TreeViewItem tvi = new TreeViewItem();
                        tvi.Header = parts2[i];
                        List<string> toolTips = new List<string>();
                        string whichblock = "";
                        string modtype = "";
                        string typeKey = "";
                        // Intermediate keys created for an original item look like package content
                        // (white background, black text); for any other item they are shown as new
                        // (light green).
                        if (lffItem.isOriginal) {
                            whichblock = SourceArea;
                            tvi.Background = c_SolidColorBrushBackgroundFromPkg;
                            tvi.Foreground = c_SolidColorBrushBlack;
                        }
                        else {
                            whichblock = SourceArea;
                            modtype = "New";
                            tvi.Background = c_SolidColorBrushBackgroundNew;
                            tvi.Foreground = c_SolidColorBrushBlack;
                        }
                        typeKey = "key";
                        tvi.FontWeight = System.Windows.FontWeights.Bold;
                        toolTips.Add("[" + whichblock + " " + modtype + " Registry " + typeKey + "]");
                        // pathSoFar holds only the segments walked below the destination base, so
                        // this Source line is relative to it. For segments "Software" and "Vendor"
                        // the lines read "\Software" and then "Software\Vendor".
                        toolTips.Add("    [Source]= " + pathSoFar + "\\" + parts2[i]);
                        tvi.ToolTip = GenToolTipForm(toolTips);
                        tvi.MouseRightButtonDown += new MouseButtonEventHandler(MouseDownOnTreeItem);
                        tvi.IsExpanded = true;
                        // currItem is still null only while the walk is at the tree root with
                        // nothing matched, so the first missing segment goes into the root
                        // collection.
                        if (currItem == null) {
                            this.treeView_Registry.Items.Add(tvi);
                        }
                        else {
                            currItem.Items.Add(tvi);
                        }
                        currItem = tvi;
                        currCollection = tvi.Items;
                    }
                    if (pathSoFar.Length > 0) { pathSoFar += "\\"; }
                    pathSoFar += parts2[i];
                }

                //currCollection now holds the children of the parent location; look for the item itself
                bool isFound = false;
                // After the walk, currCollection holds the children of the item's parent, and the
                // item itself is matched there by Name, again ignoring case.
                foreach (TreeViewItem viewItem in (currCollection)) {
                    if (viewItem.Header.ToString().ToUpper().Equals(lffItem.Name.ToUpper())) {
                        isFound = true;
                        // An original item that already has a node leaves that node as it is.
                        // Every other layer appends its own lines to the existing tooltip, so a
                        // node touched by several layers lists each source in the order the layers
                        // ran.
                        if (lffItem.isOriginal) { break; }
                        List<string> toolTips = GetToolTipsFromForm((StackPanel)viewItem.ToolTip);
                        string whichblock = SourceArea;
                        string modtype = "";
                        string typeKey = "";
                        // Deleted is tested before new, so an item flagged as both is shown as
                        // deleted. Updated is the fallback when neither flag is set.
                        if (lffItem.isDeleted) {
                            modtype = "Deleted";
                            viewItem.Background = c_SolidColorBrushBackgroundDeleted;
                            viewItem.Foreground = c_SolidColorBrushForegroundDeleted;
                        }
                        else if (lffItem.isNew) {
                            modtype = "New";
                            viewItem.Background = c_SolidColorBrushBackgroundNew;
                            viewItem.Foreground = c_SolidColorBrushBlack;
                        }
                        else {
                            modtype = "Updated";
                            viewItem.Background = c_SolidColorBrushBackgroundUpdated2;
                            viewItem.Foreground = c_SolidColorBrushForegroundDeleted;
                        }
                        // Values add their type and data lines; keys carry only the status and
                        // source lines.
                        if (lffItem.isAKey) { typeKey = "key"; }
                        else { typeKey = "item"; }
                        toolTips.Add("[" + whichblock + " " + modtype + " Registry " + typeKey + "]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        if (!lffItem.isAKey) {
                            toolTips.Add("    [Item type]= " + lffItem.TypeOfValue);
                            toolTips.Add("    [Value]= " + lffItem.ValueValue);
                        }
                        viewItem.ToolTip = GenToolTipForm(toolTips);
                        break;
                    }
                }
                // When no node exists, a new one is created with the item's Name as its header;
                // keys are bold and values normal. Originals keep the package colours, with red
                // text when deleted. Other items get red, light green or orange, tested in the
                // same deleted, then new, order.
                if (!isFound) {
                    TreeViewItem tvi = new TreeViewItem();
                    tvi.Header = lffItem.Name;
                    List<string> toolTips = new List<string>();
                    string whichblock = "";
                    string modtype = "";
                    string typeKey = (lffItem.isAKey ? "key" : "item");
                    tvi.FontWeight = (lffItem.isAKey ? FontWeights.Bold : FontWeights.Normal);
                    if (lffItem.isOriginal) {
                        whichblock = SourceArea;
                        if (lffItem.isDeleted) {
                            modtype = "Deleted";
                            tvi.Background = c_SolidColorBrushBackgroundFromPkg;
                            tvi.Foreground = c_SolidColorBrushForegroundDeleted2;
                        }
                        else {
                            tvi.Background = c_SolidColorBrushBackgroundFromPkg;
                            tvi.Foreground = c_SolidColorBrushBlack;
                        }
                    }
                    else {
                        whichblock = SourceArea;
                        if (lffItem.isDeleted) {
                            modtype = "Deleted";
                            tvi.Background = c_SolidColorBrushBackgroundDeleted;
                            tvi.Foreground = c_SolidColorBrushForegroundDeleted;
                        }
                        else if (lffItem.isNew) {
                            modtype = "New";
                            tvi.Background = c_SolidColorBrushBackgroundNew;
                            tvi.Foreground = c_SolidColorBrushBlack;
                        }
                        else {
                            modtype = "Updated";
                            tvi.Background = c_SolidColorBrushBackgroundUpdated;
                            tvi.Foreground = c_SolidColorBrushForegroundDeleted;
                        }
                    }
                    toolTips.Add("[" + whichblock + " " + modtype + " Registry " + typeKey + "]");
                    toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                    if (!lffItem.isAKey) {
                        toolTips.Add("    [Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("    [Value]= " + lffItem.ValueValue);
                    }
                    tvi.ToolTip = GenToolTipForm(toolTips);
                    tvi.MouseRightButtonDown += new MouseButtonEventHandler(MouseDownOnTreeItem);
                    tvi.IsExpanded = true;
                    // The new node goes under the last node reached by the walk, which is either a
                    // matched node or one just created for a missing segment.
                    currItem.Items.Add(tvi);
                }
            }
            catch (Exception eX) {
                MainWindow.DumpToTextLog(2, "Error AddToBestBranchTVI: " + eX.Message);
            }
        }

        /// <summary>
        /// Exposes the lines shown in listBoxDetailDisplay. MouseDownOnTreeItem replaces the
        /// backing field with a new collection and then sets ItemsSource itself, because nothing
        /// raises a change notification for this property.
        /// </summary>
        public ObservableCollection<DetailDisplayString> MyDetailsCollection {
            get { return (this._MyDetailsCollection); }
        }
        public ObservableCollection<DetailDisplayString> _MyDetailsCollection = new ObservableCollection<DetailDisplayString>();


        /// <summary>
        /// Fills the detail list for the right-clicked node: first a line with its header, then
        /// each tooltip line with the square brackets removed, so "    [Source]= Software\Vendor"
        /// becomes "    Source= Software\Vendor". WPF re-raises MouseRightButtonDown on every
        /// ancestor TreeViewItem. HideAdditional stops those ancestors from replacing the clicked
        /// node's details, and a node headed HKEY_LOCAL_MACHINE, such as the root of the base
        /// chain, clears it for the next click.
        /// </summary>
        private void MouseDownOnTreeItem(object sender, MouseEventArgs e) {
            try {
                TreeViewItem ti = (TreeViewItem)sender;
                if (!HideAdditional) {
                    ObservableCollection<DetailDisplayString> z = new ObservableCollection<DetailDisplayString>();
                    List<string> toolTips = GetToolTipsFromForm((StackPanel)ti.ToolTip);
                    DetailDisplayString t = new DetailDisplayString("Item or Key =  " + ti.Header.ToString());
                    z.Add(t);
                    foreach (string s in toolTips) {
                        string news = s.Replace("[", "");
                        news = news.Replace("]", "");
                        z.Add(new DetailDisplayString(news));
                    }
                    this._MyDetailsCollection = z;
                    // ItemsSource is set again and refreshed because the field now points to a
                    // different collection from the one the list box held.
                    this.listBoxDetailDisplay.ItemsSource = MyDetailsCollection;
                    this.listBoxDetailDisplay.Items.Refresh();
                    HideAdditional = true;
                }
                else if (ti.Header.ToString().Equals("HKEY_LOCAL_MACHINE")) {
                    HideAdditional = false;
                }
            }
            catch (Exception eX) {
                MainWindow.DumpToTextLog(2, "Error MouseDownOnTreeItem: " + eX.Message);
            }
        }



        #region XXXAddToBestBranchTVI
        /// <summary>
        /// Places an item by walking ParentDestLocation from the tree root with the case-sensitive
        /// FindChildTVI. After the first segment with no match, matching stops and each remaining
        /// segment index is passed to XXXAddToBestDoneLooking. When every segment matched,
        /// XXXAddToBestAsChild adds the item itself under the last matched node. Errors are logged.
        /// </summary>
        private void XXXAddToBestBranchTVI(LocatedVirtualRegistryKeyOrName lffItem, string SourceArea) {
            TreeViewItem lastTVI = null;
            ItemCollection currentColletion = this.treeView_Registry.Items;
            try {
                string[] parts = lffItem.ParentDestLocation.Split('\\');
                bool isLookForMatch = true;
                for (int i = 0; i < parts.Count(); i++) {
                    if (isLookForMatch) {
                        // While matching, currentColletion advances to the children of each found
                        // node, so the next segment is looked up one level deeper.
                        lastTVI = FindChildTVI(currentColletion, parts[i]);
                        if (lastTVI == null) {
                            isLookForMatch = false;
                        }
                        else {
                            currentColletion = lastTVI.Items;
                        }
                    }
                    if (!isLookForMatch) {
                        lastTVI = XXXAddToBestDoneLooking(lffItem, currentColletion, SourceArea, parts, i);
                    }
                }
                if (isLookForMatch) {// all of the pieces matched ther parent location, the final step is to update or insert just this current item (key or name)
                    lastTVI = XXXAddToBestAsChild(lffItem, lastTVI, currentColletion, SourceArea, parts, parts.Count() - 1);
                }
            }
            catch (Exception eX) {
                MainWindow.DumpToTextLog(2, "Error LocateBestBranch: " + eX.Message);
            }
            return;
        }
        /// <summary>
        /// Builds one node headed parts[inx] and appends it to CurrCollection. Segments before the
        /// last are always styled as keys; only the last segment takes the item's own key flag. For
        /// a value, a child node headed "Name = value" carries the style and tooltip. Styling
        /// checks original, then new, then falls back to updated, and each case splits by deleted
        /// and by key or value.
        /// </summary>
        private TreeViewItem XXXAddToBestDoneLooking(LocatedVirtualRegistryKeyOrName lffItem, ItemCollection CurrCollection, String SourceArea, string[] parts, int inx) {
            TreeViewItem lastTVI = new TreeViewItem();
            bool isNewKey = lffItem.isNew;
            bool isAKey = true;
            List<string> toolTips = new List<string>();
            // Every tooltip built here opens with the item's name and its source area, ahead of
            // the status lines added below.
            toolTips.Add(lffItem.Name);
            toolTips.Add("[FROM " + SourceArea + "]");
            if (inx == parts.Count() - 1) {
                isAKey = lffItem.isAKey;
                bool isDeleted = lffItem.isDeleted;
            }

            lastTVI.Header = parts[inx];
            TreeViewItem lastTVI2 = new TreeViewItem();
            if ((lffItem.isOriginal)) {
                if ((lffItem.isDeleted)) {
                    if (isAKey) {
                        toolTips.Add("[Original Deleted registry key]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);

                    }
                    else {
                        lastTVI.Items.Add(lastTVI2);
                        // An empty value name is shown as "@Default"; for example, an empty name
                        // with value 1 gives "@Default = 1".
                        if (lffItem.Name.Equals("")) { lastTVI2.Header = "@Default"; } else { lastTVI2.Header = lffItem.Name; }
                        lastTVI2.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Original Deleted registry item]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        toolTips.Add("    [Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("    [Item value]= " + lffItem.ValueValue);
                        lastTVI2.FontWeight = FontWeights.Normal;
                        lastTVI2.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI2.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI2.ToolTip = GenToolTipForm(toolTips);
                    }
                }
                else {//is Original and not deleted
                    if (isAKey) {
                        if (lffItem.Name.Equals("USER")) { isAKey = true; }
                        toolTips.Add("[Original registry key]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        lastTVI.Items.Add(lastTVI2);
                        if (lffItem.Name.Equals("")) { lastTVI2.Header = "@Default"; } else { lastTVI2.Header = lffItem.Name; }
                        lastTVI2.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Original registry item]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        toolTips.Add("    [Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("    [Item value]= " + lffItem.ValueValue);
                        lastTVI2.FontWeight = FontWeights.Normal;
                        lastTVI2.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI2.ToolTip = GenToolTipForm(toolTips);
                    }
                }
            }
            else if (isNewKey) {
                if ((lffItem.isDeleted)) {
                    if (isAKey) {
                        toolTips.Add("[Deleted registry key]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundDeleted;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        lastTVI.Items.Add(lastTVI2);
                        if (lffItem.Name.Equals("")) { lastTVI2.Header = "@Default"; } else { lastTVI2.Header = lffItem.Name; }
                        lastTVI2.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Deleted registry item]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI2.FontWeight = FontWeights.Normal;
                        lastTVI2.Background = c_SolidColorBrushBackgroundDeleted;
                        lastTVI2.ToolTip = GenToolTipForm(toolTips);
                    }
                }
                else {//is new and not deleted
                    if (isAKey) {
                        toolTips.Add("New Registry Key");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundNew;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        lastTVI.Items.Add(lastTVI2);
                        if (lffItem.Name.Equals("")) { lastTVI2.Header = "@Default"; } else { lastTVI2.Header = lffItem.Name; }
                        lastTVI2.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[New registry item]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        toolTips.Add("    [Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("    [Item value]= " + lffItem.ValueValue);
                        lastTVI2.FontWeight = FontWeights.Normal;
                        lastTVI2.Background = c_SolidColorBrushBackgroundNew;
                        lastTVI2.ToolTip = GenToolTipForm(toolTips);

                    }
                }
            }
            else {//is Updated item
                if ((lffItem.isDeleted)) {
                    if (isAKey) {
                        toolTips.Add("[Deleted registry key]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        lastTVI.Items.Add(lastTVI2);
                        if (lffItem.Name.Equals("")) { lastTVI2.Header = "@Default"; } else { lastTVI2.Header = lffItem.Name; }
                        lastTVI2.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Deleted registry item]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI2.FontWeight = FontWeights.Normal;
                        lastTVI2.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI2.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI2.ToolTip = GenToolTipForm(toolTips);
                    }
                }
                else {//is updated and not deleted
                    if (isAKey) {
                        toolTips.Add("[Modified registry key]");
                        toolTips.Add("   [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundUpdated;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        lastTVI.Items.Add(lastTVI2);
                        if (lffItem.Name.Equals("")) { lastTVI2.Header = "@Default"; } else { lastTVI2.Header = lffItem.Name; }
                        lastTVI2.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Modified registry item]");
                        toolTips.Add("    [Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        toolTips.Add("    [Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("    [Item value]= " + lffItem.ValueValue);
                        lastTVI2.FontWeight = FontWeights.Normal;
                        lastTVI2.Background = c_SolidColorBrushBackgroundUpdated;
                        lastTVI2.ToolTip = GenToolTipForm(toolTips);
                    }
                }
            }
            // The node is expanded and added to CurrCollection, and it is returned to the caller
            // as the latest node for that segment.
            lastTVI.IsExpanded = true;
            CurrCollection.Add(lastTVI);
            CurrCollection = lastTVI.Items;
            return lastTVI;
        }
        /// <summary>
        /// Runs when every segment matched. It sets upperTVI's header to parts[inx] and creates the
        /// item's node beneath it, styled by the same original, new and updated cases as
        /// XXXAddToBestDoneLooking. The differences are that a value's own node carries the "Name =
        /// value" header directly, and its tooltip puts the Source line after the type and value
        /// lines.
        /// </summary>
        private TreeViewItem XXXAddToBestAsChild(LocatedVirtualRegistryKeyOrName lffItem, TreeViewItem upperTVI, ItemCollection CurrCollection, String SourceArea, string[] parts, int inx) {
            bool isNewKey = lffItem.isNew;
            bool isAKey = true;
            List<string> toolTips = new List<string>();
            toolTips.Add(lffItem.Name);
            toolTips.Add("[FROM " + SourceArea + "]");
            if (inx == parts.Count() - 1) {
                isAKey = lffItem.isAKey;
                bool isDeleted = lffItem.isDeleted;
            }

            upperTVI.Header = parts[inx];
            TreeViewItem lastTVI = new TreeViewItem();
            if ((lffItem.isOriginal)) {
                if ((lffItem.isDeleted)) {
                    if (isAKey) {
                        upperTVI.Items.Add(lastTVI);
                        toolTips.Add("[Original Deleted registry key]");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        upperTVI.Items.Add(lastTVI);
                        if (lffItem.Name.Equals("")) { lastTVI.Header = "@Default"; } else { lastTVI.Header = lffItem.Name; }
                        lastTVI.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Original Deleted registry item]");
                        toolTips.Add("[Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("[Item value]= " + lffItem.ValueValue);
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                }
                else {//is Original and not deleted
                    if (isAKey) {
                        upperTVI.Items.Add(lastTVI);
                        if (lffItem.Name.Equals("USER")) { isAKey = true; }
                        toolTips.Add("[Original registry key]");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        upperTVI.Items.Add(lastTVI);
                        if (lffItem.Name.Equals("")) { lastTVI.Header = "@Default"; } else { lastTVI.Header = lffItem.Name; }
                        lastTVI.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Original registry item]");
                        toolTips.Add("[Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("[Item value]= " + lffItem.ValueValue);
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                }
            }
            else if (isNewKey) {
                if ((lffItem.isDeleted)) {
                    if (isAKey) {
                        upperTVI.Items.Add(lastTVI);
                        toolTips.Add("[Deleted registry key]");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundDeleted;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        upperTVI.Items.Add(lastTVI);
                        if (lffItem.Name.Equals("")) { lastTVI.Header = "@Default"; } else { lastTVI.Header = lffItem.Name; }
                        lastTVI.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Deleted registry item]");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundDeleted;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                }
                else {//is new and not deleted
                    if (isAKey) {
                        upperTVI.Items.Add(lastTVI);
                        toolTips.Add("New Registry Key");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundNew;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        upperTVI.Items.Add(lastTVI);
                        if (lffItem.Name.Equals("")) { lastTVI.Header = "@Default"; } else { lastTVI.Header = lffItem.Name; }
                        lastTVI.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[New registry item]");
                        toolTips.Add("[Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("[Item value]= " + lffItem.ValueValue);
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundNew;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                }
            }
            else {//is Updated item
                if ((lffItem.isDeleted)) {
                    if (isAKey) {
                        upperTVI.Items.Add(lastTVI);
                        toolTips.Add("[Deleted registry key]");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        upperTVI.Items.Add(lastTVI);
                        if (lffItem.Name.Equals("")) { lastTVI.Header = "@Default"; } else { lastTVI.Header = lffItem.Name; }
                        lastTVI.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Deleted registry item]");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundFromPkg;
                        lastTVI.Foreground = c_SolidColorBrushForegroundDeleted2;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                }
                else {//is updated and not deleted
                    if (isAKey) {
                        upperTVI.Items.Add(lastTVI);
                        toolTips.Add("[Modified registry key]");
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Bold;
                        lastTVI.Background = c_SolidColorBrushBackgroundUpdated;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                    else {
                        upperTVI.Items.Add(lastTVI);
                        if (lffItem.Name.Equals("")) { lastTVI.Header = "@Default"; } else { lastTVI.Header = lffItem.Name; }
                        lastTVI.Header += " = " + lffItem.ValueValue;
                        toolTips.Add("[Modified registry item]");
                        toolTips.Add("[Item type]= " + lffItem.TypeOfValue);
                        toolTips.Add("[Item value]= " + lffItem.ValueValue);
                        toolTips.Add("[Source]= " + lffItem.ParentSourceLocation + "\\" + lffItem.Name);
                        lastTVI.FontWeight = FontWeights.Normal;
                        lastTVI.Background = c_SolidColorBrushBackgroundUpdated;
                        lastTVI.ToolTip = GenToolTipForm(toolTips);
                    }
                }
            }
            upperTVI.IsExpanded = true;
            CurrCollection.Add(lastTVI);
            CurrCollection = lastTVI.Items;
            return lastTVI;
        }

        #endregion



        /// <summary>
        /// Turns tooltip lines into a vertical StackPanel with one 400-wide wrapping TextBlock per
        /// line. Storing tooltips in this form lets GetToolTipsFromForm recover the lines, so later
        /// layers and the right-click handler can extend or display them.
        /// </summary>
        private StackPanel GenToolTipForm(List<string> Tooltips) {
            StackPanel newtooltips = new StackPanel();
            newtooltips.Orientation = Orientation.Vertical;
            foreach (String t in Tooltips) {
                TextBlock newelement = new TextBlock();
                newelement.Text = t;
                newelement.Width = 400;
                newelement.TextWrapping = TextWrapping.Wrap;

                newtooltips.Children.Add(newelement);
            }
            return newtooltips;
        }

        /// <summary>
        /// The inverse of GenToolTipForm: it returns each child's Text in order, or an empty list
        /// when the panel is null.
        /// </summary>
        private List<string> GetToolTipsFromForm(StackPanel sp) {
            List<string> Tooltips = new List<string>();
            if (sp != null) {
                foreach (TextBlock tb in sp.Children) {

                    Tooltips.Add(tb.Text);

                }
            }
            return Tooltips;
        }

        /// <summary>
        /// Returns the first child whose header text equals simplename exactly (case-sensitive), or
        /// null when none matches or the enumeration throws.
        /// </summary>
        private TreeViewItem FindChildTVI(ItemCollection CurrentCollection, string simplename) {
            try {
                foreach (TreeViewItem tvi in CurrentCollection) {
                    if (tvi.Header.ToString().Equals(simplename)) { return tvi; }
                }
            }
            catch {
            }
            return null;
        }


        /// <summary>
        /// Resets the three file-view counters to zero and returns true in every case.
        /// </summary>
        public bool UsePackage(PkgItem pItem) {
            bool bResult = true;
            this.BaseKeyCount = 0;
            this.NewKeyCount = 0;
            this.NewNameCount = 0;
            return bResult;
        }

        public bool UseGroup(ConnectionGroupItem gItem) {
            bool bResult = true;
            this.BaseKeyCount = 0;
            this.NewKeyCount = 0;
            this.NewNameCount = 0;
            return bResult;
        }
        #region file_size_functions


        /// <summary>
        /// Adds the node for di's own path, counted as a non-user folder, then fills it
        /// recursively; every descendant folder is counted as a user folder.
        /// </summary>
        public void Add2TreeRecursive(UserFileRedirects UFR, DirectoryInfo di) {
            TreeViewItem tvi;
            tvi = AddFolder2Tree(UFR, di.FullName, false);
            Add2TreeRecursive(UFR, tvi, di);

        }

        /// <summary>
        /// Works depth-first: each subdirectory gets its node and is filled before this directory's
        /// files are added. A failure inside one subdirectory is swallowed so its siblings still
        /// load. An error while enumerating files here propagates to the caller, and is swallowed
        /// there when the caller is this same method.
        /// </summary>
        public void Add2TreeRecursive(UserFileRedirects UFR, TreeViewItem dirI, DirectoryInfo di) {
            foreach (DirectoryInfo dii in di.EnumerateDirectories()) {
                try {
                    TreeViewItem tvi = AddFolder2Tree(UFR, dii.FullName, true);
                    Add2TreeRecursive(UFR, tvi, dii);
                }
                catch { }
            }//recurse for folders
            foreach (FileInfo nfi in di.EnumerateFiles()) {
                AddFile2Tree(dirI, nfi);
            }//all child files
        }

        /// <summary>
        /// Maps a folder under the redirect target back onto its source path. The source volume and
        /// long name give the base node, and the part of FullTargetName after the target prefix is
        /// added beneath it. start skips the target volume, the target long name and one separator:
        /// prefix lengths 2 and 10 give start 13, so a 20-character full name leaves a 7-character
        /// remainder. A name no longer than start is the target folder itself and maps to the
        /// source node.
        /// </summary>
        public TreeViewItem AddFolder2Tree(UserFileRedirects UFR, string FullTargetName, bool isUserFolder) {
            TreeViewItem targetName = null;
            try {
                TreeViewItem sourceSpot = AddUFR2Tree(UFR, false);
                int start = UFR.TargetVolumeName.Length + UFR.TargetLongName.Length + 1;
                if (FullTargetName.Length > start) {
                    string pathRemain = FullTargetName.Substring(start);
                    targetName = AddPathIfNotNew(sourceSpot, pathRemain, isUserFolder);
                }
                else {
                    targetName = sourceSpot;
                }
            }
            catch (Exception eX) {
                // Rethrows with the full name and the target prefix in the message so a mismatched
                // prefix can be spotted; the original exception type is replaced by Exception.
                throw new Exception("indexes: " + FullTargetName + " VS " + UFR.TargetVolumeName + UFR.TargetLongName + " : " + eX.Message);
            }
            return targetName;
        }

        /// <summary>
        /// Adds a file row under dirI whose header is a horizontal panel holding the name, the size
        /// and the last write time. A zero-length file is treated as deleted: red background with
        /// white name text, and "Deleted" in dark red in place of the size. Each row increments
        /// NewNameCount.
        /// </summary>
        public void AddFile2Tree(TreeViewItem dirI, FileInfo nfi) {

            TreeViewItem tvi = new TreeViewItem();
            StackPanel headerStackPanel = new StackPanel();
            headerStackPanel.Orientation = Orientation.Horizontal;
            TextBlock headerTextBlockName = new TextBlock();
            headerTextBlockName.Text = nfi.Name;
            if (nfi.Length == 0) {
                headerTextBlockName.Background = c_SolidColorBrushBackgroundDeleted;
                headerTextBlockName.Foreground = c_SolidColorBrushForegroundDeleted;
            }
            else {
                // Non-empty files take the tree's own foreground, so they match the other rows.
                headerTextBlockName.Foreground = treeView_Registry.Foreground;
            }
            headerStackPanel.Children.Add(headerTextBlockName);
            TextBlock headerTextBlockSize = new TextBlock();
            if (nfi.Length == 0) { headerTextBlockSize.Text = "Deleted"; headerTextBlockSize.Foreground = c_SolidColorBrushForegroundDeleted3; }
            else { headerTextBlockSize.Text = nfi.Length.ToString() + " bytes"; }
            headerTextBlockSize.Margin = c_Thickness20;
            headerStackPanel.Children.Add(headerTextBlockSize);
            TextBlock headerTextBlockClock = new TextBlock();
            headerTextBlockClock.Text = nfi.LastWriteTime.ToLongDateString() + nfi.LastWriteTime.ToLongTimeString();
            headerStackPanel.Children.Add(headerTextBlockClock);

            tvi.Header = headerStackPanel;
            tvi.ToolTip = nfi.Length.ToString() + " bytes, last wrtten " + nfi.LastWriteTime.ToLongDateString() + " " + nfi.LastWriteTime.ToLongTimeString();
            dirI.Items.Add(tvi);

            this.NewNameCount++;
            this.Label2.Content = "debug: add file to tree: " + nfi.Name;
        }

        /// <summary>
        /// Returns the node for the redirect's source location, creating the volume root and each
        /// segment of SourceLongName as needed; repeated calls with the same source reuse the same
        /// nodes.
        /// </summary>
        public TreeViewItem AddUFR2Tree(UserFileRedirects UFR, bool isUserFolder) {
            TreeViewItem rootName = AddRootIfNotNew(UFR.SourceVolumeName); // create or retrieve the root name node
            return AddPathIfNotNew(rootName, UFR.SourceLongName, isUserFolder);
        }

        /// <summary>
        /// The root lookup compares headers exactly, so volume names that differ only in case
        /// produce separate roots.
        /// </summary>
        public TreeViewItem AddRootIfNotNew(string volume) {
            TreeViewItem tvImatch = null;

            foreach (TreeViewItem child in this.treeView_Registry.Items) { //look for previous instance of root node
                if (child.Header.ToString().Equals(volume)) { return child; }
            }

            tvImatch = new TreeViewItem();
            tvImatch.Header = volume;
            tvImatch.IsExpanded = true;
            this.treeView_Registry.Items.Add(tvImatch);
            this.Label2.Content = "debug: root added";
            return tvImatch;

        }

        /// <summary>
        /// Descends from rootI one backslash-separated segment at a time, reusing a child with an
        /// exactly equal header or creating it. Empty segments are skipped, so leading, trailing or
        /// doubled separators add nothing, and an empty longname returns rootI. Each created node
        /// increments NewKeyCount for user folders or BaseKeyCount otherwise.
        /// </summary>
        public TreeViewItem AddPathIfNotNew(TreeViewItem rootI, string longname, bool isUserFolder) {
            TreeViewItem parentI = null;
            string[] lparts = longname.Split('\\');
            parentI = rootI;
            foreach (string longpart in lparts) {
                if (longpart.Length > 0) {
                    bool isFound = false;
                    foreach (TreeViewItem child in parentI.Items) {
                        // Only the first child with a matching header is followed, so an existing
                        // duplicate header is never reached from here.
                        if (child.Header.ToString().Equals(longpart)) { parentI = child; isFound = true; break; }
                    }
                    if (!isFound) {
                        TreeViewItem childI = new TreeViewItem();
                        childI.Header = longpart;
                        childI.IsExpanded = true;
                        parentI.Items.Add(childI);
                        if (isUserFolder) { this.NewKeyCount++; } else { this.BaseKeyCount++; }
                        parentI = childI;
                        this.Label2.Content = "debug: folder added: " + longname;
                    }
                }
            }
            return parentI;
        }

        /// <summary>
        /// The 45 and 265 offsets keep room for the window chrome, the labels and the detail list
        /// below the tree. Below 100 wide or 265 high, the last sizes are kept, so the widths and
        /// height never go negative.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (e.NewSize.Width > 100) {
                this.treeView_Registry.Width = e.NewSize.Width - 45;
                this.listBoxDetailDisplay.Width = e.NewSize.Width - 45;
            }
            if (e.NewSize.Height > 265) {
                this.treeView_Registry.Height = e.NewSize.Height - 265;
            }
        }
        #endregion

    }

}
