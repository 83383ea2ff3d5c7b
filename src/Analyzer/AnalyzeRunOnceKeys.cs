using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Collects the values under the "RunOnce" keys of the package, in the same places as
    /// AnalyzeRunKeys. Any found raises issue 57.
    /// </summary>
    public class AnalyzeRunOnceKeys
    {
        public int Count_RunOnceKeys
        {
            get { return _Values.Count; }
        }

        /// <summary>
        /// One entry per value, as "MACHINE\...\RunOnce\name" or "USER\...\RunOnce\name".
        /// </summary>
        private List<string> _Values = new List<string>();

        public AnalyzeRunOnceKeys(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            AnalyzeRunKeys.Check4RunValues(RegdFile_SeqNative, "RunOnce", _Values);
            AnalyzeRunKeys.Check4RunValues(RegdFile_SeqWow, "RunOnce", _Values);

            if (_Values.Count > 0)
            {
                IssueTrack.AddIssue(57);
            }
        }
    }
}
