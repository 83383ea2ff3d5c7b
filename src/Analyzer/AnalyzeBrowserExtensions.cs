/*
 * Collects Internet Explorer extension entries from one or two virtual registry files into a list
 * of VRegistryBrowserExtension records and raises issues about them. The constructor does all the
 * work. For each registry file that is not null, it opens a fixed set of Extensions keys and turns
 * every child key into a record through ReadVRegBrowserExt. It also counts the override and
 * deletion flags of the parent key. After reading, it scans the records for one fixed CLSID and
 * counts how many lack or carry a ClsidExtension value. Each nonzero counter adds one matching
 * issue to the tracker passed in.
 */
using System;
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeBrowserExtensions
    {
        #region member vars


        /// <summary>
        /// Filled only by the constructor. The VRegistryBrowserExtensionList property returns this
        /// same list object, not a copy, so callers that add or remove items change what the
        /// analyzer holds.
        /// </summary>
        List<VRegistryBrowserExtension> _VRegistryBrowserExtensionList = new List<VRegistryBrowserExtension>();
        /// <summary>
        /// Counts records whose CLSID matches the fixed value and that have no ClsidExtension. The
        /// field is public, so outside code can also write it; the
        /// Count_BrowserExtensionsInternalOnly getter only reads it.
        /// </summary>
        public int _Count_BrowserExtensionsInternalOnly;
        /// <summary>
        /// Counts records with the fixed CLSID that do carry a ClsidExtension value.
        /// </summary>
        public int _Count_BrowserExtensionsExtenallyPublishedBadly;
        /// <summary>
        /// Incremented once per child key read under a parent key whose KeyHas_OverrideLocal is
        /// set. A flagged Extensions key with three children therefore adds 3, not 1.
        /// </summary>
        public int _Count_BrowserIssuesOverides;
        /// <summary>
        /// Counted the same way as the override total, but from the parent key's
        /// KeyHas_DeletionMarker, once per child that was read without an exception.
        /// </summary>
        public int _Count_BrowserIssuesDeletions;
        #endregion member vars

        #region constructor

        /// <summary>
        /// Either registry file may be null, and then its section is skipped. IssueTrack is used
        /// only at the end, and must be non-null if any counter ends above zero. Records are
        /// appended in reading order: native machine, native Wow6432Node machine, native user,
        /// native user Wow6432Node, then the Wow file's machine and user keys.
        /// </summary>
        public AnalyzeBrowserExtensions(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            // native read

            // start with READ
            if (RegdFile_SeqNative != null)
            {
                // Each block below runs only when OpenKey returned a key and that key has a
                // non-null ChildNodes list.
                RKey beK, beK_x64 = null;

                beK = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Microsoft\Internet Explorer\Extensions");
                if (beK != null)
                {
                    if (beK.ChildNodes != null)
                    {
                        foreach (RKey nestedRkeyA in beK.ChildNodes)
                        {
                            try
                            {
                                // Machine keys pass IsLocalMachineBased true, and the native file
                                // passes IsX64 false. The parent's override flag is copied onto
                                // every child's record.
                                VRegistryBrowserExtension br = ReadVRegBrowserExt(nestedRkeyA , true, false, beK.KeyHas_OverrideLocal);
                                // The record is added before the flags are counted. If
                                // ReadVRegBrowserExt throws, nothing is added and neither counter
                                // moves for that child, because the catch swallows the failure and
                                // the loop goes on.
                                VRegistryBrowserExtensionList.Add(br);

                                if (beK.KeyHas_OverrideLocal)
                                {
                                    _Count_BrowserIssuesOverides++;
                                }
                                if (beK.KeyHas_DeletionMarker)
                                {
                                    _Count_BrowserIssuesDeletions++;
                                }
                            }
                            catch
                            {
                                // not keeping log
                            }
                        }
                    }
                }
                // Same loop over the Wow6432Node path of the native file. Its records get the same
                // IsLocalMachineBased and IsX64 values as the first loop.
                beK_x64 = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Wow6432Node\Microsoft\Internet Explorer\Extensions");
                if (beK_x64 != null)
                {
                    if (beK_x64.ChildNodes != null)
                    {
                        foreach (RKey nestedRkeyA in beK_x64.ChildNodes)
                        {
                            try
                            {
                                VRegistryBrowserExtension br = ReadVRegBrowserExt(nestedRkeyA ,true, false, beK_x64.KeyHas_OverrideLocal);
                                VRegistryBrowserExtensionList.Add(br);
                                if (beK_x64.KeyHas_OverrideLocal)
                                {
                                    _Count_BrowserIssuesOverides++;
                                }
                                if (beK_x64.KeyHas_DeletionMarker)
                                {
                                    _Count_BrowserIssuesDeletions++;
                                }
                            }
                            catch
                            {
                                // not keeping log
                            }
                        }
                    }
                }
                // The user path keeps the [{AppVCurrentUserSID}] token as literal text inside the
                // key path. Records read from here pass IsLocalMachineBased false.
                RKey beK_32_underuser = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Microsoft\Internet Explorer\Extensions");
                if (beK_32_underuser != null)
                {
                    if (beK_32_underuser.ChildNodes != null)
                    {
                        foreach (RKey nestedRkeyA in beK_32_underuser.ChildNodes)
                        {
                            try
                            {
                                VRegistryBrowserExtension br = ReadVRegBrowserExt(nestedRkeyA, false, false, beK_32_underuser.KeyHas_OverrideLocal);
                                VRegistryBrowserExtensionList.Add(br);
                                if (beK_32_underuser.KeyHas_OverrideLocal)
                                {
                                    _Count_BrowserIssuesOverides++;
                                }
                                if (beK_32_underuser.KeyHas_DeletionMarker)
                                {
                                    _Count_BrowserIssuesDeletions++;
                                }
                            }
                            catch
                            {
                                // not keeping log
                            }
                        }
                    }
                }
                // Wow6432Node form of the user path, read with the same flag values as the
                // previous loop.
                RKey beK_64_underuser = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Wow6432Node\Microsoft\Internet Explorer\Extensions");
                if (beK_64_underuser != null)
                {
                    if (beK_64_underuser.ChildNodes != null)
                    {
                        foreach (RKey nestedRkeyA in beK_64_underuser.ChildNodes)
                        {
                            try
                            {
                                VRegistryBrowserExtension br = ReadVRegBrowserExt(nestedRkeyA, false, false, beK_64_underuser.KeyHas_OverrideLocal);
                                VRegistryBrowserExtensionList.Add(br);
                                if (beK_64_underuser.KeyHas_OverrideLocal)
                                {
                                    _Count_BrowserIssuesOverides++;
                                }
                                if (beK_64_underuser.KeyHas_DeletionMarker)
                                {
                                    _Count_BrowserIssuesDeletions++;
                                }
                            }
                            catch
                            {
                                // not keeping log
                            }
                        }
                    }
                }
            }

            //SQ WoW
            // next  READ
            if (RegdFile_SeqWow != null)
            {
                // The Wow file is read with IsX64 true for both of its keys, and no Wow6432Node
                // paths are opened from it.
                RKey beK;

                beK = RegdFile_SeqWow.OpenKey(@"Registry\Machine\Software\Microsoft\Internet Explorer\Extensions");
                if (beK != null)
                {
                    if (beK.ChildNodes != null)
                    {
                        foreach (RKey nestedRkeyA in beK.ChildNodes)
                        {
                            try
                            {
                                VRegistryBrowserExtension br = ReadVRegBrowserExt(nestedRkeyA, true, true, beK.KeyHas_OverrideLocal);
                                VRegistryBrowserExtensionList.Add(br);
                                if (beK.KeyHas_OverrideLocal)
                                {
                                    _Count_BrowserIssuesOverides++;
                                }
                                if (beK.KeyHas_DeletionMarker)
                                {
                                    _Count_BrowserIssuesDeletions++;
                                }
                            }
                            catch
                            {
                                // not keeping log
                            }
                        }
                    }
                }

                // User key in the Wow file: IsLocalMachineBased false, IsX64 true.
                RKey beK_32_underuser = RegdFile_SeqWow.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Microsoft\Internet Explorer\Extensions");
                if (beK_32_underuser != null)
                {
                    if (beK_32_underuser.ChildNodes != null)
                    {
                        foreach (RKey nestedRkeyA in beK_32_underuser.ChildNodes)
                        {
                            try
                            {
                                VRegistryBrowserExtension br = ReadVRegBrowserExt(nestedRkeyA, false, true, beK_32_underuser.KeyHas_OverrideLocal);
                                VRegistryBrowserExtensionList.Add(br);
                                if (beK_32_underuser.KeyHas_OverrideLocal)
                                {
                                    _Count_BrowserIssuesOverides++;
                                }
                                if (beK_32_underuser.KeyHas_DeletionMarker)
                                {
                                    _Count_BrowserIssuesDeletions++;
                                }
                            }
                            catch
                            {
                                // not keeping log
                            }
                        }
                    }
                }
            }

            // indicate issues!
            foreach (VRegistryBrowserExtension b in VRegistryBrowserExtensionList)
            {
                // Records with a null CLSID are skipped here, so they count toward neither CLSID
                // total.
                if(b.CLSID != null)
                {
                    // The record's value is uppercased before comparing, so a lowercase form of
                    // the same GUID also matches; the literal is already uppercase. Each record
                    // with this CLSID adds to exactly one of the two counters, depending on
                    // whether clsidextension is null.
                    if(b.CLSID.ToUpper().Equals("{1FBA04EE-3024-11D2-8F1F-0000F87ABD16}"))
                    {
                        // internally declared & not externally
                        if (b.clsidextension == null)
                        {
                            _Count_BrowserExtensionsInternalOnly++;
                        }
                        else // possible error conditions, its externally published, but not with progid and such
                        {
                            _Count_BrowserExtensionsExtenallyPublishedBadly++;
                        }
                    }
                }
            }

            // -------------------------
            if (Count_BrowserExtensionsInternalOnly > 0)
            {
                // Each issue is added at most once per constructor call, however large its
                // counter. The getters read here return the same fields the loops incremented.
                IssueTrack.AddIssue(Analyze_IssueTracking.Issue.BROWSER_EXTENSIONS_INTERNAL_DEFINITION_ONLY);
            }
            if (Count_BrowserExtensionsExtenallyPublishedBadly > 0)
            {
                IssueTrack.AddIssue(Analyze_IssueTracking.Issue.BROWSER_EXTENSIONS_EXTERNAL_PUBLISHED_BAD_WITHOUT_COMPLETE_INFO);
            }
            if (Count_BrowserIssuesOverides > 0)
            {
                IssueTrack.AddIssue(Analyze_IssueTracking.Issue.BROWSER_EXTENSIONS_OVERRIDES);
            }
            if (Count_BrowserIssuesDeletions > 0)
            {
                IssueTrack.AddIssue(Analyze_IssueTracking.Issue.BROWSER_EXTENSIONS_DELETIONS);
            }
        }


        /// <summary>
        ///  Specific reader for Browser Extensions
        /// </summary>
        /// <param name="beK"></param>
        /// <returns></returns>
        public VRegistryBrowserExtension ReadVRegBrowserExt(RKey beK, bool IsLocalMachineBased, bool IsX64, bool KeyWasOverrideLocal)
        {
            // Builds one record from a single extension key. RegKey takes the key's name, the
            // three flags are copied from the arguments, and each of ten named values is copied as
            // a string only when FindValueName finds it. A missing value leaves that field at the
            // record's default. beK must not be null, since its Name is read before any check.
            VRegistryBrowserExtension bertn = new VRegistryBrowserExtension();

            bertn.RegKey = beK.Name;
            bertn.islocalmachinebased = IsLocalMachineBased;
            bertn.isX64 = IsX64;
            bertn.regkeywasoverridelocal = KeyWasOverrideLocal;
            // temp is reused for every lookup, but each branch tests it right after its own
            // FindValueName call, so a value found earlier never ends up in a later field.
            RValue temp = beK.FindValueName("CLSID");
            if (temp != null)
            {
                bertn.CLSID = temp.GetAsString();
            }
            temp = beK.FindValueName("ButtonText");
            if (temp != null)
            {
                bertn.buttontext = temp.GetAsString();
            }
            temp = beK.FindValueName("Default Visible");
            if (temp != null)
            {
                bertn.defaultvisible = temp.GetAsString();
            }
            temp = beK.FindValueName("Exec");
            if (temp != null)
            {
                bertn.exec = temp.GetAsString();
            }
            temp = beK.FindValueName("Script");
            if (temp != null)
            {
                bertn.script = temp.GetAsString();
            }
            temp = beK.FindValueName("ClsidExtension");
            if (temp != null)
            {
                bertn.clsidextension = temp.GetAsString();
            }
            temp = beK.FindValueName("HotIcon");
            if (temp != null)
            {
                bertn.hoticon = temp.GetAsString();
            }
            temp = beK.FindValueName("Icon");
            if (temp != null)
            {
                bertn.icon = temp.GetAsString();
            }
            temp = beK.FindValueName("MenuStatusBar");
            if (temp != null)
            {
                bertn.menustatusbar = temp.GetAsString();
            }
            temp = beK.FindValueName("MenuText");
            if (temp != null)
            {
                bertn.menutext = temp.GetAsString();
            }

            return bertn;
        }
        #endregion constructor

        /// <summary>
        /// Exposes the list field itself; the four counter properties below likewise return the
        /// public fields directly.
        /// </summary>
        public List<VRegistryBrowserExtension> VRegistryBrowserExtensionList
        {
            get { return _VRegistryBrowserExtensionList; }
        }

        public int Count_BrowserExtensionsInternalOnly
        {
            get { return _Count_BrowserExtensionsInternalOnly; }
        }

        public int Count_BrowserExtensionsExtenallyPublishedBadly
        {
            get { return _Count_BrowserExtensionsExtenallyPublishedBadly; }
        }

        public int Count_BrowserIssuesOverides
        {
            get { return _Count_BrowserIssuesOverides; }
        }

        public int Count_BrowserIssuesDeletions
        {
            get { return _Count_BrowserIssuesDeletions; }
        }

    }    

}
