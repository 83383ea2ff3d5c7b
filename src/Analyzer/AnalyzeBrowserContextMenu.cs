/*
 * Counts Internet Explorer context-menu extensions, the subkeys of MenuExt keys, in a package's
 * native and WOW registry data, and counts how many of the scanned keys carry override-local or
 * deletion markers. The native file is checked at machine and current-user paths, each both plain
 * and under Wow6432Node; the WOW file is checked at machine and at a user path without the SID
 * token. Marker issues 17 and 18 are raised only when at least one menu entry was found.
 */
namespace AppV_Manage.Analyzer
{
    public class AnalyzeBrowserContextMenu
    {
        #region Browser Context Menu Objects
        /// <summary>
        /// Sum of subkey counts across all found MenuExt keys, with no deduplication between files
        /// or views.
        /// </summary>
        private int _Count_BrowserContextMenus = 0;
        public int Count_BrowserContextMenus
        {
            get
            { return _Count_BrowserContextMenus; }
        }
        /// <summary>
        /// Counts scanned keys that carry the override-local flag, one per key rather than one per
        /// menu entry.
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
        #endregion

        /// <summary>
        /// Either file may be null to skip its scans. Entries are only counted, and their contents
        /// are not inspected.
        /// </summary>
        public AnalyzeBrowserContextMenu(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            //BrowserContextMenu Native
            if (RegdFile_SeqNative != null)
            {
                RKey rkey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Microsoft\Internet Explorer\MenuExt");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                        this._Count_BrowserContextMenus += rkey.ChildNodes.Count;
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Wow6432Node\Microsoft\Internet Explorer\MenuExt");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                        this._Count_BrowserContextMenus += rkey.ChildNodes.Count;
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Microsoft\Internet Explorer\MenuExt");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                        this._Count_BrowserContextMenus += rkey.ChildNodes.Count;
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Wow6432Node\Microsoft\Internet Explorer\MenuExt");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                        this._Count_BrowserContextMenus += rkey.ChildNodes.Count;
                }
            }
            //BrowserContextMenu WOW
            if (RegdFile_SeqWow != null)
            {
                RKey rkey = RegdFile_SeqWow.OpenKey(@"Registry\Machine\Software\Microsoft\Internet Explorer\MenuExt");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                        this._Count_BrowserContextMenus += rkey.ChildNodes.Count;
                }
                rkey = RegdFile_SeqWow.OpenKey(@"Registry\User\Software\Microsoft\Internet Explorer\MenuExt");
                // Markers on this user key count only when it has child nodes, because the
                // condition requires ChildNodes.
                if ((rkey != null) && (rkey.ChildNodes != null) && (rkey != null))
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                        this._Count_BrowserContextMenus += rkey.ChildNodes.Count;
                }
            }
            // Example: a key with an override marker but no subkeys anywhere gives
            // Count_KeyOverrides 1 and Count_BrowserContextMenus 0, so issue 17 is not raised.
            if (this.Count_BrowserContextMenus > 0)
            {
                if (this.Count_KeyOverrides > 0)
                    IssueTrack.AddIssue(17);
                if (this.Count_KeyDeletions > 0)
                    IssueTrack.AddIssue(18);
            }
        }
    }
}
