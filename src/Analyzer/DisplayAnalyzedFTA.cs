/*
 * Holds the display form of one analyzed file type association, copied field by field from an
 * AnalyzedFTA, with read-only properties that join its lists into newline-separated text for
 * display. The constructor's isSpecialFta flag decides which of the two kind flags is set.
 */
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class DisplayAnalyzedFTA
    {
        public string extensionname { get; set; }
        public string friendlytypename { get; set; }
        public string contenttype { get; set; }
        public string perceivedtype { get; set; }
        public bool isDefaultoForFTA { get; set; }
        public string description  { get; set; }
        public List<string> ProgIDs = new List<string>();
        /// <summary>
        /// Joins ProgIDs with "\n" between entries and none at the ends; an empty list gives "".
        /// </summary>
        public string ProgIDList
        {
            get
            {
                string r = "";
                foreach (string str in ProgIDs)
                {
                    if(r.Length > 0) { r += "\n"; }
                    r += str;
                }
                return r;
            }
        }
        public bool isOptionalViaAppCapabilities = false;
        public List<string> analyzedopenwithlist = new List<string>();
        public List<DisplayAnalyzedShellCommand> analyzedshellcommands = new List<DisplayAnalyzedShellCommand>();
        public List<DisplayAnalyzedShellEx> analyzedshellextensions = new List<DisplayAnalyzedShellEx>();
        public string OptionalAppCapabilityProgId = "";

        public List<string> ShelCommands = new List<string>();

        /// <summary>
        /// One line per shell command as verb = command; unlike
        /// DisplayAnalyzedProgID.ShellCommandsList, ddeexec text is not included.
        /// </summary>
        public string ShellCommandsList
        {
            get
            {
                string r = "";
                foreach (DisplayAnalyzedShellCommand p in analyzedshellcommands)
                {
                    if (r.Length > 0) { r += "\n"; }
                    r += p.verb + " = " + p.command;
                }
                return r;
            }
        }
        /// <summary>
        /// One line per shell extension as type, name and class id, e.g. ContextMenuHandlers: Foo
        /// ==&gt; COM Guid {...}.
        /// </summary>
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
        public DisplayAnalyzedShellNew analyzedshellnew { get; set; }
        /// <summary>
        /// Empty when no ShellNew data was attached, otherwise the multi-line text built by
        /// DisplayAnalyzedShellNew.
        /// </summary>
        public string ShellNew  {
            get
            {
                if(analyzedshellnew != null)
                {
                    return analyzedshellnew.DisplayShellNew;
                }
                return "";
            }
        }
        public string persistenthandler { get; set; }
        /// <summary>
        /// Appends "\n" after every entry and then trims newlines from both ends, so ["", "a.exe"]
        /// yields "a.exe" without a leading blank line.
        /// </summary>
        public string OpenWithList
        {
            get
            {
                string Display = "";
                foreach (string p in analyzedopenwithlist)
                {
                    Display += p + "\n";
                }
                return Display.Trim('\n');
            }
        }
        public string defaultvalue { get; set; }

        public bool IsNormalFTA { get; set; }
        public bool IsSpecialFTA { get; set; }

        public bool HasBadlyFormedPID { get; set; }

        public DisplayAnalyzedFTA(AnalyzedFTA fta, bool isSpecialFta)
        {
            extensionname = fta.extensionname;
            friendlytypename = fta.friendlytypename;
            contenttype = fta.contenttype;
            perceivedtype = fta.perceivedtype;
            isDefaultoForFTA = fta.isDefaultoForFTA;
            description = fta.description;
            this.ProgIDs = fta.ProgIDs;
            this.isOptionalViaAppCapabilities = fta.isOptionalViaAppCapabilities;
            this.OptionalAppCapabilityProgId = fta.OptionalAppCapabilityProgId;
            this.analyzedshellcommands = fta.analyzedshellcommands;
            this.analyzedshellextensions = fta.analyzedshellextensions;
            this.analyzedshellnew = fta.analyzedshellnew;
            this.analyzedopenwithlist = fta.analyzedopenwithlist;
            this.persistenthandler = fta.persistenthandler;
            this.defaultvalue= fta.defaultvalue;
            this.HasBadlyFormedPID = fta.HasBadlyFormedPID;
            // IsNormalFTA and IsSpecialFTA always end up opposite, so exactly one is true.
            if (isSpecialFta)
            {
                IsNormalFTA = false;
                IsSpecialFTA = true;
            }else
            {
                IsNormalFTA = true;
                IsSpecialFTA = false;
            }
        }
    }
}
