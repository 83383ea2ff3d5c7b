/*
 * Appends report sections for one package to an Open XML Word body. The sections cover environment
 * variable changes, Office plug-ins, EventLog message files, WMI providers, DirectX, scheduled
 * tasks and DotNet native images. Each method adds a styled heading and intro paragraph, then a
 * table from Doc_NewTable whose header and data rows reuse the same column list. It can finish
 * with a paragraph passed through DOC_AddNewPageToParagraph. Environment data comes from the
 * package manifest in p, and everything else from the shared _Stats object, which must already
 * hold analysis results. The events, WMI, DirectX and timed-task sections add nothing at all when
 * their analysis found nothing, and every element is appended in call order, so the caller's order
 * of calls sets the order of sections.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Xml.Serialization.Advanced;

using System.Management.Automation;
using System.Management.Automation.Runspaces;

using System.IO.Compression;


using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Shapes;

using System.ComponentModel;
using System.Resources;
using Microsoft.Win32;

using System.ComponentModel.Design;


using ICSharpCode.SharpZipLib.Zip;

using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Session;


using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using TextBox = System.Windows.Controls.TextBox;
using MenuItem = System.Windows.Controls.MenuItem;
using Label = System.Windows.Controls.Label;
using ComboBox = System.Windows.Controls.ComboBox;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using RadioButton = System.Windows.Controls.RadioButton;
using DataGridCell = System.Windows.Controls.DataGridCell;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using OpenXmlAttribute =
DocumentFormat.OpenXml.OpenXmlAttribute;
using System.Net.Sockets;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using D = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using DC = DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml;
using System.Diagnostics;
using AppV_Manage.AppVManifest;
using System.Security.AccessControl;
using System.Windows.Interop;
using System.Security.Principal;
using static AppV_Manage.PkgStatsPopup;
using System.Data.OleDb;
using DocumentFormat.OpenXml.Validation;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        /// <summary>
        /// Lists every environment variable change from the package manifest as a
        /// Variable/Type/Value row. The list is enumerated by foreach and then read through Count,
        /// so it must exist even when empty. An empty list produces a single "None" row instead, so
        /// this section always appears with its table.
        /// </summary>
        void Doc_AddEnvsPage(Body body, PkgItem p,
            bool EndWithNewPage)
        {

            Paragraph paragraphWarn = Doc_NewParagraph("LorroTiaHeader1",
                "Extension: Environment Variable details", false);
            body.AppendChild(paragraphWarn);
            Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                "Information any environment variables in the package.", false);
            body.AppendChild(paragraph3);

            // One entry per column, matching the three header cells; the entries add up to 6100,
            // the same total used by the WMI, DirectX and events tables.
            List<int> ColList = new List<int>() { 1000, 500, 4600 };
            Table t = Doc_NewTable(ColList);

            t.Append(Doc_InfoTable_NewHeaderRow(new List<String>() {
                "Variable",
                "Type",
                "Value" },
                ColList, "LorroTiaTableHeaderRow"));

            foreach (EnvironmentVariableChange EnvEntry in
                p.PkgAppxManifest.manifest.extensions.EnvironmentVarChanges)
            {

                string name = EnvEntry.name;
                string type;
                // Only two labels exist, so any change whose isInclude flag is false is reported
                // as "Delete".
                if (EnvEntry.isInclude) { type = "Include"; }
                else { type = "Delete"; }
                string value;
                // A change with no value still gets a row, with the Value cell given an empty
                // string in place of null.
                if (EnvEntry.value != null) { value = EnvEntry.value; }
                else { value = ""; }
                t.Append(Doc_InfoTable_NewRow(new List<string> {
                    name, type, value }, ColList, "LorroTiaNormal"));
            }

            // Runs after the loop, so the "None" row is only added when the loop added nothing;
            // the header row alone would otherwise be the whole table.
            if (p.PkgAppxManifest.manifest.extensions.EnvironmentVarChanges.Count == 0)
            {
                t.Append(Doc_InfoTable_NewRow(new List<String> {
                    "None",
                    "",
                    ""},
                    ColList, "LorroTiaNormal"));
            }


            body.Append(t);



            // The break is carried by an extra empty paragraph, so when EndWithNewPage is false
            // the section ends directly after the table.
            if (EndWithNewPage)
            {
                body.AppendChild(DOC_AddNewPageToParagraph(
                    Doc_NewParagraph("LorroTiaNormal", "", false)));
            }

        }







        /// <summary>
        /// Creates a page in the word document, with a heading of "Office Plug-in
        /// Information", detailing office plugins that would override any present
        /// on the target installation.
        /// </summary>
        /// <param name="body"></param>
        /// <param name="p"></param>
        /// <param name="EndWithNewPage">
        /// Set this to false it this page will be ending the document.
        /// </param>
        void Doc_AddOfficePage(Body body, PkgItem p, bool EndWithNewPage)
        {
            // The table rows are filled from the Text of controls on _Stats, so the document
            // reports exactly what those controls currently show rather than recomputing counts
            // from p.
            Paragraph paragraph2 = Doc_NewParagraph("LorroTiaHeader1",
                "Office Plug-in Information", false);
            body.AppendChild(paragraph2);

            Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                "Information any Office Plug-ins contained in the package.", false);
            body.AppendChild(paragraph3);

            // Three columns adding up to 5000, narrower than the 6100 total used by the
            // single-column and environment tables.
            List<int> ColList = new List<int>() {2000, 1500, 1500 };
            Table t = Doc_NewTable(ColList);

            t.Append(Doc_InfoTable_NewHeaderRow(new List<string>() {
                "Office App", "Count","Is Override?"},
                ColList, "LorroTiaTableHeaderRow"));


            // The seven applications are always listed in this fixed order, whether or not their
            // counts are zero, so unlike the other sections there is no "None" row here.
            t.Append(Doc_InfoTable_NewRow(new List<String> { "Word",
                    _Stats.AVS_Off_Word_Count.Text,
                    _Stats.AVS_Off_Word_ORide.Text}, ColList,
                    "LorroTiaNormal"));


            t.Append(Doc_InfoTable_NewRow(new List<String> { "Excel",
                    _Stats.AVS_Off_Excel_Count.Text,
                    _Stats.AVS_Off_Excel_ORide.Text}, ColList,
                    "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<String> { "PowerPoint",
                    _Stats.AVS_Off_PowerPoint_Count.Text,
                    _Stats.AVS_Off_PowerPoint_ORide.Text}, ColList,
                    "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<String> { "InfoPath",
                    _Stats.AVS_Off_InfoPath_Count.Text,
                    _Stats.AVS_Off_InfoPath_ORide.Text}, ColList,
                    "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<String> { "Outlook",
                    _Stats.AVS_Off_Outlook_Count.Text,
                    _Stats.AVS_Off_Outlook_ORide.Text}, ColList,
                    "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<String> { "Visio",
                    _Stats.AVS_Off_Visio_Count.Text,
                    _Stats.AVS_Off_Visio_ORide.Text}, ColList,
                    "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<String> { "Project",
                    _Stats.AVS_Off_Project_Count.Text,
                    _Stats.AVS_Off_Project_ORide.Text}, ColList,
                    "LorroTiaNormal"));
            body.Append(t);

            // Explains the Override column text: four positions, one per registry location, each a
            // dash, ML or OL.
            string Paragraph2 = "The Override column displays the four possible ";
                   Paragraph2 +=  "locations of override folders in the order HKLM-32bit, ";
                   Paragraph2 += "HKLM-64bit, HKCU-32bit, HKCU-64bit. ";
            Paragraph2 += "Dashes indicate no folder present, 'ML' indicates the folder " +
                "is present with the 'Merge With Local' property, and " +
                "'OL' indicates that the folder is present with the 'Override Local' property.";

            Paragraph paragraphOfficeExplanation2 = Doc_NewParagraph("LorroTiaNormal",
                Paragraph2, false);
            body.AppendChild(paragraphOfficeExplanation2);
            // This closing note is built unconditionally and appended in both branches below; only
            // the page break differs.
            string Paragraph3 = "If any Office Plug-ins are listed with the Override ";
                   Paragraph3 +=

                   "set, the package will cause any locally installed plug-ins to be hidden.";

            // Here the closing note itself carries the page break, so unlike the other sections no
            // extra empty paragraph is appended.
            if (EndWithNewPage)
            {
                body.AppendChild(DOC_AddNewPageToParagraph(
                    Doc_NewParagraph("LorroTiaNormal", Paragraph3, false)));
            }
            else
            {
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", Paragraph3, false));
            }
        }






        void Doc_Add_VEventsPage(Body body, PkgItem p, bool EndWithNewPage)
        {

            // With no registered EventLog entries the whole section is skipped, including any page
            // break, so the next section follows on from the previous one.
            if (_Stats.analyzedServices.VEventLogs.Count > 0)
            {
                Paragraph paragraphWarn = Doc_NewParagraph("LorroTiaHeader1",
                    "EventLog Message Handling Files", false);
                body.AppendChild(paragraphWarn);
                Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                    "Information on registered EventLog message handling files.", false);
                body.AppendChild(paragraph3);

                // Same column list as the environment table: 1000 + 500 + 4600 = 6100.
                List<int> ColList = new List<int>() { 1000, 500, 4600 };
                Table t = Doc_NewTable(ColList);

                t.Append(Doc_InfoTable_NewHeaderRow(new List<String>() {
                    "Name",
                    "Type",
                    "MessageFile" },
                    ColList, "LorroTiaTableHeaderRow"));

                // Each entry gives one row; TypesSupported is written through ToString, so the
                // Type cell shows whatever text that value produces.
                foreach (VEventLog e in _Stats.analyzedServices.VEventLogs)
                {
                    t.Append(Doc_InfoTable_NewRow(
                        new List<string> { e.name,
                                e.TypesSupported.ToString(),
                            e.EventMessageFile }, ColList, "LorroTiaNormal"));
                }

                body.Append(t);

                // The caveat is printed once, after the table, whenever the section appears.
                Paragraph paragraph2 = Doc_NewParagraph("LorroTiaNormal", "Events from the app" +
               " should be captured, but " +
               "will not be properly formatted.", false);
                body.AppendChild(paragraph2);

                if (EndWithNewPage)
                {
                    body.AppendChild(DOC_AddNewPageToParagraph(
                        Doc_NewParagraph("LorroTiaNormal", "", false)));
                }
            }
        }




        /// <summary>
        /// Adds a page for WMI provider discovered from the package.
        /// param name="EndWithNewPage">>
        /// Set this to false is this page will be ending the document.
        /// </param>
        void Doc_AddWmiProviderPage(Body body, PkgItem p,
            bool EndWithNewPage)
        {
            // The section appears if either list has entries; each of the two tables below is then
            // shown only if its own list is non-empty, so one table may be missing.
            if (_Stats.analyzed_wmiproviders.ProviderList.Count > 0
                ||
                _Stats.analyzed_wmiproviders.MofList.Count > 0)
            {

                Paragraph paragraphWarn = Doc_NewParagraph("LorroTiaHeader1",
                    "WMI Providers", false);
                body.AppendChild(paragraphWarn);

                if (_Stats.analyzed_wmiproviders.ProviderList.Count > 0)
                {

                    Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                        "Information on unsupported WMI Providers.", false);
                    body.AppendChild(paragraph3);

                    // Two columns of 3100 and 3000, again adding up to 6100.
                    List<int> ColList = new List<int>() {3100,3000 };
                    Table t = Doc_NewTable(ColList);

                    t.Append(Doc_InfoTable_NewHeaderRow(new List<string>() {
                "COM GUID", ".Net Dependency?"},
                ColList, "LorroTiaTableHeaderRow"));


                    foreach (AnalyzeWMIProvider e in
                        _Stats.analyzed_wmiproviders.ProviderList)
                    {

                        // GUID and DotNetDependency go straight into the cells as strings, one row
                        // per provider.
                        t.Append(
                        Doc_InfoTable_NewRow(new List<string>()
                        { e.GUID, e.DotNetDependency }, ColList, "LorroTiaNormal"));
                    }
                    body.Append(t);


                }


                //
                // Now show MOF file list, if any.
                //
                if (_Stats.analyzed_wmiproviders.MofList.Count > 0)
                {

                    Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                        "Information on detected unsupported WMI MOF Files.", false);
                    body.AppendChild(paragraph3);

                    List<int> ColList = new List<int>() { 6100 };
                    Table t = Doc_NewTable(ColList);

                    t.Append(Doc_InfoTable_NewHeaderRow(new List<string>() {
                "MOF File"}, ColList, "LorroTiaTableHeaderRow"));


                    // One row per MOF file entry, each shown as a single path cell.
                    foreach (String e in _Stats.analyzed_wmiproviders.MofList)
                    {

                        t.Append(
                        Doc_InfoTable_NewRow(
                        new List<string>()
                        { e }, ColList, "LorroTiaNormal"));
                    }
                    body.Append(t);


                }

                // Printed once after whichever tables were shown, not per table.
                Paragraph paragraphWarn2 = Doc_NewParagraph("LorroTiaNormal",
                    "Virtual WMI Providers are not supported.", false);
                body.AppendChild(paragraphWarn2);

                if (EndWithNewPage)
                {
                    body.AppendChild(DOC_AddNewPageToParagraph(
                        Doc_NewParagraph("LorroTiaNormal", "", false)));
                }
            }
        }


        /// <summary>
        /// Adds a page for DirectX discovered from the package.
        /// param name="EndWithNewPage">>
        /// Set this to false if thus page will be ending the document.
        /// </param>
        void Doc_AddDirectXPage(Body body, PkgItem p,
            bool EndWithNewPage)
        {
            // The whole section, both tables included, depends on HasDirectX; when it is false
            // nothing is appended.
            if (_Stats.analyzed_directx.HasDirectX)
            {
                Paragraph paragraphWarn = Doc_NewParagraph("LorroTiaHeader1",
                    "DirectX Installations", false);
                body.AppendChild(paragraphWarn);

                Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                    "Information on unsupported older DirectX Installations.", false);
                body.AppendChild(paragraph3);

                // A single column of 6100, the full total used by the wider tables.
                List<int> ColList = new List<int>() { 6100 };
                Table t = Doc_NewTable(ColList);

                t.Append(Doc_InfoTable_NewHeaderRow(new List<string>() {
                "Version"}, ColList, "LorroTiaTableHeaderRow"));


                foreach (string e in _Stats.analyzed_directx.versions)
                {
                    t.Append(
                        Doc_InfoTable_NewRow(new List<string>()
                        { e }, ColList, "LorroTiaNormal"));
                }

                // HasDirectX and versions are separate values, so the flag can be set while no
                // version string was collected; that case gets a "None" row.
                if (_Stats.analyzed_directx.versions.Count == 0)
                {
                    t.Append(Doc_InfoTable_NewRow(new List<string>() { "None" },
                        ColList, "LorroTiaNormal"));
                }
                body.Append(t);

                Paragraph paragraph2 = Doc_NewParagraph("LorroTiaNormal", "Information" +
               " on detected unsupported \"managed\" DirectX Installations.", false);
                body.AppendChild(paragraph2);

                // The managed table lists no versions: it has exactly one data row, "Present" or
                // "None", chosen by HasDotNetVersions.
                List<int> ColList2 = new List<int>() { 6100 };
                Table DotNetTable = Doc_NewTable(ColList2);

                DotNetTable.Append(Doc_InfoTable_NewHeaderRow(new List<string>() {
                "Version"}, ColList2, "LorroTiaTableHeaderRow"));

                if (_Stats.analyzed_directx.HasDotNetVersions)
                {
                    DotNetTable.Append(Doc_InfoTable_NewRow(new List<string>() {
                    "Present" }, ColList2, "LorroTiaNormal"));
                }
                else
                {
                    DotNetTable.Append(Doc_InfoTable_NewRow(new List<string>() {
                    "None" }, ColList2, "LorroTiaNormal"));
                }
                body.Append(DotNetTable);
                Paragraph paragraphWarn2 = Doc_NewParagraph("LorroTiaNormal",
                    "Virtual DirectX installations are not supported.", false);
                body.AppendChild(paragraphWarn2);



                // The break follows the closing warning, so the warning stays on this section's
                // page.
                if (EndWithNewPage)
                {
                    body.AppendChild(DOC_AddNewPageToParagraph(
                        Doc_NewParagraph("LorroTiaNormal", "", false)));
                }
            }
        }




        /// <summary>
        /// Adds a page for Timed Tasks discovered from the package.
        /// param name="EndWithNewPage">>
        /// Set this to false if thus page will be ending the document.
        /// </param>
        void Doc_AddTimedTasksPage(Body body, PkgItem p,
            bool EndWithNewPage)
        {
            // Gated only on HasScheduledTasks; when it is false the section, its table and any
            // page break are all skipped.
            if (_Stats.analyzed_timedtasks.HasScheduledTasks)
            {
                Paragraph paragraphWarn = Doc_NewParagraph("LorroTiaHeader1",
                    "Windows Timed Tasks", false);
                body.AppendChild(paragraphWarn);

                Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                    "Information on unsupported timed and event-driven" +
                    " scheduled tasks (Windows Task Scheduler).", false);
                body.AppendChild(paragraph3);

                List<int> ColList = new List<int>() { 6100 };
                Table t = Doc_NewTable(ColList);

                t.Append(Doc_InfoTable_NewHeaderRow(new List<string>() {
                "Path"}, ColList, "LorroTiaTableHeaderRow"));

                // The flag and the path list are checked separately, so a set flag with no
                // collected paths still yields a table with a single "None" row.
                if (_Stats.analyzed_timedtasks.Paths.Count > 0)
                {
                    foreach (string e in _Stats.analyzed_timedtasks.Paths)
                    {
                        t.Append(
                        Doc_InfoTable_NewRow(new List<string>()
                        { e }, ColList, "LorroTiaNormal"));
                    }
                }
                else
                {

                    t.Append(Doc_InfoTable_NewRow(new List<string>()
                    { "None" }, ColList, "LorroTiaNormal"));
                }

                body.Append(t);


                // The unsupported notice is shown once, after the path table.
                Paragraph paragraphWarn2 = Doc_NewParagraph("LorroTiaNormal",
                    "Virtual Timed Tasks are not supported.", false);
                body.AppendChild(paragraphWarn2);


                if (EndWithNewPage)
                {
                    body.AppendChild(DOC_AddNewPageToParagraph(
                        Doc_NewParagraph("LorroTiaNormal", "", false)));
                }
            }
        }








        /// <summary>
        /// Creates a page in the word document, with a heading of "Dot Net Information",
        /// that tabularizes the number and/or location of DotNet files discovered
        /// in the package. If there's a mismatch in the number of AUX and Native
        /// Image files, a warning is displayed as the performance gains will not
        /// very likely be realized on the target/user.
        /// </summary>
        /// <param name="body"></param>
        /// <param name="p"></param>
        /// <param name="EndWithNewPage">
        /// Set this to false it this page will be ending the document.
        /// </param>
        void Doc_AddDotNetPage(Body body, PkgItem p,
            bool EndWithNewPage)
        {
            // Always emitted, even when every count is zero, because the twelve count rows below
            // are added unconditionally.
            Paragraph paragraph2 = Doc_NewParagraph("LorroTiaHeader1",
                "Dot Net Information", false);
            body.AppendChild(paragraph2);

            Paragraph paragraph3 = Doc_NewParagraph("LorroTiaNormal",
                "Information any DotNet components in the package.", false);
            body.AppendChild(paragraph3);

            // Two columns of 2500 each, adding up to 5000.
            List<int> ColList = new List<int>() { 2500, 2500 };
            Table t = Doc_NewTable(ColList);

            t.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Category",
                "Count"}, ColList, "LorroTiaTableHeaderRow"));

            // ToString("N0") formats each count with group separators and no decimals in the
            // current culture; for example 1234 becomes "1,234" under an English (US) culture.
            t.Append(Doc_InfoTable_NewRow(new List<string> { "GAC dlls",
                    _Stats.analyzed_DotNetFiles.Num_GAC_dll.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "GAC32 dlls",
                    _Stats.analyzed_DotNetFiles.Num_GAC_32_dll.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "GAC64 dlls",
                    _Stats.analyzed_DotNetFiles.Num_GAC_64_dll.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "GAC MSIL dlls",
                    _Stats.analyzed_DotNetFiles.Num_GAC_MSIL_dll.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v2 Native dlls",
                    _Stats.analyzed_DotNetFiles.Num_NI_V2_dll.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v2 Native dll_aux",
                    _Stats.analyzed_DotNetFiles.Num_NI_V2_dll_aux.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v2 Native exes",
                    _Stats.analyzed_DotNetFiles.Num_NI_V2_exe.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v2 Native exe_aux",
                    _Stats.analyzed_DotNetFiles.Num_NI_V2_exe_aux.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v4 Native dlls",
                    _Stats.analyzed_DotNetFiles.Num_NI_V4_dll.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v4 Native dll_aux",
                    _Stats.analyzed_DotNetFiles.Num_NI_V4_dll_aux.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v4 Native exes",
                    _Stats.analyzed_DotNetFiles.Num_NI_V4_exe.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            t.Append(Doc_InfoTable_NewRow(new List<string> { "v4 Native exe_aux",
                    _Stats.analyzed_DotNetFiles.Num_NI_V4_exe_aux.ToString("N0")},
                    ColList, "LorroTiaNormal"));

            body.Append(t);

            // The explanation and the file listing appear only when the analysis set
            // Warning_MissingAux; otherwise the page ends with the count table.
            if (_Stats.analyzed_DotNetFiles.Warning_MissingAux) {
                string p2 = "Native images are compiled versions of " +
                    "DotNet components sometimes found in packages. " +
                     "These compilations occurred during or shortly after installation " +
                     "on the sequencer in an attempt to perform faster. When this " +
                     "compilation occurs two files are generated, an \"ni\" and " +
                     "and \"aux\", but if the sequencer doesn't catch both of the pair, " +
                     "they will not be used and Just-in-time DotNet compilation will be used. " +
                    "This implies a small performance penalty over that of the native application.";

                Paragraph paragraphDotNetExplanation
                    = Doc_NewParagraph("LorroTiaNormal", p2, false);

                body.AppendChild(paragraphDotNetExplanation);



                // Two columns, 500 for the index and 4500 for the path.
                List<int> ColList2 = new List<int>() { 500, 4500 };
                Table t2 = Doc_NewTable(ColList2);
                // The header row is built as an ordinary row in the bold style rather than through
                // Doc_InfoTable_NewHeaderRow.
                t2.Append(Doc_InfoTable_NewRow(new List<string> { "Index", "Filename" },
                        ColList2, "LorroTiaNormalBold"));

                // num counts pairs, not rows: both files of one pair share the same index.
                int num = 1;

                // For example, a first pair with both files gives two rows numbered 1, and a
                // second pair with only an ni path gives one row numbered 2.
                foreach (NiAuxPair niAuxPair in _Stats.analyzed_DotNetFiles.NIAux_FileList)
                {
                    // A null path is skipped, so a pair missing one half shows only the file that
                    // was found.
                    if (niAuxPair.NiFilepath != null) {
                        t2.Append(Doc_InfoTable_NewRow(
                            new List<string> { num.ToString(), niAuxPair.NiFilepath }, ColList2,
                            "LorroTiaNormal"));
                    }
                    if (niAuxPair.AuxFilepath != null) {
                        t2.Append(Doc_InfoTable_NewRow(
                            new List<string> { num.ToString(), niAuxPair.AuxFilepath }, ColList2,
                            "LorroTiaNormal"));
                    }
                    // Incremented once per pair even when both paths are null, in which case that
                    // index number never appears in the table.
                    num++;
                }
                body.Append(t2);
            }



            // Checked after the warning block, so the break comes last whether or not the native
            // image listing was added.
            if (EndWithNewPage)
            {
                body.AppendChild(DOC_AddNewPageToParagraph(
                    Doc_NewParagraph("LorroTiaNormal", "", false)));
            }

        }





    }
}
