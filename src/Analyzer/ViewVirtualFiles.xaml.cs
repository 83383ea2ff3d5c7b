/*
 * Shows the folder structure of a zip package and the files in a chosen folder. ProcessFolders
 * opens the archive and first reads the FilesystemMetaData.xml entry to collect the empty and
 * opaque directory lists. It then builds a tree from the folder parts of every file path under
 * Root/, and finally adds the empty directories that no file path creates. Each folder is labelled
 * OVERRIDELOCAL when its path matches an opaque directory and MERGEWITHLOCAL otherwise. Selecting
 * a folder rebuilds its path from the tree labels, reopens the archive by the remembered path and
 * fills the grid with the files directly inside it, so ProcessFolders must run before any
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Row of the file grid: the file's last path segment and the uncompressed size from its zip
    /// entry.
    /// </summary>
    public class FilesToDisplay
    {
        public string Name { get; set; }
        public uint Size { get; set; }

        public FilesToDisplay(string name, uint length)
        {
            this.Name = name;
            this.Size = length;
        }
    }

    /// <summary>
    /// Interaction logic for ViewVirtualFiles.xaml
    /// </summary>
    public partial class ViewVirtualFiles : Window
    {
        /// <summary>
        /// Replaced by a new collection on each folder selection and then bound to the grid.
        /// </summary>
        private ObservableCollection<FilesToDisplay> DetailCollection = new ObservableCollection<FilesToDisplay>();
        private ImageSource ImageSourceContainerMerge;    
        private ImageSource ImageSourceContainerOverride;
        private SolidColorBrush attColor = new SolidColorBrush(Colors.LightGray);
        private SolidColorBrush nameColor = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Archive path kept so the selection handler can reopen the archive. It is null until
        /// ProcessFolders runs.
        /// </summary>
        private string RememberFilename;
        /// <summary>
        /// Directory paths from the metadata, with backslashes turned into slashes so they match
        /// zip entry names. The file loop builds folders only from the parent parts of file paths,
        /// so a folder holding no files would never appear without this list.
        /// </summary>
        private List<string> EmptyDirectories = new List<string>();
        /// <summary>
        /// Paths from the metadata's opaque list, used to decide which folders are marked
        /// OVERRIDELOCAL.
        /// </summary>
        private List<string> OpaqueDirectories = new List<string>();
        /// <summary>
        /// Top node of the tree. The selection handler stops its upward walk here.
        /// </summary>
        private TreeViewItem tviRootNode;

        public ViewVirtualFiles()
        {
            InitializeComponent();

            var assembly = Assembly.GetExecutingAssembly();

            // Resource names must match the names embedded in the assembly exactly. Both icons are
            // loaded once and shared by every folder node.
            ImageSourceContainerMerge = ImageSourceFromEmbeddedIcon(assembly, "AppV_Manage.IconContainerMerge.ico");
            ImageSourceContainerOverride = ImageSourceFromEmbeddedIcon(assembly, "AppV_Manage.IconContainerOverride.ico");
        }

        public void ProcessFolders(string FilePathName)
        {
            RememberFilename = FilePathName;

            // The archive is disposed at the end of this block, so nothing built here may keep
            // reading from it. Later lookups reopen it by path.
            using (ZipFile zf = new ZipFile(FilePathName))
            {
                tviRootNode = CreateTviFolderEntry("Root", false);
                tviRootNode.IsExpanded = true;
                TV_ViewVirtualFolders.Items.Add(tviRootNode);

                //-- first process Metadata
                ZipEntry theEntry = zf.GetEntry("FilesystemMetaData.xml");
                // This call must come before the entry loop, because the loop reads
                // OpaqueDirectories. GetEntry yields null when the archive has no such entry.
                // ParseMetadata catches any exception, so a missing or unreadable metadata entry
                // leaves the lists empty or partly filled, and every affected folder then shows
                // MERGEWITHLOCAL.
                ParseMetadata(zf, theEntry);

                foreach (ZipEntry zipfile in zf)
                {
                    // Every entry starts its walk at the root node and descends one level per path
                    // segment.
                    TreeViewItem itemToUseNext = tviRootNode;

                    // Directory entries are skipped; folders come from the parent parts of file
                    // paths instead.
                    if (zipfile.IsFile)
                    {
                        // Decoded before splitting, so the tree labels and the selection handler's
                        // comparisons both use decoded names.
                        string sName = ReplacePercents(zipfile.Name);
                        if (sName.StartsWith("Root/"))
                        {
                            bool OverrideLocal = false;

                            // Example: Root/A/B/x.dll splits into Root, A, B and x.dll. The loop
                            // runs for i = 1 and 2 only, adding or reusing A and then B, and skips
                            // the final segment because it is the file name. Meanwhile sRun grows
                            // to Root/A and then Root/A/B.
                            string[] splitpath = sName.Split('/');
                            string sRun = splitpath[0];

                            for (int i = 1; i < (splitpath.Length - 1); i++)
                            {
                                OverrideLocal=false;

                                sRun = sRun + "/" + splitpath[i];

                                // This is a substring test on the running path. Any folder whose
                                // path contains an opaque path is marked OVERRIDELOCAL, and that
                                // includes every folder beneath an opaque one.
                                foreach (string opaquedir in OpaqueDirectories)
                                { if (sRun.Contains(opaquedir)) { OverrideLocal=true; break; }}

                                // Built before the lookup and discarded when a child with the same
                                // label already exists. An existing node keeps the marking it got
                                // when first created.
                                TreeViewItem currTVI = CreateTviFolderEntry(splitpath[i], OverrideLocal);
                                TreeViewItem ItemFound = FindInTVI(i, itemToUseNext, splitpath[i]);
                                if (ItemFound == null)
                                {
                                    // Folders at depths 1 to 3 below Root start expanded; deeper
                                    // ones start collapsed.
                                    if (i < 4) { currTVI.IsExpanded = true; }
                                    itemToUseNext.Items.Add(currTVI);
                                    itemToUseNext = currTVI;
                                }
                                else { itemToUseNext = ItemFound; }
                            }
                        }
                    }
                }
            }

            // Runs after the archive is closed because it needs only the list. The prefix test
            // uses the raw path, and decoding happens afterwards.
            foreach (string rep in EmptyDirectories)
            {
                if (rep.StartsWith("Root/"))
                {
                    TreeViewItem itemToUseNext = tviRootNode;

                    string[] splitpath = ReplacePercents(rep).Split('/');
                    string sRun = splitpath[0];

                    // Unlike the file loop, this loop includes the last segment, since every
                    // segment of an empty directory path is a folder.
                    for (int i = 1; i < splitpath.Length; i++)
                    {
                        bool OverrideLocal = false;
                        // Exact comparison with sRun. At this point sRun still holds the parent's
                        // path, because it is extended only at the end of the iteration. Example:
                        // for Root/A/B, folder B is marked when Root/A is an opaque entry.
                        foreach (string opaquedir in OpaqueDirectories) { if (opaquedir.Equals(sRun)) { OverrideLocal = true; break; } }

                        TreeViewItem currTVI = CreateTviFolderEntry(splitpath[i], OverrideLocal);
                        TreeViewItem ItemFound = FindInTVI(i, itemToUseNext, splitpath[i]);
                        if (ItemFound == null)
                        {
                            if (i < 4) { currTVI.IsExpanded = true; }
                            itemToUseNext.Items.Add(currTVI);
                            itemToUseNext = currTVI;
                        }
                        else { itemToUseNext = ItemFound; }

                        sRun = sRun + "/" + splitpath[i];
                    }
                }
            }
        }

        /// <summary>
        /// Scans the whole metadata document and hands the subtree of each EmptyDirectories or
        /// OpaqueDirectories element to its parser. All other elements and node kinds are passed
        /// over. The using blocks dispose both readers even when an exception leaves the loop.
        /// </summary>
        private void ParseMetadata(ZipFile zf, ZipEntry theEntry)
        {
            //-- Get the file metedadata as an xml document

            try
            {
                using (Stream s = zf.GetInputStream(theEntry))
                using (XmlReader xR = XmlReader.Create(s))
                {
                    while (xR.Read())
                    {
                        switch (xR.NodeType)
                        {
                            case XmlNodeType.Element: //-- The node is an element.

                                switch (xR.Name)
                                {
                                    case "EmptyDirectories":
                                        // ReadSubtree gives a reader limited to this element and
                                        // its descendants, so the sub-parser cannot consume
                                        // elements beyond it.
                                        ParseEmptyDirectories(xR.ReadSubtree());
                                        break;

                                    case "OpaqueDirectories":
                                        ParseOpaqueDirectories(xR.ReadSubtree());
                                        break;
                                }
                                break;

                            case XmlNodeType.Attribute: //-- The node is an attribute.
                            case XmlNodeType.Text: //-- The node is text content.
                            case XmlNodeType.CDATA: //-- The node is a CDATA section.
                            case XmlNodeType.EntityReference: //-- The node is an entity reference.
                            case XmlNodeType.Entity: //-- The node is an entity declaration.
                            case XmlNodeType.ProcessingInstruction: //-- The node is a PI.
                            case XmlNodeType.Whitespace: //-- The node is whitespace content.
                            case XmlNodeType.SignificantWhitespace: //-- The node is significant whitespace content.
                            case XmlNodeType.EndElement: //-- The node is an end element tag.
                            case XmlNodeType.EndEntity: //-- Returned when XmlReader gets to the end of the entity replacement as a result of a call to ResolveEntity.
                            case XmlNodeType.XmlDeclaration: //-- The node is an Xml declaration.
                                break;
                        }
                    }

                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Adds the Long attribute of every Entry element in the subtree to EmptyDirectories; an
        /// Entry without Long is skipped. An exception ends the scan quietly and keeps what was
        /// already added.
        /// </summary>
        private void ParseEmptyDirectories(XmlReader xR)
        {
            try
            {
                while (xR.Read())
                {
                    switch (xR.NodeType)
                    {
                        case XmlNodeType.Element: //-- The node is an element.

                            if (xR.Name == "Entry")
                            {
                                string sDir = xR.GetAttribute("Long");
                                if (sDir != null)
                                { EmptyDirectories.Add(sDir.Replace('\\', '/')); }
                            }
                            break;

                        case XmlNodeType.Attribute: //-- The node is an attribute.
                        case XmlNodeType.Text: //-- The node is text content.
                        case XmlNodeType.CDATA: //-- The node is a CDATA section.
                        case XmlNodeType.EntityReference: //-- The node is an entity reference.
                        case XmlNodeType.Entity: //-- The node is an entity declaration.
                        case XmlNodeType.ProcessingInstruction: //-- The node is a PI.
                        case XmlNodeType.Whitespace: //-- The node is whitespace content.
                        case XmlNodeType.SignificantWhitespace: //-- The node is significant whitespace content.
                        case XmlNodeType.EndElement: //-- The node is an end element tag.
                        case XmlNodeType.EndEntity: //-- Returned when XmlReader gets to the end of the entity replacement as a result of a call to ResolveEntity.
                        case XmlNodeType.XmlDeclaration: //-- The node is an Xml declaration.
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same scan as ParseEmptyDirectories, filling OpaqueDirectories instead.
        /// </summary>
        private void ParseOpaqueDirectories(XmlReader xR)
        {
            try
            {
                while (xR.Read())
                {
                    switch (xR.NodeType)
                    {
                        case XmlNodeType.Element: //-- The node is an element.

                            if (xR.Name == "Entry")
                            {
                                string sDir = xR.GetAttribute("Long");
                                if (sDir != null)
                                { OpaqueDirectories.Add(sDir.Replace('\\', '/')); }
                            }
                            break;

                        case XmlNodeType.Attribute: //-- The node is an attribute.
                        case XmlNodeType.Text: //-- The node is text content.
                        case XmlNodeType.CDATA: //-- The node is a CDATA section.
                        case XmlNodeType.EntityReference: //-- The node is an entity reference.
                        case XmlNodeType.Entity: //-- The node is an entity declaration.
                        case XmlNodeType.ProcessingInstruction: //-- The node is a PI.
                        case XmlNodeType.Whitespace: //-- The node is whitespace content.
                        case XmlNodeType.SignificantWhitespace: //-- The node is significant whitespace content.
                        case XmlNodeType.EndElement: //-- The node is an end element tag.
                        case XmlNodeType.EndEntity: //-- Returned when XmlReader gets to the end of the entity replacement as a result of a call to ResolveEntity.
                        case XmlNodeType.XmlDeclaration: //-- The node is an Xml declaration.
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the direct child of currnode whose name label equals name, or null when currnode
        /// is null, has no children or has no match. The comparison is ordinal and case-sensitive,
        /// and i plays no part in it. Every child header must be a StackPanel whose second child is
        /// the name Label, as CreateTviFolderEntry builds it; otherwise the casts throw.
        /// </summary>
        private TreeViewItem FindInTVI(int i, TreeViewItem currnode, string name)
        {
            if ((currnode != null) && (currnode.Items.Count > 0))
            {
                foreach(TreeViewItem tvi in currnode.Items)
                {
                    StackPanel sp = (StackPanel)tvi.Header;
                    if(name.Equals((string)((System.Windows.Controls.Label)sp.Children[1]).Content))
                    { return tvi; }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a folder node whose header is a horizontal StackPanel holding icon, name label
        /// and attribute label, in that order. FindInTVI and the selection handler read the name
        /// from Children[1], so reordering these children breaks both.
        /// </summary>
        private TreeViewItem CreateTviFolderEntry(string name, bool OverrideLocal)
        {
            Image img1 = new System.Windows.Controls.Image();

            string attextra = "";
            if (OverrideLocal) { attextra += "OVERRIDELOCAL"; img1.Source = ImageSourceContainerOverride; }
            else { attextra += "MERGEWITHLOCAL"; img1.Source = ImageSourceContainerMerge; }

            StackPanel stkpnl_labels = new StackPanel();
            stkpnl_labels.Orientation = Orientation.Horizontal;
            stkpnl_labels.Children.Add(img1);

            Label lName = new Label();
            lName.Content = name;
            lName.Margin = new Thickness(2, 0, 0, 0);
            lName.FontSize = 10;
            lName.Foreground = nameColor;
            stkpnl_labels.Children.Add(lName);

            Label lAttrib = new Label();
            lAttrib.Content = attextra;
            lAttrib.Margin = new Thickness(10, 0, 0, 0);
            lAttrib.FontSize = 10;
            lAttrib.Foreground = attColor;
            stkpnl_labels.Children.Add(lAttrib);

            TreeViewItem tviChild1 = new TreeViewItem();
            tviChild1.Header = stkpnl_labels;

            return tviChild1;
        }

        /// <summary>
        /// Lists the files that sit directly in the selected folder.
        /// </summary>
        private void TV_ViewVirtualFolders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvi = (TreeViewItem)e.NewValue;

            int iCount = 1;

            string sCreate = (string)((System.Windows.Controls.Label) ((StackPanel)tvi.Header).Children[1]).Content;

            // Walks up the tree, prefixing each parent's label and counting segments. Example:
            // selecting B under Root/A starts with B and 1, then gives A/B and 2, then Root/A/B
            // and 3, and stops because A's parent is the root node. Selecting Root itself stops at
            // once, since its parent is the TreeView, leaving Root and 1.
            TreeViewItem tviRun = tvi;
            while ((tviRun!=null) && (tviRun.Parent!=null))
            {
                if (tviRun.Parent.GetType() == typeof(TreeViewItem))
                {
                    iCount++;
                    sCreate = (string)((System.Windows.Controls.Label)((StackPanel)((TreeViewItem)tviRun.Parent).Header).Children[1]).Content + @"/" + sCreate;

                    if (tviRun.Parent != tviRootNode)
                        { tviRun = (TreeViewItem)tviRun.Parent; }
                    else { tviRun=null; }

                }
                else { tviRun=null; }
            }
            sCreate = ReplacePercents(sCreate);

            DetailCollection = new ObservableCollection<FilesToDisplay>();

            // Reopened on each selection using the path saved by ProcessFolders.
            using (ZipFile zf = new ZipFile(RememberFilename))
            {
                foreach (ZipEntry zipfile in zf)
                {
                    string sName = ReplacePercents(zipfile.Name);
                    // Prefix match on the folder path. Keeping entries whose segment count is iCount +
                    // 1 limits the list to files directly inside the folder. Example:
                    // Root/A/B/x.dll has 4 segments.
                    if (sName.StartsWith(sCreate + "/", StringComparison.Ordinal))
                    {
                        string[] splitpath = sName.Split('/');
                        if (splitpath.Length == iCount + 1)
                        {
                            FilesToDisplay ftd = new FilesToDisplay(splitpath[splitpath.Length - 1], (uint)zipfile.Size);
                            DetailCollection.Add(ftd);
                        }
                    }
                }
            }

            DG_Detail.ItemsSource = DetailCollection;
            DG_Detail.InvalidateVisual();
        }

        /// <summary>
        /// Decodes only these four escapes; any other percent sequence stays as written. Example:
        /// Program%20Files%24 becomes Program Files$.
        /// </summary>
        private string ReplacePercents(string instring)
        {
            return instring.Replace("%20", " ")
                .Replace("%24", "$")
                .Replace("%7B", "{")
                .Replace("%7D", "}");
        }

        /// <summary>
        /// Decodes an embedded icon resource through System.Drawing and converts the bitmap to a
        /// WPF BitmapSource at its native size. The Image control only carries the result.
        /// </summary>
        private ImageSource ImageSourceFromEmbeddedIcon(Assembly thisExe, string embeddedreference)
        {
            var imageSourceConverter = new ImageSourceConverter();

            var rscstr = thisExe.GetManifestResourceStream(embeddedreference);
            var bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(rscstr);
            rscstr.Dispose();

            Image image = new Image();
            image.Source = Imaging.CreateBitmapSourceFromHBitmap(
                 bitmap.GetHbitmap(),
                 IntPtr.Zero,
                 Int32Rect.Empty,
                 System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            return image.Source;
        }

        /// <summary>
        /// Forwards to both pane handlers, so any window resize refits the tree and the grid.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid_Left_SizeChanged(sender, e);
            Grid_Right_SizeChanged(sender, e);
        }

        private void Grid_Left_SizeChanged(object sender, SizeChangedEventArgs e)
        { TV_ViewVirtualFolders_SizeChanged(sender, e); }

        private void Grid_Right_SizeChanged(object sender, SizeChangedEventArgs e)
        { DG_Detail_SizeChanged(sender, e); }

        /// <summary>
        /// Fits the tree to its parent Grid, minus 40 units of height and 7 of width, each
        /// subtracted only when the size exceeds it. Example: a 300 by 500 grid gives a tree 260
        /// high and 493 wide. If the parent is not a Grid, the cast throws and the size stays
        /// unchanged.
        /// </summary>
        private void TV_ViewVirtualFolders_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double fHeight = ((System.Windows.Controls.Grid)TV_ViewVirtualFolders.Parent).ActualHeight;
                double fWidth = ((System.Windows.Controls.Grid)TV_ViewVirtualFolders.Parent).ActualWidth;

                if (fHeight > 40) { fHeight -= 40; }
                if (fWidth > 7) { fWidth -= 7; }
                TV_ViewVirtualFolders.Height = fHeight;
                TV_ViewVirtualFolders.Width = fWidth;
            }
            catch { }
        }

        /// <summary>
        /// Same sizing for the grid, but with 12 units taken from the width. Example: a 300 by 500
        /// parent gives 260 by 488.
        /// </summary>
        private void DG_Detail_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double fHeight = ((System.Windows.Controls.Grid)DG_Detail.Parent).ActualHeight;
                double fWidth = ((System.Windows.Controls.Grid)DG_Detail.Parent).ActualWidth;

                if (fHeight > 40) { fHeight -= 40; }
                if (fWidth > 12) { fWidth -= 12; }
                DG_Detail.Height = fHeight;
                DG_Detail.Width = fWidth;
            }
            catch { }
        }

    }

}
