using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AppV_Manage.AppVManifest;
using System.Collections.Generic;

namespace AppV_Manage
{
    public partial class MainWindow : System.Windows.Window
    {
        #region TreeView Event Handlers
        private void treeViewUncDet_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any failure while locating the item is swallowed, so a right-click on an empty area
            // simply leaves the current selection unchanged.
            try
            {
                // in WPF, TreeViews do not notice right-clicks.  This event handler finds the TreeViewItem
                // that was right-clicked and marks it Selected so that the right-click menu will be aimed there.
                TreeView tv = sender as TreeView;
                // The hit test returns the innermost element under the pointer, usually a TextBox
                // or grid inside the item's template, not the item itself.
                IInputElement tvi = tv.InputHitTest(e.GetPosition(tv));
                while (!(tvi is TreeView) && (tvi != null))
                {
                    // The walk stops at the first TreeViewItem, or at any element that is not a
                    // FrameworkElement, since such an element has neither Parent nor
                    // TemplatedParent to climb. Only a TreeViewItem result is acted on below.
                    if ((tvi is TreeViewItem) || !(tvi is FrameworkElement))
                    {
                        // This is a TreeViewItem OR (some framework element which is neither TreeView, TreeViewItem);
                        // in this case we will have reached a TreeViewItem whether it was a grid or a label, and the 
                        // while loop exits-
                        break;
                    }
                    // Otherwise, back up to the parent and continue until a TreeViewItem (or bust?) is found; some labels
                    // (namely the PanelLabel grid) are shown separately but  are children of the TreeViewItem 
                    FrameworkElement fe = (FrameworkElement)tvi;
                    // Template parts such as the header grid have no logical Parent, so the walk
                    // climbs through TemplatedParent to reach the owning TreeViewItem.
                    tvi = (IInputElement)((fe.Parent == null) ? fe.TemplatedParent : fe.Parent);
                }
                if (tvi is TreeViewItem)
                {
                    // Focusing a TreeViewItem also selects it in WPF. That raises
                    // SelectedItemChanged, and for the manifest placeholder it raises the Selected
                    // handler that builds the detail on demand.
                    tvi.Focus();
                    // Marking the event handled keeps the TreeView's default right-button
                    // processing from running after the item has already been focused.
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void treeViewUncDet_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // First, change the prior selected item back to non-selected; this is done in the routine
                // WalkTreeToNormal
                TreeView tv = sender as TreeView;
                // Every top-level item is expected to be a TreeViewItem. Any other item type makes
                // the cast throw, and the empty catch then skips the highlighting.
                foreach (TreeViewItem child in tv.Items)
                {
                    // Walk the tree recursively setting all TreeViewItems to non-selected
                    WalkTreeToNormal(child);
                }
                // Now, Highlight the newly selected item...
                TreeViewItem tvi = (TreeViewItem)tv.SelectedItem;
                // Selecting an item also expands it, so a single click reveals its children.
                if (!tvi.IsExpanded)
                {
                    // ...expand it if it is not expanded...
                    tvi.IsExpanded = true;
                }
                // ...and highlight to show its selected
                tvi.Foreground = (Brush)this.c_BrushMidnightBlue;
                tvi.FontWeight = FontWeights.Bold;
            }
            catch
            {
            }
        }

        /// <summary>
        /// This resets the whole subtree to black, normal weight, so only the newly selected item
        /// remains bold and blue.
        /// </summary>
        private void WalkTreeToNormal(TreeViewItem tvi)
        {
            try
            {
                // Turn the item's text to 'normal' (black) and remove highlighting
                tvi.Foreground = (Brush)this.c_BrushBlack;
                tvi.FontWeight = FontWeights.Normal;
                // If it has kids...
                if (tvi.HasItems)
                {
                    // ... recursively walk through them as well
                    foreach (TreeViewItem child in tvi.Items)
                    {
                        // The recursion goes as deep as the tree. A non-TreeViewItem child stops
                        // the walk only for that subtree, through the catch.
                        WalkTreeToNormal(child);
                    }
                }
            }
            catch
            {
            }
        }

        private void treeViewUncDet_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Trigger the right-click context menu to display.  
                TreeView tv = sender as TreeView;
                // The file name is read from the detail tree's selected item, not from the sender.
                // The right-button-down handler must therefore have selected the clicked item
                // first.
                TreeViewItem tvi = (TreeViewItem)treeViewPubDetail.SelectedItem;
                // Every node's header is a TextBox created by CreateTVI, so its Text is the
                // displayed file name.
                string fileName = ((TextBox)tvi.Header).Text;

