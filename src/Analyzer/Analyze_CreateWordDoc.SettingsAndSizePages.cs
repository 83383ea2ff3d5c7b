/*
 * Builds two sections of a Word report with the Open XML SDK from a parsed package item. Each
 * section appends to the given Body in reading order: a heading, an intro line, a table and then
 * any trailing text. The settings page turns manifest prerequisites, COM mode, kernel-object
 * isolation, VFS write mode and in-process extension mode into a two-column table, then adds
 * explanatory paragraphs. The size page lists compressed and uncompressed sizes, and the ratio
 * between them, for the archive's components. Both methods build every element through helpers in
 * the same partial class, and their EndWithNewPage flag decides whether the last paragraph written
 * carries a page break.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;

namespace AppV_Manage.Analyzer
{
    partial class Analyze_CreateWordDoc
    {
        #region Support stuff...
        // *************************************************************************
        /// <summary>
        ///     Adds a Package Settings page to the document. 
        ///     Optionally ends with a new page.
        /// </summary>
        /// <param name="body">Document body to append page to</param>
        /// <param name="p">PkgItem data to document</param>
        private void Doc_AddSettingsPage(Body body, PkgItem p, bool EndWithNewPage)
        {
            // Each of these three explanation texts is set by one decision below (COM mode,
            // kernel-object isolation, VFS write mode). They are held until the table is finished
            // so the paragraphs appear after it. If com_mode matches no case in the switch,
            // sAbout1 stays empty and an empty paragraph is still written.
            string sAbout1 = "";
            string sAbout2 = "";
            string sAbout3 = "";

            // The heading and intro are appended before the table is built, so they come first in
            // the body.
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Package Settings Information", false));  // For OpenXML doc
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Configuration Settings extracted from the package.", false));

            // The same width list goes to the table and to every row so the two columns line up.
            // The first entry is the label column and the second is the value column.
            List<int> cellwidth = new List<int>() { 1500, 3500 };
            Table table = Doc_NewTable(cellwidth);

            // The header row is appended first so it sits at the top of the table, before any data
            // rows.
            table.Append(
                Doc_InfoTable_NewHeaderRow(new List<string>() { "Item", "Value" }, cellwidth,
                    "LorroTiaTableHeaderRow")
                    );

            // The minimum OS version is written exactly as stored in the manifest, with no
            // formatting or check.
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "Minimum Client OS" , p.PkgAppxManifest.manifest.prerequisites.OsMinVersion 
                    }, cellwidth, "LorroTiaNormal"));

            // When the manifest allows every OS, a single fixed text replaces the per-OS list and
            // none of the target flags are read.
            if (p.PkgAppxManifest.manifest.prerequisites.AllOsAreOK)
            {
                    table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "Client OS Limits" , "All OS Versions OK" 
                        }, cellwidth, "LorroTiaNormal"));
            }
            else
            {
                // Builds a comma-separated list from the target flags, with every x86 entry before
                // every x64 entry. The x64 group has no separate Windows 10 flag; its combined
                // Windows 10 / Server 2016 flag comes last.
                string limits = "";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX86.Windows7)
                    limits += "Windows 7 x86, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX86.Windows8)
                    limits += "Windows 8 x86, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX86.Windows81)
                    limits += "Windows 8.1 x86, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX86.Windows10)
                    limits += "Windows 10 x86, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX86.Server2003)
                    limits += "Server 2003 x86, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX86.Server2008)
                    limits += "Server 2008 x86, ";

                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Windows7)
                    limits += "Windows 7 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Windows8)
                    limits += "Windows 8 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Windows81)
                    limits += "Windows 8.1 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Server2003)
                    limits += "Server 2003 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Server2008)
                    limits += "Server 2008 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Server2008R2)
                    limits += "Server 2008R2 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Server2012)
                    limits += "Server 2012 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Server2012R2)
                    limits += "Server 2012R2 x64, ";
                if (p.PkgAppxManifest.manifest.prerequisites.targetOsList.targetsX64.Windows10Server2016)
                    limits += "Windows 10 /Server 2016 x64, ";

                // Removes the separator left after the last entry. For example, Windows 7 x64 and
                // Server 2012 x64 give "Windows 7 x64, Server 2012 x64, ", which becomes "Windows
                // 7 x64, Server 2012 x64". If no flag is set, limits stays empty and the row shows
                // a blank value.
                if (limits.EndsWith(", "))
                    limits = limits.Substring(0, limits.Length - 2);
                table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "Client OS Limits" , limits 
                        }, cellwidth, "LorroTiaNormal"));
            }

            // A package sequenced on x64 is reported as x64-only; anything else is reported as
            // allowing both architectures.
            if (p.PkgAppxManifest.manifest.prerequisites.SequencedOnX64)
                table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "Architecture" , "x64 Clients Only" 
                        }, cellwidth, "LorroTiaNormal"));
            else
                    table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "Architecture" , "x86/x64 Clients allowed" 
                        }, cellwidth, "LorroTiaNormal"));

            // The COM mode selects both the table row(s) and the first explanation paragraph.
            // Default is handled by the same branch as Isolated, so both are printed as
            // "Isolated".
            switch (p.PkgAppxManifest.manifest.extensionsconfiguration.com_mode)
            {
                case AppVManifest.COMMode.Off:
                    table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "COM Mode" , "Off" 
                        }, cellwidth, "LorroTiaNormal"));
                    sAbout1 = "About COM Mode: All virtual COM features are disabled. " +
                    "Publishing of COM objects (except when also part of certain Extensions) to the native registry is not performed. " +
                    "The virtual COM server is disabled, and no GUID spoofing is done. " +
                    "In effect, those unpublished COM objects will not work inside or outside the package. ";
                    break;

                case AppVManifest.COMMode.Default:
                case AppVManifest.COMMode.Isolated:
                    table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "COM Mode" , "Isolated" 
                        }, cellwidth, "LorroTiaNormal"));
                    sAbout1 = "About COM Mode: The virtual COM server is enabled, and GUID spoofing is performed. " +
                    "Publishing of COM objects (except when also part of certain Extensions) to the native registry is not performed. " +
                    "Items published due to Extensions will be available outside the virtual environment, " +
                    "and the others are only available inside the virtual environment. ";
                    break;

                // Only Integrated mode adds the two publishing rows. Concatenating each bool with
                // an empty string prints it as "True" or "False".
                case AppVManifest.COMMode.Integrated:
                    table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "COM Mode" , "Integrated" 
                        }, cellwidth, "LorroTiaNormal"));
                    table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "InProc Publishing" , "" + p.PkgAppxManifest.manifest.extensionsconfiguration.inprocessenabled 
                        }, cellwidth, "LorroTiaNormal"));
                    table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "OutOfProc Publishing" , "" + p.PkgAppxManifest.manifest.extensionsconfiguration.outofprocessenabled 
                        }, cellwidth, "LorroTiaNormal"));
                    // The four branches below cover every combination of the in-process and
                    // out-of-process flags, so exactly one sentence is always added after this
                    // base text.
                    sAbout1 = "About COM Mode: The virtual COM server is enabled, but GUID spoofing is not performed. ";
                    if (!p.PkgAppxManifest.manifest.extensionsconfiguration.inprocessenabled && p.PkgAppxManifest.manifest.extensionsconfiguration.outofprocessenabled)
                    {
                        sAbout1 += "In this package, all OutOf-process COM objects are published and available externally; " +
                        "In-process COM objects (other than those part of certain extensions) are only available internally.";
                    }
                    else if (p.PkgAppxManifest.manifest.extensionsconfiguration.inprocessenabled && p.PkgAppxManifest.manifest.extensionsconfiguration.outofprocessenabled)
                    {
                        sAbout1 += "In this package, all COM objects are published and available externally and internally.";
                    }
                    else if (!p.PkgAppxManifest.manifest.extensionsconfiguration.inprocessenabled && !p.PkgAppxManifest.manifest.extensionsconfiguration.outofprocessenabled)
                    {
                        sAbout1 += "In this package, publishing of COM objects (other than when also part of certain Extensions) are not performed.";
                    }

                    else if (p.PkgAppxManifest.manifest.extensionsconfiguration.inprocessenabled && !p.PkgAppxManifest.manifest.extensionsconfiguration.outofprocessenabled)
                    {
                        sAbout1 += "In this package, all In-process COM objects are published and available externally; " +
                        "OutOf-process COM objects (other than those part of certain extensions) are only available internally.";

                    }
                    break;
            }
            // The isolation label and sAbout2 depend only on the NoIsolate list of the objects
            // extension.
            string isolation = "";
            // A missing NoIsolate element means the default case: everything is isolated except
            // the standard exceptions.
            if(p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate != null)
            {
                // Isolation counts as disabled only when the list holds exactly one name and that
                // name is "*". Any other list is reported as partial isolation, including an empty
                // list or one that has "*" among other names. The comparison is case-sensitive.
                if ((p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate.names.Count == 1) && 
                    (p.PkgAppxManifest.manifest.extensions.ObjectsExtension.NoIsolate.names[0].Equals("*")))
                {
                    isolation = "Isolation Disabled";
                    sAbout2 = "About Kernel Objects: Named kernel object renaming (spoofing) is effectively disabled. "+
                                "This advanced setting can solve some integration issues with other software, "+
                                "but may also lead to multi-instance, multi-user, or multi-tenant issues.";
                }
                else
                {
                    isolation = "Partial Isolation";
                    sAbout2 = "About Kernel Objects: Named kernel object renaming (spoofing) is enabled "+
                                "except for registered exceptions and some listed in the package itself. "+
                                "This advanced setting solves some multi-instance, multi-user, and multi-tenant issues. "+
                                "This extra list inside the package may help to solve integration issues with other software outside of the virtual environment.";
                }
            }
            else
            {
                isolation = "Isolate All, except standard exceptions";
                sAbout2 = "About Kernel Objects: Named kernel object renaming (spoofing) is enabled "+
                            "except for registered exceptions. This default setting solves some multi-instance, "+
                            "multi-user, and multi-tenant issues. This may lead to integration issues with other software outside of the virtual environment, "+
                            "but this is quite rare.";
            }
            // The row is added after both branches so the table shows whichever label was chosen.
            table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "Named Kernel Objects" , isolation 
                        }, cellwidth, "LorroTiaNormal"));

            // The write-mode value is copied into the table exactly as stored.
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "VFS Write Mode", p.PkgAppxManifest.manifest.properties.FullVFSWriteMode
                    }, cellwidth, "LorroTiaNormal"));
            // This is an exact, case-sensitive match on "Default". Any other value, including
            // null, gets the advanced-setting text.
            if (p.PkgAppxManifest.manifest.properties.FullVFSWriteMode == "Default")
                sAbout3 = "About VFS Write Mode: This default setting prevents the user from modifying all located in the VFS area using Copy-On-Write, "+
                    "which redirects those writes into the user local or roaming profile. ";
            else
                sAbout3 = "About VFS Write Mode: This advanced setting allows the user to overwrite non-binary files " +
                    "located in the VFS area using Copy-On-Write, " +
                    "which redirects those writes into the user local or roaming profile. ";
            // This sentence is appended after either branch, so it always ends the VFS paragraph.
            sAbout3 += "In all cases, non-binary files in the PVAD are also subject to Copy-on-Write. " +
                "A list of file extensions for the binary files types that are always exempt from Copy-On-Write is maintained in the client registry.";

            // The null check runs before Length is read. A value of one character or less is
            // reported as not specified, the same as a missing value.
            if (p.PkgAppxManifest.manifest.properties.AppVInProcExt != null && p.PkgAppxManifest.manifest.properties.AppVInProcExt.Length > 1)
                table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "InProcessExt Mode", p.PkgAppxManifest.manifest.properties.AppVInProcExt 
                        }, cellwidth, "LorroTiaNormal"));
            else
                table.Append(
                    Doc_InfoTable_NewRow(new List<string>() 
                        { 
                            "InProcessExt Mode", "Not specified (only set in Office2013)" 
                        }, cellwidth, "LorroTiaNormal"));

            // The table is added to the body only after all of its rows have been built, which
            // places it ahead of the explanation paragraphs.
            body.Append(table);

            // The three explanations always follow the table in this order: COM mode, kernel
            // objects, VFS write mode.
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", sAbout1, false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", sAbout2, false));
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", sAbout3, false));

            string sAboutConfigFile = "Note that some of these configuration settings may still be adjusted by the DeploymentConfiguration file.";

            // When a new page is requested, the page break is attached to this closing note, so
            // the next content starts on a fresh page.
            if (EndWithNewPage)
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", sAboutConfigFile, false)));
            else
                body.AppendChild(Doc_NewParagraph("LorroTiaNormal", sAboutConfigFile, false));

        }
        // *************************************************************************
        /// <summary>
        ///     Adds a Package Size page to the document, 
        ///     with size info and compression ratios for various components.
        /// </summary>
        /// <param name="body">Document body to append page to</param>
        /// <param name="p">PkgItem data to append</param>
        private void Doc_AddSizePage(Body body, PkgItem p, bool EndWithNewPage)
        {
            // This page follows the same layout as the settings page: a heading and intro, then
            // one table.
            body.AppendChild(Doc_NewParagraph("LorroTiaHeader1", "Package Size Information", false));  // For OpenXML doc
            body.AppendChild(Doc_NewParagraph("LorroTiaNormal", "Information about the size of the package, " +
                "major package components, and compression results.", false));

            // Four columns: item name, compressed size, uncompressed size and ratio. The same list
            // is passed to every row so the columns stay aligned.
            List<int> cellwidth = new List<int>() { 1800, 900, 900, 1500 };
            Table table = Doc_NewTable(cellwidth);

            table.Append(
                Doc_InfoTable_NewHeaderRow(new List<string>() { "Item", "Compressed", "Uncompressed", "Ratio" }, cellwidth,
                    "LorroTiaTableHeaderRow")
                    );

            // One variable is reused for each computed row and is always uncompressed divided by
            // compressed. For example, 3,000,000 bytes uncompressed over 1,000,000 bytes
            // compressed prints "3.00 to 1". A zero compressed size does not throw, because double
            // division gives Infinity or NaN and that is what gets printed.
            double ratio;
            ratio = (double)p.Archive_SizeUncompressed / (double)p.Archive_Size;
            // "N0" adds group separators with no decimals and "N2" gives two decimals, both using
            // the current culture's number format.
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "App-V Archive File", 
                        "" + p.Archive_Size.ToString("N0"), 
                        "" + p.Archive_SizeUncompressed.ToString("N0"), 
                        ratio.ToString("N2") + " to 1"
                    }, cellwidth, "LorroTiaNormal"));

            // The same central-directory value fills both size columns, and the ratio column is
            // fixed text rather than computed.
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "Central Directory", 
                        "" + p.Archive_CentralDirectorySize.ToString("N0"), 
                        "" + p.Archive_CentralDirectorySize.ToString("N0"), 
                        "1 to 1"
                    }, cellwidth, "LorroTiaNormal"));

            // The block map, stream map, manifest and filesystem metadata rows all compute their
            // ratio the same way, with no check for a zero compressed size.
            ratio = (double)p.Archive_BlockMapUnCompressed / (double)p.Archive_BlockMapCompressed;
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "AppXBlockMap.xml", 
                        "" + p.Archive_BlockMapCompressed.ToString("N0"), 
                        "" + p.Archive_BlockMapUnCompressed.ToString("N0"), 
                        ratio.ToString("N2") + " to 1"
                    }, cellwidth, "LorroTiaNormal"));

            ratio = (double)p.Archive_StreamMapUnCompressed / (double)p.Archive_StreamMapCompressed;
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "StreamMap.xml", 
                        "" + p.Archive_StreamMapCompressed.ToString("N0"), 
                        "" + p.Archive_StreamMapUnCompressed.ToString("N0"), 
                        ratio.ToString("N2") + " to 1"
                    }, cellwidth, "LorroTiaNormal"));

            ratio = (double)p.Archive_ManifestUnCompressed / (double)p.Archive_ManifestCompressed;
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "AppXManifest.xml", 
                        "" + p.Archive_ManifestCompressed.ToString("N0"), 
                        "" + p.Archive_ManifestUnCompressed.ToString("N0"), 
                        ratio.ToString("N2") + " to 1"
                    }, cellwidth, "LorroTiaNormal"));

            ratio = (double)p.Archive_FilesystemMetadataUnCompressed / (double)p.Archive_FilesystemMetadataCompressed;
            table.Append(
                Doc_InfoTable_NewRow(new List<string>()
                    {
                        "FileSystemMetaData.xml",
                        "" + p.Archive_FilesystemMetadataCompressed.ToString("N0"),
                        "" + p.Archive_FilesystemMetadataUnCompressed.ToString("N0"),
                        ratio.ToString("N2") + " to 1"
                    }, cellwidth, "LorroTiaNormal"));

            double ratio2;
            // Only this row checks for a zero compressed size. When it is zero the ratio is set to
            // 1, so the row prints "1.00 to 1" instead of a division result.
            if (p.Archive_PackageHistoryCompressed != 0)
                ratio2 = (double)p.Archive_PackageHistoryUnCompressed / (double)p.Archive_PackageHistoryCompressed;
            else
                ratio2 = 1;
            
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "PackageHistoryItem.xml", 
                        "" + p.Archive_PackageHistoryCompressed.ToString("N0"), 
                        "" + p.Archive_PackageHistoryUnCompressed.ToString("N0"), 
                        ratio2.ToString("N2") + " to 1"
                    }, cellwidth, "LorroTiaNormal"));

            // This row and the two after it print a fixed "1 to 1" whatever their two sizes are;
            // no ratio is calculated for them.
            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "Registry.Dat", 
                        "" + p.Archive_RegistryCompressed.ToString("N0"), 
                        "" + p.Archive_RegistryUnCompressed.ToString("N0"), 
                        "1 to 1"
                    }, cellwidth, "LorroTiaNormal"));

            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "Registry64.dat", 
                        "" + p.Archive_Registry64Compressed.ToString("N0"), 
                        "" + p.Archive_Registry64UnCompressed.ToString("N0"), 
                        "1 to 1"
                    }, cellwidth, "LorroTiaNormal"));

            table.Append(
                Doc_InfoTable_NewRow(new List<string>() 
                    { 
                        "SequencerTemplate.appvt", 
                        "" + p.Archive_SequencerTemplateCompressed.ToString("N0"), 
                        "" + p.Archive_SequencerTemplateUnCompressed.ToString("N0"), 
                        "1 to 1"
                    }, cellwidth, "LorroTiaNormal"));

            // The table is the last content on this page, and nothing follows it unless a page
            // break is requested.
            body.Append(table);
            // With no trailing text to carry the page break, an empty paragraph is created just to
            // hold it.
            if (EndWithNewPage)
                body.AppendChild(DOC_AddNewPageToParagraph(Doc_NewParagraph("LorroTiaNormal", "", false)));
        }
        #endregion
    }
}
