using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Collects the values under the "Run" keys of the package, for machine and user, native and
    /// Wow6432Node, in both registry files. App-V does not start them, so any found raises issue
    /// 52.
    /// </summary>
    public class AnalyzeRunKeys
    {
        public int Count_RunKeys
        {
            get { return _Values.Count; }
        }

        /// <summary>
        /// One entry per value, as "MACHINE\...\Run\name" or "USER\...\Run\name".
        /// </summary>
        private List<string> _Values = new List<string>();

        public AnalyzeRunKeys(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            Check4RunValues(RegdFile_SeqNative, "Run", _Values);
            Check4RunValues(RegdFile_SeqWow, "Run", _Values);

            if (_Values.Count > 0)
            {
                IssueTrack.AddIssue(52);
            }
        }

        /// <summary>
        /// Adds every named value of the given CurrentVersion subkey ("Run" or "RunOnce") under
        /// the four machine/user, native/Wow6432Node roots. Deleted keys and values are skipped,
        /// as they start nothing. Any exception ends the scan of this file silently.
        /// </summary>
        internal static void Check4RunValues(RegDatFile RegdFile, string subkey, List<string> found)
        {
            string[] roots = new string[] {
                "MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\",
                "MACHINE\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\",
                "USER\\[{AppVCurrentUserSID}]\\Software\\Microsoft\\Windows\\CurrentVersion\\",
                "USER\\[{AppVCurrentUserSID}]\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\" };
            try
            {
                if (RegdFile != null)
                {
                    foreach (string root in roots)
                    {
                        RKey runkey = RegdFile.OpenKey("Registry\\" + root + subkey);
                        if (runkey != null && !runkey.KeyHas_DeletionMarker && runkey.ChildValues != null)
                        {
                            foreach (RValue rv in runkey.ChildValues)
                            {
                                if (rv.Name != null && rv.Name.Length > 0 && !rv.ValueHas_Deletion)
                                {
                                    string item = root.Replace("[{AppVCurrentUserSID}]\\", "") + subkey + "\\" + rv.Name;
                                    if (!found.Contains(item))
                                        found.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
