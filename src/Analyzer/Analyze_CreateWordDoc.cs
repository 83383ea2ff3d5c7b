/*
 * Builds a DOCX report on one package with the Open XML SDK, but only after a license check
 * passes. The constructor creates the document and adds styles, numbering definitions and a
 * footer. It then calls the page builders in a fixed order, each appending to the same Body, and
 * finishes with the section properties and a save. The builders read the mainPart field, which the
 * constructor sets early, so they only work during that call. The trailing bool passed to each
 * builder is true except for the issues summary, and it decides whether the builder's last
 * paragraph carries a page break.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.XPath;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace AppV_Manage.Analyzer
{
    [Guid("3A1B12B3-1E1B-4768-8C5F-0FE99908FC92"), LicenseProvider(typeof(RegistryLicenseProvider))]
    internal partial class Analyze_CreateWordDoc
    {
        /// <summary>
        /// Kept so the COM page can be given the popup's row-display setting.
        /// </summary>
        PkgStatsPopup _Stats;
        int imagecount;

        License license;


        /// <summary>
        /// Both are assigned inside the constructor's using block, so they refer to a live document
        /// only while the constructor runs.
        /// </summary>
        WordprocessingDocument wordDocument;
        MainDocumentPart mainPart;
        /// <summary>
        /// Does all of the work: it validates the license, writes the whole report to filename and
        /// closes it.
        /// </summary>
        public Analyze_CreateWordDoc(string filename, PkgItem pkgitem, PkgStatsPopup Stats, Analyze_IssueTracking IssueTrack)
        {
            try
            {
                // LicenseManager.Validate uses the LicenseProvider attribute on this type and
                // throws when no valid license is found; the catch shows a message and returns
                // before any document is created.
                license = LicenseManager.Validate(typeof(Analyze_CreateWordDoc), this);
            }
            catch
            {
                MessageBox.Show("You are not licensed for this feature.\n\nThe AppV_Manage Analyzer Reporter feature creates a Microsoft Word DOCX file documenting your package details. Please visit https://www.lorrotia.example for a license.", "App_Manage License Issue", MessageBoxButton.OK , MessageBoxImage.Exclamation);
                return;
            }
            _Stats = Stats;
            // The using block disposes the package when it ends, which writes it to filename;
            // autoSave is true.
            using (wordDocument = WordprocessingDocument.Create(filename, DocumentFormat.OpenXml.WordprocessingDocumentType.Document, true))
            {
                mainPart = wordDocument.AddMainDocumentPart();
                // Styles and numbering definitions are created before any paragraph is added, so
                // the style names used by the page builders have definitions in the document.
                Doc_CreateStyles(wordDocument, mainPart);
                Doc_CreateNumberingPart(wordDocument, mainPart);

                // add footer
                FooterPart footerPart = mainPart.AddNewPart<FooterPart>("rId10");
                // The relationship id "rId10" given to this part is the Id that the
                // FooterReference below points at; if the two strings differ, the section has no
                // footer.
                GenerateFooterPartContent(footerPart, pkgitem);

                // add section break to create footer
                SectionProperties sectionProperties2 = new SectionProperties() { RsidR = "00630484" };
                FooterReference footerReference1 = new FooterReference() { Type = HeaderFooterValues.Default, Id = "rId10" };
                // Sizes are in twentieths of a point: 12240 by 15840 is 8.5 by 11 inches, a US
                // Letter page.
                PageSize pageSize1 = new PageSize() { Width = (UInt32Value)12240U, Height = (UInt32Value)15840U };
                // 1440 twentieths is one inch for the top, right and bottom margins; the left
                // margin and the header and footer distances are 720, half an inch.
                PageMargin pageMargin1 = new PageMargin() { Top = 1440, Right = (UInt32Value)1440U, Bottom = 1440, Left = (UInt32Value)720U, Header = (UInt32Value)720U, Footer = (UInt32Value)720U, Gutter = (UInt32Value)0U };
                Columns columns2 = new Columns() { Space = "720" };
                DocGrid docGrid1 = new DocGrid() { LinePitch = 360 };
                sectionProperties2.Append(footerReference1);
                sectionProperties2.Append(pageSize1);
                sectionProperties2.Append(pageMargin1);
                sectionProperties2.Append(columns2);
                sectionProperties2.Append(docGrid1);

                // Create page: Title
                mainPart.Document = new Document();
                // Every page builder appends to this one Body, so the order of the calls below is
                // the order of sections in the report.
                Body body = mainPart.Document.AppendChild(new Body());
                Doc_AddHeaderPage(body, pkgitem.Name, true);


                // Add Pages
                Doc_AddIdentificationsPage(body, pkgitem, true);
                Doc_AddHistoryPage(body, pkgitem, true);
                Doc_AddSettingsPage(body, pkgitem, true);
                Doc_AddSizePage(body, pkgitem, true);

                Doc_AddExtSummaryPage(body, pkgitem, true);
                Doc_AddApplicationsPage(body, pkgitem, true);
                Doc_AddShortcutsPage(wordDocument, mainPart, body, pkgitem, true);
                Doc_AddFTAsPage(wordDocument, mainPart, body, pkgitem, true);
                Doc_AddURLsPage(wordDocument, mainPart, body, pkgitem, true);
                Doc_AddBrowserAddOnsPage(body, pkgitem, true);
                Doc_AddAXsPage(body, pkgitem, true);
                Doc_AddShellextionsPage(body, pkgitem, true);
                // Unlike the other pages, the COM page also receives the display setting from the
                // stats popup.
                Doc_AddCOMsPage(body, pkgitem, _Stats.Anal_DisplayComRow, true);
                Doc_AddApplicationCapabilitiesPage(body, pkgitem, true);
                Doc_AddAppPathsPage(body, pkgitem, true);
                Doc_AddSoftwareClientsPage(body, pkgitem, true);
                Doc_AddSxSsPage(body, pkgitem, true);
                Doc_AddServicesPage(body, pkgitem, true);
                Doc_AddFontsPage(body, pkgitem, true);
                Doc_AddEnvsPage(body, pkgitem, true);
                Doc_Add_VEventsPage(body, pkgitem, true);
                Doc_AddDriverPage(body, pkgitem, true);
                Doc_AddOdbcPage(body, pkgitem, true);
                Doc_AddWmiProviderPage(body, pkgitem, true);
                Doc_AddDirectXPage(body, pkgitem, true);
                Doc_AddDotNetPage(body, pkgitem, true);
                Doc_AddTimedTasksPage(body, pkgitem, true);
                Doc_AddOfficePage(body, pkgitem, true);
                // False here means no page break follows the issues summary, so the end-of-report
                // lines stay on the same page.
                Doc_AddIssuesSummaryPage(body, IssueTrack, false);

                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
                body.AppendChild(Doc_NewParagraph("LorroTiaNormalBold", "___ END OF REPORT ___", false));
                // The body's section properties must be its last child; they give every page the
                // footer, page size and margins.
                body.Append(sectionProperties2);
                // Saves the main document XML; the end of the using block then writes the package.
                mainPart.Document.Save();
            }
        }
        /// <summary>
        /// Fills the footer that every page shows: the package name, then the page number as a
        /// PAGE field that Word updates when the document is opened.
        /// </summary>
        void GenerateFooterPartContent(FooterPart footerPart, PkgItem pkgitem)
        {
            Paragraph para = Doc_NewParagraph("LorroTiaNormal", "App-V Package Analysis: " + pkgitem.Name + "    Page ", false);
            // The field is appended after the text run, so the number follows "Page "; the run
            // text "1" is the field's cached result.
            para.Append(new SimpleField(Doc_CreateRun("LorroTiaNormal", "1")) { Instruction = " PAGE " });
            footerPart.Footer = new Footer(para);
        }
        /// <summary>
        /// Builds the title page: the title, a subtitle with the running assembly's version, some
        /// spacing and the package name.
        /// </summary>
        void Doc_AddHeaderPage(Body body, string PackageName, bool EndWithNewPage)
        {
            // Version.ToString gives the version components joined by dots, such as
            // major.minor.build.revision.
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            body.AppendChild(Doc_NewParagraph("LorroTiaTitle", "App-V Package Analysis", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaSubTitle", "Provided by LorroTia's AppV_Manage " + version + " Analyzer", false));
            // The four empty paragraphs only add vertical space above the package name.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));

            if (EndWithNewPage)
            {
                // With the flag set, the package-name paragraph itself carries the page break, so
                // no extra empty paragraph is added.
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaSubTitle", PackageName, false)));
            }
            else
            {
                body.AppendChild(Doc_NewParagraph("LorroTiaSubTitle", PackageName, false));
            }
        }
        /// <summary>
        /// Writes the introduction and a two-column table of identifying facts read from the
        /// package's manifest identity and archive.
        /// </summary>
        void Doc_AddIdentificationsPage(Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaSubTitle", "Package: " + p.Name, false));
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "About this report", false));

            Paragraph para;
            para = Doc_NewParagraph("LorroTiaNormal", "This is a report generated on the App-V file generated by the App-V Sequencer. It was produced by the package analyzer of the ", false);
            // Passes the shared mainPart field, so this page must be built after the constructor
            // has set it.
            para.Append(Doc_CreateHyperlinkRun(mainPart, "LorroTia Technologies", "https://www.lorrotia.example/appv"));
            para.Append(Doc_CreateRun(" AppV_Manage tool. This report does not consider any changes to the package that are part of a DeploymentConfiguration.xml or UserConfiguration.xml file."));
            body.AppendChild(para );

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "The purpose of the report is to document features of the application related to how it integrates with the Operating System, the end-user, and some other applications.", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "The report documents the following:", false));

            body.AppendChild(Doc_NewBulletedItem("LorroTiaNormal", "General Package facts.", false));
            body.AppendChild(Doc_NewBulletedItem("LorroTiaNormal", "The packaging options used when Sequencing.", false));
            body.AppendChild(Doc_NewBulletedItem("LorroTiaNormal", "App-V Extension details.", false));
            body.AppendChild(Doc_NewBulletedItem("LorroTiaNormal", "Package interfaces to the external world.", false));
            body.AppendChild(Doc_NewBulletedItem("LorroTiaNormal", "Conditions requiring global publishing for full functionality.", false));
            body.AppendChild(Doc_NewBulletedItem("LorroTiaNormal", "Potential issues with the package.", false));

            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Package Identification Information", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information identifying the package used to generate this report.", false));

            // The same width list goes to the table and to every row so that the columns line up.
            List<int> widthList = new List<int>() { 1200, 3800};
            Table table1 = Doc_NewTable(widthList);
            table1.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Item", "Value" },  widthList,"LorroTiaTableHeaderRow"));
            // ToShortDateString formats the current date in the current culture's short date
            // pattern.
            table1.Append(Doc_InfoTable_NewRow(new List<string>() { "Report Date", DateTime.Now.ToShortDateString() },  widthList, "LorroTiaNormal"));
            table1.Append(Doc_InfoTable_NewRow(new List<string>() { "Package Filename", p.FilePathName },  widthList, "LorroTiaNormal"));
            table1.Append(Doc_InfoTable_NewRow(new List<string>() { "Package Version String", p.PkgAppxManifest.manifest.identity.Version },  widthList, "LorroTiaNormal"));
            table1.Append(Doc_InfoTable_NewRow(new List<string>() { "Package Id", p.PkgAppxManifest.manifest.identity.PackageId }, widthList, "LorroTiaNormal"));
            table1.Append(Doc_InfoTable_NewRow(new List<string>() { "Package Version Id", p.PkgAppxManifest.manifest.identity.VersionId },  widthList, "LorroTiaNormal"));
            table1.Append(Doc_InfoTable_NewRow(new List<string>() { "PVAD", p.Archive_PVAD },  widthList, "LorroTiaNormal"));
            body.Append(table1);

            if (EndWithNewPage)
            {
                // The trailing empty paragraph either carries the page break or just leaves space
                // before the next section.
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
            }
            else
            {
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            }

        }
        /// <summary>
        /// Writes one table of sequencing history, with ten rows for each history entry or a single
        /// N/A row when the package has no history.
        /// </summary>
        void Doc_AddHistoryPage(Body body, PkgItem p, bool EndWithNewPage)
        {
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Package History Information", false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information identifying the history of package versions.", false));

            // Three columns: version number, item label and value.
            List<int> widthList = new List<int>() { 500, 2000, 3500 };
            Table table1 = Doc_NewTable(widthList);
            table1.Append(Doc_InfoTable_NewHeaderRow(new List<string>() { "Version", "Item", "Value" }, widthList, "LorroTiaTableHeaderRow"));
 
            // When PkgHist is null the table still gets its header plus one explanatory row, so
            // the section is never empty.
            if (p.PkgHist != null)
            {
                // Entries are numbered from 1 in the order HistoryItems yields them; "N0" uses the
                // current culture, so 1 becomes "1" and 1234 becomes "1,234" in en-US.
                int cnt = 1;
                foreach (PackageHistoryItem item in p.PkgHist.HistoryItems)
                {
                    string vers = cnt.ToString("N0");
                    cnt++;

                    // Each entry adds ten rows sharing its version number in the first column; two
                    // entries give twenty rows below the header.
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "Sequence Date",item.Time }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "Was Upgrade?",item.InUpgrade }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "Sequencer User",item.SequencerUser }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "Sequencer Computer",item.SequencingStation }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "Sequencer Version",item.SequencerVersion }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "Windows Version",item.WindowsVersion }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "OS Bitness",item.PackageOSBitness }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, ".Net Version",item.NetFrameworkVersion }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "IE Version",item.IEVersion }, widthList, "LorroTiaNormal"));
                    table1.Append(Doc_InfoTable_NewRow(new List<string>() { vers, "Windows Locale",item.Locale }, widthList, "LorroTiaNormal"));
                }

            }
            else
            {
                table1.Append(Doc_InfoTable_NewRow(new List<string>() { "N/A", "", "No history file is included in the package." }, widthList, "LorroTiaNormal"));
            }
            // The table is appended only after all rows are built, whichever branch ran.
            body.Append(table1);

            if (EndWithNewPage)
            {
                // As on the other pages, the flag decides whether the closing empty paragraph
                // starts a new page.
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
            }
            else
            {
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "", false));
            }

        }
    }
}
