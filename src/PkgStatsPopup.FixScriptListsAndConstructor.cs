/*
 * Builds the package statistics window and the PowerShell lines of its "passive" fixup script. The
 * constructor first calls Read_VRegistry and Read_PackageHistory, then builds one analyzer per
 * integration type, sets the shared integration flags and .NET controls, and fills the display
 * collections behind the public properties. The three Generate…_Passive methods each return a list
 * of script lines framed by start and end markers. They read state the constructor leaves behind:
 * RegdFile_SeqNative, analyzedServices and analyzed_shortcuts. PsSingleQuoteEscape and
 * PsDoubleQuoteEscape make text safe to embed in single- or double-quoted PowerShell strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for PkgStatsPopup.xaml
    /// </summary>
    public partial class PkgStatsPopup : Window
    {
        /// <summary>
        /// Returns script lines that register AppName under RegisteredApplications and build its
        /// Capabilities key, with FileAssociations entries. Each extension key found under the
        /// machine and user Classes of RegdFile_SeqNative gets an entry there. When
        /// RegdFile_SeqNative is null, only the header keys and markers are produced.
        /// </summary>
        private List<string> GenerateAppCapabilitiesList_Passive(string AppName, bool ForUserPub)
        {
            // Each root has two spellings: the REGISTRY\… form is what OpenKey on the package
            // registry takes, and the short HKLM/HKCU form is what goes into the generated script.
            var HKLM = "REGISTRY\\MACHINE";
            var HKLM_PS = "HKLM";

            var HKCU = "REGISTRY\\USER";
            var HKCU_PS = "HKCU";

            List<string> strList = new List<string>();
            // For AppName "Foo" this gives SOFTWARE\Foo\Capabilities, used both as the key and as
            // the value stored under RegisteredApplications.
            var path = "SOFTWARE\\" + AppName + "\\Capabilities";

            string psRegBase;

            // ForUserPub only picks the root of the Capabilities and RegisteredApplications lines.
            // The synthetic class keys below use the root of the hive where the extension was
            // found.
            if (ForUserPub == true) { psRegBase = HKCU_PS; }
            else { psRegBase = HKLM_PS; }

            strList.Add(" ");
            strList.Add("##### Start of Application Capabilities Registration.");
            strList.Add("Write-Host \"Starting Application Capabilities Registration Fixups.\"");

            // add the top two default keys
            strList.Add(ScriptMakeRegSZ_Passive(psRegBase, "SOFTWARE\\RegisteredApplications", AppName, path));

            // The Capabilities key is emitted before its values so the script creates it before
            // writing into it.
            strList.Add(ScriptMakeKey_Passive(psRegBase, path));
            strList.Add(ScriptMakeRegSZ_Passive(psRegBase, path, "ApplicationName", AppName));
            strList.Add(ScriptMakeRegSZ_Passive(psRegBase, path, "ApplicationDescription", AppName));

            // add the FileAssociations Key
            strList.Add(ScriptMakeKey_Passive(psRegBase, path + "\\FileAssociations"));
            strList.Add(" ");

            // Without the sequenced native registry no extension keys are scanned, so the
            // FileAssociations key is created but left empty.
            if (RegdFile_SeqNative != null)
            {
                var native_classes_root = RegdFile_SeqNative.OpenKey(HKLM + "\\SOFTWARE\\Classes");
                if (native_classes_root != null && native_classes_root.ChildNodes != null)
                {
                    // Only child keys whose name begins with a dot are treated as file extensions;
                    // ProgID keys and the rest are skipped.
                    foreach (RKey key in native_classes_root.ChildNodes)
                    {
                        if (key.Name.StartsWith("."))
                        {
                            var TargetValue = "";

                            // An extension key with no values of its own produces no line, because
                            // all of the handling below sits inside this check.
                            if (key.ChildValues != null && key.ChildValues.Count > 0)
                            {
                                // The default value is the one whose name has zero length. Values
                                // marked for deletion are ignored, and if several qualify the last
                                // one wins.
                                foreach (RValue value in key.ChildValues)
                                {
                                    if (value.ValueHas_Deletion == false)
                                    {
                                        if (value.Name != null && value.NameLength == 0)
                                        {
                                            TargetValue = value.GetAsString();
                                        }
                                    }
                                }

                                // The OpenWithProgIds fallback is only tried when no usable
                                // default value was found above.
                                if (TargetValue.Length == 0 && key.ChildNodes != null)
                                {
                                    // some file extension keys use OpenWithProgIds instead of the (Default) key.

                                    foreach (RKey key2 in key.ChildNodes)
                                    {
                                        // The subkey name is compared in upper case, so
                                        // OpenWithProgIds matches whatever its casing.
                                        if (key2.Name.ToUpper() == "OPENWITHPROGIDS")
                                        {
                                            if (key2.ChildValues != null && key2.ChildValues.Count > 0)
                                            {
                                                foreach (RValue value in key2.ChildValues)
                                                {
                                                    if (value.ValueHas_Deletion == false)
                                                    {
                                                        // Here the ProgID is the value name, not its data.
                                                        // With names Foo.Doc.1 and Foo.Doc.2 both live,
                                                        // TargetValue ends as Foo.Doc.2.
                                                        if (value.Name != null && value.NameLength != 0)
                                                        {
                                                            TargetValue = value.Name;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (TargetValue.Length > 0)
                                {
                                    // A ProgID was found, so only the FileAssociations entry is
                                    // needed; the existing class registration is left alone.
                                    strList.Add(ScriptMakeRegSZ_Passive(psRegBase, path + "\\FileAssociations", key.Name, TargetValue));
                                }
                                else
                                {
                                    // If no ProgID can be found, a synthetic one is built from the
                                    // extension. For example, .abc becomes LorroTia.AVM.abc. The
                                    // script then points the extension at it and creates its class
                                    // key.
                                    TargetValue = "LorroTia.AVM" + key.Name;

                                    strList.Add(ScriptMakeRegSZ_Passive(psRegBase, path + "\\FileAssociations", key.Name, TargetValue));
                                    // The extension key itself is pointed at the synthetic ProgID
                                    // under the machine root, with a null value name, regardless
                                    // of ForUserPub.
                                    strList.Add(ScriptMakeRegSZ_Passive(HKLM_PS, "SOFTWARE\\Classes\\" + key.Name, null, TargetValue));
                                    // The synthetic ProgID needs its own class key so the shell
                                    // and shellex subtrees copied below have a parent.
                                    strList.Add(ScriptMakeKey_Passive(HKLM_PS, "SOFTWARE\\Classes\\" + TargetValue));

                                    if (key.ChildNodes != null && key.ChildNodes.Count > 0)
                                    {
                                        foreach (RKey key2 in key.ChildNodes)
                                        {
                                            // Only shell and shellex subtrees are copied, matched
                                            // in upper case. Other child keys of the extension,
                                            // such as OpenWithProgIds, are not carried over.
                                            if (key2.Name.ToUpper().Equals("SHELL") || key2.Name.ToUpper().Equals("SHELLEX"))
                                            {
                                                // DuplicateNodeToHere_Passive appends its lines
                                                // straight into strList, so they land right after
                                                // the class key line above.
                                                DuplicateNodeToHere_Passive(strList, key2, HKLM_PS, "SOFTWARE\\Classes\\" + TargetValue);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Same pass over the user Classes hive. It differs from the machine pass only in
                // writing the synthetic extension and class keys to HKCU.
                var user_classes_root = RegdFile_SeqNative.OpenKey(HKCU + "\\SOFTWARE\\Classes");
                if (user_classes_root != null && user_classes_root.ChildNodes != null)
                {
                    foreach (RKey key in user_classes_root.ChildNodes)
                    {
                        if (key.Name.StartsWith("."))
                        {
                            var TargetValue = "";

                            if (key.ChildValues != null && key.ChildValues.Count > 0)
                            {
                                foreach (RValue value in key.ChildValues)
                                {
                                    if (value.ValueHas_Deletion == false)
                                    {
                                        if (value.Name != null && value.NameLength == 0)
                                        {
                                            TargetValue = value.GetAsString();
                                        }
                                    }
                                }

                                if (TargetValue.Length == 0 && key.ChildNodes != null)
                                {
                                    // some file extension keys use OpenWithProgIds instead of the (Default) key.

                                    foreach (RKey key2 in key.ChildNodes)
                                    {
                                        if (key2.Name.ToUpper() == "OPENWITHPROGIDS")
                                        {
                                            if (key2.ChildValues != null && key2.ChildValues.Count > 0)
                                            {
                                                foreach (RValue value in key2.ChildValues)
                                                {
                                                    if (value.ValueHas_Deletion == false)
                                                    {
                                                        if (value.Name != null && value.NameLength != 0)
                                                        {
                                                            TargetValue = value.Name;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (TargetValue.Length > 0)
                                {
                                    strList.Add(ScriptMakeRegSZ_Passive(psRegBase, path + "\\FileAssociations", key.Name, TargetValue));
                                }
                                else
                                {
                                    // The same prefix is used in both passes, so an extension with
                                    // no ProgID in both hives gets the same synthetic name in
                                    // each.
                                    TargetValue = "LorroTia.AVM" + key.Name;

                                    strList.Add(ScriptMakeRegSZ_Passive(psRegBase, path + "\\FileAssociations", key.Name, TargetValue));
                                    // Unlike the machine pass, the extension default and class key
                                    // are written to HKCU, matching where the extension came from.
                                    strList.Add(ScriptMakeRegSZ_Passive(HKCU_PS, "SOFTWARE\\Classes\\" + key.Name, null, TargetValue));
                                    strList.Add(ScriptMakeKey_Passive(HKCU_PS, "SOFTWARE\\Classes\\" + TargetValue));

                                    if (key.ChildNodes != null && key.ChildNodes.Count > 0)
                                    {
                                        foreach (RKey key2 in key.ChildNodes)
                                        {
                                            if (key2.Name.ToUpper().Equals("SHELL") || key2.Name.ToUpper().Equals("SHELLEX"))
                                            {
                                                DuplicateNodeToHere_Passive(strList, key2, HKCU_PS, "SOFTWARE\\Classes\\" + TargetValue);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // The closing marker is added even when no extensions were found, so every call
            // returns a complete framed block.
            strList.Add("Write-Host \"Ending Application Capabilities Registration Fixups.\"");
            strList.Add("##### End of Application Capabilities Registration.");
            strList.Add(" ");
            return (strList);
        }
        /// <summary>
        /// Doubles each straight or typographic single quote, the way PowerShell escapes a quote
        /// inside a single-quoted string. For example, Bob's becomes Bob''s. Null gives an empty
        /// string.
        /// </summary>
        private static string PsSingleQuoteEscape(string s)
        {
            if (s == null) { return ""; }
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                // The quote character is appended once here and once more below, which doubles it.
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B') { sb.Append(c); }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Prefixes backtick, dollar sign, straight double quote and typographic double quotes with
        /// a backtick so they stay literal inside a double-quoted PowerShell string. For example,
        /// $x becomes `$x. Null gives an empty string.
        /// </summary>
        private static string PsDoubleQuoteEscape(string s)
        {
            if (s == null) { return ""; }
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                // The backtick must be escaped too, or a literal backtick in the input would
                // escape the character after it.
                if (c == '`' || c == '$' || c == '"' || c == '\u201C' || c == '\u201D' || c == '\u201E') { sb.Append('`'); }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Emits one message and one Set-PassiveServiceAccount call per virtual service whose
        /// account is not LocalSystem. Every such service is set to LocalSystem. It needs
        /// analyzedServices from the constructor; with no such services only the markers are
        /// returned.
        /// </summary>
        private List<string> GenerateServiceAccountsList_Passive()
        {
            List<string> strList = new List<string>();

            strList.Add(" ");
            strList.Add("##### Start of Windows Service Accounts Fixups.");
            strList.Add("Write-Host \"Starting Service Accounts Fixups.\"");
            strList.Add(" ");
            foreach (AppV_Manage.Analyzer.VRegistryService src in analyzedServices.VRegistryServiceList)
            {
                // A service with no ObjectName is also rewritten. The comparison is
                // case-sensitive, so "localsystem" would be rewritten as well.
                if (src.ObjectName == null || src.ObjectName.Equals("LocalSystem") == false)
                {
                    // The names sit inside a double-quoted Write-Host string, so they go through
                    // PsDoubleQuoteEscape.
                    strList.Add("Write-Host \"Virtual Service " + PsDoubleQuoteEscape(src.RegKey) + " with Display Name " + PsDoubleQuoteEscape(src.DisplayName) + " found with incorrect Service Account.\"");
                    strList.Add("Set-PassiveServiceAccount -Name " + DoubleQuoteMe(src.RegKey) + " -Account " + DoubleQuoteMe("LocalSystem"));
                }
            }
            strList.Add("Write-Host \"Ending Service Accounts Fixups.\"");
            strList.Add("##### End of Windows Service Accounts Fixups.");
            strList.Add(" ");
            return (strList);
        }

        /// <summary>
        /// Emits fixups for shortcuts whose target ends in .cmd, .bat or .reg, compared without
        /// regard to case, and for shortcut files whose name ends with a space. Other shortcuts
        /// produce no lines.
        /// </summary>
        private List<string> GenerateShortcutList_Passive()
        {
            List<string> strList = new List<string>();
            // One counter is shared by all shortcuts. For shortcuts A (.bat), B (.exe) and C
            // (.reg), A gets suffix _1 and C gets _2, while B adds nothing.
            int index = 0;

            strList.Add(" ");
            strList.Add("##### Start of Shortcut Fixups.");
            strList.Add("Write-Host \"Starting Shortcut Fixups.\"");
            strList.Add(" ");

            // Reads the shortcut list the constructor stored in analyzed_shortcuts.
            foreach (AppV_Manage.AppVManifest.Shortcut Sdr in analyzed_shortcuts.shortlist)
            {
                // Extensions are compared in upper case, so Run.Bat and RUN.CMD both match.
                if (Sdr.target.ToUpper().EndsWith(".CMD") || Sdr.target.ToUpper().EndsWith(".BAT"))
                {
                    // The counter goes up once per matching shortcut, and again for the .reg
                    // case below. This keeps every generated PowerShell variable name unique
                    // within the script.
                    index++;

                    // Substring(19) drops exactly the 19 characters of "[{Common Programs}]". For
                    // example, "[{Common Programs}]\App\Run.lnk" leaves "\App\Run.lnk" to append
                    // to the all-users Start Menu path.
                    if (Sdr.file.StartsWith("[{Common Programs}]"))
                    {
                        // The environment variable is joined in PowerShell to a single-quoted
                        // literal, so the remainder needs only single-quote escaping.
                        string cmd = "$env:ALLUSERSPROFILE + '\\Microsoft\\Windows\\Start Menu\\Programs" + PsSingleQuoteEscape(Sdr.file.Substring(19)) + "'";
                        strList.Add("$AllUsersFileUntranslated_" + index.ToString() + " = " + cmd);
                        strList.Add("if (Test-Path -Path $AllUsersFileUntranslated_" + index.ToString() + ") {");
                        strList.Add("   Set-PassiveShortcutFixupCmdBat -Shortcut $AllUsersFileUntranslated_" + index.ToString());
                        strList.Add("}");

                    }
                    if (Sdr.file.StartsWith("[{User Programs}]"))
                    {
                        // Substring(17) drops the 17 characters of "[{User Programs}]". The whole
                        // path is emitted in double quotes so $env:APPDATA expands, which is why
                        // the remainder gets double-quote escaping.
                        string cmd = "$env:APPDATA\\Microsoft\\Windows\\Start Menu\\Programs" + PsDoubleQuoteEscape(Sdr.file.Substring(17));
                        strList.Add("$UserFileUntranslated_" + index.ToString() + " = " + "\"" + cmd + "\"");
                        strList.Add("if (Test-Path -Path $UserFileUntranslated_" + index.ToString() + ") {");
                        strList.Add("   Set-PassiveShortcutFixupCmdBat -Shortcut $UserFileUntranslated_" + index.ToString());
                        strList.Add("}");
                    }
                }

                // A target cannot end in both .cmd/.bat and .reg, so at most one of the two blocks
                // runs for a shortcut. This .reg block calls Fix-ShortcutToReg instead.
                if (Sdr.target.ToUpper().EndsWith(".REG"))
                {
                    index++;
                    if (Sdr.file.StartsWith("[{Common Programs}]"))
                    {
                        string cmd = "$env:ALLUSERSPROFILE + '\\Microsoft\\Windows\\Start Menu\\Programs" + PsSingleQuoteEscape(Sdr.file.Substring(19)) + "'";
                        strList.Add("$AllUsersFileUntranslated_" + index.ToString() + " = " + cmd);
                        strList.Add("if (Test-Path -Path $AllUsersFileUntranslated_" + index.ToString() + ") {");
                        strList.Add("   Fix-ShortcutToReg -LinkPath $AllUsersFileUntranslated_" + index.ToString());
                        strList.Add("}");

                    }
                    if (Sdr.file.StartsWith("[{User Programs}]"))
                    {
                        string cmd = "$env:APPDATA\\Microsoft\\Windows\\Start Menu\\Programs" + PsDoubleQuoteEscape(Sdr.file.Substring(17));
                        strList.Add("$UserFileUntranslated_" + index.ToString() + " = " + "\"" + cmd + "\"");
                        strList.Add("if (Test-Path -Path $UserFileUntranslated_" + index.ToString() + ") {");
                        strList.Add("   Fix-ShortcutToReg -LinkPath $UserFileUntranslated_" + index.ToString());
                        strList.Add("}");
                    }
                }

                // Catches shortcut files whose name has a space just before .lnk, in any case. It
                // is checked independently, so such a shortcut can also produce lines from the
                // blocks above.
                if (Sdr.file.ToLower().EndsWith(" .lnk"))
                {
                    // Sdr.file is used as it stands, single-quoted, without the folder-token
                    // translation done above.
                    strList.Add("If (Test-Path -Path '" + PsSingleQuoteEscape(Sdr.file) + "') {");
                    strList.Add("   Set-PassiveShortcutFixupSpaceAtEnd -LinkPath '" + PsSingleQuoteEscape(Sdr.file) + "'");
                    strList.Add("}");
                }
            }

            strList.Add("Write-Host \"Ending Shortcut Fixups.\"");
            strList.Add("##### End of Shortcut Fixups.");
            strList.Add(" ");
            return (strList);
        }

        /// <summary>
        /// These read-only properties expose the backing collections declared further down. Callers
        /// get the same instance each time, so ObservableCollection change notifications reach any
        /// bound view.
        /// </summary>
        public ObservableCollection<Anal_DisplayApplicationRow> Anal_DisplayApplicationRow
        {
            get { return _Anal_DisplayApplicationRow; }
        }
        public ObservableCollection<Anal_DisplayNonApplicationRow> Anal_DisplayNonApplicationRow
        {
            get { return _Anal_DisplayNonApplicationRow; }
        }
        public ObservableCollection<Anal_DisplayDllRow> Anal_DisplayDllRow
        {
            get { return _Anal_DisplayDllRow; }
        }
        public ObservableCollection<Anal_DisplayShortcutRow> Anal_DisplayShortcutRow
        {
            get { return _Anal_DisplayShortcutRow; }
        }
        public ObservableCollection<Anal_DisplayFtaRow> Anal_DisplayFtaRow
        {
            get { return _Anal_DisplayFtaRow; }
        }
        /// <summary>
        /// Returns _Anal_DisplayAnalyzedFtaRow despite the spelling of the property name.
        /// </summary>
        public ObservableCollection<AppV_Manage.Analyzer.DisplayAnalyzedFTA> Anal_DisplaAnalyzedFtaRow
        {
            get { return _Anal_DisplayAnalyzedFtaRow; }
        }
        public ObservableCollection<AppV_Manage.Analyzer.DisplayAnalyzedProgID> Anal_DisplayAnalyzedProgIdRow
        {
            // Backed by _Anal_DisplayAnalyzedProdIdRow.
            get { return _Anal_DisplayAnalyzedProdIdRow; }
        }
        public ObservableCollection<Anal_DisplayUrlRow> Anal_DisplayUrlRow
        {
            get { return _Anal_DisplayUrlRow; }
        }
        public ObservableCollection<Anal_DisplayBplRow> Anal_DisplayBplRow
        {
            get { return _Anal_DisplayBplRow; }
        }
        public ObservableCollection<Anal_DisplayAxRow> Anal_DisplayAxRow
        {
            get { return _Anal_DisplayAxRow; }
        }
        public ObservableCollection<Anal_DisplaySextRow> Anal_DisplaySextRow
        {
            get { return _Anal_DisplaySextRow; }
        }
        public ObservableCollection<Anal_DisplayComRow> Anal_DisplayComRow
        {
            get { return _Anal_DisplayComRow; }
        }
        public ObservableCollection<Anal_DisplayACRow> Anal_DisplayACRow
        {
            get { return _Anal_DisplayACRow; }
        }
        public ObservableCollection<Anal_DisplayAPRow> Anal_DisplayAPRow
        {
            get { return _Anal_DisplayAPRow; }
        }
        public ObservableCollection<Anal_DisplaySCRow> Anal_DisplaySCRow
        {
            get { return _Anal_DisplaySCRow; }
        }
        public ObservableCollection<Anal_DisplaySxSRow> Anal_DisplaySxSRow
        {
            get { return _Anal_DisplaySxSRow; }
        }
        public ObservableCollection<Anal_DisplaySvcRow> Anal_DisplaySvcRow
        {
            get { return _Anal_DisplaySvcRow; }
        }
        /// <summary>
        /// Shares the row type with Anal_DisplaySvcRow but is a separate collection.
        /// </summary>
        public ObservableCollection<Anal_DisplaySvcRow> Anal_DisplaySvcUnsupportedRow
        {
            get { return _Anal_DisplaySvcUnsupportedRow; }
        }
        public ObservableCollection<Anal_DisplayFontRow> Anal_DisplayFontRow
        {
            get { return _Anal_DisplayFontRow; }
        }
        public ObservableCollection<Anal_DisplayEnvRow> Anal_DisplayEnvRow
        {
            get { return _Anal_DisplayEnvRow; }
        }
        public ObservableCollection<Anal_DisplayObjExtRow> Anal_DisplayObjExtRow
        {
            get { return _Anal_DisplayObjExtRow; }
        }
        /// <summary>
        /// Unlike the other properties, this one holds plain strings rather than row objects.
        /// </summary>
        public ObservableCollection<string> Anal_DisplayObjExtNameRow
        {
            get { return _Anal_DisplayObjExtNameRow; }
        }
        public ObservableCollection<Anal_DisplayScriptRow> Anal_DisplayScriptRow
        {
            get { return _Anal_DisplayScriptRow; }
        }

        private List<string> CheckFoldersAtEnd = new List<string>();

        public SolidColorBrush brush_app0 = new SolidColorBrush(Colors.WhiteSmoke);
        public SolidColorBrush brush_app1 = new SolidColorBrush(Colors.White);
        public SolidColorBrush brush_app2 = new SolidColorBrush(Colors.LightGreen);
        /// <summary>
        /// Gray at alpha 64 out of 255, about a quarter opaque, so whatever lies beneath stays
        /// visible.
        /// </summary>
        public SolidColorBrush brush_grayoverlay = new SolidColorBrush(Color.FromArgb(64, 128, 128, 128));

        public SolidColorBrush brush_Error = new SolidColorBrush(Colors.Red);
        public SolidColorBrush brush_Warning = new SolidColorBrush(Colors.Yellow);
        public SolidColorBrush brush_Interesting = new SolidColorBrush(Colors.LightBlue);

        /// <summary>
        /// Each backing collection is created once with the window and never reassigned in this
        /// file, so bindings made through the properties stay attached to it.
        /// </summary>
        private ObservableCollection<Anal_DisplayApplicationRow> _Anal_DisplayApplicationRow = new ObservableCollection<Anal_DisplayApplicationRow>();
        private ObservableCollection<Anal_DisplayNonApplicationRow> _Anal_DisplayNonApplicationRow = new ObservableCollection<Anal_DisplayNonApplicationRow>();
        private ObservableCollection<Anal_DisplayDllRow> _Anal_DisplayDllRow = new ObservableCollection<Anal_DisplayDllRow>();
        private ObservableCollection<Anal_DisplayShortcutRow> _Anal_DisplayShortcutRow = new ObservableCollection<Anal_DisplayShortcutRow>();
        private ObservableCollection<Anal_DisplayFtaRow> _Anal_DisplayFtaRow = new ObservableCollection<Anal_DisplayFtaRow>();
        private ObservableCollection<AppV_Manage.Analyzer.DisplayAnalyzedFTA> _Anal_DisplayAnalyzedFtaRow = new ObservableCollection<Analyzer.DisplayAnalyzedFTA>();
        private ObservableCollection<AppV_Manage.Analyzer.DisplayAnalyzedProgID> _Anal_DisplayAnalyzedProdIdRow = new ObservableCollection<Analyzer.DisplayAnalyzedProgID>();
        private ObservableCollection<Anal_DisplayUrlRow> _Anal_DisplayUrlRow = new ObservableCollection<Anal_DisplayUrlRow>();
        private ObservableCollection<Anal_DisplayBplRow> _Anal_DisplayBplRow = new ObservableCollection<Anal_DisplayBplRow>();
        private ObservableCollection<Anal_DisplayAxRow> _Anal_DisplayAxRow = new ObservableCollection<Anal_DisplayAxRow>();
        private ObservableCollection<Anal_DisplaySextRow> _Anal_DisplaySextRow = new ObservableCollection<Anal_DisplaySextRow>();
        private ObservableCollection<Anal_DisplayComRow> _Anal_DisplayComRow = new ObservableCollection<Anal_DisplayComRow>();
        private ObservableCollection<Anal_DisplayACRow> _Anal_DisplayACRow = new ObservableCollection<Anal_DisplayACRow>();
        private ObservableCollection<Anal_DisplayAPRow> _Anal_DisplayAPRow = new ObservableCollection<Anal_DisplayAPRow>();
        private ObservableCollection<Anal_DisplaySCRow> _Anal_DisplaySCRow = new ObservableCollection<Anal_DisplaySCRow>();
        private ObservableCollection<Anal_DisplaySxSRow> _Anal_DisplaySxSRow = new ObservableCollection<Anal_DisplaySxSRow>();
        private ObservableCollection<Anal_DisplaySvcRow> _Anal_DisplaySvcRow = new ObservableCollection<Anal_DisplaySvcRow>();
        private ObservableCollection<Anal_DisplaySvcRow> _Anal_DisplaySvcUnsupportedRow = new ObservableCollection<Anal_DisplaySvcRow>();
        private ObservableCollection<Anal_DisplayFontRow> _Anal_DisplayFontRow = new ObservableCollection<Anal_DisplayFontRow>();
        private ObservableCollection<Anal_DisplayEnvRow> _Anal_DisplayEnvRow = new ObservableCollection<Anal_DisplayEnvRow>();
        private ObservableCollection<Anal_DisplayObjExtRow> _Anal_DisplayObjExtRow = new ObservableCollection<Anal_DisplayObjExtRow>();
        private ObservableCollection<string> _Anal_DisplayObjExtNameRow = new ObservableCollection<string>();
        private ObservableCollection<Anal_DisplayScriptRow> _Anal_DisplayScriptRow = new ObservableCollection<Anal_DisplayScriptRow>();

        private string ListOfDeletionKeys = "";
        private string ListOfDeletionValues = "";
        private string ListOfOverrideKeys = "";
        private string ListOfMergeKeys = "";
        private string ListOfNormalValues = "";

        /// <summary>
        /// One tracker instance is handed to many analyzers in the constructor, so every analyzer
        /// that receives it records into the same object.
        /// </summary>
        public AppV_Manage.Analyzer.Analyze_IssueTracking IssueTrack = new AppV_Manage.Analyzer.Analyze_IssueTracking();
        /// <summary>
        /// The field has the same name as its type; the constructor sets its .NET flag from
        /// Analyze_ExamineDotNet.
        /// </summary>
        public HavePossibleFixes HavePossibleFixes = new HavePossibleFixes();
        /// <summary>
        /// Its Explorer, InternetExplorer and Office flags start unset and are only turned on by
        /// the constructor after the relevant analyzers have run.
        /// </summary>
        public AppV_Manage.Analyzer.Analyze_CommonAppIntegrations analyzed_commonappintegrations = new AppV_Manage.Analyzer.Analyze_CommonAppIntegrations();

        /// <summary>
        /// p must not be null, since its members are read throughout. When AutoFix is true, the
        /// window also builds the fixup script at the end of construction.
        /// </summary>
        public PkgStatsPopup(PkgItem p, bool AutoFix = false)
        {
            // Keeps the AutoFix flag for the final step of the constructor.
            var stayhiddden = AutoFix;

            // Must run before any named control such as CONVERTED_NOTE is touched, since the
            // controls are not available until it has run.
            InitializeComponent();

            pkgitem = p;

            // Both reads happen before any analyzer is built, because later analyzers receive
            // RegdFile_SeqNative and RegdFile_SeqWow.
            Read_VRegistry(p.FilePathName);
            Read_PackageHistory(p.FilePathName);

            // The null check lets a package without readable history skip the note rather than
            // fail.
            if (AnalOfPackageHistory != null && AnalOfPackageHistory.PackageWasConvertedFrom4x == true)
            {
                CONVERTED_NOTE.Content = "CONVERTED FROM 4.X";
                CONVERTED_NOTE.Visibility = System.Windows.Visibility.Visible;
            }

            // analyze the various aspects of the package

            AnalyzePackageName(p, IssueTrack);
            // Built first because the FTA and URL analyzers below take it as input.
            analyzed_appcapabilities = new Analyzer.AnalyzeApplicationCapabilities(p, IssueTrack);
            analyzed_applications = new Analyzer.AnalyzeApplications(p);
            // Built before AnalyzeInstallerCacheFiles, which receives it along with the font
            // analyzer.
            analyzed_shortcuts = new Analyzer.AnalyzeShortcuts(p, IssueTrack);
            // Receives both sequenced registries and the capabilities result, so it depends on the
            // reads and on the line above.
            analyzed_ftas = new Analyzer.AnalyzeFTAs(p, analyzed_appcapabilities, RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_urls = new Analyzer.AnalyzeURLs(p, analyzed_appcapabilities);
            analyzed_com = new Analyzer.AnalyzeCOM(p, RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);

            analyzed_browserExtensions = new Analyzer.AnalyzeBrowserExtensions(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_browserContextMenus = new Analyzer.AnalyzeBrowserContextMenu(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_browserHelperObjects = new Analyzer.AnalyzeBHO(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_browserExplorerBars = new Analyzer.AnalyzeBrowserExplorerBars(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            Analyze_UnknownBrowserExtensions(p, IssueTrack);

            analyzed_activexs = new Analyzer.AnalyzeActiveXs(p, IssueTrack);
            analyzed_apppaths = new Analyzer.AnalyzeAppPaths(p);
            analyzed_softwareclients = new Analyzer.AnalyzeSoftwareClients(p);
            analyzed_sxss = new Analyzer.AnalyzeSxSs(p, IssueTrack);
            analyzed_scripts = new Analyzer.AnalyzeScripts(p, IssueTrack);
            analyzed_DotNetFiles = new Analyzer.AnalyzeDotNetFiles(p.FilePathName, IssueTrack);

            // Takes the service list from the package manifest. Its result is reused by the driver
            // analyzer and by GenerateServiceAccountsList_Passive.
            analyzedServices = new Analyzer.AnalyzeServices(p.PkgAppxManifest.manifest.extensions.ServiceList, RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);

            analyzed_Fonts = new Analyzer.AnalyzeFonts(p, IssueTrack);
            analyzedODBC = new Analyzer.AnalyzeODBC(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            // Must come after analyzedServices, which it receives.
            analyzed_drivers = new Analyzer.AnalyzeDrivers(p.FilePathName, RegdFile_SeqNative, RegdFile_SeqWow, analyzedServices, IssueTrack);
            analyzed_wmiproviders = new Analyzer.AnalyzeWMIProviders(p.FilePathName, RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_officeplugins = new Analyzer.AnalyzeOfficePlugIns(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_directx = new Analyzer.AnalyzeDirectX(p, RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_timedtasks = new Analyzer.AnalyzeScheduledTasks(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_vcruntimes = new Analyzer.AnalyzeVcRuntimes(p, IssueTrack);
            analyzed_runkeys = new Analyzer.AnalyzeRunKeys(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_runoncekeys = new Analyzer.AnalyzeRunOnceKeys(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_installercachefiles = new Analyzer.AnalyzeInstallerCacheFiles(p.FilePathName, analyzed_shortcuts, analyzed_Fonts, pkgitem, IssueTrack);
            analyzed_policies = new Analyzer.AnalyzePolicies(RegdFile_SeqNative, RegdFile_SeqWow, IssueTrack);
            analyzed_envvars = new Analyzer.AnalyzeEnvVars(p, IssueTrack);

            AnalyzeVOfficePlugins();

            // Explorer integration counts either archive shell extensions or explorer integrations
            // reported by the BHO analyzer.
            if (p.Archive_NumShellEx > 0 || analyzed_browserHelperObjects.Count_ExplorerInteg > 0) { analyzed_commonappintegrations.Explorer = true; }
            // Any one of the four browser analyzers reporting something marks Internet Explorer
            // integration.
            if (analyzed_browserExtensions.VRegistryBrowserExtensionList.Count > 0 || analyzed_browserContextMenus.Count_BrowserContextMenus > 0 ||
                analyzed_browserHelperObjects.Count_BHOs > 0 || analyzed_browserExplorerBars.Count_BrowserExplorerBars > 0)
            {
                analyzed_commonappintegrations.InternetExplorer = true;
            }
            // Office is flagged when the Office plug-in analyzer's PinList is not empty.
            if (analyzed_officeplugins.OfficePlugIns.PinList.Count > 0) { analyzed_commonappintegrations.Office = true; }

            // The Examine .NET button is offered only for packages present on the client;
            // otherwise a note explains it was not added.
            if (p.IsAtClient == true)
            {
                TextNotAddedDotNet.Visibility = Visibility.Hidden;
                ButtonExamineDotNet.Visibility = Visibility.Visible;
                ButtonExamineDotNet.IsEnabled = true;
            }
            else
            {
                TextNotAddedDotNet.Visibility = Visibility.Visible;
                ButtonExamineDotNet.Visibility = Visibility.Hidden;
            }

            // The View .NET button starts hidden and is shown below only when cached results
            // exist.
            ButtonViewDotNet.Visibility = Visibility.Hidden;

            // For a published package the .NET examination runs right away, so the Examine button
            // is hidden whatever the outcome.
            if (p.IsPublishedGlobally == true || p.IsPublishedToUser == true)
            {
                HavePossibleFixes.HavePossibleDotNetFix = Analyze_ExamineDotNet();

                ButtonExamineDotNet.Visibility = Visibility.Hidden;

                // Results count only if the cache exists and has at least one item; an empty cache
                // is treated like a failed examination.
                if (analyzed_DotNetFilesCached != null && analyzed_DotNetFilesCached.Items.Count > 0)
                {
                    ButtonViewDotNet.Visibility = Visibility.Visible;
                    CouldNotExamineDotNet.Visibility = Visibility.Hidden;
                }
                else
                {
                    ButtonViewDotNet.Visibility = Visibility.Hidden;
                    CouldNotExamineDotNet.Visibility = Visibility.Visible;
                }
            }
            else
            {
                CouldNotExamineDotNet.Visibility = Visibility.Visible;
            }

            // Assemble the Display Object for Applications
            DisplayNewApps(p);

            // These flags collect results of the Display* calls below and are passed together to
            // DisplayNewSumary.
            bool HadShortcutOrFTA = false;
            bool HadCOM = false;
            bool HadFontsOrShortcutFonts = false;

            // Assemble the Display Object for Shortcuts

            bool HadShortcut = DisplayNewShortcuts(p);

            // Assemble the Display Object for FTAs

            HadShortcutOrFTA = DisplayNewFTAs(p);

            // Assemble the Display Object for URLs

            DisplayNewURLs(p);

            // Assemble the Display Object for BPLs

            DisplayNewBPLs(p);

            // Assemble the Display Object for AXs

            DisplayNewAXs(p);

            // Assemble the Display Object for ShellExtension

            DisplayNewSexts(p);
            // Built right after DisplayNewSexts and given _Anal_DisplaySextRow, so it receives
            // that collection as the call above left it.
            analyzed_shellextensions = new Analyzer.AnalyzeShellExtensions(p, _Anal_DisplaySextRow, IssueTrack);

            // Assemble the Display Object for COM

            HadCOM = DisplayNewComs(p);

            // Assemble the Display Object for ACs

            DisplayNewACs(p);

            // Assemble the Display Object for APs

            DisplayNewAPs(p);

            // Assemble the Display Object for SCs

            DisplayNewSCs(p);

            // Assemble the Display Object for SxSs

            DisplayNewSxSs(p);

            // Assemble the Display Object for Services

            DisplayNewSvcs(p);

            // Assemble the Display Object for Fonts

            HadFontsOrShortcutFonts = DisplayNewFonts(p);

            // Assemble the Display Object for Envs

            DisplayNewEnvs(p);

            // Assemble the Display Object for Objects

            DisplayNewObjects(p);

            // Assemble the Display Object for Scripts

            DisplayNewScripts(p);

            // Assemble the Summaries!

            DisplayNewSumary(p, HadShortcutOrFTA, HadShortcut, HadCOM, HadFontsOrShortcutFonts);

            // Runs after all Display* calls and before the panels are hidden.
            DisplayBigFix(p);

            // Every panel and path indicator is hidden first, and then only the two summary panels
            // are made visible, so the window opens on the summary.
            hideAllPanels();
            hideAllPathIndicators();

            AVD_Summary.Visibility = Visibility.Visible;
            AM_Summary.Visibility = Visibility.Visible;

            // The header fields come straight from the package item and its manifest identity.
            AppVFileName.Text = p.FilePathName;
            AppVPVAD.Text = p.Archive_PVAD;
            AppVGUID.Text = p.PkgAppxManifest.manifest.identity.PackageId;
            AppVVerGUID.Text = p.PkgAppxManifest.manifest.identity.VersionId;
            AppVVersion.Text = p.PkgAppxManifest.manifest.identity.Version;

            // In AutoFix mode DisplayBigFix is called again, and then GenerateTheBigFixScript runs
            // with both arguments true.
            if (stayhiddden == true)
            {
                DisplayBigFix(p);
                GenerateTheBigFixScript(true, true);
            }

        }

    }
}
