/*
 * Lists the Internet Explorer explorer bars found in a package's registry data.
 * AnalyzeBrowserExplorerBar holds one bar: its subkey name, an optional BarSize string, and flags
 * for machine scope and for having come from the WOW file. AnalyzeBrowserExplorerBars walks four
 * Explorer Bars key paths in the native file and two in the WOW file, counts the keys carrying
 * override-local and deletion markers, and adds one entry per subkey. Nonzero marker counts raise
 * issues 10 and 11 whether or not any bar was found.
 */
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeBrowserExplorerBar
    {
        /// <summary>
        /// Set from the subkey name as it stands; nothing checks its format.
        /// </summary>
        public string guid;
        /// <summary>
        /// Stays null unless the subkey has a BarSize value.
        /// </summary>
        public string barsize;
        /// <summary>
        /// True for bars under Registry\Machine keys, false for user keys.
        /// </summary>
        public bool internalislm;
        /// <summary>
        /// True only for bars read from the WOW registry file; bars under Wow6432Node in the native
        /// file get false.
        /// </summary>
        public bool isx64;
        public AnalyzeBrowserExplorerBar(string name, bool InternalIsLM, bool Isx64)
        {
            this.guid = name;
            this.internalislm = InternalIsLM;
            this.isx64 = Isx64;
        }
    }

    public class AnalyzeBrowserExplorerBars
    {
        #region BrowserExplorerBar Objects
        /// <summary>
        /// Always equals ExplorerBarList.Count, because both grow together, once per subkey.
        /// </summary>
        private int _Count_BrowserExplorerBars = 0;
        public int Count_BrowserExplorerBars
        {
            get
            { return _Count_BrowserExplorerBars; }
        }
        /// <summary>
        /// Counts scanned keys that carry the override-local flag, one per key rather than one per
        /// bar.
        /// </summary>
        private int _Count_KeyOverrides = 0;
        public int Count_KeyOverrides
        {
            get
            { return _Count_KeyOverrides; }
        }
        private int _Count_KeyDeletions = 0;
        public int Count_KeyDeletions
        {
            get
            { return _Count_KeyDeletions; }
        }
        private List<AnalyzeBrowserExplorerBar> _ExplorerBarList = new List<AnalyzeBrowserExplorerBar>();
        public List<AnalyzeBrowserExplorerBar> ExplorerBarList
        {
            get
            { return _ExplorerBarList; }
        }
        #endregion

        /// <summary>
        /// Either file may be null, and its scans are then skipped. The same subkey found in
        /// several paths yields several list entries.
        /// </summary>
        public AnalyzeBrowserExplorerBars(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            //AnalyzeBrowserExplorerBar Native
            if (RegdFile_SeqNative != null)
            {
                RKey rkey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Microsoft\Internet Explorer\Explorer Bars");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        foreach (RKey bhrkey in rkey.ChildNodes)
                        {
                            this._Count_BrowserExplorerBars++;
                            // A native machine key gives internalislm true and isx64 false.
                            AnalyzeBrowserExplorerBar aibhr = new AnalyzeBrowserExplorerBar(bhrkey.Name, true, false);
                            RValue brsv = bhrkey.FindValueName("BarSize");
                            if (brsv != null)
                                aibhr.barsize = brsv.GetAsString();
                            this._ExplorerBarList.Add(aibhr);
                        }
                    }
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Wow6432Node\Microsoft\Internet Explorer\Explorer Bars");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        foreach (RKey bhrkey in rkey.ChildNodes)
                        {
                            this._Count_BrowserExplorerBars++;
                            // These are the same flags as the plain machine key, so the flags
                            // alone cannot tell a Wow6432Node bar from a plain one.
                            AnalyzeBrowserExplorerBar aibhr = new AnalyzeBrowserExplorerBar(bhrkey.Name, true, false);
                            RValue brsv = bhrkey.FindValueName("BarSize");
                            if (brsv != null)
                                aibhr.barsize = brsv.GetAsString();
                            this._ExplorerBarList.Add(aibhr);
                        }
                    }
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Microsoft\Internet Explorer\Explorer Bars");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        foreach (RKey bhrkey in rkey.ChildNodes)
                        {
                            this._Count_BrowserExplorerBars++;
                            // User-scoped bars get internalislm false in both the plain and
                            // Wow6432Node views.
                            AnalyzeBrowserExplorerBar aibhr = new AnalyzeBrowserExplorerBar(bhrkey.Name, false, false);
                            RValue brsv = bhrkey.FindValueName("BarSize");
                            if (brsv != null)
                                aibhr.barsize = brsv.GetAsString();
                            this._ExplorerBarList.Add(aibhr);
                        }
                    }
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Wow6432Node\Microsoft\Internet Explorer\Explorer Bars");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        foreach (RKey bhrkey in rkey.ChildNodes)
                        {
                            this._Count_BrowserExplorerBars++;
                            AnalyzeBrowserExplorerBar aibhr = new AnalyzeBrowserExplorerBar(bhrkey.Name, false, false);
                            RValue brsv = bhrkey.FindValueName("BarSize");
                            if (brsv != null)
                                aibhr.barsize = brsv.GetAsString();
                            this._ExplorerBarList.Add(aibhr);
                        }
                    }
                }
            }
            //AnalyzeBrowserExplorerBar WOW
            if (RegdFile_SeqWow != null)
            {
                RKey rkey = RegdFile_SeqWow.OpenKey(@"Registry\Machine\Software\Microsoft\Internet Explorer\Explorer Bars");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        foreach (RKey bhrkey in rkey.ChildNodes)
                        {
                            this._Count_BrowserExplorerBars++;
                            // Only the WOW file's machine key produces bars with both flags true.
                            AnalyzeBrowserExplorerBar aibhr = new AnalyzeBrowserExplorerBar(bhrkey.Name, true, true);
                            RValue brsv = bhrkey.FindValueName("BarSize");
                            if (brsv != null)
                                aibhr.barsize = brsv.GetAsString();
                            this._ExplorerBarList.Add(aibhr);
                        }
                    }
                }
                // The WOW file's user path has no SID token, unlike the native file's user paths.
                rkey = RegdFile_SeqWow.OpenKey(@"Registry\User\Software\Microsoft\Internet Explorer\Explorer Bars");
                // Markers on the user key are counted whether or not it has child keys.
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        foreach (RKey bhrkey in rkey.ChildNodes)
                        {
                            this._Count_BrowserExplorerBars++;
                            // A WOW user bar gets internalislm false and isx64 true.
                            AnalyzeBrowserExplorerBar aibhr = new AnalyzeBrowserExplorerBar(bhrkey.Name, false, true);
                            RValue brsv = bhrkey.FindValueName("BarSize");
                            if (brsv != null)
                                aibhr.barsize = brsv.GetAsString();
                            this._ExplorerBarList.Add(aibhr);
                        }
                    }
                }
            }
            // Unlike the context-menu analyzer, these issues do not depend on any bar being found:
            // a single deletion marker on an empty key is enough for issue 11.
            if (this.Count_KeyOverrides > 0)
                IssueTrack.AddIssue(10);
            if (this.Count_KeyDeletions > 0)
                IssueTrack.AddIssue(11);
        }
    }
}
