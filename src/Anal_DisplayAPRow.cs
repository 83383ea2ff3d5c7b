/*
 * Turns one AppPath entry into display strings, each prefixed with its own label so a view can
 * show it as it is. A null source value leaves only the bare label, as in "Paths: ".
 */
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    public class Anal_DisplayAPRow
    {
		public string Name { get; set; }
        public string Default { get; set; }
        public string Paths { get; set; }

        public string ApplicationID { get; set; }
        public string CanAcceptURL { get; set; }
        public string SaveURL { get; set; }

        public Anal_DisplayAPRow(AppPath ap)
        {
            // Name has no null check, but string concatenation treats null as empty, so a null
            // name still gives "Name: ".
            Name = "Name: " + ap.Name;
            if (ap.Default != null) Default = "Default: " + ap.Default; else Default = "Default: ";
            if (ap.Paths != null) Paths = "Paths: " + ap.Paths; else Paths = "Paths: ";
            if (ap.AppId != null) ApplicationID = "AppId: " + ap.AppId; else ApplicationID = "AppId: ";
            if (ap.CanAcceptURL != null) CanAcceptURL = "CanAcceptURL: " + ap.CanAcceptURL; else CanAcceptURL = "CanAcceptURL: ";
            if (ap.SaveURL != null) SaveURL = "SaveURL: " + ap.SaveURL; else SaveURL = "SaveURL: ";
        }
    }
}
