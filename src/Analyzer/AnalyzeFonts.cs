/*
 * Classifies each font in the package manifest as installed or not and as delay-loaded or not,
 * keeping one AnalyzedFont per entry and three running counts. A font counts as installed only
 * when its path begins with the [{Fonts}] token, so CountInstalled plus CountNotInstalled always
 * equals the list length, while CountDelayLoad is counted independently.
 */
using System;
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class AnalyzedFont
    {
        public string Path = "";
        public bool DelayLoad = false;
        public bool NotInstalled = false;
        public AnalyzedFont() { }
    }
    public class AnalyzeFonts
    {
        #region member vars
        List<AnalyzedFont> _analyzedfontlist = new List<AnalyzedFont>();
        // counts
        int _CountInstalled = 0;
        int _CountNotInstalled = 0;
        int _CountDelayLoad = 0;
        #endregion member vars

        #region contructor

        public AnalyzeFonts(PkgItem p, Analyze_IssueTracking IssueTrack)
        {
            foreach (AppVManifest.Font f in p.PkgAppxManifest.manifest.extensions.FontList)
            {
                AnalyzedFont af = new AnalyzedFont();
                af.Path = f.path;        

                // The prefix test is case-sensitive, and f.path must not be null.
                if (!f.path.StartsWith("[{Fonts}]"))
                {
                    af.NotInstalled = true;
                    _CountNotInstalled++;
                }
                else
                {
                    _CountInstalled++;
                }

                // Delay load is independent of installation, so a font can be both not installed
                // and delay-loaded.
                if(f.delayload)
                {
                    af.DelayLoad = true;
                    _CountDelayLoad++;
                }

                _analyzedfontlist.Add(af);
            }
        }
        #endregion constructor

        public List<AnalyzedFont> analyzedfontlist
        {
            get { return _analyzedfontlist; }
        }
        public int CountInstalled
        {
            get { return _CountInstalled; }
        }
        public int CountNotInstalled
        {
            get { return _CountNotInstalled; }
        }
        public int CountDelayLoad
        {
            get { return _CountDelayLoad; }
        }
    }
}
