/*
 * Counts browser helper objects registered in a package's registry data and raises issues from the
 * counts. The native registry file is checked under four Browser Helper Objects keys (machine and
 * current user, each both plain and under Wow6432Node), and the WOW file under two (machine, and a
 * user path without the SID token). For each key found, it counts override-local and deletion
 * markers, adds the key's subkeys to the total, tallies each subkey as machine or user, and counts
 * those whose NoExplorer value reads false. After all scans, nonzero machine, user and Explorer
 * counts add issues 14, 15 and 16.
 */
namespace AppV_Manage.Analyzer
{
    public class AnalyzeBHO
    {
        #region BHO Objects
        /// <summary>
        /// Sum of subkey counts across all scanned keys, with no deduplication, so a BHO present in
        /// both files or both views counts more than once.
        /// </summary>
        private int _Count_BHOs = 0;
        public int Count_BHOs
        {
            get
            { return _Count_BHOs; }
        }
        /// <summary>
        /// Counts scanned keys that carry the override-local flag, one per key rather than one per
        /// BHO.
        /// </summary>
        private int _Count_KeyOverrides = 0;
        public int Count_KeyOverrides
        {
            get
            { return _Count_KeyOverrides; }
        }
        /// <summary>
        /// Counts scanned keys that carry a deletion marker, one per key.
        /// </summary>
        private int _Count_KeyDeletions = 0;
        public int Count_KeyDeletions
        {
            get
            { return _Count_KeyDeletions; }
        }
        /// <summary>
        /// Subkeys found under Registry\Machine keys. This plus Count_InternalIsCU always equals
        /// Count_BHOs, because each subkey added to the total is also tallied in exactly one of the
        /// two.
        /// </summary>
        private int _Count_InternalIsLM = 0;
        public int Count_InternalIsLM
        {
            get
            { return _Count_InternalIsLM; }
        }
        private int _Count_InternalIsCU = 0;
        public int Count_InternalIsCU
        {
            get
            { return _Count_InternalIsCU; }
        }
        /// <summary>
        /// Subkeys whose NoExplorer value exists and reads false; a subkey with no NoExplorer value
        /// is not counted.
        /// </summary>
        private int _Count_ExplorerInteg = 0;
        public int Count_ExplorerInteg
        {
            get
            { return _Count_ExplorerInteg; }
        }
        #endregion

        /// <summary>
        /// Either registry file may be null, and its scans are then skipped. IssueTrack is
        /// dereferenced only when a count ends above zero.
        /// </summary>
        public AnalyzeBHO(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            //BHO Native
            if (RegdFile_SeqNative != null)
            {
                RKey rkey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        this._Count_BHOs += rkey.ChildNodes.Count;
                        foreach (RKey gk in rkey.ChildNodes)
                        {
                            this._Count_InternalIsLM++;
                            // Subkeys without values still count toward the totals above; they are
                            // just not checked for NoExplorer.
                            if (gk.ChildValues != null)
                            {
                                RValue rv = gk.FindValueName("NoExplorer");
                                if (rv != null)
                                {
                                    if (rv.GetAsBool() == false)
                                        this._Count_ExplorerInteg++;
                                }
                            }
                        }
                    }
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\Machine\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        this._Count_BHOs += rkey.ChildNodes.Count;
                        foreach (RKey gk in rkey.ChildNodes)
                        {
                            this._Count_InternalIsLM++;
                            if (gk.ChildValues != null)
                            {
                                RValue rv = gk.FindValueName("NoExplorer");
                                if (rv != null)
                                {
                                    if (rv.GetAsBool() == false)
                                        this._Count_ExplorerInteg++;
                                }
                            }
                        }
                    }
                }
                // In the native file, user keys are addressed through the [{AppVCurrentUserSID}]
                // token.
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        this._Count_BHOs += rkey.ChildNodes.Count;
                        foreach (RKey gk in rkey.ChildNodes)
                        {
                            this._Count_InternalIsCU++;
                            if (gk.ChildValues != null)
                            {
                                RValue rv = gk.FindValueName("NoExplorer");
                                if (rv != null)
                                {
                                    if (rv.GetAsBool() == false)
                                        this._Count_ExplorerInteg++;
                                }
                            }
                        }
                    }
                }
                rkey = RegdFile_SeqNative.OpenKey(@"Registry\User\[{AppVCurrentUserSID}]\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        this._Count_BHOs += rkey.ChildNodes.Count;
                        foreach (RKey gk in rkey.ChildNodes)
                        {
                            this._Count_InternalIsCU++;
                            if (gk.ChildValues != null)
                            {
                                RValue rv = gk.FindValueName("NoExplorer");
                                if (rv != null)
                                {
                                    if (rv.GetAsBool() == false)
                                        this._Count_ExplorerInteg++;
                                }
                            }
                        }
                    }
                }
            }
            //BHO WOW
            if (RegdFile_SeqWow != null)
            {
                RKey rkey = RegdFile_SeqWow.OpenKey(@"Registry\Machine\Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects");
                if (rkey != null)
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        this._Count_BHOs += rkey.ChildNodes.Count;
                        foreach (RKey gk in rkey.ChildNodes)
                        {
                            this._Count_InternalIsLM++;
                            if (gk.ChildValues != null)
                            {
                                RValue rv = gk.FindValueName("NoExplorer");
                                if (rv != null)
                                {
                                    if (rv.GetAsBool() == false)
                                        this._Count_ExplorerInteg++;
                                }
                            }
                        }
                    }
                }
                // The WOW file's user path has no SID token, unlike the native file's user paths.
                rkey = RegdFile_SeqWow.OpenKey(@"Registry\User\Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects");
                // Here the markers count only when the key also has child nodes, because the
                // condition requires ChildNodes; an empty marked key adds nothing.
                if ((rkey != null) && (rkey.ChildNodes != null) && (rkey != null))
                {
                    if (rkey.KeyHas_OverrideLocal)
                        this._Count_KeyOverrides++;
                    if (rkey.KeyHas_DeletionMarker)
                        this._Count_KeyDeletions++;
                    if (rkey.ChildNodes != null)
                    {
                        this._Count_BHOs += rkey.ChildNodes.Count;
                        foreach (RKey gk in rkey.ChildNodes)
                        {
                            this._Count_InternalIsCU++;
                            if (gk.ChildValues != null)
                            {
                                RValue rv = gk.FindValueName("NoExplorer");
                                if (rv != null)
                                {
                                    if (rv.GetAsBool() == false)
                                        this._Count_ExplorerInteg++;
                                }
                            }
                        }
                    }
                }
            }
            // Each issue number is added at most once by this constructor, however large the
            // count.
            if (this.Count_InternalIsLM > 0)
                IssueTrack.AddIssue(14);
            if (this.Count_InternalIsCU > 0)
                IssueTrack.AddIssue(15);
            if (this.Count_ExplorerInteg > 0)
                IssueTrack.AddIssue(16);
        }
    }
}
