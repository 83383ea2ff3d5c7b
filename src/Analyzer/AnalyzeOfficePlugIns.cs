/*
 * Collects Office add-ins and Options pin-list entries from the package's native and Wow registry
 * data into an Anal_OfficePlugIns object, then raises issues from what it holds. The constructor
 * opens up to six Office root keys, machine and user, with and without Wow6432Node, and passes
 * each with architecture and scope flags to Analyze_VOfficePluginsDetected_2. That method tries
 * seven Office application names, and Analyze_VOfficePluginsDetected_3 searches the key tree for
 * each, turning the Addins subkeys and Options values it finds into AddAPlugIn calls. Afterwards
 * issue 35 depends on the pin list, 36 on overrides and 37 on deletions.
 */
namespace AppV_Manage.Analyzer
{
    public class AnalyzeOfficePlugIns
    {
        public Anal_OfficePlugIns OfficePlugIns => _OfficePlugIns;
        /// <summary>
        /// Filled only through AddAPlugIn calls made while the constructor runs; exposed read-only
        /// as OfficePlugIns.
        /// </summary>
        private Anal_OfficePlugIns _OfficePlugIns = new Anal_OfficePlugIns();

        public AnalyzeOfficePlugIns(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            // Sys32
            if (RegdFile_SeqNative != null)
            {
                // Every key read from RegdFile_SeqNative is passed with isx86 true and every key
                // from RegdFile_SeqWow with isx86 false; isMachine is true for Machine paths and
                // false for User paths. Each root is analyzed only when it exists and has child
                // keys.
                RKey officekey_32 = RegdFile_SeqNative.OpenKey("Registry\\Machine\\Software\\Microsoft\\Office");
                if (officekey_32 != null)
                {
                    if(officekey_32.ChildNodes != null)
                    {
                        Analyze_VOfficePluginsDetected_2(officekey_32, true, true);
                    }
                }

                RKey WowNode_32 = RegdFile_SeqNative.OpenKey("Registry\\Machine\\Software\\Wow6432Node\\Microsoft\\Office");
                if (WowNode_32 != null)
                {
                    if (WowNode_32.ChildNodes != null)
                    {
                        Analyze_VOfficePluginsDetected_2(WowNode_32, true, true);
                    }
                }
            
                
                RKey userofficekey_32 = RegdFile_SeqNative.OpenKey("Registry\\User\\[{AppVCurrentUserSID}]\\Software\\Microsoft\\Office");
                if (userofficekey_32 != null)
                {
                    if (userofficekey_32.ChildNodes != null)
                    {
                        Analyze_VOfficePluginsDetected_2(userofficekey_32, true, false);
                    }
                }
                
                RKey UserWowNode_32 = RegdFile_SeqNative.OpenKey("Registry\\User\\[{AppVCurrentUserSID}]\\Software\\Wow6432Node\\Microsoft\\Office");
                if (UserWowNode_32 != null)
                {
                    if (UserWowNode_32.ChildNodes != null)
                    {
                        Analyze_VOfficePluginsDetected_2(UserWowNode_32, true, false);
                    }
                }
            }
            
            if (RegdFile_SeqWow != null)
            {
                // Wow6432Node
                RKey officewow6432_64 = RegdFile_SeqWow.OpenKey("Registry\\Machine\\Software\\Microsoft\\Office");
                if (officewow6432_64 != null)
                {
                    if (officewow6432_64.ChildNodes != null)
                    {
                        Analyze_VOfficePluginsDetected_2(officewow6432_64, false, true);
                    }
                }
                // In the Wow file only these two roots are searched; no Wow6432Node path is opened
                // there.
                RKey userwow6432_64 = RegdFile_SeqWow.OpenKey("Registry\\User\\[{AppVCurrentUserSID}]\\Software\\Microsoft\\Office");
                if (userwow6432_64 != null)
                {
                    if (userwow6432_64.ChildNodes != null)
                    {
                        Analyze_VOfficePluginsDetected_2(userwow6432_64, false, false);
                    }
                }
            }
            
            if (OfficePlugIns.PinList.Count > 0)
            {
                IssueTrack.AddIssue(35);
            }
            if (OfficePlugIns.CountOverrides(null) > 0)
            {
                IssueTrack.AddIssue(36);
            }
            if (OfficePlugIns.CountDeletions(null) > 0)
            {
                IssueTrack.AddIssue(37);
            }
        }

