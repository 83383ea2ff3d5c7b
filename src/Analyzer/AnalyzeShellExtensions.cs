/*
 * Copies the shell-extension rows into its own list and, when there is at least one, adds one of
 * two issues depending on whether the package manifest records sequencing on x64.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AppV_Manage.AppVManifest;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeShellExtensions
    {
        public List<Anal_DisplaySextRow> sexts = new List<Anal_DisplaySextRow>();

        public AnalyzeShellExtensions(PkgItem p, ObservableCollection<Anal_DisplaySextRow> inputsexts, 
            Analyze_IssueTracking IssueTrack)
        {
            foreach (Anal_DisplaySextRow b in inputsexts)
                sexts.Add(b);
            if (sexts.Count > 0)
            {
                // The manifest chain is read only when rows exist, so a package without rows never
                // touches it.
                if (p.PkgAppxManifest.manifest.prerequisites.SequencedOnX64)
                    IssueTrack.AddIssue(2);
                else
                    IssueTrack.AddIssue(3);
            }
        }
    }
}
