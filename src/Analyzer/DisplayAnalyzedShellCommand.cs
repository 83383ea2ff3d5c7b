/*
 * Turns one verb key under a Shell key into display data: the verb name, its command line and,
 * when a ddeexec subkey exists, a one-line summary of the DDE command, application and topic.
 * DisplayAnalyzedProgID builds one per Shell child key, and its ShellCommandsList prints them.
 */
namespace AppV_Manage.Analyzer
{
    public class DisplayAnalyzedShellCommand
    {
        public string verb { get; set; }
        public string command { get; set; }
        public string ddeexec { get; set; }

        /* example of ddeexec command
                [shell\open\ddeexec\ddeexec]
                @="range(%1)  [setactivecell(%1)]
                %Range.RangeJump(\"%2\")
                %App.WindowState = \"Max\"
                %App.ActiveWindow.WindowState = \"Max\"

                [shell\open\ddeexec]
                @="[open(\"%1\")]"

                [shell\open\ddeexec\application]
                @="Excel"

                [shell\open\ddeexec\topic]
                @="system"
        */
        public DisplayAnalyzedShellCommand(RKey ShellKey)
        {
            this.verb = ShellKey.Name;
            // The Command and ddeexec subkeys are looked up only when the verb key has child keys.
            if (ShellKey.ChildNodes != null)
            {
                RKey rk_command = ShellKey.FindSubkey("Command");
                if (rk_command != null)
                {
                    if (rk_command.ChildValues != null)
                    {
                        RValue thiscommand = rk_command.FindValueName("");
                        if (thiscommand != null)
                        {
                            this.command = thiscommand.GetAsString();
                        }
                    }
                }
                RKey rk_ddeexec = ShellKey.FindSubkey("ddeexec");
                if (rk_ddeexec != null)
                {
                    // Each part defaults to "" and stays so when its value or subkey is missing,
                    // so the summary always keeps all three labels.
                    string thisddexec = "";
                    string thisapplication = "";
                    string thistopic = "";
                    if (rk_ddeexec.ChildValues != null)
                    {
                        RValue ddexec = rk_ddeexec.FindValueName("");
                        if (ddexec != null)
                        {
                            thisddexec = ddexec.GetAsString();
                        }
                    }
                    if (rk_ddeexec.ChildNodes != null)
                    {
                        RKey rk_application = rk_ddeexec.FindSubkey("application");
                        if (rk_application != null && rk_application.ChildValues != null)
                        {
                            RValue ddexec = rk_application.FindValueName("");
                            if (ddexec != null)
                            {
                                thisapplication = ddexec.GetAsString();
                            }
                        }
                        RKey rk_topic = rk_ddeexec.FindSubkey("topic");
                        if (rk_topic != null && rk_topic.ChildValues != null)
                        {
                            RValue ddexec = rk_topic.FindValueName("");
                            if (ddexec != null)
                            {
                                thistopic = ddexec.GetAsString();
                            }
                        }
                    }
                    // For the key set in the example above this reads DdeExec [open("%1")]
                    // application=Excel topic=system.
                    this.ddeexec = "DdeExec " + thisddexec + " application=" + thisapplication + " topic=" + thistopic;
                }
            }
            // Falls back to the verb key's own empty-named value when no Command subkey supplied
            // one; command stays null if neither exists.
            if(this.command == null && ShellKey.ChildValues != null)
            {
                RValue thiscommand = ShellKey.FindValueName("");
                if(thiscommand != null)
                {
                    this.command = thiscommand.GetAsString();
                }
            }

        }

    }
}
