/*
 * Copies the app-path entries listed in a package's manifest extensions into its own list, which
 * stays empty when the manifest reports none.
 */
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeAppPaths
    {
        #region AppPath Objects
        public List<AppPath> AppPathList = new List<AppPath>();
        #endregion

        public AnalyzeAppPaths(PkgItem p)
        {
            //AppPaths
            if (p.PkgAppxManifest.manifest.extensions.HasAppPaths)
            {
                foreach (AppPath apth in p.PkgAppxManifest.manifest.extensions.ManifestAppPathList._AppPathList)
                {
                    this.AppPathList.Add(apth);                  
                }
            }
        }
    }
}
