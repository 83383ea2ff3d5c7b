namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// Its only effect is the issues it may add when constructed: 30 for any script, then 31 when
    /// all of them are machine scripts or 32 when all of them are user scripts.
    /// </summary>
    public class AnalyzeScripts
    {
        public AnalyzeScripts(PkgItem p, Analyze_IssueTracking IssueTrack)
        {
            // The slots counted are the same ten that the Scripts display counts.
            int machinecount = 0;
            int usercount = 0;
            AppVManifest.MachineScriptsElement ms = p.PkgAppxManifest.manifest.MachineScripts;
            if (ms != null)
            {
                if (ms.add != null) machinecount++;
                if (ms.remove != null) machinecount++;
                if (ms.publish != null) machinecount++;
                if (ms.unpublish != null) machinecount++;
            }
            AppVManifest.UserScriptsElement us = p.PkgAppxManifest.manifest.UserScripts;
            if (us != null)
            {
                if (us.publish != null) usercount++;
                if (us.unpublish != null) usercount++;
                if (us.startvirtualenvironment != null) usercount++;
                if (us.terminatevirtualenvironment != null) usercount++;
                if (us.startprocess != null) usercount++;
                if (us.exitprocess != null) usercount++;
            }

            if (machinecount + usercount > 0)
            {
                IssueTrack.AddIssue(30);
                if (usercount == 0)
                    IssueTrack.AddIssue(31);
                else if (machinecount == 0)
                    IssueTrack.AddIssue(32);
            }
        }
    }
}
