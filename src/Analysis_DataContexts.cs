/*
 * Turns parsed manifest entries into flat rows for display. Each constructor takes one file type
 * association or URL protocol and copies its values into string properties that already carry a
 * readable label prefix. Some rows also get boolean flags and, for file types, a background brush
 * that highlights a suspect ProgId. Anal_DisplayUrlRow also builds one Anal_Url_SC per shell
 * command listed under the protocol. Everything is filled once in the constructors, and a missing
 * value usually leaves only the bare label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace AppV_Manage
{
    /// <summary>
    /// One display row for a file type association, combining its ProgId details with its file
    /// extension details.
    /// </summary>
    public class Anal_DisplayFtaRow
    {
        public string fex_name { get; set; }

        /// <summary>
        /// True only when the association's progid.name is non-null; the file extension's own
        /// ProgId does not affect it.
        /// </summary>
        public bool fex_IsDefault { get; set; }
        public string fex_progrid { get; set; }
        public string fex_mimeassociation { get; set; }
        public string fex_contenttype { get; set; }
        public string fex_perceivedtype { get; set; }
        /// <summary>
        /// Can be set by either the association's ProgId or the file extension's progrid, so it
        /// reports whether any ProgId was found.
        /// </summary>
        public bool fex_has_progid { get; set; }
        public bool fex_has_mimeassociation { get; set; }
        public string fex_previewhandler_classid { get; set; }
        public bool fex_has_previewhandler { get; set; }
        public string fex_openwithprogid_progid { get; set; }
        public bool fex_has_openwithprogid { get; set; }
        public string pid_name { get; set; }
        public string pid_description { get; set; }
        public string pid_friendlytypename { get; set; }
        public string pid_editflags { get; set; }
        public string pid_defaulticon { get; set; }
        public string pid_currentversionprogid { get; set; }
        public string pid_appusermodelid { get; set; }
        public string pid_infotip { get; set; }
        public string pid_browserflags { get; set; }
        /// <summary>
        /// This flag and the brush below are set together, so the flag and the highlight colour
        /// stay in agreement.
        /// </summary>
        public bool pid_notsupportedformatbool { get; set; }
        public SolidColorBrush pid_notsupportedformatbackground { get; set; }
        public string pidsn_nullfile { get; set; }
        public string pidsn_present { get; set; }
        public bool fex_has_pidsn { get; set; }
        public string sn { get; set; }
        public bool fex_has_sn { get; set; }
        public string sn_present { get; set; }

        /// <summary>
        /// Instance field initializers run before the constructor body, so both brushes already
        /// exist when the constructor assigns the default background.
        /// </summary>
        public SolidColorBrush brush_badProgID = new SolidColorBrush(Colors.Red);
        public SolidColorBrush brush_goodProgId = new SolidColorBrush(Colors.White);


        /// <summary>
        /// Dereferences fta.progid, fta.fileextension, and its openwithProgId and previewHandler
        /// without null checks, so all of these must be set. The order of the steps matters because
        /// later blocks overwrite fex_progrid and fex_has_progid.
        /// </summary>
        public Anal_DisplayFtaRow(AppVManifest.FileTypeAssociation fta)
        {
            // Starts from "supported" so that only a ProgId containing '/' turns the row red. Both
            // the association ProgId and the extension ProgId are checked below.
            pid_notsupportedformatbool = false;
            pid_notsupportedformatbackground = brush_goodProgId;
            // The pid_ labels are filled only in this branch; without a ProgId name, every pid_
            // property except pid_name stays null.
            if (fta.progid.name != null)
            {
                fex_IsDefault = true;
                fex_has_progid = true;

                // For example, "App/Type.1" marks the row, but "Word.Document.8" does not.
                if (IsBadProgId(fta.progid.name))
                {
                    pid_notsupportedformatbool = true;
                    pid_notsupportedformatbackground = brush_badProgID;
                }

                pid_name = "ProgId: " + fta.progid.name;
                pid_description = "Description: " + fta.progid.description;
                pid_friendlytypename = "Friendly Type Name: " + fta.progid.friendlytypename;
                pid_editflags = "EditFlags:" + fta.progid.editflags;
                pid_defaulticon = "Default Icon: " + fta.progid.defaulticon;
                pid_currentversionprogid = "Current Version ProgId: " + fta.progid.currentversionprogid;
                pid_appusermodelid = "App User Model ID: " + fta.progid.appusermodelid;
                pid_infotip = "Info Tip: " + fta.progid.infotip;
                pid_browserflags = "BrowserFlag: " + fta.progid.browserflags;
            }
            else
            {
                fex_has_progid = false;
                fex_IsDefault = false;
                pid_name = "ProgId: ";
            }

            // A null or empty extension name still yields the "Ext: " label. In that case
            // fex_progrid is set only if the extension has its own progrid.
            if (fta.fileextension.name != null && !fta.fileextension.name.Equals(""))
            {
                fex_name = "Ext: " + fta.fileextension.name;
                // fex_has_progid here reflects only the association ProgId, because the
                // extension's progrid is examined afterwards.
                if (fex_has_progid)
                {
                    fex_progrid = "Has ProgID: " + fta.progid.name;
                }
                else
                {
                    fex_progrid = "Has ProgID: False";
                    fex_has_progid = false;
                }
            }
            else
            {
                fex_name = "Ext: ";
            }


            // Runs after the extension-name block and wins over it. With association ProgId "A.1"
            // and extension progrid "B.1", the label ends as "Has ProgID: B.1".
            if (fta.fileextension.progrid != null && !fta.fileextension.progrid.Equals(""))
            {
                fex_progrid = "Has ProgID: " + fta.fileextension.progrid;
                fex_has_progid = true;

                // A bad extension ProgId can only turn the flag on; a good one never clears a flag
                // already set by the association ProgId.
                if (IsBadProgId(fta.fileextension.progrid))
                {
                    pid_notsupportedformatbool = true;
                    pid_notsupportedformatbackground = brush_badProgID;
                }
            }

            // Everything in this block depends on a non-empty extension name. Without one, the
            // OpenWith, ShellNew, MIME, content type, perceived type and preview handler
            // properties stay null, and their flags stay false.
            if (fta.fileextension.name != null && !fta.fileextension.name.Equals(""))
            {
                if (fta.fileextension.openwithProgId.progid != null && !fta.fileextension.openwithProgId.progid.Equals(""))
                {
                    fex_openwithprogid_progid = "OpenWithProgId: " + fta.fileextension.openwithProgId.progid;
                    fex_has_openwithprogid = true;
                }
                else
                {
                    fex_openwithprogid_progid = "OpenWithProgId: ";
                    fex_has_openwithprogid = false;
                }

                // ShellNew entries count as present only when their NullFile value is non-empty.
                // Other content in them does not matter here.
                if (fta.progidshellnew != null && fta.progidshellnew.NullFile != null && !fta.progidshellnew.NullFile.Equals(""))
                {
                    fex_has_pidsn = true;
                    pidsn_present = "ProgramIdShellNew: Present";
                }
                else
                {
                    pidsn_present = "ProgramIdShellNew: ";
                    fex_has_pidsn = false;
                }

                if (fta.shellnew != null && fta.shellnew.NullFile != null && !fta.shellnew.NullFile.Equals(""))
                {
                    fex_has_sn = true;
                    sn_present = "ShellNew: Present";
                }
                else
                {
                    fex_has_sn = false;
                    sn_present = "ShellNew: ";
                }

                // The comparison ignores case, so "true" or "True" sets the flag, while "yes" or
                // null gives "false". The label shows the value as written in the manifest.
                if (fta.fileextension.mimeassociation != null && fta.fileextension.mimeassociation.ToUpper().Equals("TRUE"))
                {
                    fex_mimeassociation = "Has MimeAssociation: " + fta.fileextension.mimeassociation;
                    fex_has_mimeassociation = true;
                }
                else
                {
                    fex_mimeassociation = "Has MimeAssociation: false";
                    fex_has_mimeassociation = false;
                }

                // Content type and perceived type only check for null, so an empty string shows
                // the same bare label as a missing value.
                if (fta.fileextension.contenttype != null)
                {
                    fex_contenttype = "ContentType: " + fta.fileextension.contenttype;
                }
                else
                {
                    fex_contenttype = "ContentType: ";
                }
                if (fta.fileextension.perceivedtype != null)
                {
                    fex_perceivedtype = "PerceivedType: " + fta.fileextension.perceivedtype;
                }
                else
                {
                    fex_perceivedtype = "PerceivedType: ";
                }

                // Unlike the two checks above, this one also treats an empty classid as absent.
                if (fta.fileextension.previewHandler.classid != null && !fta.fileextension.previewHandler.classid.Equals(""))
                {
                    fex_previewhandler_classid = "PreviewHandler ClassId: " + fta.fileextension.previewHandler.classid;
                    fex_has_previewhandler = true;
                }
                else
                {
                    fex_previewhandler_classid = "PreviewHandler ClassId: ";
                    fex_has_previewhandler = false;
                }
            }
        }

        /// <summary>
        /// Reports a ProgId as unsupported when it contains a '/'. Null and empty names return
        /// false.
        /// </summary>
        private bool IsBadProgId(string name)
        {
            if (name != null && name.Length > 0 && name.Contains('/'))
            {
                return true;
            }
            return false;
        }

    }


    /// <summary>
    /// Labeled strings for one shell command of a URL protocol. The constructor leaves every
    /// property null, and Anal_DisplayUrlRow fills them in.
    /// </summary>
    public class Anal_Url_SC
    {

        public string sc_cmd_applicationid { get; set; }


        public string sc_smc_name { get; set; }

        public string sc_smc_friendlyname { get; set; }

        public string sc_smc_commandline { get; set; }

        public string sc_smc_extended { get; set; }

        public string sc_smc_ddeexec_application { get; set; }
        public string sc_smc_ddeexec_topic { get; set; }
        public string sc_smc_ddeexec_ddecommand { get; set; }
        public string sc_smc_ddeexec_ifexec { get; set; }
        public string sc_smc_ddeexec_noactivatehandler { get; set; }

        public Anal_Url_SC()
        {
        }
    }


    /// <summary>
    /// One display row for a URL protocol, with a labeled string per protocol setting and a list of
    /// its shell commands.
    /// </summary>
    public class Anal_DisplayUrlRow
    {
        public string name { get; set; }
        public string description { get; set; }        
        
        public string defaulticon { get; set; }
        public string friendlytypename { get; set; }
        public string editflags { get; set; }
        public string shellfolder { get; set; }
        public string sourcefilter { get; set; }
        public string appusermodelid { get; set; }
        public string useoriginalurlencoding { get; set; }
        public string sc_DefaultCommand { get; set; }
        /// <summary>
        /// Always non-null after construction. It is empty when the protocol has no shell command
        /// holder.
        /// </summary>
        public List<Anal_Url_SC> sc { get; set; }


        /// <summary>
        /// u.applicationurlprotocol is dereferenced without a check, so it must be set. Each
        /// setting becomes "Label: value", or just "Label: " when the value is null.
        /// </summary>
        public Anal_DisplayUrlRow(AppVManifest.UrlProtocol u)
        {
            if (u.name != null)
            {
                name = "URL: " + u.name;
            }
            else
            {
                name = "URL: ";
            }

            if (u.applicationurlprotocol.description != null)
            {
                description = "Description: " + u.applicationurlprotocol.description ;
            }
            else
            {
                description = "Description: ";
            }

            if (u.applicationurlprotocol.defaulticon != null)
            {
                defaulticon = "DefaultIcon: " + u.applicationurlprotocol.defaulticon;
            }
            else
            {
                defaulticon = "DefaultIcon: ";
            }

            if (u.applicationurlprotocol.friendlytypename != null)
            {
                friendlytypename = "FriendlyTypeName: " + u.applicationurlprotocol.friendlytypename;
            }
            else
            {
                friendlytypename = "FriendlyTypeName: ";
            }

            if (u.applicationurlprotocol.editflags != null)
            {
                editflags = "EditFlags: " + u.applicationurlprotocol.editflags;
            }
            else
            {
                editflags = "EditFlags: ";
            }

            if (u.applicationurlprotocol.shellfolder != null)
            {
                shellfolder = "ShellFolder: " + u.applicationurlprotocol.shellfolder;
            }
            else
            {
                shellfolder = "ShellFolder: " ;
            }

            if (u.applicationurlprotocol.sourcefilter != null)
            {
                sourcefilter = "SourceFilter: " + u.applicationurlprotocol.sourcefilter;
            }
            else
            {
                sourcefilter = "SourceFilter: ";
            }

            if (u.applicationurlprotocol.appusermodelid != null)
            {
                appusermodelid = "AppUserModelId: " + u.applicationurlprotocol.appusermodelid;
            }
            else
            {
                appusermodelid = "AppUserModelId: " ;
            }

            if (u.applicationurlprotocol.useoriginalurlencoding != null)
            {
                useoriginalurlencoding = "UseOriginalUrlEncoding: " + u.applicationurlprotocol.useoriginalurlencoding;
            }
            else
            {
                useoriginalurlencoding = "UseOriginalUrlEncoding: ";
            }

            // The label and the list are created before the holder check, so a protocol without
            // shell commands still gets "Default ShellCommand: " and an empty list.
            sc_DefaultCommand = "Default ShellCommand: ";
            sc = new List<Anal_Url_SC>();
            if (u.applicationurlprotocol.shellcommandsHolder != null)
            {
                if (u.applicationurlprotocol.shellcommandsHolder.DefaultCommand != null)
                {
                    sc_DefaultCommand += u.applicationurlprotocol.shellcommandsHolder.DefaultCommand;
                }

                // When a holder exists, its shellcommands collection is enumerated directly, so it
                // must not be null.
                foreach (AppVManifest.ShellCommandFtaStyle shell in u.applicationurlprotocol.shellcommandsHolder.shellcommands)
                {
                    // Every label is pre-filled first, and values are appended only when present.
                    // For example, a command named "open" with no friendly name gives
                    // "ShellCommand Name: open" and "Friendly Name: ".
                    Anal_Url_SC anal_shell_cmd = new Anal_Url_SC();
                    anal_shell_cmd.sc_smc_name = "ShellCommand Name: ";
                    anal_shell_cmd.sc_smc_friendlyname = "Friendly Name: ";
                    anal_shell_cmd.sc_smc_commandline = "Command Line: ";
                    anal_shell_cmd.sc_smc_extended = "ShellCommand Extended: ";
                    anal_shell_cmd.sc_cmd_applicationid = "ShellCmd AppID: ";
                    anal_shell_cmd.sc_smc_ddeexec_application = "DDE Exec Application: ";
                    anal_shell_cmd.sc_smc_ddeexec_topic = "DDE Topic: ";
                    anal_shell_cmd.sc_smc_ddeexec_ddecommand = "DDE Command: ";
                    anal_shell_cmd.sc_smc_ddeexec_ifexec = "DDE IfExec: ";
                    anal_shell_cmd.sc_smc_ddeexec_noactivatehandler = "DDE NoActiveHandler: ";


                    if (shell.applicationid != null)
                    {
                        anal_shell_cmd.sc_cmd_applicationid += shell.applicationid;
                    }
                    if (shell.commandline != null)
                    {
                        anal_shell_cmd.sc_smc_commandline += shell.commandline;
                    }
                    if (shell.extended != null)
                    {
                        anal_shell_cmd.sc_smc_extended += shell.extended;
                    }
                    if (shell.friendlyname != null)
                    {
                        anal_shell_cmd.sc_smc_friendlyname += shell.friendlyname;
                    }
                    if (shell.name != null)
                    {
                        anal_shell_cmd.sc_smc_name += shell.name;
                    }
                    // Without a DdeExec element, all five DDE properties keep their bare labels.
                    if(shell.DdeExec != null){
                        if(shell.DdeExec.application != null){
                            anal_shell_cmd.sc_smc_ddeexec_application += shell.DdeExec.application;
                        }
                        if(shell.DdeExec.ddecommand != null){
                            anal_shell_cmd.sc_smc_ddeexec_ddecommand += shell.DdeExec.ddecommand;
                        }
                        if(shell.DdeExec.ifexec != null){
                            anal_shell_cmd.sc_smc_ddeexec_ifexec += shell.DdeExec.ifexec;
                        }
                        if(shell.DdeExec.noactivatehandler != null){
                            anal_shell_cmd.sc_smc_ddeexec_noactivatehandler += shell.DdeExec.noactivatehandler;
                        }
                        if(shell.DdeExec.topic != null){
                            anal_shell_cmd.sc_smc_ddeexec_topic += shell.DdeExec.topic;
                        }
                    }
                    // Commands are added in the order the manifest lists them.
                    sc.Add(anal_shell_cmd);
                }
            }

        }
    }
}
