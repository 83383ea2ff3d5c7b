/*
 * Builds the display form of one ProgID from its registry key: the key name, the empty-named value
 * as description, the empty-named values of the DefaultIcon, CLSID and CurVer subkeys, and the
 * Shell, ShellEx and ShellNew subkeys turned into DisplayAnalyzedShellCommand,
 * DisplayAnalyzedShellEx and DisplayAnalyzedShellNew objects. Read-only properties join these into
 * newline-separated text, and HasBadlyFormedPID flags a name containing a slash.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace AppV_Manage.Analyzer
{
    public class DisplayAnalyzedProgID
    {
        public string progidname { get; set; }
        public string description { get; set; }
        public string friendlytypename { get; set; }
        public string editflags { get; set; }
        public string defaulticon { get; set; }
        public string clsid { get; set; }
        public string curver { get; set; }
        public DisplayAnalyzedShellNew analyzedshellnew;

        public SolidColorBrush brush_badProgID = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        public SolidColorBrush brush_goodProgId = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

        public List<DisplayAnalyzedShellCommand> analyzedshellcommands = new List<DisplayAnalyzedShellCommand>();
        public List<DisplayAnalyzedShellEx> analyzedshellextensions = new List<DisplayAnalyzedShellEx>();
        /// <summary>
        /// Each command gives a "verb = command" line followed by its DdeExec line when present,
        /// and the final newline is trimmed; e.g. open with a ddeexec key gives two lines, the
        /// second starting DdeExec.
        /// </summary>
        public string ShellCommandsList
        {
            get
            {
                string r = "";
                foreach(DisplayAnalyzedShellCommand p in analyzedshellcommands)
                {
                    r += p.verb + " = " + p.command + "\n";
                    if(p.ddeexec != null)
                    {
                        r += p.ddeexec + "\n";
                    }
                }
                return r.TrimEnd('\n');
            }
        }
        public string ShellExList
        {
            get
            {
                string r = "";
                foreach (DisplayAnalyzedShellEx p in analyzedshellextensions)
                {
                    if(r.Length > 0) { r += "\n"; }
                    r += p.shex_type + ": " + p.shex_name + " ==> COM Guid " + p.shex_clsId;
                }
                return r;
            }
        }
        public string ShellNew
        {
            get
            {
                if(analyzedshellnew != null)
                {
                    return analyzedshellnew.DisplayShellNew;
                }
                return "";
            }
        }
        /// <summary>
        /// True only when progidname is non-null and contains '/'; a null name counts as well
        /// formed.
        /// </summary>
        public bool HasBadlyFormedPID
        {
            get
            {
                if (progidname != null && CheckForBadlyFormedPid(progidname))
                {
                    return true;
                }

                return false;
            }
        }

        public DisplayAnalyzedProgID(RKey key)
        {
            progidname = key.Name;
            // The description is read only when the key has at least one value; otherwise it stays
            // null.
            if (key.ChildValues != null && key.ChildValues.Count > 0)
            {
                RValue thisdescription = key.FindValueName("");
                if (thisdescription != null)
                {
                    description = thisdescription.GetAsString();
                }
            }
            // Every subkey below is looked up only when the key has child keys, so a key with
            // values alone yields just name and description.
            if (key.ChildNodes != null)
            {
                RKey rk_defaulticon = key.FindSubkey("DefaultIcon");
                if (rk_defaulticon != null)
                {
                    if (rk_defaulticon.ChildValues != null)
                    {
                        RValue thisdefaulticon = rk_defaulticon.FindValueName("");
                        if (thisdefaulticon != null)
                        {
                            defaulticon = thisdefaulticon.GetAsString();
                        }
                    }
                }
                RKey rk_shell = key.FindSubkey("Shell");
                if (rk_shell != null)
                {
                    if(rk_shell.ChildNodes != null)
                    {
                        foreach(RKey rk in rk_shell.ChildNodes)
                        {
                            DisplayAnalyzedShellCommand command = new DisplayAnalyzedShellCommand(rk);
                            analyzedshellcommands.Add(command);
                        }
                    }
                }// no need to check for else. Will just not show anything in the UI
                RKey ShellEx = key.FindSubkey("ShellEx");
                if(ShellEx != null)
                {
                    if(ShellEx.ChildNodes != null)
                    {
                        // ShellEx is two levels deep: each child names a handler type, and each of
                        // its children becomes one DisplayAnalyzedShellEx tagged with that type,
                        // e.g. ShellEx\ContextMenuHandlers\Foo gives type ContextMenuHandlers,
                        // name Foo.
                        foreach(RKey rk_ShellFTA in ShellEx.ChildNodes)
                        {
                            string ShellType = rk_ShellFTA.Name;
                            if (rk_ShellFTA.ChildNodes != null)
                            {
                                foreach (RKey rk in rk_ShellFTA.ChildNodes)
                                {
                                    DisplayAnalyzedShellEx ShellEx_Command = new DisplayAnalyzedShellEx(ShellType, rk);
                                    analyzedshellextensions.Add(ShellEx_Command);
                                }
                            }
                        }
                    }
                }
                RKey rk_ShellNew = key.FindSubkey("ShellNew");
                if (rk_ShellNew != null)
                {
                    // ShellNew is kept only with more than one value, so a ShellNew key holding
                    // just NullFile shows nothing.
                    if (rk_ShellNew.ChildValues != null && rk_ShellNew.ChildValues.Count > 1)
                    {
                        analyzedshellnew = new DisplayAnalyzedShellNew(rk_ShellNew);
                    }
                }
                // CLSID and CurVer, like DefaultIcon, take the empty-named value of their subkey
                // and stay null when it is absent.
                RKey rk_clsid = key.FindSubkey("CLSID");
                if (rk_clsid != null)
                {
                    if (rk_clsid.ChildValues != null)
                    {
                        RValue thisclsid = rk_clsid.FindValueName("");
                        if (thisclsid != null)
                        {
                            clsid = thisclsid.GetAsString();
                        }
                    }
                }
                RKey rk_curver = key.FindSubkey("CurVer");
                if (rk_curver != null)
                {
                    if (rk_curver.ChildValues != null)
                    {
                        RValue thiscurver = rk_curver.FindValueName("");
                        if (thiscurver != null)
                        {
                            curver = thiscurver.GetAsString();
                        }
                    }
                }
            }
        }

        private bool CheckForBadlyFormedPid(string ProgId)
        {
            if (ProgId != null)
            {
                if (ProgId.Contains('/'))//Any illegal Progid characters should be checked for here: Currently just checks for /
                {
                    return true;
                }
            }

            return false;
        }
    
    
    }
}