        /// <summary>
        /// Each name is searched independently from the same starting key, so the tree below it is
        /// walked once per application name.
        /// </summary>
        private void Analyze_VOfficePluginsDetected_2(RKey be, bool isx86, bool isMachine)
        {
            Analyze_VOfficePluginsDetected_3(be, isx86, isMachine, "Word");
            Analyze_VOfficePluginsDetected_3(be, isx86, isMachine, "Excel");
            Analyze_VOfficePluginsDetected_3(be, isx86, isMachine, "PowerPoint");
            Analyze_VOfficePluginsDetected_3(be, isx86, isMachine, "InfoPath");
            Analyze_VOfficePluginsDetected_3(be, isx86, isMachine, "Outlook");
            Analyze_VOfficePluginsDetected_3(be, isx86, isMachine, "Visio");
            Analyze_VOfficePluginsDetected_3(be, isx86, isMachine, "Project");
        }

        private void Analyze_VOfficePluginsDetected_3(RKey be, bool isx86, bool isMachine, string OfficeComponentName)
        {
            // Example: for Office\16.0\Word\Addins, Word is not a direct child of Office, so the
            // else branch recurses into 16.0 and finds Word there; descent stops where the name is
            // found with children or a key has no children.
            RKey WidgetKey = be.FindSubkey(OfficeComponentName);
            if (WidgetKey != null && WidgetKey.ChildNodes != null)
            {
                RKey AddinsKey = WidgetKey.FindSubkey("Addins");
                if (AddinsKey != null)
                {
                    if (AddinsKey.ChildNodes != null)
                    {
                        // The override and deletion flags come from the Addins key, not from each
                        // add-in, so every add-in under it gets the same pair; AddAPlugIn receives
                        // the negated override flag.
                        bool IsOverride = AddinsKey.KeyHas_OverrideLocal;
                        bool IsDeletion = AddinsKey.KeyHas_DeletionMarker;
                        foreach (RKey AddinNode in AddinsKey.ChildNodes)
                        {
                            string ProgId;
                            string FriendlyName = "";
                            string Manifest = "";
                            string Description = "";

                            ProgId = AddinNode.Name;

                            // Description and Manifest stay empty when the value is missing or has
                            // zero-length data, while FriendlyName falls back to the add-in key
                            // name.
                            RValue thisdescription = AddinNode.FindValueName("Description");
                            if (thisdescription != null)
                            {
                                if (thisdescription.DataLength > 0)
                                {
                                    Description = thisdescription.GetAsString();
                                }
                            }
                            RValue thisfriendlyname = AddinNode.FindValueName("FriendlyName");
                            if (thisfriendlyname != null && thisfriendlyname.DataLength > 0)
                            {
                                FriendlyName = thisfriendlyname.GetAsString();
                            }
                            else
                            {
                                FriendlyName = AddinNode.Name;
                            }
                            RValue thisManifest = AddinNode.FindValueName("Manifest");
                            if (thisManifest != null)
                            {
                                if (thisManifest.DataLength > 0)
                                {
                                    Manifest = thisManifest.GetAsString();
                                }
                            }

                            _OfficePlugIns.AddAPlugIn(OfficeComponentName, isMachine, IsOverride == false, IsDeletion, ProgId, isx86, FriendlyName, Manifest, Description);
                        }
                    
                    }
                }

                // Each named value under Options becomes one entry whose ProgId and FriendlyName
                // are the value name and whose Description is its data, with an empty Manifest; a
                // value with an empty name is skipped.
                RKey PinList = WidgetKey.FindSubkey("Options");
                if (PinList != null)
                {
                    if (PinList.ChildValues != null)
                    {
                        foreach (RValue PinEntry in PinList.ChildValues)
                        {
                            // Read from the Options key, so both flags are identical for every
                            // value in the loop.
                            bool IsOverride = PinList.KeyHas_OverrideLocal;
                            bool IsDeletion = PinList.KeyHas_DeletionMarker;
                            if (PinEntry != null)
                            {
                                if (PinEntry.Name.Length > 0)
                                {
                                    string ProgId;
                                    string FriendlyName = "";
                                    string Manifest = "";
                                    string Description = "";

                                    ProgId = FriendlyName = PinEntry.Name;
                                    Description = PinEntry.GetAsString();

                                    _OfficePlugIns.AddAPlugIn(OfficeComponentName, isMachine, IsOverride == false, IsDeletion, ProgId, isx86, FriendlyName, Manifest, Description);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when the component is not a direct subkey or has no child keys; the
                // search then repeats one level down in every child of the current key.
                if (be.ChildNodes != null)
                {
                    foreach (RKey r in be.ChildNodes)
                    {
                        Analyze_VOfficePluginsDetected_3(r, isx86, isMachine, OfficeComponentName);
                    }
                }
            }

        }

    }
}
