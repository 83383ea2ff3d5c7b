/*
 * Keeps a catalogue of analyzer findings, each with a numeric id, a severity and a message, and
 * collects the ids raised during an analysis into three lists by severity. Callers pass an id to
 * AddIssue, often through the named constants; the tracker finds the definition, picks the list
 * that matches its severity and appends the id once, in first-raised order. The lists are read
 * through the properties, and GetIssueText turns each id back into its message. Both lookups are
 * linear scans of the definition list, which the shown code only reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using Microsoft.Win32;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Management.Automation.Runspaces;


namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// One catalogue entry: the id callers raise, the severity that decides which list the id lands
    /// in, and the message returned for it. The properties are settable, but the tracker only reads
    /// them.
    /// </summary>
    public class AnalIssue
    {

        public int id { get; set; }
        public AnalIssueType issuetype { get; set; }
        public string text { get; set; }
        public AnalIssue(int ID, AnalIssueType IssueType, string Text)
        {
            this.id = ID;
            this.issuetype = IssueType;
            this.text = Text;
        }

    }

  

    /// <summary>
    /// All state lives in instance fields, so findings from separate analyses stay apart only when
    /// each analysis uses its own tracker.
    /// </summary>
    public class Analyze_IssueTracking
    {
        /// <summary>
        /// Names for the issue ids that analyzers raise by name; each value is the id of the
        /// matching definition below.
        /// </summary>
        public static class Issue
        {
            /// <summary>
            /// 5 matches the Error definition about file type associations that end in a slash, so
            /// raising it adds to IssuesList.
            /// </summary>
            public const int MALFORMED_FILE_ASSOCIATIONS = 5;
            /// <summary>
            /// 6 and 7 are Warning definitions, so raising either adds to WarningsList.
            /// </summary>
            public const int BROWSER_EXTENSIONS_INTERNAL_DEFINITION_ONLY = 6;
            public const int BROWSER_EXTENSIONS_EXTERNAL_PUBLISHED_BAD_WITHOUT_COMPLETE_INFO = 7;
            /// <summary>
            /// 8 and 9 are also Warnings, for override and deletion keys on the browser extensions
            /// path.
            /// </summary>
            public const int BROWSER_EXTENSIONS_OVERRIDES = 8;
            public const int BROWSER_EXTENSIONS_DELETIONS = 9;
            /// <summary>
            /// 59 selects the Warning about changes to the Path variable.
            /// </summary>
            public const int ADUIT_PATH_ENV_CHANGES = 59;
        }

        /// <summary>
        /// Like the other two list properties, this returns the live list the tracker appends to,
        /// not a copy, so a holder sees later additions and any change it makes alters the
        /// tracker's own state.
        /// </summary>
        public List<int> IssuesList
        {
            get { return _IssuesList; }
        }

        public List<int> WarningsList
        {
            get { return _WarningsList; }
        }

        public List<int> InfosList
        {
            get { return _InfosList; }

        }
        /// <summary>
        /// Entries are found by id, not by position. Ids run 1 to 9 and 14 to 59, with none for 10
        /// to 13, so raising one of those records nothing. If two entries ever share an id, only
        /// the first is used, because AddIssue and GetIssueText both stop at the first match.
        /// Changing an entry's severity moves its id to a different list.
        /// </summary>
        List<AnalIssue> theDefinitions = new List<AnalIssue>()
            {
                new AnalIssue(1,AnalIssueType.Warning,"The Package Name contains characters that tend to cause issues in non-traditional deployments."),
                new AnalIssue(2,AnalIssueType.Info,"This package may only be used on x64 clients."),
                new AnalIssue(3,AnalIssueType.Info, "This package contains x86 Shell Extensions that will only work on x86 operating systems. This does not affect the rest of the package functionality."),
                new AnalIssue(4,AnalIssueType.Error,"Package contains at least one bad shortcut.  Shortcuts that end with a space character will not work."),
                new AnalIssue(5,AnalIssueType.Error,"Package contains at least one bad FTA. FTAs that end with a forward slash (/) will not work."),
                new AnalIssue(6,AnalIssueType.Warning,"Package contains at least one Browser ToolBand Extension for COM-less Scripts and Exec processes are only visible internally."),
                new AnalIssue(7,AnalIssueType.Warning,"Package contains at least one Browser Extension and require Global publishing for JitV.  User Publishing may also lead to double loading of the extension, when active."),
                new AnalIssue(8,AnalIssueType.Warning,"Package contains at least one Browser Extension using an Override key \"Software\\Microsoft\\Internet Explorer\\Extensions\".  This will hide any locally installed browser extensions and possibly in other packages in connection group."),
                new AnalIssue(9,AnalIssueType.Warning,"Package contains at least one Browser Extension using a Deletion key \"Software\\Microsoft\\Internet Explorer\\Extensions\".  This will hide locally installed browser extensions and possibly in other packages."),
                new AnalIssue(14,AnalIssueType.Warning,"Package contains at least one Browser Helper Object with internal registration to Local Machine detected. This can cause double loading in Internet Explorer if User based publishing is used."),
                new AnalIssue(15,AnalIssueType.Warning,"Package contains at least one Browser Helper Object with internal registration to Current User Machine detected. This can cause double loading in Internet Explorer if Machine based publishing is used."),
                new AnalIssue(16,AnalIssueType.Info,"Package contains at least one Browser Helper Object with windows Explorer integration detected."),
                new AnalIssue(17,AnalIssueType.Warning,"Package contains at least one Browser Context Menu using an Override key \"Software\\Microsoft\\Internet Explorer\\MenuExt\". This will hide locally installed browser context menus and possibly those in other packages in connection group."),
                new AnalIssue(18,AnalIssueType.Warning,"Package contains at least one Browser Context Menu using a Deletion key \"Software\\Microsoft\\Internet Explorer\\Explorer Bars\". This will hide locally installed browser context menus and possibly those in other packages in connection group."),
                new AnalIssue(19,AnalIssueType.Info,"Package contains at least one Unknown type of browser extension inside the package.  Internal only and not subject to JitV."),
                new AnalIssue(20,AnalIssueType.Error,"Package contains at least one true reference to a remote DCOM server.  Not supported by App-V."),
                new AnalIssue(21,AnalIssueType.Info,"Package contains Application Capabilities Registration(s). Global publishing is required for this functionality."),
                new AnalIssue(22,AnalIssueType.Info,"Package contains at least one VC++ or MSXML Runtime that will be natively deployed with the package.  This may lead to publishing performance slowdowns, or potential security issues"),
                new AnalIssue(23,AnalIssueType.Error,"Package contains at least one ignored service due to the logon account of the service.  If this is a critical service the account must be changed to Local System while in Sequencer monitoring mode."),
                new AnalIssue(24,AnalIssueType.Error,"Package contains at least one Driver Driver under HKLM\\System\\CurrentControlSet\\Services. This is not supported by App-V."),
                new AnalIssue(25,AnalIssueType.Error,"Package contains at least one Windows Service that is of type Boot or System. This service is not supported by App-V."),
                new AnalIssue(26,AnalIssueType.Info,"Package contains at least one Windows Service with Triggers to start.  Support by App-V is unknown, but doubtful."),
                new AnalIssue(27,AnalIssueType.Warning,"Package contains at least one EventLog message definition file registration. The events will be logged, but not properly formatted in display outside of the package."),
                new AnalIssue(28,AnalIssueType.Error,"Package contains at least one true reference to a remote DCOM server.  This is considered not supported by App-V."),
                new AnalIssue(29,AnalIssueType.Warning,"Package contains at least one true reference to a local DCOM server.  Support by App-V is unknown."),
                new AnalIssue(30,AnalIssueType.Info,"Package contains at least one internal script.  Clients require scripting to be enabled."),
                new AnalIssue(31,AnalIssueType.Info,"The package contains only Machine scripts; Global publishing (to machines) may be required for successful deployment."),
                new AnalIssue(32,AnalIssueType.Info,"The package contains only User scripts; User publishing may be required for successful deployment."),
                new AnalIssue(33,AnalIssueType.Info,"Package contains at least one ActiveX component.  Integration into Internet Explorer likely."),
                new AnalIssue(34,AnalIssueType.Warning,"Package contains at least one WMI Provider. The WMI Provider will not function under App-V."),
                new AnalIssue(35,AnalIssueType.Info,"Package contains at least one Office plug-in.  This is for your information only."),
                new AnalIssue(36,AnalIssueType.Warning,"Package contains at least one OfficePlugin with an Override Local key.  This will block visibility to locally installed office plugins for same app, and possibly to those in other packages in a connection group."),
                new AnalIssue(37,AnalIssueType.Warning,"Package contains at least one OfficePlugin with a Deletion key.  This will block visibility to locally installed office plugins for same app, and possibly to those in other packages in a connection group."),
                new AnalIssue(38,AnalIssueType.Warning,"Package contains at least one .Net \"Native Image\" file without the \"Aux\" companion. This will be ignored and the original dll/exe will be Jit compiled each time, resulting is slightly less performance than natively installed."),
                new AnalIssue(39,AnalIssueType.Error,"Package contains at least one driver. Drivers cannot be virtualized. If the functionality of this driver is required, you must extract it and install the driver natively."),
                new AnalIssue(40,AnalIssueType.Info,"Package contains at least one ODBC connector.  This will hide a locally deployed connector of the same name, unless added to the COW."),
                new AnalIssue(41,AnalIssueType.Warning,"Package contains at least one ODBC connector with the key set to Override Local. This will hide any ODBC/DSN connectors natively deployed and possibly those in other packages in a connection group."),
                new AnalIssue(42,AnalIssueType.Warning,"Package contains at least one ODBC connector with the key set to Delete. This will hide any ODBC/DSN connectors natively deployed and possibly those in other packages in a connection group."),
                new AnalIssue(43,AnalIssueType.Error,"Package contains at least one DirectX installed component.  These must be extracted and deployed natively."),
                new AnalIssue(44,AnalIssueType.Warning,"Package contains at least one Scheduled Task.  These are unsupported in App-V."),
                new AnalIssue(45,AnalIssueType.Info,"Package contains at least one Font that was not installed into the Windows Fonts folder. The font should behave the same as a native installation, but may be unnecesarily slowing down first launch of the package after boot."),
                new AnalIssue(46,AnalIssueType.Warning,""),
                new AnalIssue(47,AnalIssueType.Error,"Package contains at least one bad shortcut.  Shortcuts that contain '%' variables will not work."),
                new AnalIssue(48,AnalIssueType.Error,"Package contains at least one bad shortcut.  Shortcuts that use .cmd or .bat as the target will fail."),
                new AnalIssue(49,AnalIssueType.Info,"Package contains at least one VCRuntime file in a common folder location."),
                new AnalIssue(50,AnalIssueType.Error,"Package contains at least one VCRuntime file with a known vulnerability."),
                new AnalIssue(51,AnalIssueType.Warning,"Package contains at least one VCRuntime that will be natively installed when the package is published."),
                new AnalIssue(52,AnalIssueType.Warning,"Package contains at least one \"Run\" key that will be ineffective."),
                new AnalIssue(53,AnalIssueType.Error,"Package contains at least one bad shortcut.  Shortcuts that use .reg as the target will fail."),
                new AnalIssue(54,AnalIssueType.Info,"Package contains at least one file in the Installer Cache location and no references were detected to any of them."),
                new AnalIssue(55,AnalIssueType.Info,"Package contains at least one file in the Installer Cache location, a subset have references detected."),
                new AnalIssue(56,AnalIssueType.Info,"Package contains at least one file in the Installer Cache location, but all have references reference detected."),
                new AnalIssue(57,AnalIssueType.Warning,"Package contains at least one \"RunOnce\" key that will be ineffective."),
                new AnalIssue(58,AnalIssueType.Warning,"Package contains at least one registry \"Policy\" that you might not want in the package."),
                new AnalIssue(59,AnalIssueType.Warning,"Package contains a change to the Path variable that likely should be made as an AppPath change."),

            };

        /// <summary>
        /// One list per severity; each holds ids in first-raised order with no repeats, and an id
        /// only appears in the list that matches its definition's severity.
        /// </summary>
        List<int> _IssuesList = new List<int>();
        List<int> _WarningsList = new List<int>();
        List<int> _InfosList = new List<int>();

       /// <summary>
       /// Unknown ids are ignored without error, and raising an id again leaves the lists
       /// unchanged. Example: AddIssue(Issue.MALFORMED_FILE_ASSOCIATIONS) finds definition 5, an
       /// Error, and appends 5 to _IssuesList; a second call finds 5 already there and adds
       /// nothing; AddIssue(12) matches no definition and does nothing.
       /// </summary>
       public void AddIssue(int id)
        {
            // The first definition carrying the id decides the severity and therefore the target
            // list.
            foreach (AnalIssue Issue in theDefinitions)
            {
                if (id == Issue.id)
                {
                    // found is declared per match, so it starts false on every call and the
                    // duplicate check covers only the list chosen below.
                    bool found = false;
                    // Each case repeats the same scan-then-add steps on a different list, so a
                    // change to the duplicate rule must be made in all three.
                    switch (Issue.issuetype)
                    {
                        case AnalIssueType.Error:
                            // The scan stops at the first equal id; on an empty list found stays
                            // false, so the first id of a severity is always added.
                            foreach (int i in _IssuesList)
                            {
                                if (i == id)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            // Appending only when absent keeps the list free of repeats and
                            // preserves first-raised order.
                            if (!found) { _IssuesList.Add(id); }
                            break;
                        case AnalIssueType.Warning:
                            // Same duplicate check as the Error case, against the warnings list.
                            foreach (int i in _WarningsList)
                            {
                                if (i == id)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found) { _WarningsList.Add(id); }
                            break;
                        case AnalIssueType.Info:
                            // Same duplicate check again, against the info list.
                            foreach (int i in _InfosList)
                            {
                                if (i == id)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found) { _InfosList.Add(id); }
                            break;


                    }
                    // Leaves the catalogue loop after the first matching definition, so later
                    // entries are never examined.
                    break;


                }
            }

        }

        /// <summary>
        /// Scans the catalogue in order and returns the message of the first definition with this
        /// id.
        /// </summary>
        public string GetIssueText(int id)
        {
            foreach (AnalIssue Issue in theDefinitions)
            {
                if (id == Issue.id)
                {
                    return Issue.text;
                }
            }
            // Returned for an unknown id; definition 46 also has empty text, so an empty result
            // does not show a caller that the id was unknown.
            return "";
        }
    }
}
