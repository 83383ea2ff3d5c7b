/*
 * Looks for ODBC configuration in the package's native and Wow registry data and records which
 * keys carry override-local or deletion markers. The constructor runs Check4ODBC on the machine
 * and user Software\ODBC keys of each supplied file; Check4ODBC inspects the ODBC key and its
 * ODBC.INI and ODBCINST.INI subkeys, then hands a fixed set of named subkeys to Check4Markers,
 * which fills the lists. Non-empty keys, overrides and deletions lists raise issues 40, 41 and 42
 * respectively.
 */
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeODBC
    {
        public List<string> overrides
        {
            get { return _overrides; }
        }
        public List<string> deletions
        {
            get { return _deletions; }
        }
        public List<string> keys
        {
            get { return _keys; }
        }

        /// <summary>
        /// Entries are full key paths built by concatenation, e.g.
        /// Registry\MACHINE\Software\ODBC\ODBCINST.INI\ODBC Drivers; the same path can appear once
        /// per registry file holding it.
        /// </summary>
        private List<string> _overrides = new List<string>();
        private List<string> _deletions = new List<string>();
        /// <summary>
        /// Only named subkeys reached through Check4Markers land here; the ODBC, ODBC.INI and
        /// ODBCINST.INI keys themselves never do.
        /// </summary>
        private List<string> _keys = new List<string>();

        public AnalyzeODBC(RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow, Analyze_IssueTracking IssueTrack)
        {
            string keyname_61 = "Registry\\MACHINE\\Software\\ODBC";
            string keyname_23 = "Registry\\USER\\Software\\ODBC";

            // Check4ODBC catches its own exceptions, so one failing key still lets the remaining
            // calls run.
            try
            {
                if (RegdFile_SeqNative != null)
                {
                    Check4ODBC(RegdFile_SeqNative, keyname_61);
                    Check4ODBC(RegdFile_SeqNative, keyname_23);
                }

                if (RegdFile_SeqWow != null)
                {
                    Check4ODBC(RegdFile_SeqWow, keyname_61);
                    Check4ODBC(RegdFile_SeqWow, keyname_23);
                }
            }
            catch
            {

            }
            // The issue checks run after the try, so they reflect whatever was collected even
            // after a failure.
            if (_keys.Count > 0)
            {
                IssueTrack.AddIssue(40);
            }
            if (_overrides.Count > 0)
            {
                IssueTrack.AddIssue(41);
            }
            if (_deletions.Count > 0)
            {
                IssueTrack.AddIssue(42);
            }
        }

        private void Check4ODBC(RegDatFile RegdFile, string sKeyname)
        {
            try //Try Catch will take care of null exception without checking for each NULL which is necessary
            {
                if (RegdFile != null)
                {
                    RKey odbc1 = RegdFile.OpenKey(sKeyname);
                    if (odbc1 != null)
                    {
                        // A key carrying both markers is listed in both overrides and deletions.
                        if (odbc1.KeyHas_OverrideLocal)
                        {
                            _overrides.Add(sKeyname);
                        }
                        if (odbc1.KeyHas_DeletionMarker)
                        {
                            _deletions.Add(sKeyname);
                        }
                        // Subkeys are looked up only when the ODBC key has child keys; otherwise
                        // only its own markers are recorded.
                        if (odbc1.ChildNodes != null)
                        {
                            RKey odbc2 = odbc1.FindSubkey("ODBC.INI");
                            if (odbc2 != null)
                            {
                                if (odbc2.KeyHas_OverrideLocal)
                                {
                                    overrides.Add(sKeyname + "\\ODBC.INI");
                                }
                                if (odbc2.KeyHas_DeletionMarker)
                                {
                                    deletions.Add(sKeyname + "\\ODBC.INI");
                                }
                                if (odbc2.ChildNodes != null)
                                {
                                    Check4Markers(odbc2, sKeyname + "\\ODBC.INI", "ODBC");
                                    Check4Markers(odbc2, sKeyname + "\\ODBC.INI", "ODBC Data Sources");
                                    Check4Markers(odbc2, sKeyname + "\\ODBC.INI", "Data Source Specification");
                                    Check4Markers(odbc2, sKeyname + "\\ODBC.INI", "Default");
                                }
                            }
                            RKey odbc3 = odbc1.FindSubkey("ODBCINST.INI");
                            if (odbc3 != null)
                            {
                                if (odbc3.KeyHas_OverrideLocal)
                                {
                                    overrides.Add(sKeyname + "\\ODBCINST.INI");
                                }
                                if (odbc3.KeyHas_DeletionMarker)
                                {
                                    deletions.Add(sKeyname + "\\ODBCINST.INI");
                                }
                                if (odbc3.ChildNodes != null)
                                {
                                    Check4Markers(odbc3, sKeyname + "\\ODBCINST.INI", "ODBC Core");
                                    Check4Markers(odbc3, sKeyname + "\\ODBCINST.INI", "ODBC Drivers");
                                    Check4Markers(odbc3, sKeyname + "\\ODBCINST.INI", "Driver Specification");
                                    Check4Markers(odbc3, sKeyname + "\\ODBCINST.INI", "Default Driver");
                                    Check4Markers(odbc3, sKeyname + "\\ODBCINST.INI", "ODBC Translators");
                                    Check4Markers(odbc3, sKeyname + "\\ODBCINST.INI", "Translator Specification");
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }
        private void Check4Markers(RKey basekey, string basename, string match)
        {
            // A missing subkey adds nothing to any list.
            RKey markey = basekey.FindSubkey(match);
            if (markey != null)
            {
                if (markey.KeyHas_OverrideLocal)
                {
                    overrides.Add(basename + "\\" + match);
                }
                // The deletion test decides keys membership: a deleted subkey goes only to
                // deletions (plus overrides if marked), while any other found subkey goes to keys,
                // including one marked override-local.
                if (markey.KeyHas_DeletionMarker)
                {
                    deletions.Add(basename + "\\" + match);
                }
                else
                {
                    _keys.Add(basename + "\\" + match);
                }
            }
        }
    }
}
