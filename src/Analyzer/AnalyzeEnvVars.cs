/*
 * Reviews the package manifest's environment variable changes and records PATH edits that would
 * alter the search path, raising one issue if any were recorded. For each include entry named
 * PATH, a value that references %PATH% is stored with that reference removed. Any other value is
 * split on semicolons, and only the entries missing from this process's own Path variable are kept
 * and stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Holds one text line of the path report; Value can be reassigned after construction.
    /// </summary>
    public class anal_pathchange
    {
        public string Value { get; set; }
        public anal_pathchange(string value)
        {
            Value = value;
        }
    }
    public class AnalyzeEnvVars
    {
        #region member vars
        ObservableCollection<anal_pathchange> _anal_PathChange = new ObservableCollection<anal_pathchange>();

        #endregion member vars

        public AnalyzeEnvVars(PkgItem p, Analyze_IssueTracking IssueTrack)
        {
            // Entries come from the PkgItem's loaded manifest. Non-include entries, and names
            // other than PATH compared without case, are ignored.
            foreach (AppVManifest.EnvironmentVariableChange Ev in p.PkgAppxManifest.manifest.extensions.EnvironmentVarChanges)
            {
                if (Ev.isInclude)
                {
                    if (Ev.name.ToUpper().Equals("PATH"))
                    {
                        if (Ev.value.ToUpper().Contains("%PATH%"))
                        {
                            // ignore first % reference everything else from path added in...
                            anal_PathChange.Add(new anal_pathchange(Ev.value.Replace("%PATH%", "")));
                        }
                        else
                        {
                            // make sure in current PATH....else add that
                            string[] currentpaths = Environment.GetEnvironmentVariable("Path").Split(';');
                            // Example: with a value of C:\A;C:\B and a current Path holding c:\a,
                            // only C:\B is missing, so analpath ends as [C:\B] and C:\B is stored.
                            string[] neededPaths = Ev.value.Split(';');
                            List<string> analpath = new List<string>();
                            foreach (string NP in neededPaths)
                            {
                                bool found = false;
                                // The inner loop keeps scanning after a match; found only needs to
                                // be set once, and comparison ignores case.
                                foreach (string CP in currentpaths)
                                {
                                    if (NP.ToUpper().Equals(CP.ToUpper()))
                                    {
                                        found = true;
                                    }
                                }
                                if (!found)
                                {
                                    analpath.Add(NP);
                                }
                            }

                            // When every needed entry is already present, nothing is stored for
                            // this change, so such a value raises no issue on its own.
                            if (analpath.Count > 0)
                            {
                                // Rejoins the missing entries with semicolons, putting a separator
                                // only between items.
                                string str = "";
                                foreach (string sx in analpath)
                                {
                                    if (str.Length > 0)
                                    {
                                        str += ";";
                                    }
                                    str += sx;
                                }
                                anal_PathChange.Add(new anal_pathchange(str));
                            }
                        }
                    }
                }
            }

            // -------------------------
            if (anal_PathChange.Count > 0)
            {
                // One issue covers any number of recorded changes.
                IssueTrack.AddIssue(Analyze_IssueTracking.Issue.ADUIT_PATH_ENV_CHANGES);
            }
        }

        public ObservableCollection<anal_pathchange> anal_PathChange
        {
            get { return _anal_PathChange; }
        }
    }
}
