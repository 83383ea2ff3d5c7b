/*
 * Turns a parsed registry tree (RKey nodes with RValue children) into PowerShell command lines,
 * appended in order to a list the caller supplies. Two pairs of builders produce different text:
 * one uses built-in cmdlets such as Test-Path, New-Item, Set-Item and Set-ItemProperty, and the
 * other emits calls to New-PassiveRegistryKeyIfNotPresent and Move-PassiveRegistryKey. The
 * recursive DuplicateNodeToHere methods walk the tree and call the matching single-line builders,
 * which quote and escape every argument. The pkgitem field is shared state read during the walk to
 * translate value data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gat.Controls;
using Microsoft.Win32;
using AppV_Manage.Analyzer;


namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for PkgStatsPopup.xaml
    /// </summary>
    public partial class PkgStatsPopup : Window
    {

      

        #region "Properties and Variables and Strings"

        /// <summary>
        /// Handed to translatepaths for every value written by the DuplicateNodeToHere methods, so
        /// it is read during each walk.
        /// </summary>
        private PkgItem pkgitem;
        private AnalyzePackageHistory AnalOfPackageHistory;

        RegDatFile RegdFile_SeqNative=null;
        RegDatFile RegdFile_SeqWow=null;

        int Count_RegMergeKeys=0;
        int Count_RegOverrideKeys=0;
        int Count_RegDeletionKeys=0;

        int Count_RegValues = 0;
        int Count_RegDeletionValues = 0;

        //these are the objects to contain the results of analysis of each thingy
        public AnalyzeDotNetFiles analyzed_DotNetFiles;
        public AnalyzeDotNetCached analyzed_DotNetFilesCached;
        public AnalyzeCOM analyzed_com;

       
        public AnalyzeODBC analyzedODBC;
        public AnalyzeDrivers analyzed_drivers;
        public AnalyzeWMIProviders analyzed_wmiproviders;

        public AnalyzeApplications analyzed_applications;
        public AnalyzeShortcuts analyzed_shortcuts;
        public AnalyzeFTAs analyzed_ftas;
        public AnalyzeURLs analyzed_urls;
        public AnalyzeBrowserExtensions analyzed_browserExtensions;
        public AnalyzeBrowserContextMenu analyzed_browserContextMenus;
        public AnalyzeBHO analyzed_browserHelperObjects;
        public AnalyzeBrowserExplorerBars analyzed_browserExplorerBars;
        public AnalyzeActiveXs analyzed_activexs;
        public AnalyzeShellExtensions analyzed_shellextensions;
        public AnalyzeApplicationCapabilities analyzed_appcapabilities;
        public AnalyzeAppPaths analyzed_apppaths;
        public AnalyzeSoftwareClients analyzed_softwareclients;
        public AnalyzeSxSs analyzed_sxss;
        public AnalyzeServices analyzedServices;
        public AnalyzeFonts analyzed_Fonts;
        public AnalyzeScripts analyzed_scripts;
        public AnalyzeOfficePlugIns analyzed_officeplugins;
        public AnalyzeDirectX analyzed_directx;
        public AnalyzeScheduledTasks analyzed_timedtasks;
        public AnalyzeVcRuntimes analyzed_vcruntimes;
        public AnalyzeRunKeys analyzed_runkeys;
        public AnalyzeRunOnceKeys analyzed_runoncekeys;
        public AnalyzePolicies analyzed_policies;
        public AnalyzeEnvVars analyzed_envvars;
        public AnalyzeInstallerCacheFiles analyzed_installercachefiles;

        int nTotalFTAProgIdItems = 0;
        int nFTAOnly = 0;
        int nFTANormal = 0;
        int nFTASpecial = 0;
        int nProgIdOnly = 0;
        #endregion
     

        #region "Script Content Generators"

        /// <summary>
        /// Walks the tree depth first, writing this key's creation line before anything beneath it,
        /// then all child subtrees, then this key's own values. For example, node Shell under
        /// MyProg with child open and a default value gives, in order: create MyProg\Shell, create
        /// MyProg\Shell\open, then Set-Item on MyProg\Shell.
        /// </summary>
        private void DuplicateNodeToHere(List<string> script, RKey node, string hive, string progidkenstring)
        {
        

            script.Add(ScriptMakeKey(hive, progidkenstring + "\\" + node.Name));

            // Null and empty child lists are both skipped, so a leaf key yields only its creation
            // line.
            if ((node.ChildNodes != null) && (node.ChildNodes.Count > 0))
            {
                //foreach child node DuplicateThisKey
                foreach (RKey childnode in node.ChildNodes)
                {
                    DuplicateNodeToHere(script, childnode, hive, progidkenstring + "\\" + node.Name);
                }
            }
            if ((node.ChildValues != null) && (node.ChildValues.Count > 0))
            {
                //foreach child value setitem its path containing this key to this value
                foreach (RValue val in node.ChildValues)
                {
                    // Data is read as a string and path-translated, so every value is written as
                    // string data whatever its original type.
                    string datastring = MainWindow.StringTranslationClass.translatepaths(pkgitem, val.GetAsString(), false);
                    script.Add(ScriptMakeRegSZ(hive, progidkenstring + "\\" + node.Name, val.Name, datastring));
                }
            }


        }



        /// <summary>
        /// Same walk and line order as DuplicateNodeToHere, but it emits the passive helper call
        /// for each key instead of New-Item.
        /// </summary>
        private void DuplicateNodeToHere_Passive(List<string> script, RKey node, string hive, string progidkenstring)
        {

            script.Add(ScriptMakeKey_Passive(hive, progidkenstring + "\\" + node.Name));

            if ((node.ChildNodes != null) && (node.ChildNodes.Count > 0))
            {
                //foreach child node DuplicateThisKey
                foreach (RKey childnode in node.ChildNodes)
                {
                    DuplicateNodeToHere_Passive(script, childnode, hive, progidkenstring + "\\" + node.Name);
                }
            }
            if ((node.ChildValues != null) && (node.ChildValues.Count > 0))
            {
                //foreach child value setitem its path containing this key to this value
                foreach (RValue val in node.ChildValues)
                {
                    string datastring = MainWindow.StringTranslationClass.translatepaths(pkgitem, val.GetAsString(), false);
                    script.Add(ScriptMakeRegSZ_Passive(hive, progidkenstring + "\\" + node.Name, val.Name, datastring));
                }
            }


        }
        private string ScriptMakeKey(string hive, string keyname)
        {
            // Builds the provider path hive + ":\" + key. For example, HKLM and Software\A'B give
            // 'HKLM:\Software\A''B'. The Test-Path guard leaves existing keys alone, and -Force
            // creates missing parent keys.
            string path = EscapeSingleQuotes(hive + ":\\" + keyname);
            return "If (!(Test-Path '" + path + "') ) { New-Item -Path '" + path + "' -Force }";
        }


        private string ScriptMakeKey_Passive(string hive, string keyname)
        {

            // Uses double-quoted arguments, so DoubleQuoteMe must escape backticks, $ and quotes
            // to stop PowerShell from expanding them.
            return "New-PassiveRegistryKeyIfNotPresent -Hive " + DoubleQuoteMe(hive) + " -Key " +
                DoubleQuoteMe(keyname);
        }


        private string ScriptMakeRegSZ(string hive, string keyname, string valuename, string valuedata)
        {
            string baseResult;
            // A null or empty value name means the key's default value, which is set with Set-Item
            // on the key itself rather than Set-ItemProperty.
            if ((valuename != null) && (valuename.Length > 0))
            {
                baseResult = "Set-ItemProperty -Path '" + EscapeSingleQuotes(hive + ":\\" + keyname) + "'";
                baseResult = baseResult + " -Name '" + EscapeSingleQuotes(valuename) + "'";
                baseResult = baseResult + " -Value '" + EscapeSingleQuotes(valuedata) + "'";
            }
            else
            {
                baseResult =baseResult= "Set-Item -Path '" + EscapeSingleQuotes(hive + ":\\" + keyname) + "'";
                baseResult = baseResult + " -Value '" + EscapeSingleQuotes(valuedata) + "'";
            }
            return baseResult;
        }


        private string ScriptMakeRegSZ_Passive(string hive, string keyname, string valuename, string valuedata)
        {
            string baseResult;
            if ((valuename != null) && (valuename.Length > 0))
            {
                // The text produced is identical to ScriptMakeRegSZ, since SingleQuoteMe adds the
                // same quotes around the same escaping.
                baseResult = "Set-ItemProperty -Path " + SingleQuoteMe(hive + ":\\" + keyname);
                baseResult = baseResult + " -Name " + SingleQuoteMe(valuename);
                baseResult = baseResult + " -Value " + SingleQuoteMe(valuedata);
            }
            else
            {
                baseResult =baseResult= "Set-Item -Path " + SingleQuoteMe(hive + ":\\" + keyname);
                baseResult = baseResult + " -Value " + SingleQuoteMe( valuedata);
            }
            return baseResult;
        }

        private string ScriptMoveRegKey(string fromHive, string fromkey, string toHive, string toKey)
        {

            // All four arguments are single-quoted, so their contents reach the helper literally.
            return "Move-PassiveRegistryKey -FromHive " + SingleQuoteMe(fromHive) + " -ParentKey " + SingleQuoteMe(fromkey) + " -ToHive " + SingleQuoteMe(toHive) + " -RelativeKey " + SingleQuoteMe(toKey);

        }

        private string DoubleQuoteMe(string input)
        {
            // Backticks are doubled first so the backticks added before $ and " are not doubled
            // again. For example, a$b"c becomes "a`$b`"c". A null input stays null and
            // concatenates as empty, giving "".
            string escaped = input == null ? input : input.Replace("`", "``").Replace("$", "`$").Replace("\"", "`\"");
            return "\"" + escaped + "\"";
        }
        private string SingleQuoteMe(string input)
        {
            return "'" + EscapeSingleQuotes(input) + "'";
        }

        private string EscapeSingleQuotes(string input)
        {
            // Doubling a single quote is how PowerShell writes one inside a single-quoted string.
            // Null passes through unchanged, so SingleQuoteMe(null) yields ''.
            return input == null ? input : input.Replace("'", "''");
        }

        #endregion

    }
}
