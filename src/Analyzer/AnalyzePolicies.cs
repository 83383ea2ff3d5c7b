using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// One registry policy key of the package that the fix script may remove.
    /// </summary>
    public class anal_policy
    {
        /// <summary>
        /// The key as "MACHINE\path" or "USER\path", without the user SID; the fix script cuts the
        /// hive prefix off to name the item.
        /// </summary>
        public string RegItem { get; set; }

        public anal_policy(string regitem)
        {
            RegItem = regitem;
        }
    }

    /// <summary>
    /// Collects the registry policy keys captured in the package, for machine and user in both
    /// registry files. Any key holding a policy value raises issue 58.
    /// </summary>
    public class AnalyzePolicies
    {
        /// <summary>
        /// Each key under a policy root that holds at least one value.
        /// </summary>
        public List<anal_policy> anal_RemovePolicies
        {
            get { return _anal_RemovePolicies; }
        }
        private List<anal_policy> _anal_RemovePolicies = new List<anal_policy>();

        public AnalyzePolicies(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            string[] roots = new string[] {
                "MACHINE\\Software\\Policies",
                "MACHINE\\Software\\Wow6432Node\\Policies",
                "MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies",
                "USER\\[{AppVCurrentUserSID}]\\Software\\Policies",
                "USER\\[{AppVCurrentUserSID}]\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies" };

            foreach (string root in roots)
            {
                Check4Policies(RegdFile_SeqNative, root);
                Check4Policies(RegdFile_SeqWow, root);
            }

            if (_anal_RemovePolicies.Count > 0)
            {
                IssueTrack.AddIssue(58);
            }
        }

        private void Check4Policies(RegDatFile RegdFile, string root)
        {
            try
            {
                if (RegdFile != null)
                {
                    RKey rkey = RegdFile.OpenKey("Registry\\" + root);
                    if (rkey != null)
                    {
                        AddPolicyKeys(rkey, root.Replace("\\[{AppVCurrentUserSID}]", ""));
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks the key and its subkeys depth first, parent before children. Deleted keys and
        /// values set no policy and are skipped; a key already listed from the other registry file
        /// is not listed again.
        /// </summary>
        private void AddPolicyKeys(RKey rkey, string regitem)
        {
            if (rkey.KeyHas_DeletionMarker)
                return;
            bool hasvalues = false;
            if (rkey.ChildValues != null)
            {
                foreach (RValue rv in rkey.ChildValues)
                {
                    // An unnamed value flagged 0x10000 or 0x40000 is the key's deletion or
                    // override marker, not a policy value.
                    if (!rv.ValueHas_Deletion && (rv.Name.Length > 0 || (rv.ValueType & 0x00050000) == 0))
                        hasvalues = true;
                }
            }
            if (hasvalues)
            {
                bool found = false;
                foreach (anal_policy ap in _anal_RemovePolicies)
                {
                    if (ap.RegItem.Equals(regitem))
                        found = true;
                }
                if (!found)
                    _anal_RemovePolicies.Add(new anal_policy(regitem));
            }
            if (rkey.ChildNodes != null)
            {
                foreach (RKey child in rkey.ChildNodes)
                {
                    AddPolicyKeys(child, regitem + "\\" + child.Name);
                }
            }
        }
    }
}
