/*
 * Builds four sections of a Word report about an App-V package: an extensions summary, application
 * and executable detail, shortcut detail, and file type association detail. Each method appends to
 * the same Body in a fixed pattern. The pattern is a heading paragraph, an intro paragraph, then a
 * table made with Doc_NewTable and filled through the Doc_InfoTable_* row helpers, then an
 * optional page break. The data comes from the PkgItem argument and from the shared _Stats
 * analysis object. The shortcut and FTA pages also add icon image parts to the main document part
 * and advance the shared imagecount field. Sections appear in the document in the order the
 * methods are called.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.IO;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        /* ********** THIS IS FOR A DOC ********** */

        private void Doc_AddExtSummaryPage(DocumentFormat.OpenXml.Wordprocessing.Body body, PkgItem p, bool EndWithNewPage)
        {

            // Writes one summary row per extension category, in a fixed order. Counts come from
            // PkgItem's Archive_ counters, or are computed here from _Stats lists. The Notes cell
            // is filled only when a check below finds a potential issue, and stays empty
            // otherwise.
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions Summary"));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the App-V 'Extensions' used when Publishing."));

            // Three entries, one per header column (Item, Count, Notes). The same list goes to the
            // table and to every row so they stay aligned.
            List<int> myloc = new List<int>() { 1500, 1500, 2000 };
            Table table = Doc_NewTable(myloc);

            table.Append(Doc_InfoTable_NewHeaderRow(new List<String>() {
                "Item", "Count", "Notes"}, myloc, "LorroTiaTableHeaderRow"));

            // ToString("N0") formats with group separators and no decimals under the current
            // culture, e.g. 12345 becomes "12,345" in en-US.
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Applications", p.Archive_NumAppIDs.ToString("N0"), ""}, myloc, "LorroTiaNormal"));

            // For the Shortcut Notes we're going to check the results of Anal_DisplayShortcutRow
            string myshortnotes = "";
            // Only the first shortcut row with shortcutisbadbool set produces notes, because of
            // the break below. The space, '%' and CMD/BAT reasons therefore describe that one
            // shortcut, not every bad one. With no bad rows the notes stay empty.
            foreach (Anal_DisplayShortcutRow myrow in _Stats.Anal_DisplayShortcutRow)
            {
                if (myrow.shortcutisbadbool)
                {
                    myshortnotes = "At least one shortcut is ill-formed. ";
                    if (myrow.shortcutisbad_Space_bool)
                        myshortnotes = myshortnotes + " Shortcut names may not end in a space. ";
                    if (myrow.shortcutisbad_Pct_bool)
                        myshortnotes = myshortnotes + " Shortcut names may not end contain '%'; often happens with converted packages. ";
                    if (myrow.shortcutisbad_CmdBat_bool)
                        myshortnotes = myshortnotes + " Shortcut may not target of CMD and BAT; convert to cmd.exe /c to file. ";
                    break;
                }
            }
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Shortcuts", p.Archive_NumShortcuts.ToString("N0"), myshortnotes}, myloc, "LorroTiaNormal"));

            // For the FTA Notes we'll count the named extensions and detect whether the pid format is bad

            int numfta = 0;
            String myftanotes = ""; 
            // The FTA count is not the number of rows but the number of rows whose fex_name is
            // non-null and non-empty. For example, three rows named ".txt", "" and null give 1.
            // There is no break here, so any flagged ProgID row sets the same fixed note.
            foreach (Anal_DisplayFtaRow myrow in _Stats.Anal_DisplayFtaRow)
            {
                if (myrow.fex_name != null &&
                    myrow.fex_name.Length > 0)
                    numfta++;

                if (myrow.pid_notsupportedformatbool)
                {
                    myftanotes = "At least one FTA has an ill-formed ProgID.  ProgIDs may not end in a '/' character.";
                }
            }
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "FTAs", numfta.ToString("N0"), myftanotes}, myloc, "LorroTiaNormal"));

            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "URLs", p.Archive_NumProto.ToString("N0"), ""}, myloc, "LorroTiaNormal"));

            

            // For the BEx Notes we'll detect any warnings and any browser extension issues
            string mybexnotes = "";
            int numbex = 0;
            // numbex counts rows that carry any warning text. mywarnings is read with .Length, so
            // each row must have a non-null string.
            foreach (Anal_DisplayBplRow myrow in _Stats.Anal_DisplayBplRow)
            {
                if (myrow.mywarnings.Length > 0)
                    numbex++;
            }
            // The note appears if any row has a warning or if any of the four analyzed
            // browser-extension counters is positive. The Count cell shows the total number of BPL
            // rows, not numbex.
            if (numbex > 0 ||
                _Stats.analyzed_browserExtensions.Count_BrowserExtensionsExtenallyPublishedBadly > 0 ||
                _Stats.analyzed_browserExtensions.Count_BrowserExtensionsInternalOnly > 0 ||
                _Stats.analyzed_browserExtensions.Count_BrowserIssuesOverides > 0 ||
                _Stats.analyzed_browserExtensions.Count_BrowserIssuesDeletions > 0)
            {
                mybexnotes = "There are potential issues with at least some Browser Extensions.";
            }
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Browser Add-ins", _Stats.Anal_DisplayBplRow.Count.ToString("N0"), mybexnotes}, myloc, "LorroTiaNormal"));


            // Sub-rows under Browser Add-ins leave Item empty, put the sub-type label in the Count
            // column and the display text in Notes. When explorer bars were counted, a fixed note
            // replaces the display text.
            if (_Stats.analyzed_browserExplorerBars.Count_BrowserExplorerBars > 0)
            {
                string mynotes = "Internal only, not subject to JitV";
                table.Append(Doc_InfoTable_NewRow(new List<String>() {
                    "", "Explorer Bars", mynotes}, myloc, "LorroTiaNormal"));
            }
            else
            {
                // Without counted explorer bars, the precomputed display text from _Stats is shown
                // unchanged, as in the sub-rows that follow.
                table.Append(Doc_InfoTable_NewRow(new List<String>() {
                    "", "Explorer Bars", _Stats.DISP_BPLS_nEB.Text}, myloc, "LorroTiaNormal"));
            }
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "", "Tool Bands", _Stats.DISP_BPLS_nTB.Text}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "", "BHOs", _Stats.DISP_BPLS_nBHO.Text}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "", "BExt COMs", _Stats.DISP_BPLS_nBE_Com.Text}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "", "BExt Scripts", _Stats.DISP_BPLS_nBE_Script.Text}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "", "BExt Exec", _Stats.DISP_BPLS_nBE_Exec.Text}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "", "Context Menu", _Stats.DISP_BPLS_nBCM.Text}, myloc, "LorroTiaNormal"));
            // The Other Types row is left out only when the display text equals "Other(unknown):
            // 0" exactly. string.Equals is ordinal and case-sensitive, so any other wording shows
            // the row.
            if ( ! _Stats.DISP_BPLS_nOther.Text.Equals("Other(unknown): 0"))
            {
                table.Append(Doc_InfoTable_NewRow(new List<String>() {
                    "", "Other Types", _Stats.DISP_BPLS_nOther.Text}, myloc, "LorroTiaNormal"));
            }

            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "ActiveX", p.Archive_NumActiveX.ToString("N0"), ""}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "ShellExt", p.Archive_NumShellEx.ToString("N0"), ""}, myloc, "LorroTiaNormal"));

            // For the Com Notes we'll turn on if any has_DCOM
            String mycomnotes = "";
            // The first COM row with has_DCOM sets the note and stops the scan. The Count cell
            // comes from the package counter, not from this list.
            foreach (Anal_DisplayComRow myrow in _Stats.Anal_DisplayComRow)
            {
                if (myrow.has_DCOM)
                {
                    mycomnotes = "At least one COM Object is registered as a Remote Com (DCOM).";
                    break;
                }
            }
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "COM", p.Archive_NumCom.ToString("N0"), mycomnotes}, myloc, "LorroTiaNormal"));

            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "App Capabilities", p.Archive_NumApplicationCapabilities.ToString("N0"), ""}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "App Paths", p.Archive_NumAppPaths.ToString("N0"), ""}, myloc, "LorroTiaNormal"));
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Software Clients", p.Archive_NumSoftwareClients.ToString("N0"), ""}, myloc, "LorroTiaNormal"));

            // For the SxS Notes we'll turn on if any number
            String mysxsnotes = "";
            // Any positive SxS count triggers the note. The count itself is shown either way.
            if (p.Archive_NumSxS > 0)
                mysxsnotes = "Potential Security vulnerabilities.";
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Side-X-Sides", p.Archive_NumSxS.ToString("N0"), mysxsnotes}, myloc, "LorroTiaNormal"));

            // For the Services Notes we'll turn on if any service was ignored
            String mysvcnotes = "";
            // The note depends only on the analyzed services counter. The Count cell still shows
            // the package's Archive_NumServices.
            if (_Stats.analyzedServices.Count_ServicesNotLocalMachine > 0)
                mysvcnotes = "There was at least one application installed service that was ignored due to the logon account of the service.";
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Services", p.Archive_NumServices.ToString("N0"), mysvcnotes}, myloc, "LorroTiaNormal"));

            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Fonts", p.Archive_NumFonts.ToString("N0"), ""}, myloc, "LorroTiaNormal"));

            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Env Vars", p.Archive_NumEnv.ToString("N0"), ""}, myloc, "LorroTiaNormal"));

            // Because scripts are machine and user ones we should build the test
            int myscriptcnt = 0;
            // The Scripts count is the number of defined script slots: up to four machine slots
            // (add, publish, remove, unpublish) and two user slots (publish, unpublish), so 0 to
            // 6. For example, a machine publish plus a user publish gives 2. Only the two script
            // containers are null-checked; manifest itself must be non-null.
            if (p.PkgAppxManifest.manifest.MachineScripts != null)
            {
                if (p.PkgAppxManifest.manifest.MachineScripts.add != null)
                    myscriptcnt++;
                if (p.PkgAppxManifest.manifest.MachineScripts.publish != null)
                    myscriptcnt++;
                if (p.PkgAppxManifest.manifest.MachineScripts.remove != null)
                    myscriptcnt++;
                if (p.PkgAppxManifest.manifest.MachineScripts.unpublish != null)
                    myscriptcnt++;
            }
            if (p.PkgAppxManifest.manifest.UserScripts != null)
            {
                if (p.PkgAppxManifest.manifest.UserScripts.publish != null)
                    myscriptcnt++;
                if (p.PkgAppxManifest.manifest.UserScripts.unpublish != null)
                    myscriptcnt++;
            }
            table.Append(Doc_InfoTable_NewRow(new List<String>() {
                "Scripts", myscriptcnt.ToString("N0"), ""}, myloc, "LorroTiaNormal"));

            // The table is appended to the body only after all of its rows are built.
            body.Append(table);

            // The page break is carried by an empty paragraph passed through
            // DOC_AddNewPageToParagraph, so later sections start on a new page.
            if (EndWithNewPage) body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "")));
        }

        /// <summary>
        /// Writes two tables. The first covers applications from applist; the second covers
        /// executables from nonapplist that are not exposed as applications. Both read from
        /// _Stats.analyzed_applications.
        /// </summary>
        private void Doc_AddApplicationsPage(DocumentFormat.OpenXml.Wordprocessing.Body body, PkgItem p, bool EndWithNewPage)
        {

            // Results of Analyze process, by Application and LOBApplication
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Application Detail"));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the identified Applications."));

            // Five entries to match the five header labels below.
            List<int> myloc = new List<int>() { 500, 500, 500, 500, 3000 };
            Table table = Doc_NewTable(myloc);

            table.Append(Doc_InfoTable_NewHeaderRow(new List<String>() {
                "Internal", "Type", "Manifest", "Version", "Path"}, myloc, "LorroTiaTableHeaderRow"));

            // Cells are added in header order: Internal, Type, Manifest, Version, Path. Any change
            // to the Add order must keep that match. Internal is the targetinpackage bool printed
            // as "True" or "False".
            foreach (AnalyzedApplication myaa in _Stats.analyzed_applications.applist)
            {
                List<string> mystringarray = new List<string>();
                mystringarray.Add(myaa.app.targetinpackage.ToString());

                // Bit-ness & WinType
                string mybw = "";
                string myetype = "";
                // Only targets inside the package have bit-ness and manifest data. Bit-ness and
                // window type merge into one Type string, e.g. x64 with Gui gives "64-bit Win".
                if (myaa.app.targetinpackage)
                {
                    switch (myaa.bitwin.exebittype)
                    {
                        case ExeBitType.x86:
                            mybw = "32-bit ";
                            break;
                        case ExeBitType.x64:
                            mybw = "64-bit ";
                            break;
                        case ExeBitType.AnyCPU:
                            mybw = "AnyCPU";
                            break;
                        case ExeBitType.NOTPEFORMAT:
                            mybw = "Unknown";
                            break;
                        default:
                            mybw = "??-bit ";
                            break;
                    }
                    // Window type values other than the three listed add nothing, leaving only the
                    // bit-ness text in the cell.
                    switch (myaa.bitwin.exewintype)
                    {
                        case ExeWinType.Native:
                            mybw = mybw + "Native";
                            break;
                        case ExeWinType.Gui:
                            mybw = mybw + "Win";
                            break;
                        case ExeWinType.Console:
                            mybw = mybw + "Console";
                            break;
                    }

                    mystringarray.Add(mybw);

                    // The Manifest cell is the enum name alone when the type is None. Otherwise
                    // the elevation value and " uiAccess=" plus the bool are appended, giving
                    // "<type> <elevation> uiAccess=False".
                    myetype = myaa.AnalyzedExeManifest.ManifestType.ToString();
                    if (myaa.AnalyzedExeManifest.ManifestType != ManifestTypes.None)
                    {
                        myetype = myetype + " " + myaa.AnalyzedExeManifest.ManifestHasElevation.ToString();
                        myetype = myetype + " uiAccess=" + myaa.AnalyzedExeManifest.ManifestUIAccess.ToString();
                    }
                    mystringarray.Add(myetype);
                }
                else
                {
                    // Targets outside the package are not inspected. Type shows "n/a" and Manifest
                    // gets the still-empty myetype, so the row keeps all five cells.
                    string tmp = "n/a";
                    mystringarray.Add(tmp);                 // pe-bits            
                    mystringarray.Add(myetype);             // manifest info ... this will be empty
                }

                // A null version becomes an empty cell so the Path value stays in the last column.
                if (myaa.app.visualelements.version != null)
                    mystringarray.Add(myaa.app.visualelements.version);
                else
                    mystringarray.Add("");

                mystringarray.Add(myaa.app.target);
                table.Append(Doc_InfoTable_NewRow(mystringarray, myloc, "LorroTiaNormal"));
            }
            // A single placeholder row marks an empty application list.
            if (_Stats.analyzed_applications.applist.Count == 0)
                table.Append(Doc_InfoTable_NewRow(new List<String>() {
                    "None", "", "", ""}, myloc, "LorroTiaNormal"));
            body.Append(table);


            body.AppendChild(Doc_NewParagraph("LorroTiaNormal"
                , "Information about the identified exes in package that are not externally exposed Applications."));

            // Four entries to match the four headers of the non-application table.
            List<int> mynonappsloc = new List<int>() { 500, 500, 500, 4600 };
            Table table2 = Doc_NewTable(mynonappsloc);

            table2.Append(Doc_InfoTable_NewHeaderRow(new List<String>() {
                "Bit-ness", "Type", "Manifst", "Path"}, mynonappsloc, "LorroTiaTableHeaderRow"));

            // Unlike the application table, Bit-ness and window Type are separate cells here, and
            // NOTPEFORMAT reads "Unknown Format". mybw is reused for the second cell. A window
            // type not in the switch leaves it unchanged, so the Type cell then repeats the
            // Bit-ness text.
            foreach (AnalyzedNonApplication mynappl in _Stats.analyzed_applications.nonapplist)
            {
                List<string> mystringarray = new List<string>();

                // Bit-ness & WinType
                string mybw = "";
                string myetype = "";
                switch (mynappl.bitwin.exebittype)
                {
                    case ExeBitType.x86:
                        mybw = "32-bit ";
                        break;
                    case ExeBitType.x64:
                        mybw = "64-bit ";
                        break;
                    case ExeBitType.AnyCPU:
                        mybw = "AnyCPU";
                        break;
                    case ExeBitType.NOTPEFORMAT:
                        mybw = "Unknown Format";
                        break;
                    default:
                        mybw = "??-bit ";
                        break;
                }
                mystringarray.Add(mybw);
                switch (mynappl.bitwin.exewintype)
                {
                    case ExeWinType.Native:
                        mybw = "Native";
                        break;
                    case ExeWinType.Gui:
                        mybw = "Win";
                        break;
                    case ExeWinType.Console:
                        mybw = "Console";
                        break;
                    case ExeWinType.NOTPEFORMAT:
                        mybw = "Unknown Format";
                        break;
                }
                mystringarray.Add(mybw);

                // The Manifest text is built the same way as in the application table.
                myetype = mynappl.AnalyzedExeManifest.ManifestType.ToString();
                if (mynappl.AnalyzedExeManifest.ManifestType != ManifestTypes.None)
                {
                    myetype = myetype + " " + mynappl.AnalyzedExeManifest.ManifestHasElevation.ToString();
                    myetype = myetype + " uiAccess=" + mynappl.AnalyzedExeManifest.ManifestUIAccess.ToString();
                }
                mystringarray.Add(myetype);

                mystringarray.Add(mynappl.pathname);
                table2.Append(Doc_InfoTable_NewRow(mystringarray, mynonappsloc, "LorroTiaNormal"));
            }

            // A placeholder row marks an empty non-application list.
            if (_Stats.analyzed_applications.nonapplist.Count == 0)
                table2.Append(Doc_InfoTable_NewRow(new List<String>() {
                    "None", "", "" }, mynonappsloc, "LorroTiaNormal"));
            body.Append(table2);

            if (EndWithNewPage) body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "")));
        }

        /// <summary>
        /// Writes one row per shortcut and embeds its icon when one exists. iconlist is indexed
        /// with the same x as shortlist, so it must be at least as long and in the same order.
        /// </summary>
        private void Doc_AddShortcutsPage(WordprocessingDocument wordDocument, 
                                            MainDocumentPart mainPart, DocumentFormat.OpenXml.Wordprocessing.Body body
            , PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: Shortcut Detail"));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the identified Shortcuts."));

            // The header and row helpers with the 122 suffix take five labels or values together
            // with this three-entry list.
            List<int> myloc = new List<int>() { 1000, 500, 3500 };
            Table table = Doc_NewTable(myloc);

            table.Append(Doc_InfoTable_NewHeaderRow122(new List<String>() {
                "Name", "Icon", "Pinned", "Target", "Description"}, myloc, "LorroTiaTableHeaderRow"));

            for ( int x = 0; x < _Stats.analyzed_shortcuts.shortlist.Count; x++)
            {
                // Row values go in the order name, icon, aumefsini, target, description. That
                // places aumefsini under the "Pinned" header.
                string myaumid = _Stats.analyzed_shortcuts.shortlist[x].aumefsini;
                // The name is the substring from the last backslash, with the backslash kept, e.g.
                // "C:\Menu\App.lnk" gives "\App.lnk". file must be non-null and contain a
                // backslash; otherwise Substring(-1) throws ArgumentOutOfRangeException.
                string myname = _Stats.analyzed_shortcuts.shortlist[x].file.Substring(_Stats.analyzed_shortcuts.shortlist[x].file.LastIndexOf("\\"));
                string mytarget = _Stats.analyzed_shortcuts.shortlist[x].target;
                string mydesc = _Stats.analyzed_shortcuts.shortlist[x].description;

                // Nulls become empty strings so the row helper always receives text.
                if (myaumid == null)
                    myaumid = "";
                if (myname == null)
                    myname = "";
                if (mytarget == null)
                    mytarget = "";
                if (mydesc == null)
                    mydesc = "";

                // Shortcut row will need to take into account if it has an icon or not

                // https://docs.microsoft.com/en-us/office/open-xml/how-to-insert-a-picture-into-a-word-processing-document
                if (_Stats.analyzed_shortcuts.iconlist[x] != null)
                {
                    // Each icon gets its own new Icon image part in the main document part. Its
                    // relationship id from GetIdOfPart links the Drawing to those bytes.
                    ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Icon);

                    // The stream wraps the icon byte array and is disposed once FeedData has
                    // copied it into the part.
                    using (MemoryStream stream = new MemoryStream(_Stats.analyzed_shortcuts.iconlist[x]))
                    {
                        imagePart.FeedData(stream);
                    }

                    // imagecount++ passes the current value and then advances the shared field.
                    // This keeps image numbers distinct across the shortcut and FTA pages. The
                    // shortcut name becomes the image name.
                    Drawing image = this.MakeImageForBody(wordDocument, mainPart.GetIdOfPart(imagePart),
                        imagecount++, myname);

                    table.Append(Doc_InfoTable_NewRow122(myname, image,
                        myaumid, mytarget, mydesc,
                        myloc, "LorroTiaNormal"));
                }
                else
                {
                    // With no icon, the Icon cell gets an empty string instead of a Drawing.
                    table.Append(Doc_InfoTable_NewRow122(myname, "",
                        myaumid, mytarget, mydesc,
                        myloc, "LorroTiaNormal"));
                }
            }
            // The empty-list placeholder uses the generic row helper rather than the 122 one.
            if (_Stats.analyzed_shortcuts.shortlist.Count == 0)
                table.AppendChild(Doc_InfoTable_NewRow(new List<String>() {
                    "None", " ", " "}, myloc, "LorroTiaNormal"));

            body.AppendChild(table);
            if (EndWithNewPage) body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "")));
        }

        /// <summary>
        /// Writes one row per analyzed FTA, embedding its icon when byteme holds bytes. The table
        /// is followed by a paragraph explaining the IsDefault and Capabilities columns.
        /// </summary>
        private void Doc_AddFTAsPage(WordprocessingDocument wordDocument,
                                            MainDocumentPart mainPart, DocumentFormat.OpenXml.Wordprocessing.Body body
            , PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Extensions: File Type Association Detail"));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the identified FTAs."));

            // The header and row helpers with the 1322 suffix take eight labels or values together
            // with this four-entry list.
            List<int> myloc = new List<int>() { 500, 500, 500, 4600 };
            Table table = Doc_NewTable(myloc);

            table.Append(Doc_InfoTable_NewHeaderRow1322(new List<String>() {
                "Ext", "FriendlyName", "Icon", "Description", "IsDefault", "ShellCmds", "Capabilities", "ProgIds"}, myloc, "LorroTiaTableHeaderRow"));

            foreach (AnalyzedFTA myftase in _Stats.analyzed_ftas.ftalist)
            {
                string myfex = "";
                string myftype = "";
                string mydesc = "";
                // IsDefault prints the bool as "True" or "False". Capabilities prints its bool
                // too, and when true appends "==>" and the capability ProgId, giving
                // "True==><ProgId>".
                string myisdef = myftase.isDefaultoForFTA.ToString();
                string myopt = myftase.isOptionalViaAppCapabilities.ToString();
                if ( myftase.isOptionalViaAppCapabilities)
                {
                    myopt = myopt + "==>" + myftase.OptionalAppCapabilityProgId;
                }

                // Null name, type and description fields become empty strings. ShelCommands and
                // ProgIDs are passed on below without such substitution.
                if (myftase.extensionname != null)
                    myfex = myftase.extensionname;
                if (myftase.friendlytypename != null)
                    myftype = myftase.friendlytypename;
                if (myftase.description != null)
                    mydesc = myftase.description;

                // https://docs.microsoft.com/en-us/office/open-xml/how-to-insert-a-picture-into-a-word-processing-document
                if (myftase.byteme != null)
                {
                    // Embeds the icon exactly as the shortcut page does. The image name is the
                    // extension plus " icon", e.g. ".txt icon".
                    ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Icon);

                    using (MemoryStream stream = new MemoryStream(myftase.byteme))
                    {
                        imagePart.FeedData(stream);
                    }

                    Drawing image = this.MakeImageForBody(wordDocument, mainPart.GetIdOfPart(imagePart),
                        imagecount++, myfex + " icon");

                    table.Append(Doc_InfoTable_NewRow1322(
                        myfex, myftype, image, mydesc, myisdef, myftase.ShelCommands, 
                        myopt, myftase.ProgIDs,
                        myloc, "LorroTiaNormal"));
                }
                else
                {
                    // With no icon bytes, the Icon cell gets an empty string.
                    table.Append(Doc_InfoTable_NewRow1322(
                        myfex, myftype, "", mydesc, myisdef, myftase.ShelCommands, 
                        myopt, myftase.ProgIDs,
                        myloc, "LorroTiaNormal"));
                }
            }
            // A placeholder row marks an empty FTA list.
            if (_Stats.analyzed_ftas.ftalist.Count == 0)
                table.AppendChild(Doc_InfoTable_NewRow(new List<String>() {
                    "None", " ", " ", " "}, myloc, "LorroTiaNormal"));

            body.AppendChild(table);

            // The explanation is placed after the table so it reads as a legend for the IsDefault
            // and Capabilities columns.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal",
                "FTA Extensions that have IsDefault set to true will take ownership of the fta upon publishing " +
                "in a 'last write wins' fashion if there are FTA conflicts with other applications. Those set to " +
                "false may contribute to the association, but are not the default. "+
                "If Capabilities is set to true for an extension, then with " +
                "Global (per machine) publishing the user may select which app is the default for the " +
                "FTA using the Control Panel Default Programs.", false));

            // Same page-break paragraph as the other sections, added only when EndWithNewPage is
            // set.
            if (EndWithNewPage) body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "")));
        }
    }

}