                // First hide all of the context menu items...
                this.UncDetailMi_EditDep.Visibility = Visibility.Hidden;
                this.UncDetailMi_EditUser.Visibility = Visibility.Hidden;
                this.UncDetailMi_ViewDep.Visibility = Visibility.Hidden;
                this.UncDetailMi_ViewUser.Visibility = Visibility.Hidden;

                // ... then determine which file was right-clicked.  This is based on the name; this depends on 
                // the naming of the deploymentconfig.xml and user.config.xml files being constant.
                if (fileName.ToUpper().EndsWith(".XML"))
                {
                    // The deployment check runs before the user check. A name containing both
                    // words is therefore treated as a deployment configuration.
                    if (fileName.ToUpper().IndexOf("DEPLOYMENTCONFIG") >= 0)
                    {
                        // Right clicked on DeploymentConfig.xml file-
                        // Note - the placement mode of the context menu must be set in endcode to ensure it is correctly placed
                        // ie: the MousePoint placement option.
                        ContextMenuService.SetPlacement(tv, PlacementMode.MousePoint);
                        // Only show the edit option if you have supplied the AppVEditor tool in the proper
                        // directory...
                        if (this.R_Ace_Exe.Length > 0)
                        {
                            this.UncDetailMi_EditDep.Visibility = Visibility.Visible;
                        }
                        // View option is always available
                        this.UncDetailMi_ViewDep.Visibility = Visibility.Visible;
                    }
                    else if (fileName.ToUpper().IndexOf("USERCONFIG") >= 0)
                    {
                        // Right clicked on User.config.xml file-
                        // Only show edit option if AppVEditor is available-
                        if (this.R_Ace_Exe.Length > 0)
                        {
                            this.UncDetailMi_EditUser.Visibility = Visibility.Visible;
                        }
                        // Note - the placement mode of the context menu must be set in endcode to ensure it is correctly placed
                        // ie: the MousePoint placement option.
                        ContextMenuService.SetPlacement(tv, PlacementMode.MousePoint);
                        // View option is always available
                        this.UncDetailMi_ViewUser.Visibility = Visibility.Visible;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region UNC_DataGrid Context Menu Event Handlers
        // These routines are the mouse-clicked double-clicked equivalent of the global menu items
        private void UncMi_TMEdit_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // These wrappers let the context menu reuse the toolbar handlers, so both paths behave
            // identically.
            UNC_BTMEdit_Click(sender, e);
        }
        private void UncMi_TMEditAutoFix_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            UNC_BTMEditAutoFix_Click(sender, e);
        }
        private void UncMi_Analyze_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            UNC_BAnalyze_Click(sender, e);
        }
        private void UncMi_Add_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BDeploy_Click(sender, e);
        }
        private void UncMi_AddWithCfg_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BDeploy_Click2(sender, e);
        }
        private void UncMi_Remove_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BRemove_Click(sender, e);
        }
        private void UncMi_PubGlobal_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BPublishGlobally_Click(sender, e);
        }
        private void UncMi_Pub2_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BPublishToMe_Click(sender, e);
        }
        private void UncMi_Pub2WithCfg_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BPublishToMe_Click2(sender, e);
        }
        private void UncMi_UnPub_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BUnPublish_Click(sender, e);
        }
        private void UncMi_Load_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BLoad_Click(sender, e);
        }
        private void UncMi_CIPolicy_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BCIPolicy_Click(sender, e);
        }
        private void UncMi_Repair_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BRepair_Click(sender, e);
        }
        private void UncMi_ViewCIPolicy_MouseDoubleClick_1(object sender, RoutedEventArgs e)
        {
            UNC_BViewCIPolicy_Click(sender, e);
        }
        #endregion

        #region treeViewPublishedDetail Context Menu Event Handlers
        /// <summary>
        /// The edit and view handlers act on whatever item is currently selected in the detail
        /// tree, which the right-click handler has just set.
        /// </summary>
        private void UncDetMi_EditDep_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // This is the mouse-clicked double-clicked equivalent of the route-click menu for the context menu on the detail display
            try
            {
                TreeViewItem tvi = (TreeViewItem)treeViewPubDetail.SelectedItem;
                string fileName = ((TextBox)tvi.Header).Text;
                LaunchAceEditor(fileName);
            }
            catch
            { }
        }

        private void UncDetMi_EditUser_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // This is the mouse-clicked double-clicked equivalent of the route-click menu for the context menu on the detail display
            try
            {
                TreeViewItem tvi = (TreeViewItem)treeViewPubDetail.SelectedItem;
                string fileName = ((TextBox)tvi.Header).Text;
                LaunchAceEditor(fileName);
            }
            catch
            { }
        }

        private void UncDetMi_ViewDep_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // This is the mouse-clicked double-clicked equivalent of the route-click menu for the context menu on the detail display
            try
            {
                TreeViewItem tvi = (TreeViewItem)treeViewPubDetail.SelectedItem;
                string fileName = ((TextBox)tvi.Header).Text;
                // The resource string supplies the viewer's title. The file name is the text shown
                // on the tree node.
                CPD_ShowXmlFile(Properties.Resources.PUB_Mi_ViewFileDCF_String, fileName);
            }
            catch
            { }
        }

        private void UncDetMi_ViewUser_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // This is the mouse-clicked double-clicked equivalent of the route-click menu for the context menu on the detail display
            try
            {
                TreeViewItem tvi = (TreeViewItem)treeViewPubDetail.SelectedItem;
                string fileName = ((TextBox)tvi.Header).Text;
                CPD_ShowXmlFile(Properties.Resources.PUB_MI_ViewFileUCF_String, fileName);
            }
            catch
            { }
        }
        #endregion

        #region Package Data Grid Actions setup
        private void DG_UncPkgs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            /*
             * This method reacts to a selection in the upper packages grid, decides how to layout the second level detail,
             * which buttons will be shown and enabled for the selected package, and finally creates the detail display.
             * Note - this method handles displays on the "SIMPLIFIED" or "ADVANCED" user interfaces based on state
             */
            if (e.AddedItems.Count != 0)
            {
                // Disable the Processing Screen...
                this.UNC_Processing.Visibility = Visibility.Hidden;

                this.Packages_ActionStatusLabel.Content = "Package Action:";

                // SelectedIndex indexes the Items collection directly, so the grid rows must be
                // PkgItem objects in display order.
                int i = this.DG_UncPkgs.SelectedIndex;

                // Update button enabling/context menu enabling.  This is roughly the same behavior as SCCMClientPackages except
                // for disabling 'append' and 'sync' on detail packages.
                // Note - on the simplified display not only are context menu items changed, so are toolbar buttons.
                UncPkgs_UpdateButtons((PkgItem)this.DG_UncPkgs.Items[i]);
                // Buttons and context menu items are both updated from the same package so that
                // they stay consistent.
                UncPkgs_UpdateContextMenuItems((PkgItem)this.DG_UncPkgs.Items[i]);

                // Adjust the layout on the UNC Detail window; also, create treeview display of package configuration files.
                SelectionChange_ShowTreeDetail((PkgItem)this.DG_UncPkgs.Items[i]);

                // Adjust button layout/content to fit on the display...
                if (!this.R_UseAdvancedUI)
                {
                    Grid_UNC_DetailButtons.Visibility = System.Windows.Visibility.Hidden;
                    Grid_UNC_SimplifiedButtons.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    Grid_UNC_SimplifiedButtons.Visibility = System.Windows.Visibility.Hidden;
                    Grid_UNC_DetailButtons.Visibility = System.Windows.Visibility.Visible;
                }

                // Enable the Grid Refresh button...
                UNC_Refresh_Button.IsEnabled = true;
            }
        }

        private void SelectionChange_ShowTreeDetail(PkgItem piw)
        {
            // Create a tree view display of the selected UNC package

            this.treeViewPubDetail.Visibility = Visibility.Visible;

            // Create the sub-branches of the tree; detail branches are collapsed so as to allow inspection of the
            // sub-branches.  The detail branches are filled-in with details at the end of this method.
            treeViewPubDetail.Items.Clear();
            TreeViewItem tviAppXManifest = CreateTVI("Package AppXManifest");
            TreeViewItem tviDcfFiles = CreateTVI("DeploymentConfiguration Files");
            TreeViewItem tviUcfFiles = CreateTVI("UserConfiguration Files");

            try
            {
                // With a null package the three branches are still shown, but with no children.
                if (piw != null)
                {
                    // Create package AppXManifest subranch; the 'Create Package Detail' does not 'set' until the package is selected...
                    treeViewPubDetail.Items.Clear();
                    // The manifest detail is not built here. This placeholder defers the work
                    // until the user right-clicks it, because large manifests take a long time to
                    // render.
                    TreeViewItem tvi = CreateTVI("Right-click to display detail");
                    // Make the text look like a button...
                    ((TextBox)tvi.Header).Foreground = new SolidColorBrush(Colors.Gray);
                    tvi.ToolTip = "The creation of this display can take considerable time on packages with very large manifests.  " +
                                  "Right-click where indicated to create the detail.";
                    // Hook the package header row's "Selected" event to a routine that fills in the manifest detail into the
                    // tvi "tviAppXManifests" branch.
                    tvi.Selected += this.AddTreeViewPubDetailManifestLoadItem_OnSelected;
                    // Add the package header row to the tree.
                    tviAppXManifest.Items.Add(tvi);

                    // DCF files branches...
                    try
                    {
                        // Each configuration file gets its own node. A failure part way through
                        // keeps the nodes already added and leaves the UCF branch unaffected.
                        if (piw.DeploymentCfgFile.Count > 0)
                        {
                            for (int j = 0; j < piw.DeploymentCfgFile.Count; j++)
                            {
                                TreeViewItem tvi2 = CreateTVI(piw.DeploymentCfgFile[j]);
                                tviDcfFiles.Items.Add(tvi2);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failed loading package contents; this is usually reported in the tree as a missing item, no need
                        // to crash over this
                        string tvs = ex.Message;
                    }

                    // UCF files branches...
                    try
                    {
                        // This has its own try so that a failure in the deployment list does not
                        // prevent the user configuration files from being listed.
                        if (piw.UserCfgFile.Count > 0)
                        {
                            for (int j = 0; j < piw.UserCfgFile.Count; j++)
                            {
                                TreeViewItem tvi2 = CreateTVI(piw.UserCfgFile[j]);
                                tviUcfFiles.Items.Add(tvi2);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failed loading package contents; this is usually reported in the tree as a missing item, no need
                        // to crash over this
                        string tvs = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failed loading package contents; this is usually reported in the tree as a missing item, no need
                // to crash over this
                DumpToTextLog(1, "ERROR on display of UncPkg detail: " + ex.Message);
            }

            finally
            {
                // The three top branches are added in the finally block, so they always appear,
                // empty if loading failed. Hiding the tree while they are added avoids redrawing
                // it between each addition.
                treeViewPubDetail.Visibility = Visibility.Hidden;
                treeViewPubDetail.Items.Add(tviAppXManifest);
                treeViewPubDetail.Items.Add(tviDcfFiles);
                treeViewPubDetail.Items.Add(tviUcfFiles);
                treeViewPubDetail.Visibility = Visibility.Visible;
            }
            return;
        }

        private void AddTreeViewPubDetailManifestLoadItem_OnSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Explicit removal of the event handler prevents re-entrance
                (sender as TreeViewItem).Selected -= new RoutedEventHandler(this.AddTreeViewPubDetailManifestLoadItem_OnSelected);
                TreeViewItem tviman = sender as TreeViewItem;
                // The placeholder's parent is the "Package AppXManifest" branch, which becomes the
                // root for all manifest detail nodes.
                TreeViewItem tviroot = tviman.Parent as TreeViewItem;
                // The package comes from the grid's current selection, not from the item captured
                // when the tree was built. The grid selection must therefore still match the tree
                // being expanded.
                int indexPkg = this.DG_UncPkgs.SelectedIndex;
                // Indicate that the selected package is now being detailed...
                ((TextBox)tviman.Header).Text = "Loading (this might take a while on large packages...)";
                AddTreeViewPubDetailManifest(tviroot, (PkgItem)this.DG_UncPkgs.Items[indexPkg]);
                // The placeholder was the first child added to this branch, and the detail nodes
                // are appended after it, so index 0 is always the placeholder. If the build
                // throws, this line is skipped and the placeholder stays with its "Loading" text.
                tviroot.Items.RemoveAt(0); // now remove the original 'load' sub-branch
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each manifest section gets a header node even when it is empty, except Applications,
        /// AssetIntelligence and the script sections, which appear only when present.
        /// </summary>
        private void AddTreeViewPubDetailManifest(TreeViewItem tviroot, PkgItem piw)
        {
            /*
             * This routine, while long and cumbersome, creates the detail view for a selected tree item on the
             * bottom grid of the UNC display.
             * 
            */

            string line;

            // Like TreeViewItem::Identity in the manifest!
            TreeViewItem tviIdentity = CreateTVI("Identity");
            // Insert into the grid as a child of the root
            tviroot.Items.Add(tviIdentity);
            // A missing Identity or Properties element leaves its header node with no children
            // rather than failing the whole build.
            if (piw.PkgAppxManifest.manifest.identity != null)
            {
                // Element may not be instantiated due to it being missing; we're tolerant...
                this.ShowDetailIdentityInTree(tviIdentity, piw.PkgAppxManifest.manifest.identity);
            }

            // Like TreeViewItem::Properties in the manifest
            TreeViewItem tviProperties = CreateTVI("Properties");
            // Insert into the grid as a child of the root
            tviroot.Items.Add(tviProperties);
            if (piw.PkgAppxManifest.manifest.properties != null)
            {
                // Element may not be instantiated due to it being missing; we're tolerant...
                this.ShowDetailPropertiesInTree(tviProperties, piw.PkgAppxManifest.manifest.properties);
            }

            // Like TreeViewItem::Resources in the manifest
            TreeViewItem tviResources = CreateTVI("Resources");
            // Insert into the grid as a child of the root
            tviroot.Items.Add(tviResources);
            // IfAdd returns null for an absent value, and a null result adds no node.
            line = IfAdd("Language", piw.PkgAppxManifest.manifest.resources.Language);
            if (line != null)
            {
                tviResources.Items.Add(CreateTVI(line));
            }

            // Like TreeViewItem::Prerequisites in the manifest
            TreeViewItem tviPrerequisites = CreateTVI("Prerequisites");
            // Insert into the grid as a child of the root
            tviroot.Items.Add(tviPrerequisites);
            if (piw.PkgAppxManifest.manifest.prerequisites != null)
            {
                this.ShowDetailPrerequisitesInTree(tviPrerequisites, piw.PkgAppxManifest.manifest.prerequisites);
            }

            if (piw.PkgAppxManifest.manifest.Applications != null)
            {
                TreeViewItem tviApplications = CreateTVI("Applications:");
                tviroot.Items.Add(tviApplications);
                ShowDetailApplicationsInTree(tviApplications, piw.PkgAppxManifest.manifest.Applications);
            }

            TreeViewItem tviExtensions = CreateTVI("Extensions:");
            tviroot.Items.Add(tviExtensions);
            // A failure in one extension subsection stops the subsections after it. Those already
            // added remain, and ExtensionsConfiguration is still built below.
            try
            {
                if (piw.PkgAppxManifest.manifest.extensions.HasShortcuts)
                {
                    TreeViewItem tviShortcuts = CreateTVI("Shortcuts:");
                    tviExtensions.Items.Add(tviShortcuts);
                    this.ShowDetailExtShortcuts(tviShortcuts, piw.PkgAppxManifest.manifest.extensions.ShortcutList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasFileTypeAssociations)
                {
                    TreeViewItem tviFileTypeAssociations = CreateTVI("FileTypeAssociations:");
                    tviExtensions.Items.Add(tviFileTypeAssociations);
                    this.ShowDetailExtFileTypeAssociations(tviFileTypeAssociations, piw.PkgAppxManifest.manifest.extensions.FileTypeAssociationList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasComObjects)
                {
                    TreeViewItem tviComObjects = CreateTVI("COM objects:");
                    tviExtensions.Items.Add(tviComObjects);
                    this.ShowDetailExtComObjectsInTree(tviComObjects, piw.PkgAppxManifest.manifest.extensions.ComObjectlist);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasObjects)
                {
                    // The IsolateLegacyListOfObjects flag is shown in the header, and only the
                    // NoIsolate list is expanded underneath it.
                    TreeViewItem tviObjects = CreateTVI("Objects (IsolateLegacyListOfObjects=" + piw.PkgAppxManifest.manifest.extensions.ObjectsExtension.IsolateLegacyListOfObjects + "):");
                    tviExtensions.Items.Add(tviObjects);
                    this.ShowDetailExtObjectsInTree(tviObjects, piw.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasUrlProtocols)
                {
                    TreeViewItem tviUrlProtocols = CreateTVI("URL Protocols:");
                    tviExtensions.Items.Add(tviUrlProtocols);
                    this.ShowDetailExtUrlProtocols(tviUrlProtocols, piw.PkgAppxManifest.manifest.extensions.UrlProtocolList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasApplicationCapabilities)
                {
                    TreeViewItem tviApplicationCapabilities = CreateTVI("Application Capabilities List:");
                    tviExtensions.Items.Add(tviApplicationCapabilities);
                    this.ShowDetailExtApplicationCapabilities(tviApplicationCapabilities, piw.PkgAppxManifest.manifest.extensions.ApplicationCapabilitiesList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasSoftwareClients)
                {
                    TreeViewItem tviSoftwareClients = CreateTVI("Software Clients:");
                    tviExtensions.Items.Add(tviSoftwareClients);
                    this.ShowDetailExtSoftwareClientsInTree(tviSoftwareClients, piw.PkgAppxManifest.manifest.extensions.SoftwareClientList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasAppPaths)
                {
                    TreeViewItem tviAppPaths = CreateTVI("App Paths:");
                    tviExtensions.Items.Add(tviAppPaths);
                    this.ShowDetailExtAppPaths(tviAppPaths, piw.PkgAppxManifest.manifest.extensions.ManifestAppPathList._AppPathList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasFonts)
                {
                    TreeViewItem tviFonts = CreateTVI("Fonts:");
                    tviExtensions.Items.Add(tviFonts);
                    this.ShowDetailExtFontsInTree(tviFonts, piw.PkgAppxManifest.manifest.extensions.FontList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasServices)
                {
                    TreeViewItem tviServices = CreateTVI("Services:");
                    tviExtensions.Items.Add(tviServices);
                    this.ShowDetailExtServicesInTree(tviServices, piw.PkgAppxManifest.manifest.extensions.ServiceList);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasEnvironmentVariables)
                {
                    TreeViewItem tviEnvVars = CreateTVI("EnvironmentVariables:");
                    tviExtensions.Items.Add(tviEnvVars);
                    this.ShowDetailExtEnvVarsInTree(tviEnvVars, piw.PkgAppxManifest.manifest.extensions.EnvironmentVarChanges);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasShellExtensions)
                {
                    TreeViewItem tviShellExs = CreateTVI("ShellExtensions:");
                    tviExtensions.Items.Add(tviShellExs);
                    this.ShowDetailExtShellExsInTree(tviShellExs, piw.PkgAppxManifest.manifest.extensions.ShellExtensions);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasBrowserPlugins)
                {
                    TreeViewItem tviBrowserPlugins = CreateTVI("BrowserPlugins:");
                    tviExtensions.Items.Add(tviBrowserPlugins);
                    this.ShowDetailExtBhosInTree(tviBrowserPlugins, piw.PkgAppxManifest.manifest.extensions.BrowserPlugins);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasActiveXs)
                {
                    TreeViewItem tviActiveXs = CreateTVI("ActiveXs:");
                    tviExtensions.Items.Add(tviActiveXs);
                    this.ShowDetailExtActiveExsInTree(tviActiveXs, piw.PkgAppxManifest.manifest.extensions.ActiveXs);
                }

                if (piw.PkgAppxManifest.manifest.extensions.HasSxsAssemblies)
                {
                    TreeViewItem tviSxsAssemblies = CreateTVI("SxsAssemblies");
                    tviExtensions.Items.Add(tviSxsAssemblies);
                    this.ShowDetailExtSxsAssembliesInTree(tviSxsAssemblies, piw.PkgAppxManifest.manifest.extensions.SxSAssemblies);
                }
            }
            catch (Exception ex3)
            {
                string tvs = ex3.Message;
            }

            TreeViewItem tviExtensionsConfiguration = CreateTVI("ExtensionsConfiguration:");
            tviroot.Items.Add(tviExtensionsConfiguration);
            if (piw.PkgAppxManifest.manifest.extensionsconfiguration != null)
            {
                this.ShowDetailsExtConfigurationInTree(tviExtensionsConfiguration, piw.PkgAppxManifest.manifest.extensionsconfiguration);
            }

            if (piw.PkgAppxManifest.manifest.AssetIntelligence != null)
            {
                TreeViewItem tviAssetIntelligence = CreateTVI("AssetIntelligence");
                tviroot.Items.Add(tviAssetIntelligence);
                ShowDetailAssetIntelligenceInTree(tviAssetIntelligence, piw.PkgAppxManifest.manifest.AssetIntelligence);
            }

            if (piw.PkgAppxManifest.manifest.UserScripts != null)
            {
                TreeViewItem tviUserScripts = CreateTVI("UserScripts");
                tviroot.Items.Add(tviUserScripts);
                ShowDetailUserScriptsInTree(tviUserScripts, piw.PkgAppxManifest.manifest.UserScripts);
            }

            if (piw.PkgAppxManifest.manifest.MachineScripts != null)
            {
                TreeViewItem tviMachineScripts = CreateTVI("MachineScripts");
                tviroot.Items.Add(tviMachineScripts);
                ShowDetailMachineScriptsInTree(tviMachineScripts, piw.PkgAppxManifest.manifest.MachineScripts);
            }
        }

        #region Internal Supporting methods for the CreateTreeView
        /// <summary>
        /// Each identity field appears only when IfAdd yields a line, so missing attributes produce
        /// no empty rows.
        /// </summary>
        private void ShowDetailIdentityInTree(TreeViewItem tviIdentity, Identity identity)
        {
            string line;

            line = IfAdd("Name", identity.Name);
            if (line != null)
            {
                tviIdentity.Items.Add(CreateTVI(line));
            }

            line = IfAdd("Publisher", identity.Publisher);
            if (line != null)
            {
                tviIdentity.Items.Add(CreateTVI(line));
            }

            line = IfAdd("Version", identity.Version);
            if (line != null)
            {
                tviIdentity.Items.Add(CreateTVI(line));
            }

            line = IfAdd("PackageId", identity.PackageId);
            if (line != null)
            {
                tviIdentity.Items.Add(CreateTVI(line));
            }

            line = IfAdd("VersionId", identity.VersionId);
            if (line != null)
            {
                tviIdentity.Items.Add(CreateTVI(line));
            }
        }

        private void ShowDetailPropertiesInTree(TreeViewItem tviProperties, AppVManifest.Properties properties)
        {
            string line = IfAdd("DisplayName", properties.DisplayName);
            if (line != null)
            {
                tviProperties.Items.Add(CreateTVI(line));
            }

            line = IfAdd("PublisherDisplayName", properties.PublisherDisplayName);
            if (line != null)
            {
                tviProperties.Items.Add(CreateTVI(line));
            }

            line = IfAdd("Description", properties.Description);
            if (line != null)
            {
                tviProperties.Items.Add(CreateTVI(line));
            }

            line = IfAdd("Logo", properties.Logo);
            if (line != null)
            {
                tviProperties.Items.Add(CreateTVI(line));
            }

            line = IfAdd("PackageDescription", properties.AppVPackageDescription);
            if (line != null)
            {
                tviProperties.Items.Add(CreateTVI(line));
            }

            line = IfAdd("FullVFSWriteMode", properties.FullVFSWriteMode);
            if (line != null)
            {
                tviProperties.Items.Add(CreateTVI(line));
            }

            line = IfAdd("AppVInProcExt", properties.AppVInProcExt);
            if (line != null)
            {
                tviProperties.Items.Add(CreateTVI(line));
            }
        }

        private void ShowDetailPrerequisitesInTree(TreeViewItem tviPrerequisites, Prerequisites prerequisites)
        {
            try
            {
                string line = IfAdd("OsMinVersion", prerequisites.OsMinVersion);
                if (line != null)
                {
                    tviPrerequisites.Items.Add(CreateTVI(line));
                }

                line = IfAdd("OsMaxVersionTested", prerequisites.OsMaxVersionTested);
                if (line != null)
                {
                    tviPrerequisites.Items.Add(CreateTVI(line));
                }

                // Any package not marked as sequenced on x64 is reported as x86. No third value is
                // displayed.
                if (prerequisites.SequencedOnX64)
                {
                    tviPrerequisites.Items.Add(CreateTVI("TargetOSes: SequencingStationProcessorArchitecture=\"x64\""));
                }
                else
                {
                    tviPrerequisites.Items.Add(CreateTVI("TargetOSes: SequencingStationProcessorArchitecture=\"x86\""));
                }

                // When every OS is allowed, the per-OS list is not shown at all.
                if (prerequisites.AllOsAreOK)
                {
                    tviPrerequisites.Items.Add(CreateTVI("May be deployed on any OS"));
                }
                else
                {
                    TreeViewItem tviTargetOsList = CreateTVI("May be deployed on these OS:");
                    tviPrerequisites.Items.Add(tviTargetOsList);
                    // A failure while reading the target list keeps the entries added so far under
                    // the header.
                    try
                    {
                        if (prerequisites.targetOsList.targetsX86.Vista)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Vista x86"));
                        }

                        if (prerequisites.targetOsList.targetsX86.Windows7)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 7 x86"));
                        }

                        if (prerequisites.targetOsList.targetsX86.Windows8)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 8 x86"));
                        }

                        if (prerequisites.targetOsList.targetsX86.Windows81)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 8.1 x86"));
                        }

                        if (prerequisites.targetOsList.targetsX86.Windows10)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 10 x86"));
                        }

                        if (prerequisites.targetOsList.targetsX86.Server2003)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Server 2003 x86"));
                        }

                        if (prerequisites.targetOsList.targetsX86.Server2008)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Server 2008 x86"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Vista)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Vista x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Windows7)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 7 x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Windows8)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 8 x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Windows81)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 8.1 x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Server2003)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Server 2003 x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Server2008)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Server 2008 x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Server2008R2)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Server 2008R2 x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Server2012)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Server 2012 x64"));
                        }

                        if (prerequisites.targetOsList.targetsX64.Windows10Server2016)
                        {
                            tviTargetOsList.Items.Add(CreateTVI("Windows 10/Server 2016 x64"));
                        }
                    }
                    catch (Exception ex2)
                    {
                        string tvs = ex2.Message;
                    }
                }
            }
            catch (Exception ex)
            {

                string tvs = ex.Message;
            }
        }

        private void ShowDetailApplicationsInTree(TreeViewItem tviApplications, List<AppVManifest.Application> Applications)
        {
            // Create applications 2nd level; there may be any number of them
            try
            {
                // Applications are listed in manifest order, one "Application:" node for each.
                foreach (AppVManifest.Application AppVApp in Applications)
                {
                    // One application instance...
                    TreeViewItem tvitmp = CreateTVI("Application:");
                    tviApplications.Items.Add(tvitmp);

                    if (AppVApp.target != null)
                    {
                        try
                        {
                            tvitmp.Items.Add(CreateTVI("Target: " + AppVApp.target));
                        }
                        catch { }
                    }

                    // The Visual Elements block is shown only when a name is present. Version,
                    // icon and description are never displayed without one.
                    if (AppVApp.visualelements.name != null)
                    {
                        TreeViewItem tvivisual = CreateTVI("Visual Elements:");
                        tvitmp.Items.Add(tvivisual);

                        try
                        {
                            tvivisual.Items.Add(CreateTVI("Name: " + AppVApp.visualelements.name));
                        }
                        catch { }

                        // This merrily ignores sub-elements which "might" not be there..
                        if (AppVApp.visualelements.version != null)
                        {
                            try
                            {
                                tvivisual.Items.Add(CreateTVI("Version: " + AppVApp.visualelements.version));
                            }
                            catch { }
                        }

                        if (AppVApp.visualelements.icon != null)
                        {
                            try
                            {
                                tvivisual.Items.Add(CreateTVI("Icon: " + AppVApp.visualelements.icon));
                            }
                            catch { }
                        }

                        if (AppVApp.visualelements.description != null)
                        {
                            try
                            {
                                tvivisual.Items.Add(CreateTVI("Description: " + AppVApp.visualelements.description));
                            }
                            catch { }
                        }
                    }

                    if (AppVApp.id != null)
                    {
                        try
                        {
                            tvitmp.Items.Add(CreateTVI("Id: " + AppVApp.id));
                        }
                        catch { }
                    }

                    if (AppVApp.origin != null)
                    {
                        try
                        {
                            tvitmp.Items.Add(CreateTVI("Origin: " + AppVApp.origin));
                        }
                        catch { }
                    }

                    // TargetInPackage is always listed because it is converted with ToString, not
                    // checked for null.
                    try
                    {
                        tvitmp.Items.Add(CreateTVI("TargetInPackage: " + AppVApp.targetinpackage.ToString()));
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
            }
        }

        private void ShowDetailExtShortcuts(TreeViewItem tviShortcuts, List<Shortcut> ShortcutList)
        {
            // Each shortcut has its own try, so one bad entry does not stop the rest from being
            // listed.
            foreach (Shortcut shortcut in ShortcutList)
            {
                try
                {
                    TreeViewItem tvipreitem = CreateTVI("Shortcut:");
                    tviShortcuts.Items.Add(tvipreitem);

                    if (shortcut.file != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("File: " + shortcut.file));
                        }
                        catch { }
                    }

                    if (shortcut.target != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("Target: " + shortcut.target));
                        }
                        catch { }
                    }

                    if (shortcut.icon != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("Icon: " + shortcut.icon));
                        }
                        catch { }
                    }

                    if (shortcut.arguments != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("Arguments: " + shortcut.arguments));
                        }
                        catch { }
                    }

                    if (shortcut.workingdirectory != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("Working Directory: " + shortcut.workingdirectory));
                        }
                        catch { }
                    }

                    if (shortcut.description != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("Description: " + shortcut.description));
                        }
                        catch { }
                    }

                    if (shortcut.appusermodelid != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("App User Model ID: " + shortcut.appusermodelid));
                        }
                        catch { }
                    }

                    if (shortcut.showcommand != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("ShowCommand: " + shortcut.showcommand));
                        }
                        catch { }
                    }

                    if (shortcut.applicationid != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("Application ID: " + shortcut.applicationid));
                        }
                        catch { }
                    }

                    if (shortcut.hotkey != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("Hotkey: " + shortcut.hotkey));
                        }
                        catch { }
                    }

                    // aumspo and aumefsini are shown under the labels written here.
                    if (shortcut.aumspo != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("AppUserModelStartPinOption: " + shortcut.aumspo));
                        }
                        catch { }
                    }

                    if (shortcut.aumefsini != null)
                    {
                        try
                        {
                            tvipreitem.Items.Add(CreateTVI("AppUserModelExcludeFromShowInNewInstall: " + shortcut.aumefsini));
                        }
                        catch { }
                    }
                }
                catch
                {
                }
            }
        }

        #endregion
        #endregion
    }
}
