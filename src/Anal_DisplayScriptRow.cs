/*
 * Formats one script entry. The caller supplies the script kind as text, and each non-null field
 * of the details adds one line. A null ScriptDetails leaves details empty.
 */
using AppV_Manage;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    public class Anal_DisplayScriptRow
    {
		public string type { get; set; }		
        public string details { get; set; }

        public Anal_DisplayScriptRow(string stype, ScriptDetails scr)
        {
            type = "Type: " + stype;
            details = "";
            if (scr != null)
            {
                if (scr.runinvirtualenvironment != null) details += " RunInVirtualEnvironment: " + scr.runinvirtualenvironment.ToString() + "\n";              
                if (scr.applicationid != null) details += "ApplicationId: " + scr.applicationid + "\n";
                if (scr.path != null) details += "Path: " + scr.path + "\n";
                if (scr.arguments != null) details += "Arguments: " + scr.arguments + "\n";
                // A wait element adds "Wait: true" with optional Timeout and Rollback on the same
                // final line. For example, a timeout of 30 with no rollback gives "Wait: true
                // Timeout=30".
                if (scr.wait != null)
                {
                    details += "Wait: true";
                    if (scr.wait.timeout != null) details += " Timeout=" + scr.wait.timeout;
                    if (scr.wait.rollback != null) details += " Rollback=" + scr.wait.rollback;
                }

            }
        }
    }
}
