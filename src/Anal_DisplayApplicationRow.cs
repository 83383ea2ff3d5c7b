using AppV_Manage.Analyzer;

namespace AppV_Manage
{
    /// <summary>
    /// Display row for one application declared in the manifest. Every text is a label followed
    /// by its value, so a missing value shows as the bare label.
    /// </summary>
    public class Anal_DisplayApplicationRow
    {
        public string name { get; set; }
        public string target { get; set; }
        public string applicationid { get; set; }
        public string bitness { get; set; }
        public string subsystem { get; set; }
        public string runlevel { get; set; }
        public string uiaccess { get; set; }
        /// <summary>
        /// Never null; empty unless the executable's manifest asks for elevation or UI access.
        /// </summary>
        public string mywarnings { get; set; }

        public Anal_DisplayApplicationRow(AnalyzedApplication aa)
        {
            name = "Name: " + aa.app.visualelements.name;
            target = "Target: " + aa.app.target;
            applicationid = "ApplicationId: " + aa.app.id;
            bitness = "Bitness: " + aa.bitwin.exebittype.ToString();
            subsystem = "Subsystem: " + aa.bitwin.exewintype.ToString();
            runlevel = "RunLevel: " + aa.AnalyzedExeManifest.ManifestHasElevation.ToString();
            uiaccess = "UIAccess: " + aa.AnalyzedExeManifest.ManifestUIAccess.ToString();
            mywarnings = GetWarnings(aa.AnalyzedExeManifest);
        }

        /// <summary>
        /// RequireAdministrator and uiAccess=true both need elevation, which the virtual
        /// environment may not give.
        /// </summary>
        internal static string GetWarnings(AnalyzedExeManifest m)
        {
            string warnings = "";
            if (m.ManifestHasElevation == ManifestRunLevels.RequireAdministrator)
                warnings += "Manifest requires Administrator elevation. ";
            if (m.ManifestUIAccess == ManifestUIAcccesses.True)
                warnings += "Manifest requests UIAccess. ";
            return warnings;
        }
    }
}
