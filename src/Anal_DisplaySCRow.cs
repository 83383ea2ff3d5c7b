/*
 * Reduces a software client entry to a type label and a multi-line details string. The constructor
 * checks the client kinds in a fixed order: Email, Browser, MediaPlayer, InstantMessaging, then
 * JavaVirtualMachine. It returns after the first kind whose marker (name, or innerxml for the last
 * three) is non-null, so a row reports at most one kind. When no marker is set the row reads Type:
 * Unknown.
 */
using AppV_Manage;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    public class Anal_DisplaySCRow
    {
		public string type { get; set; }
        public string details { get; set; }

        public Anal_DisplaySCRow(SoftwareClient sc)
        {
            // Every sub-object of sc is dereferenced without a null check, so all of them must be
            // present even when only one kind is filled in.
            if (sc.Email.name != null)
            {
                type = "Type: Email";
                details = "Name: " + sc.Email.name + "\n";
                if (sc.Email.description != null)  details += "Description: " + sc.Email.description + "\n";
                if (sc.Email.localizeddescription != null)  details += "Localized Description: " + sc.Email.localizeddescription + "\n";
                if (sc.Email.mapilibrary != null) details += "MAPI Library: " + sc.Email.mapilibrary + "\n";
                if (sc.Email.extendedmapilibrary != null)  details += "Extended MAPI Library: " + sc.Email.extendedmapilibrary + "\n";
                // MailToProtocol and ShellCommands are only reported as present, not expanded;
                // ShellCommands counts as present when its ApplicationId is set.
                if (sc.Email.MailToProtocol != null)  details += "MailToProtocol: Present\n";
                if (sc.Email.ShellCommands.ApplicationId != null)  details += "ShellCommands: Present\n";
                // Make Default is the last line and has no trailing newline. An email client with
                // only a name gives "Name: X\n" followed by the Make Default line.
                details += "Make Default: " +  sc.Email.MakeDefault.ToString();
                return;
            }
            if (sc.Browser.name != null)
            {
                type = "Type: Browser";
                details = "Name: " + sc.Browser.name + "\n";
                if (sc.Browser.description != null)  details += "Description: " + sc.Browser.description + "\n";
                if (sc.Browser.defaulticon != null)  details += "Default Icon: " + sc.Browser.defaulticon + "\n";
              
                if (sc.Browser.ShellCommands.ApplicationId != null)  details += "ShellCommands: Present\n";
                details += "Make Default: " + sc.Browser.MakeDefault.ToString();
				return;
			}
            // The remaining kinds are not parsed into fields; their raw inner XML is shown as the
            // details.
            if (sc.MediaPlayer.innerxml != null)
            {
                type = "Type: MediaPlayer";
                details = "Details: " + sc.MediaPlayer.innerxml;
                return;
			}
            if (sc.InstantMessaging.innerxml != null)
            {
                type = "Type: InstantMessaging";
                details = "Details: " + sc.InstantMessaging.innerxml;
                return;
			}
            if (sc.JavaVirtualMachine.innerxml != null)
            {
                type = "Type: JavaVirtualMachine";
                details = "Details: " + sc.JavaVirtualMachine.innerxml;
                return;
			}
            type = "Type: Unknown";
            details = "Details: ";

        }
    }
}
