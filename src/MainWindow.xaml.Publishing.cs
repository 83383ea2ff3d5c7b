/*
 * Keeps the publishing grid DG_UncPkgs bound to _UncPkgCollection and decides which actions each
 * package offers. UpdateTabPublishing refreshes the grid and re-selects the row whose UNCPath
 * equals Publishing_RememberedUNC, passing it to UncPkgs_UpdateButtons. It then sets the bulk
 * buttons from the whole collection. The buttons and the right-click menu both start with
 * everything disabled and enable actions from the package's IsAtClient, publishing,
 * connection-group and in-use flags. The buttons check R_RoleTabFeatures.ViewOnlyPub throughout;
 * the menu checks it only for the TMEdit items. A package not yet at the client is offered add or
 * deploy actions instead of publish, unpublish and remove.
 */
namespace AppV_Manage
{
    using System;
    using System.Collections.ObjectModel;
    using System.Management.Automation.Runspaces;
    using System.Diagnostics.Eventing.Reader;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class MainWindow : Window
    {
        public ObservableCollection<PkgItem> UncPkgCollection => _UncPkgCollection;

        public void InitTabPublishing()
        {
            DG_UncPkgs.ItemsSource = UncPkgCollection;
            DG_UncPkgs.Items.Refresh();
            // Records how many packages were bound when the tab starts.
            DumpToTextLog((byte)1, "Number of items in UNC display = " + UncPkgCollection.Count.ToString());

        }

        private void ClearTabPublishing(bool refresh)
        {
            _UncPkgCollection.Clear();
            if (refresh) UpdateTabPublishing();
        }

        private void UpdateTabPublishing()
        {
            DG_UncPkgs.Items.Refresh();
            int ipos = UncPackage_FindByUncPath(Publishing_RememberedUNC);
            // UncPackage_FindByUncPath returns a position in the collection. IndexOf turns it into
            // the grid's position, which can differ when the grid view is sorted.
            if (ipos >= 0) ipos = DG_UncPkgs.Items.IndexOf(_UncPkgCollection[ipos]);
            if ( ipos >= 0)
            {
                DG_UncPkgs.SelectedIndex = ipos;
                DG_UncPkgs.SelectedItem = DG_UncPkgs.Items[ipos];
                DG_UncPkgs.ScrollIntoView(DG_UncPkgs.Items[ipos]);
                DG_UncPkgs.UpdateLayout();
                UncPkgs_UpdateButtons((PkgItem)DG_UncPkgs.Items[ipos]);
            }
            if (_UncPkgCollection.Count > 0)
            {
                Packages_AnalyzeAll_Button.Visibility = System.Windows.Visibility.Visible;
                Packages_CIAll_Button.Visibility = System.Windows.Visibility.Visible;
                Packages_APUAll_Button.Visibility = System.Windows.Visibility.Visible;

                Packages_AnalyzeAll_Button.IsEnabled = true;
                Packages_CIAll_Button.IsEnabled = true;
                Packages_APUAll_Button.IsEnabled = true;

                // Analyze All and CI All stay enabled only if every package is at the client or
                // published to the user; the first package that is neither disables both. APU All
                // is not affected.
                foreach ( PkgItem pitemx in _UncPkgCollection)
                {
                    if ( (!pitemx.IsAtClient) && (!pitemx.IsPublishedToUser))
                    {
                        Packages_AnalyzeAll_Button.IsEnabled = false;
                        Packages_CIAll_Button.IsEnabled = false;
                        break;
                    }
                }
            }
            else
            {
                // With no packages, the bulk buttons stay visible but disabled.
                Packages_AnalyzeAll_Button.Visibility = System.Windows.Visibility.Visible;
                Packages_CIAll_Button.Visibility = System.Windows.Visibility.Visible;
                Packages_APUAll_Button.Visibility = System.Windows.Visibility.Visible;

                Packages_AnalyzeAll_Button.IsEnabled = false;
                Packages_CIAll_Button.IsEnabled = false;
                Packages_APUAll_Button.IsEnabled = false;
            }

            // Turned back on here because UncPkgs_UpdateButtons switches it off while a row is
            // selected.
            UNC_Refresh_Button.IsEnabled = true;
        }

        /// <summary>
        /// Exact, case-sensitive match on UNCPath. The first match wins, and null or no match gives
        /// -1.
        /// </summary>
        private int UncPackage_FindByUncPath(string path)
        {
            int ipos = -1;
            if (path == null) return ipos;
            for( int i=0; i<_UncPkgCollection.Count; i++)
            {
                if ( _UncPkgCollection[i].UNCPath.Equals(path))
                {
                    return i;
                }
            }
            return ipos;
        }

        /// <summary>
        /// Case-insensitive match by upper-casing both sides, so C:\Pkg\A.appv matches
        /// c:\pkg\a.APPV. Null or no match gives -1.
        /// </summary>
        private int UncPackage_FindByFilePath(string path)
        {
            int ipos = -1;
            if (path == null) return ipos;
            for (int i = 0; i < _UncPkgCollection.Count; i++)
            {
                if (_UncPkgCollection[i].FilePathName.ToUpper().Equals(path.ToUpper()))
                {
                    return i;
                }
            }
            return ipos;
        }

        private void DG_UncPkgs_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid theDataGrid = sender as DataGrid;
                // SelectedCells[0] throws when no cell is selected; the empty catch leaves the
                // menu as it was.
                PkgItem piw = theDataGrid.SelectedCells[0].Item as PkgItem;
                UncPkgs_UpdateContextMenuItems(piw);
                ContextMenuService.SetPlacement(theDataGrid, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts with Analyze enabled and every other item disabled, then enables items from the
        /// package's state. A null package changes nothing. An exception partway through, such as a
        /// ClientOSVersion that does not parse, leaves the items as set up to that point.
        /// </summary>
        private void UncPkgs_UpdateContextMenuItems(PkgItem piw)
        {
            try
            {
                if (piw != null)
                {
                    int icount_allowed = 1;
                    Set_MI_Enabled(UncMi_Analyze); icount_allowed++;
                    SetMI_Disabled(UncMi_TMEdit);
                    SetMI_Disabled(UncMi_TMEditAutoFix);
                    SetMI_Disabled(UncMi_Add);
                    SetMI_Disabled(UncMi_AddWithCfg);

                    SetMI_Disabled(UncMi_Remove);
                    SetMI_Disabled(UncMi_PubGlobal);
                    SetMI_Disabled(UncMi_Pub2);
                    SetMI_Disabled(UncMi_Pub2WithCfg);
                    SetMI_Disabled(UncMi_UnPub);
                    SetMI_Disabled(UncMi_Load);
                    SetMI_Disabled(UncMi_CIPolicy);
                    SetMI_Disabled(UncMi_ViewCIPolicy);
                    SetMI_Disabled(UncMi_Repair);

                    // The TMEdit items need a configured editor path and a role that is not
                    // view-only.
                    if ((R_TMEdit_Exe.Length > 0) && (!R_RoleTabFeatures.ViewOnlyPub))
                    {
                        Set_MI_Enabled(UncMi_TMEdit);
                        Set_MI_Enabled(UncMi_TMEditAutoFix);
                    }

                    // At the client, Remove and Unpublish are withheld for packages in a
                    // connection group, and publish items are offered only for the ways the
                    // package is not yet published.
                    if (piw.IsAtClient)
                    {
                        if (!piw.IsInAnyConnGroup)
                        {
                            Set_MI_Enabled(UncMi_Remove); icount_allowed++;
                        }

                        if (!piw.IsPublishedGlobally)
                        {
                            Set_MI_Enabled(UncMi_PubGlobal); icount_allowed++;
                        }

                        if (!piw.IsPublishedToUser)
                        {
                            Set_MI_Enabled(UncMi_Pub2); icount_allowed++;
                            if (piw.UserCfgFile.Count > 0)
                            {
                                Set_MI_Enabled(UncMi_Pub2WithCfg); icount_allowed++;
                            }
                        }

                        if (piw.IsPublishedGlobally || piw.IsPublishedToUser)
                        {
                            if (!piw.IsInAnyConnGroup)
                            {
                                Set_MI_Enabled(UncMi_UnPub); icount_allowed++;
                            }
                        }

                        // Repair needs a package that is not in use and is published in some way.
                        if (!(piw.InUse))
                        {
                            if (piw.IsPublishedGlobally || piw.IsPublishedToUser)
                            {
                                Set_MI_Enabled(UncMi_Repair); icount_allowed++;
                            }
                        }

                        Set_MI_Enabled(UncMi_Load); icount_allowed++;

                        // The CI policy items need a ClientOSVersion starting with 10 that has
                        // either a minor part above 0 or a build above 10586. 10.0.14393 splits
                        // into 10, 0 and 14393 and qualifies; 10.0.10586 does not.
                        if (ClientOSVersion.StartsWith("10"))
                        {
                            String[] TheBits = ClientOSVersion.Split('.');
                            if (Convert.ToUInt32(TheBits[1]) > 0 || (Convert.ToUInt32(TheBits[1]) == 0 && Convert.ToUInt32(TheBits[2]) > 10586))
                            {
                                Set_MI_Enabled(UncMi_CIPolicy); icount_allowed++;
                                Set_MI_Enabled(UncMi_ViewCIPolicy); icount_allowed++;
                            }
                        }
                    }
                    else
                    {
                        // Not at the client: only adding is offered, with the config variant when
                        // a deployment config file exists.
                        Set_MI_Enabled(UncMi_Add); icount_allowed++;
                        if (piw.DeploymentCfgFile.Count > 0)
                        {
                            Set_MI_Enabled(UncMi_AddWithCfg); icount_allowed++;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disables everything through UNC_DisableAllButtons, enables Analyze, and turns Refresh
        /// off until UpdateTabPublishing turns it on again. The remaining buttons follow the
        /// package's state and R_RoleTabFeatures.ViewOnlyPub.
        /// </summary>
        private void UncPkgs_UpdateButtons(PkgItem piw)
        {
            UNC_DisableAllButtons();
            UNC_BAnalyze.IsEnabled = true;
            UNC_Refresh_Button.IsEnabled = false;

            if (!R_RoleTabFeatures.ViewOnlyPub)
            {
                Packages_APUAll_Button.IsEnabled = true;
            }

            if (piw != null && piw.IsAtClient)
            {
                if (!piw.IsInAnyConnGroup && !R_RoleTabFeatures.ViewOnlyPub)
                {
                    UNC_BRemove.IsEnabled = true;
                }

                // Publish Globally is enabled only for a package not yet published globally under
                // a role that is not view-only.
                if (piw.IsPublishedGlobally || R_RoleTabFeatures.ViewOnlyPub)
                {
                    UNC_BPublishGlobally.IsEnabled = false;
                }
                else
                {
                    UNC_BPublishGlobally.IsEnabled = true;
                }

                if (!piw.IsPublishedToUser && !R_RoleTabFeatures.ViewOnlyPub)
                {
                    UNC_BPublishToMe.IsEnabled = true;
                    if (piw.UserCfgFile.Count > 0)
                    {
                        UNC_BPublishToMe2.IsEnabled = true;
                    }
                }

                if (piw.IsPublishedGlobally || piw.IsPublishedToUser)
                {
                    if (!piw.IsInAnyConnGroup && !R_RoleTabFeatures.ViewOnlyPub)
                    {
                        UNC_BUnPublish.IsEnabled = true;
                    }
                }

                if (!R_RoleTabFeatures.ViewOnlyPub)
                {
                    UNC_BLoad.IsEnabled = true;
                }

                if (ClientOSVersion.StartsWith("10") && !R_RoleTabFeatures.ViewOnlyPub)
                {
                    UNC_BCIPolicy.IsEnabled = true;
                }

                // Scan depends only on R_HaveAntiVirus, not on the role.
                if (R_HaveAntiVirus)
                {
                    UNC_BScan.IsEnabled = true;
                }

                // Repair follows the same rule as the menu item (not in use, published some way)
                // but is also withheld from view-only roles.
                if (!(piw.InUse))
                {
                    if (piw.IsPublishedGlobally || piw.IsPublishedToUser)
                    {
                        if (!R_RoleTabFeatures.ViewOnlyPub)
                        {
                            UNC_BRepair.IsEnabled = true;
                        }
                    }
                }

                if (piw.IsAtClient && !R_RoleTabFeatures.ViewOnlyPub && !R_RoleTabFeatures.ViewOnlyPub)
                {
                    UNC_BSimpleRemove.IsEnabled = true;
                }
                else
                {
                    UNC_BSimpleRemove.IsEnabled = false;
                }
            }
            else
            {
                // Not at the client: the deploy buttons are enabled instead. A null package leaves
                // only Analyze and, for roles that are not view-only, APU All.
                if (piw != null)
                {
                    if (!R_RoleTabFeatures.ViewOnlyPub)
                    {
                        UNC_BDeploy.IsEnabled = true;
                    }

                    if (piw != null && piw.DeploymentCfgFile.Count > 0 && !R_RoleTabFeatures.ViewOnlyPub)
                    {
                        UNC_BDeploy2.IsEnabled = true;
                    }

                    if (!R_RoleTabFeatures.ViewOnlyPub)
                    {
                        UNC_BSimpleProcess.IsEnabled = true;
                    }
                }
            }
        }
    }   // MainWindow class
}   // AppV_Manage namespace
