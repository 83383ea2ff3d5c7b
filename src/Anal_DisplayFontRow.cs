/*
 * Copies an analyzed font's path and load flags into bindable properties.
 */
using AppV_Manage;

namespace AppV_Manage
{
    public class Anal_DisplayFontRow  
    {
		public string path { get; set; }
        public bool delayload { get; set; }
        public bool notinstalled { get; set; }
        public bool installed { get; set; }

        public Anal_DisplayFontRow(Analyzer.AnalyzedFont afont)
        {
            path = afont.Path;
            delayload = afont.DelayLoad;
            notinstalled = afont.NotInstalled;
            // installed is always the inverse of notinstalled, and both are fixed when the row is
            // built.
            installed = afont.NotInstalled == false;
        }
    }
}
