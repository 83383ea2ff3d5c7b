/*
 * Displays the keys and values of one or two RegDatFile hives. ProcessRegDat keeps both hives and
 * builds the tree from each hive's top-level keys, four levels deep, with a single placeholder
 * child under any fourth-level key that has subkeys. Each node's Tag holds its backslash-joined
 * key path, which is the only link back to the hive. Expanding or selecting a node whose only
 * child is the placeholder loads its subkeys one more level, and selecting a node also lists its
 * values in the grid. Lookups try the native hive first and fall back to the Wow hive.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Interaction logic for ViewVirtualRegistry.xaml
    /// </summary>
    public partial class ViewVirtualRegistry : Window
    {
        /// <summary>
        /// Container icons are scaled to 16 by 12 and value icons to 24 by 24 when the constructor
        /// loads them. Every node and grid row shares these instances.
        /// </summary>
        private ImageSource ImageSourceContainerDelete;
        private ImageSource ImageSourceContainerMerge;
        private ImageSource ImageSourceContainerOverride;
        private ImageSource ImageSourceValueBinary;
        private ImageSource ImageSourceValueDelete;
        private ImageSource ImageSourceValueDword;
        private ImageSource ImageSourceValueString;

        /// <summary>
        /// Set to the root key name of each hive processed, so when both hives are given it ends up
        /// with the Wow hive's name.
        /// </summary>
        private string rootkeyname;
        /// <summary>
        /// A copy of the SEQ native hive.
        /// </summary>
        private RegDatFile RegdFile_SeqNativeCopy;
        /// <summary>
        /// A copy of the SEQ Wow hive.
        /// </summary>
        private RegDatFile RegdFile_SeqWowCopy;
        /// <summary>
        /// Raised on entry to ProcessEntry and lowered before it returns, so it is back at its
        /// starting value after every top-level call.
        /// </summary>
        private int TreeLevel;

        /// <summary>
        /// Replaced on each selection and rebound to the grid.
        /// </summary>
        ObservableCollection<RegValuesToDisplay> DetailCollection = new ObservableCollection<RegValuesToDisplay>();

        private SolidColorBrush attColor = new SolidColorBrush(Colors.LightGray);
        private SolidColorBrush nameColor = new SolidColorBrush(Colors.Black);


        public ViewVirtualRegistry()
        {
            this.InitializeComponent();
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            this.ImageSourceContainerDelete = ImageSourceFromEmbeddedIcon(thisExe, "AppV_Manage.IconContainerDelete.ico", 16, 12);
            this.ImageSourceContainerMerge = ImageSourceFromEmbeddedIcon(thisExe, "AppV_Manage.IconContainerMerge.ico", 16, 12);
            this.ImageSourceContainerOverride = ImageSourceFromEmbeddedIcon(thisExe, "AppV_Manage.IconContainerOverride.ico", 16, 12);
            this.ImageSourceValueBinary = ImageSourceFromEmbeddedIcon(thisExe, "AppV_Manage.IconValueBinary24x24.ico", 24, 24);
            this.ImageSourceValueDelete = ImageSourceFromEmbeddedIcon(thisExe, "AppV_Manage.IconValueDelete24x24.ico", 24, 24);
            this.ImageSourceValueDword = ImageSourceFromEmbeddedIcon(thisExe, "AppV_Manage.IconValueDword24x24.ico", 24, 24);
            this.ImageSourceValueString = ImageSourceFromEmbeddedIcon(thisExe, "AppV_Manage.IconValueString24x24.ico", 24, 24);
        }

        /// <summary>
        /// Decodes an embedded icon via System.Drawing and converts it to a WPF BitmapSource scaled
        /// to Width by Height.
        /// </summary>
        private ImageSource ImageSourceFromEmbeddedIcon(Assembly thisExe, string embeddedreference, int Width, int Height)
        {
            ImageSourceConverter isc = new ImageSourceConverter();
            Stream iconStream = thisExe.GetManifestResourceStream(embeddedreference);
            System.Drawing.Bitmap tempbm = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(iconStream);
            iconStream.Dispose();
            System.Windows.Controls.Image returnimage = new System.Windows.Controls.Image();
            returnimage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(tempbm.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(Width, Height));
            return returnimage.Source;
        }

        /// <summary>
        /// Either hive may be null; a null hive, root key or child list simply adds nothing. The
        /// hives are kept because selection and expansion look keys up in them again.
        /// </summary>
        public void ProcessRegDat(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow)
        {
            // save copies of the reg dats that I've been handed to use later, during mouse double-clicks.
            RegdFile_SeqNativeCopy = RegdFile_SeqNative;
            RegdFile_SeqWowCopy = RegdFile_SeqWow;

            if (RegdFile_SeqNative != null)
            {
                if (RegdFile_SeqNative.RootKey != null)
                {
                    if (RegdFile_SeqNative.RootKey.ChildNodes != null)
                    {
                        rootkeyname = RegdFile_SeqNative.RootKey.Name;
                        foreach (RKey rk in RegdFile_SeqNative.RootKey.ChildNodes)
                        {
                            // Depth 4 builds the top key and three levels beneath it, and keys at
                            // the fourth level get a placeholder instead of their subkeys.
                            // Example: Software (4) to Classes (3) to X (2) to Y (1), where Y
                            // shows the placeholder if it has subkeys.
                            TreeViewItem tvi = ProcessEntry(rk, "", 4);
                            if (RegdFile_SeqWow != null)
                            {
                                // The suffix goes only into the tooltip; the Tag keeps the bare
                                // path, so lookups are unaffected. When both hives are given, the
                                // native hive's keys are described as the 32-bit view.
                                tvi.ToolTip = tvi.ToolTip?.ToString() + " (view of 32-bit processes)";
                            }
                            else
                            {
                                tvi.ToolTip = tvi.ToolTip?.ToString() + " (view of native-bitness processes)";
                            }
                            TV_ViewVirtualRegistry.Items.Add(tvi);
                        }
                    }
                }
            }

            if (RegdFile_SeqWow != null)
            {
                if (RegdFile_SeqWow.RootKey != null)
                {
                    if (RegdFile_SeqWow.RootKey.ChildNodes != null)
                    {
                        rootkeyname = RegdFile_SeqWow.RootKey.Name;
                        foreach (RKey rk in RegdFile_SeqWow.RootKey.ChildNodes)
                        {
                            // Keys of both hives are added side by side at the top of the same
                            // tree, and their paths carry no hive marker.
                            TreeViewItem tvi = ProcessEntry(rk, "", 4);
                            tvi.ToolTip = tvi.ToolTip?.ToString() + " (view of native-bitness processes)";
                            TV_ViewVirtualRegistry.Items.Add(tvi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "It's not supposed to return the fully-qualified path here, it's supposed to return the last 
        /// item without having any slashes in it. Adding the parent's full name (3rd parameter) before formatting provides the full name
        /// for this one to use when it navigates to its children."
        /// </summary>
        private TreeViewItem ProcessEntry(RKey key, string NameSoFar, int maxdepth)
        {
            TreeLevel++;
            // Builds the path used for Tag and tooltip. NameSoFar Software and key Classes give
            // Software\Classes; an empty NameSoFar gives just the key name.
            string thiskeyname = NameSoFar;
            if (thiskeyname != "")
            {
                thiskeyname += "\\";
            }
            thiskeyname += key.Name;

            Image i_keyimage = new Image();
            string keyextrainfo = "";
            // A deletion marker wins over override, and override wins over merge, so a key
            // carrying both markers shows as DELETED.
            if (key.KeyHas_DeletionMarker)
            {
                keyextrainfo += "DELETED";
                i_keyimage.Source = ImageSourceContainerDelete;
            }
            else if (key.KeyHas_OverrideLocal)
            {
                keyextrainfo += "OVERRIDELOCAL";
                i_keyimage.Source = ImageSourceContainerOverride;
            }
            else
            {
                keyextrainfo += "MERGEWITHLOCAL";
                i_keyimage.Source = ImageSourceContainerMerge;
            }
            // The header layout matches the file viewer: icon, name label, attribute label.
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(i_keyimage);

            Label l_keyname = new Label();
            l_keyname.Content = key.Name;
            l_keyname.Margin = new Thickness(2, 0, 0, 0);
            l_keyname.FontSize = 10;
            l_keyname.Foreground = nameColor;
            sp.Children.Add(l_keyname);

            Label l_keyinfo = new Label();
            l_keyinfo.Content = keyextrainfo;
            l_keyinfo.Margin = new Thickness(10, 0, 0, 0);
            l_keyinfo.FontSize = 10;
            l_keyinfo.Foreground = attColor;
            sp.Children.Add(l_keyinfo);

            // set the top item in the treeview to the stackpanel that I've just created.
            TreeViewItem tvi = new TreeViewItem();
            tvi.Header = sp;
            
            // Process all children of this key.
            if (key.ChildNodes != null)
            {
                // At depth 1 the subkeys are not built; one placeholder stands in so the node
                // shows an expander. A key with a non-null but empty child list also gets the
                // placeholder, which expansion later removes without adding anything.
                if (maxdepth > 1)
                {
                    foreach (RKey childkey in key.ChildNodes)
                    {
                        TreeViewItem sub_tvi = ProcessEntry(childkey, thiskeyname, maxdepth - 1);
                        tvi.Items.Add(sub_tvi);
                    }
                }
                else
                {
                    TreeViewItem sub_tvi = new TreeViewItem();
                    // ProcessSelectionExpansion recognises the placeholder by this exact header
                    // text, so the two strings must stay identical.
                    sub_tvi.Header = "[Expansion in progress...]";
                    tvi.Items.Add(sub_tvi);
                }
            }

            // The tooltip shows the full path, and the tag holds the same path as the link between
            // a tree node and its key. Selection and expansion read the tag back to call OpenKey.
            tvi.ToolTip = thiskeyname;
            tvi.Tag = thiskeyname;
            // Every node subscribes. Expanded is a bubbling routed event, so expanding a node also
            // runs its ancestors' handlers, each with the ancestor as sender. Those calls do
            // nothing, because an ancestor's children are real nodes rather than a placeholder.
            tvi.Expanded += tvi_Expanded;
            // Nodes built with their subkeys start open; nodes holding a placeholder start closed.
            if (maxdepth > 1)
            {
                tvi.IsExpanded = true;
            }
            else
            {
                tvi.IsExpanded = false;
            }
            TreeLevel--;
            return tvi;
        }

        /// <summary>
        /// Fills the grid with the values of the selected key, then lets ProcessSelectionExpansion
        /// load its subkeys if they are still pending.
        /// </summary>
        private void TV_ViewVirtualRegistry_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // If NewValue is a placeholder item, its tag is null. The ToString call below then
            // throws, the catch leaves the grid unchanged, and ProcessSelectionExpansion does
            // nothing for that item.
            TreeViewItem TVI = (TreeViewItem)e.NewValue;
            try
            {
                #region Do details for TreeView selection
                // Get all detail entries that apply to this key.
                DetailCollection = new ObservableCollection<RegValuesToDisplay>();

                // The path comes from the Tag, not the tooltip, so the bitness suffix never
                // reaches the lookup. The path has no hive marker, so a key present in the native
                // hive is resolved there even when the node came from the Wow hive.
                string thiskeyname = TVI.Tag.ToString();
                bool keyfoundinfirsthive = false;
                // first, open the regdat from RegdFile_SeqNativeCopy.
                if (RegdFile_SeqNativeCopy != null)
                {
                    // The native hive is searched with OpenKey here, while the fallback below uses
                    // RootKey.FindSubkey.
                    RKey k = RegdFile_SeqNativeCopy.OpenKey(thiskeyname);
                    if (k != null)
                    {
                        keyfoundinfirsthive = true;
                        if (k.ChildValues != null)
                        {
                            foreach (RValue rv in k.ChildValues)
                            {
                                // Do stuff to provide an icon and test for a deletion marker reflecting the others.
                                System.Windows.Controls.Image typeimage = new System.Windows.Controls.Image();
                                string rvname = rv.Name;
                                string rvType = "";
                                string rvValue = "";
                                bool isdeletedmarker = false;
                                // The unnamed value is listed as Default.
                                if (rvname == "")
                                {
                                    rvname = "Default";
                                }

                                if (rv.ValueHas_Deletion)
                                {
                                    typeimage.Source = this.ImageSourceValueDelete;
                                    rvType = REG_VALUETYPES.ThisValueNameIsDeleted.ToString();
                                    isdeletedmarker = true;
                                }
                                else
                                {
                                    // Only the low 16 bits select the type, so a ValueType of
                                    // 0x10001 is shown here as REG_SZ. The numbers 0 to 11 are the
                                    // standard Windows registry type codes, mapped to their
                                    // REG_VALUETYPES names.
                                    int typeval = rv.ValueType & 65535;
                                    switch (typeval)
                                    {
                                        case 0:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_NONE.ToString();
                                            rvValue = rv.GetAsString();
                                            break;
                                        case 1:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_SZ.ToString();
                                            rvValue = rv.GetAsString();
                                            break;
                                        case 2:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_EXPAND_SZ.ToString();
                                            rvValue = rv.GetAsString();
                                            break;
                                        case 3:
                                            typeimage.Source = this.ImageSourceValueBinary;
                                            rvType = REG_VALUETYPES.REG_BINARY.ToString();
                                            // At most the first 16 bytes are shown in hex, each
                                            // followed by a space, and ... is appended when there
                                            // are 16 or more. Example: bytes 01 0A FF give 01 0A
                                            // FF followed by a space.
                                            byte[] bin = rv.GetAsByteArray();
                                            for (int i = 0; (i < 16) && (i < bin.Length); i++)
                                            {
                                                rvValue += bin[i].ToString("X2") + " ";
                                            }
                                            if (bin.Length >= 16)
                                            {
                                                rvValue += "...";
                                            }
                                            break;
                                        case 4:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_DWORD.ToString();
                                            uint dword = rv.GetAsUInt32();
                                            rvValue = dword.ToString();
                                            break;
                                        case 5:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_DWORD_BIG_ENDIAN.ToString();
                                            dword = rv.GetAsUInt32();
                                            rvValue = dword.ToString();
                                            break;
                                        case 6:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_LINK.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 7:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_MULTI_SZ.ToString();
                                            // Each string is followed by a newline, including the
                                            // last one.
                                            string[] strary = rv.GetAsMultiString().ToArray();
                                            foreach (string s in strary)
                                            {
                                                rvValue += s + "\n";
                                            }
                                            break;
                                        case 8:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_RESOURCE_LIST.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 9:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_FULL_RES_DESC.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 10:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_RES_REQ.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 11:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_QWORD.ToString();
                                            rvValue = rv.GetAsUInt64().ToString();
                                            break;
                                        // An unknown type leaves the type and value text empty and
                                        // the icon without a source.
                                        default:
                                            break;
                                    }
                                }
                                // Create and push a data point for populating the DataGrid for this value of this key.
                                RegValuesToDisplay rtd = new RegValuesToDisplay(typeimage, rvname, rvType, rvValue, isdeletedmarker);
                                DetailCollection.Add(rtd);
                            }
                        }
                    }
                }
                // The Wow hive is consulted only when the native hive is absent or lacks the key;
                // values from the two hives are never merged.
                if ((!keyfoundinfirsthive) && (RegdFile_SeqWowCopy != null))
                {
                    RKey k = RegdFile_SeqWowCopy.RootKey.FindSubkey(thiskeyname);
                    if (k != null)
                    {
                        keyfoundinfirsthive = true;
                        if (k.ChildValues != null)
                        {
                            foreach (RValue rv in k.ChildValues)
                            {
                                // Do stuff to provide an icon and test for a deletion marker reflecting the others.
                                System.Windows.Controls.Image typeimage = new System.Windows.Controls.Image();
                                string rvname = rv.Name;
                                string rvType = "";
                                string rvValue = "";
                                bool isdeletedmarker = false;
                                if (rvname == "")
                                {
                                    rvname = "Default";
                                }

                                // Besides ValueHas_Deletion, this branch also treats bit 16 of
                                // ValueType as a deletion. So 0x10001 is shown as deleted here
                                // rather than as REG_SZ.
                                if ((rv.ValueHas_Deletion) || ((rv.ValueType & 65536) != 0))
                                {
                                    typeimage.Source = this.ImageSourceValueDelete;
                                    rvType = REG_VALUETYPES.ThisValueNameIsDeleted.ToString();
                                    isdeletedmarker = true;
                                }
                                else
                                {
                                    int typeval = rv.ValueType & 65535;
                                    switch (typeval)
                                    {
                                        // Unlike the native branch, a REG_NONE value from this
                                        // hive gets no value text.
                                        case 0:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_NONE.ToString();
                                            break;
                                        case 1:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_SZ.ToString();
                                            rvValue = rv.GetAsString();
                                            break;
                                        case 2:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_EXPAND_SZ.ToString();
                                            rvValue = rv.GetAsString();
                                            break;
                                        case 3:
                                            typeimage.Source = this.ImageSourceValueBinary;
                                            rvType = REG_VALUETYPES.REG_BINARY.ToString();
                                            byte[] bin = rv.GetAsByteArray();
                                            for (int i = 0; (i < 16) && (i < bin.Length); i++)
                                            {
                                                rvValue += bin[i].ToString("X2") + " ";
                                            }
                                            if (bin.Length >= 16)
                                            {
                                                rvValue += "...";
                                            }
                                            break;
                                        case 4:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_DWORD.ToString();
                                            uint dword = rv.GetAsUInt32(); 
                                            rvValue = dword.ToString();
                                            break;
                                        case 5:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_DWORD_BIG_ENDIAN.ToString();
                                            dword = rv.GetAsUInt32();
                                            rvValue = dword.ToString();
                                            break;
                                        case 6:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_LINK.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 7:
                                            typeimage.Source = this.ImageSourceValueString;
                                            rvType = REG_VALUETYPES.REG_MULTI_SZ.ToString();
                                            string[] strary = rv.GetAsMultiString().ToArray();
                                            foreach (string s in strary)
                                            {
                                                rvValue += s + "\n";
                                            }
                                            break;
                                        case 8:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_RESOURCE_LIST.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 9:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_FULL_RES_DESC.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 10:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_RES_REQ.ToString();
                                            rvValue = "TODO: Determine how to display";
                                            break;
                                        case 11:
                                            typeimage.Source = this.ImageSourceValueDword;
                                            rvType = REG_VALUETYPES.REG_QWORD.ToString();
                                            rvValue = rv.GetAsUInt64().ToString();
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Create and push a data point for populating the DataGrid for this value of this key.
                                RegValuesToDisplay rtd = new RegValuesToDisplay(typeimage, rvname, rvType, rvValue, isdeletedmarker);
                                DetailCollection.Add(rtd);
                            }
                        }
                    }
                }
                // Reached only when nothing above threw; after an exception the grid keeps the
                // previous key's rows.
                DG_Detail.ItemsSource = DetailCollection;
                DG_Detail.InvalidateVisual();
                #endregion
            }
            catch { }

            // Called outside the try, so pending subkeys are loaded even when listing the values
            // failed.
            ProcessSelectionExpansion(TVI);
        }

        /// <summary>
        /// The sender may be an ancestor of the node the user expanded; see the subscription in
        /// ProcessEntry.
        /// </summary>
        private void tvi_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem TVI = (TreeViewItem)sender;
            ProcessSelectionExpansion(TVI);
        }

        /// <summary>
        /// the class RKey (registry key) and its constituent RValue objects have semicolon separated 
        /// names for the first pass at expanding the tree in at least the level of anything
        /// deleted or overridden. however. the lazy load expansion process that I use is causing some
        /// lookup failures on things that aren't marked as deleted or override.  this function should fix that.
        /// </summary>
        /// <param name="sel">the <see cref="TreeViewItem"/> currently selected by the user.</param>
        private void ProcessSelectionExpansion(TreeViewItem sel)
        {
            // Acts only when the node's single child is the placeholder. A filled node, a leaf or
            // the placeholder itself has a different child count and falls through. Real children
            // have StackPanel headers, whose ToString never equals the placeholder text.
            try
            {
                if (sel.Items.Count == 1)
                {
                    if (((TreeViewItem)sel.Items[0]).Header.ToString().Equals("[Expansion in progress...]"))
                    {
                        string thiskeyname = sel.Tag.ToString();
                        bool keyfoundinfirsthive = false;
                        // first, open the regdat from inside the Sequencer's hive.
                        if (RegdFile_SeqNativeCopy != null)
                        {
                            RKey k = RegdFile_SeqNativeCopy.OpenKey(thiskeyname);
                            if (k != null)
                            {
                                keyfoundinfirsthive = true;
                                if (k.ChildNodes != null)
                                {
                                    foreach (RKey rk in k.ChildNodes)
                                    {
                                        // Depth 1 loads one level, and each new child with subkeys
                                        // gets its own placeholder, so the tree grows by one level
                                        // per expansion.
                                        TreeViewItem tvi = ProcessEntry(rk, thiskeyname, 1);
                                        sel.Items.Add(tvi);
                                    }
                                }
                            }
                        }
                        if ((!keyfoundinfirsthive) && (RegdFile_SeqWowCopy != null))
                        {
                            // This fallback uses OpenKey, unlike the selection handler's fallback,
                            // which uses FindSubkey.
                            RKey k = RegdFile_SeqWowCopy.OpenKey(thiskeyname);
                            if (k != null)
                            {
                                keyfoundinfirsthive = true;
                                if (k.ChildNodes != null)
                                {
                                    foreach (RKey rk in k.ChildNodes)
                                    {
                                        TreeViewItem tvi = ProcessEntry(rk, thiskeyname, 1);
                                        sel.Items.Add(tvi);
                                    }
                                    // Only the Wow branch sets IsExpanded; the native branch
                                    // leaves the expansion state as it was.
                                    sel.IsExpanded = true;
                                }
                            }
                        }
                        // New children were appended after the placeholder, so it is still at
                        // index 0. It is removed even when neither hive has the key, which leaves
                        // the node empty. If a lookup throws, the catch skips this line and the
                        // placeholder stays for a later attempt.
                        sel.Items.RemoveAt(0);
                    }
                }
            }
            catch { }
        }



        #region For Resizing Stuff

        /// <summary>
        /// Forwards to both pane handlers, so a window resize refits the tree and the grid.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.Grid_Left_SizeChanged(sender, e);
            this.Grid_Right_SizeChanged(sender, e);
        }

        private void Grid_Left_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            TV_ViewVirtualRegistry_SizeChanged(sender, e);
        }

        private void Grid_Right_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            DG_Detail_SizeChanged(sender, e);
        }

        /// <summary>
        /// Fits the tree to its parent Grid. 35 units come off the height only when it exceeds 40,
        /// and 7 off the width when it exceeds 7; e.g. 300 by 500 gives 265 by 493. A non-Grid
        /// parent makes the cast throw, and the size is left as it is.
        /// </summary>
        private void TV_ViewVirtualRegistry_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            try
            {
                double height = ((Grid)TV_ViewVirtualRegistry.Parent).ActualHeight;
                double width = ((Grid)TV_ViewVirtualRegistry.Parent).ActualWidth;

                // then adjust for the other elements
                if (height > 40)
                {
                    height = height - 35;
                }
                // move the ledge inside of the grid a little to prove its in the grid. and not just taking up space
                // underneath my grid because its in the grid with the Grid.Row="1" assignment.
                if (width > 7)
                {
                    width = width - 7;
                }
                TV_ViewVirtualRegistry.Height = height;
                TV_ViewVirtualRegistry.Width = width;

            }
            catch { }
        }

        /// <summary>
        /// Same rule for the grid but with 12 units off the width, so 300 by 500 gives 265 by 488.
        /// </summary>
        private void DG_Detail_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            try
            {
                double height = ((Grid)DG_Detail.Parent).ActualHeight;
                double width = ((Grid)DG_Detail.Parent).ActualWidth;

                // then adjust for the other elements
                if (height > 40)
                {
                    height = height - 35;
                }
                // move the ledge inside of the grid a little to prove its in the grid. and not just taking up space
                // underneath my grid because its in the grid with the Grid.Row="1" assignment.
                if (width > 12)
                {
                    width = width - 12;
                }
                DG_Detail.Height = height;
                DG_Detail.Width = width;

            }
            catch { }
        }
        #endregion 
    }
}
