/*
 * Exposes the manifest's side-by-side assembly list and adds one issue when that list is
 * non-empty; a null list adds none.
 */
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeSxSs
    {
        public List<AppVManifest.Extension_SxSAssembly> sxsList;

        public AnalyzeSxSs(PkgItem p, Analyze_IssueTracking IssueTrack)
        {
            sxsList = p.PkgAppxManifest.manifest.extensions.SxSAssemblies;
            if (sxsList != null && sxsList.Count > 0)
                IssueTrack.AddIssue(22);
        }
    }
}
