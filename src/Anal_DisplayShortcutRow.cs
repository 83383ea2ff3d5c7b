/*
 * Turns one manifest shortcut into label-and-value display texts and checks it for problems. Each
 * failed check sets its own flag and appends one sentence to shortcutisbad, and the summary flag
 * combines the four.
 */
namespace AppV_Manage
{
    /// <summary>
    /// Display row for one shortcut, flagged bad by the same rules as AnalyzeShortcuts: a file
    /// name ending in a space before ".lnk", a target containing '%', or a target that is a .cmd, .bat or .reg
    /// file.
    /// </summary>
    public class Anal_DisplayShortcutRow
    {
        public string file { get; set; }
        public string target { get; set; }
        public string arguments { get; set; }
        public string workingdirectory { get; set; }
        public string icon { get; set; }
        public string description { get; set; }
        public string applicationid { get; set; }
        public string appusermodelid { get; set; }
        /// <summary>
        /// The reasons the shortcut is bad, or empty.
        /// </summary>
        public string shortcutisbad { get; set; }

        /// <summary>
        /// Set last, in the constructor, from the four flags below, so it is true exactly when
        /// shortcutisbad is non-empty.
        /// </summary>
        public bool shortcutisbadbool { get; set; }
        public bool shortcutisbad_Space_bool { get; set; }
        public bool shortcutisbad_Pct_bool { get; set; }
        public bool shortcutisbad_CmdBat_bool { get; set; }
        public bool shortcutisbad_Reg_bool { get; set; }

        public Anal_DisplayShortcutRow(AppVManifest.Shortcut sc)
        {
            file = "File: " + sc.file;
            target = "Target: " + sc.target;
            arguments = "Arguments: " + sc.arguments;
            workingdirectory = "WorkingDirectory: " + sc.workingdirectory;
            icon = "Icon: " + sc.icon;
            description = "Description: " + sc.description;
            applicationid = "ApplicationId: " + sc.applicationid;
            appusermodelid = "AppUserModelId: " + sc.appusermodelid;
            shortcutisbad = "";

            // The match is case-insensitive and needs the space right before the extension, so
            // "App .LNK" is flagged but "App.lnk" is not; a null file skips this check.
            if (sc.file != null && sc.file.EndsWith(" .lnk", System.StringComparison.OrdinalIgnoreCase))
            {
                shortcutisbad_Space_bool = true;
                shortcutisbad += "Name ends with a space. ";
            }
            // A null target skips all three target checks, leaving their flags false.
            if (sc.target != null)
            {
                if (sc.target.Contains("%"))
                {
                    shortcutisbad_Pct_bool = true;
                    shortcutisbad += "Target contains '%'. ";
                }
                // Only the ending is tested, after upper-casing, so "Setup.Cmd" matches while
                // "run.bat.exe" does not.
                if (sc.target.ToUpper().EndsWith(".BAT") || sc.target.ToUpper().EndsWith(".CMD"))
                {
                    shortcutisbad_CmdBat_bool = true;
                    shortcutisbad += "Target is a .cmd or .bat file. ";
                }
                if (sc.target.ToUpper().EndsWith(".REG"))
                {
                    shortcutisbad_Reg_bool = true;
                    shortcutisbad += "Target is a .reg file. ";
                }
            }
            // For example, target "%ProgramFiles%\a.bat" sets the Pct and CmdBat flags, which
            // makes this true.
            shortcutisbadbool = shortcutisbad_Space_bool || shortcutisbad_Pct_bool || shortcutisbad_CmdBat_bool || shortcutisbad_Reg_bool;
        }
    }
}
