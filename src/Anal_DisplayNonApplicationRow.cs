using AppV_Manage.Analyzer;

namespace AppV_Manage
{
    /// <summary>
    /// Display row for one executable in the package that no application declares.
    /// </summary>
    public class Anal_DisplayNonApplicationRow
    {
        public string path { get; set; }
        public string bitness { get; set; }
        public string subsystem { get; set; }
        public string runlevel { get; set; }
        public string uiaccess { get; set; }
        /// <summary>
        /// Never null; set by the same rules as for applications.
        /// </summary>
        public string mywarnings { get; set; }

        public Anal_DisplayNonApplicationRow(AnalyzedNonApplication na)
        {
            path = "Path: " + na.pathname;
            bitness = "Bitness: " + na.bitwin.exebittype.ToString();
            subsystem = "Subsystem: " + na.bitwin.exewintype.ToString();
            runlevel = "RunLevel: " + na.AnalyzedExeManifest.ManifestHasElevation.ToString();
            uiaccess = "UIAccess: " + na.AnalyzedExeManifest.ManifestUIAccess.ToString();
            mywarnings = Anal_DisplayApplicationRow.GetWarnings(na.AnalyzedExeManifest);
        }
    }
}
