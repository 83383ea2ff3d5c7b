using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Collects the scheduled tasks registered in the package's TaskCache. App-V does not
    /// support them, so any found raises issue 44.
    /// </summary>
    public class AnalyzeScheduledTasks
    {
        public bool HasScheduledTasks
        {
            get { return _Paths.Count > 0; }
        }
        public List<string> Paths
        {
            get { return _Paths; }
        }

        private List<string> _Paths = new List<string>();

        public AnalyzeScheduledTasks(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            string keyname = "Registry\\MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Schedule\\TaskCache\\Tasks";

            Check4Tasks(RegdFile_SeqNative, keyname);
            Check4Tasks(RegdFile_SeqWow, keyname);

            if (_Paths.Count > 0)
            {
                IssueTrack.AddIssue(44);
            }
        }

        /// <summary>
        /// Each subkey of Tasks is one task, named by its GUID; its Path value gives the task
        /// path, such as "\Vendor\Updater". A task without a Path is listed by its key name, and a
        /// task seen in both registry files is listed once.
        /// </summary>
        private void Check4Tasks(RegDatFile RegdFile, string sKeyname)
        {
            try
            {
                if (RegdFile != null)
                {
                    RKey tasks = RegdFile.OpenKey(sKeyname);
                    if (tasks != null && tasks.ChildNodes != null)
                    {
                        foreach (RKey task in tasks.ChildNodes)
                        {
                            if (task.KeyHas_DeletionMarker)
                                continue;
                            string path = task.Name;
                            if (task.ChildValues != null)
                            {
                                RValue pv = task.FindValueName("Path");
                                if (pv != null && pv.DataLength > 0)
                                    path = pv.GetAsString();
                            }
                            if (!_Paths.Contains(path))
                                _Paths.Add(path);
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
