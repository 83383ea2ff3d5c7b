/*
 * Turns parsed App-V manifest entries into display-ready text rows for an analysis view. One class
 * handles a browser plugin extension and the other handles a file extension. Each constructor does
 * all its work once, reading its manifest object and filling plain string properties that start
 * with a label, so a missing manifest value still shows the label. The plugin constructor switches
 * on the registration category. It appends x86 and then x64 fields to details, collects bar-type
 * names through a GUID lookup into mysubsubcategory, and builds publishing and conflict warnings
 * from the two flags the caller passes. Instances share no state, and nothing reads the manifest
 * objects after construction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Management.Automation;
using System.Windows.Forms;

namespace AppV_Manage
{
    /// <summary>
    /// One analysis row for a browser plugin. Every property is a string that the constructor
    /// fills, and nothing changes them afterward inside this class. category, subcategory and
    /// applicationid always begin with their label text, so a plugin that lacks the value still
    /// shows a labelled but empty entry instead of a blank cell.
    /// </summary>
    public class Anal_DisplayBplRow
    {
        /// <summary>
        /// Holds the label plus the registration category name. That same name also selects which
        /// branch of the constructor's switch fills the other properties.
        /// </summary>
        public string category { get; set; }
        public string subcategory { get; set; }
        /// <summary>
        /// Holds either a list of bar types found through GenerateGuidType or a single
        /// browser-extension kind, optionally followed by a tooltip line. It stays empty when no
        /// branch finds anything to classify.
        /// </summary>
        public string mysubsubcategory { get; set; }
        /// <summary>
        /// Multi-line warning text. Publishing warnings or info blocks come first, and any conflict
        /// warning comes last, separated from them by one blank line.
        /// </summary>
        public string mywarnings { get; set; }
        public string applicationid { get; set; }
        /// <summary>
        /// Per-architecture raw fields, one "label:value" line each. It is assigned only once a
        /// registration category exists, so it keeps its default null when the plugin has no
        /// registration or no category.
        /// </summary>
        public string details { get; set; }

        /// <summary>
        /// bpl is read but not kept, and it must not be null because its fields are read without a
        /// check. isMachineBased only changes the wording of the duplicate add-on note for
        /// COM-based extensions. hasOverrideKey adds a conflict warning at the end of every
        /// recognized category branch.
        /// </summary>
        public Anal_DisplayBplRow(AppVManifest.Extension_BrowserPlugin bpl ,
                                    bool isMachineBased, bool hasOverrideKey)
        {
            // The labels are set before any null checks so each property ends non-null.
            // mysubsubcategory and mywarnings start empty rather than null because later code
            // tests their Length and appends to them.
            subcategory = "SubCategory: ";
            applicationid = "ApplicationID: ";
            category = "Category: ";
            mysubsubcategory = "";
            mywarnings = "";

            // A null subcategory leaves just "SubCategory: ", and the same rule applies to
            // applicationid on the next check.
            if (bpl.subcategory != null)
                subcategory += bpl.subcategory;
            if (bpl.applicationid != null)
                applicationid += bpl.applicationid;
            // Both registration and its category must be present. Otherwise category keeps only
            // its label, details stays null, and no type or warning text is produced.
            if (bpl.registration != null
                && bpl.registration.category != null)
            {
                // Category() is called twice, once for the text and once for the switch. The
                // switch compares exact uppercase strings, so any other value, including a
                // different casing, matches no case and leaves details as the empty string set on
                // the next line.
                category += bpl.registration.category.Category();
                details = "";
                switch (bpl.registration.category.Category())
                {
                    // The explorer-bar branch reads registration.ExplorerBar without a null check,
                    // so it relies on that object being present whenever the category names it.
                    // details starts with the bar id, followed by any COM class names and then the
                    // location fields.
                    case "EXPLORERBAR":
                        details += "ID: " + bpl.registration.ExplorerBar.id + "\r\n";
                        // COM data is optional. Only when it exists are class names and bar types
                        // listed and the publishing warning added, so a bar without com gets no
                        // publishing warning, only a possible conflict warning.
                        if (bpl.com != null)
                        {
                            // Both the type object and its class list must be present before the
                            // loop runs; either being null simply skips the x86 classes.
                            if (bpl.com.typex86 != null
                                && bpl.com.typex86.comclasslist != null)
                            {
                                // Each x86 COM class contributes its name when it is non-empty,
                                // plus one type entry for each of its implemented categories that
                                // GenerateGuidType recognizes.
                                foreach (AppVManifest.ComClass c in bpl.com.typex86.comclasslist)
                                {
                                    // Count() here is the LINQ count of the string's characters,
                                    // so the check skips empty names as well as null ones.
                                    if ((c.name != null)
                                            && (c.name.Count() > 0))
                                    {
                                        details += "x86 Name:" + c.name + "\n";
                                    }
                                    if (c.implementedcategies != null)
                                    {
                                        foreach (AppVManifest.ComImplementedCategory inx in c.implementedcategies)
                                        {
                                            /* General Analysis Description shows names of the categories.
                                             * We don't need to know the names here. Probably never do.
                                             * If we decide we need to know, come back and implement
                                             * a mechanism to determine the names.  We can search
                                             * the registry at: HKLM:\SOFTWARE\Classes\Component Categories
                                             * to get the names and descriptions.
                                             */
                                            string mytype = GenerateGuidType(inx.id);
                                            // Unrecognized category GUIDs come back as null and
                                            // are left out of the type list without any
                                            // placeholder.
                                            if (mytype != null)
                                            {
                                                // The first type found gets the "Type: " prefix, and
                                                // later ones get six spaces, which is the same
                                                // width, so the entries line up. For example, two
                                                // matches give "Type: Tool Bar\n      Vertical
                                                // Bar\n".
                                                if (mysubsubcategory.Length == 0)
                                                    mysubsubcategory = "Type: ";
                                                else
                                                    mysubsubcategory += "      ";
                                                mysubsubcategory += mytype + "\n";
                                            }
                                        }
                                    }
                                }
                            }
                            // x64 classes are processed after x86 in the same way, and their types
                            // go into the same list. A bar type registered under both
                            // architectures therefore appears twice.
                            if (bpl.com.typex64 != null
                                && bpl.com.typex64.comclasslist != null)
                            {
                                foreach (AppVManifest.ComClass c in bpl.com.typex64.comclasslist)
                                {
                                    if ((c.name != null)
                                         && (c.name.Count() > 0))
                                    {
                                        details += "x64 Name:" + c.name + "\n";
                                    }
                                    if (c.implementedcategies != null)
                                    {
                                        foreach (AppVManifest.ComImplementedCategory inx in c.implementedcategies)
                                        {
                                            /* General Analysis Description shows names of the categories.
                                             * We don't need to know the names here. Probably never do.
                                             * If we decide we need to know, come back and implement
                                             * a mechanism to determine the names.  We can search
                                             * the registry at: HKLM:\SOFTWARE\Classes\Component Categories
                                             * to get the names and descriptions.
                                             */
                                            string mytype = GenerateGuidType(inx.id);
                                            if (mytype != null)
                                            {
                                                if (mysubsubcategory.Length == 0)
                                                    mysubsubcategory = "Type: ";
                                                else
                                                    mysubsubcategory += "      ";
                                                mysubsubcategory += mytype + "\n";
                                            }
                                        }
                                    }
                                }
                            }
                            // This warning is added once per bar that has COM data, however many
                            // classes were listed, and even if none of them yielded a name or
                            // type.
                            mywarnings += "Publishing Warning:\n"
                                       +  "      Appears inside the VE only\n"
                                       +  "      Cannot trigger JitV.\n";
                        }
                        // Location fields are appended after the COM entries. In details, the
                        // class names therefore come before the register and bar-size lines.
                        if (bpl.registration.ExplorerBar.location != null)
                        {
                            if (bpl.registration.ExplorerBar.location.x86 != null)
                            {
                                // register and barsize are concatenated without null checks. A
                                // null value produces the label with nothing after it.
                                details += "x86 Register:" + bpl.registration.ExplorerBar.location.x86.register + "\r\n";
                                details += "x86 BarSize:" + bpl.registration.ExplorerBar.location.x86.barsize + "\r\n";
                            }
                            if (bpl.registration.ExplorerBar.location.x64 != null)
                            {

                                details += "x64 Register:" + bpl.registration.ExplorerBar.location.x64.register + "\r\n";
                                details += "x64 BarSize:" + bpl.registration.ExplorerBar.location.x64.barsize + "\r\n";
                            }

                        }
                        // The conflict warning always comes last. The Length check inserts a blank
                        // separator line only when a publishing warning already precedes it.
                        if (hasOverrideKey)
                        {
                            if (mywarnings.Length > 0)
                                mywarnings += "\n";
                            mywarnings += "Conflict Warning:\n"
                                       +  "      Reg Key marked Override,\n"
                                       +  "      may hide other plugins.\n";
                        }
                        break;
                    // The tool-band branch follows the same flow as EXPLORERBAR using the ToolBand
                    // id and location. Its location lines show name and register instead of bar
                    // size, and its publishing warning is worded as probable.
                    case "TOOLBAND":
                        details += "ID: " + bpl.registration.ToolBand.id + "\r\n";
                        // As with explorer bars, the publishing warning below is tied to the
                        // presence of COM data and is skipped when com is null.
                        if (bpl.com != null)
                        {
                            if (bpl.com.typex86 != null
                                && bpl.com.typex86.comclasslist != null)
                            {
                                foreach (AppVManifest.ComClass c in bpl.com.typex86.comclasslist)
                                {
                                    if ((c.name != null)
                                            && (c.name.Count() > 0))
                                    {
                                        details += "x86 Name:" + c.name + "\n";
                                    }
                                    if (c.implementedcategies != null)
                                    {
                                        foreach (AppVManifest.ComImplementedCategory inx in c.implementedcategies)
                                        {
                                            /* General Analysis Description shows names of the categories.
                                             * We don't need to know the names here. Probably never do.
                                             * If we decide we need to know, come back and implement
                                             * a mechanism to determine the names.  We can search
                                             * the registry at: HKLM:\SOFTWARE\Classes\Component Categories
                                             * to get the names and descriptions.
                                             */
                                            string mytype = GenerateGuidType(inx.id);
                                            if (mytype != null)
                                            {
                                                if (mysubsubcategory.Length == 0)
                                                    mysubsubcategory = "Type: ";
                                                else
                                                    mysubsubcategory += "      ";
                                                mysubsubcategory += mytype + "\n";
                                            }
                                        }
                                    }
                                }
                            }
                            // x64 types append to the same mysubsubcategory list as x86, so
                            // aligned continuation lines can mix both architectures.
                            if (bpl.com.typex64 != null
                                && bpl.com.typex64.comclasslist != null)
                            {
                                foreach (AppVManifest.ComClass c in bpl.com.typex64.comclasslist)
                                {
                                    if ((c.name != null)
                                         && (c.name.Count() > 0))
                                    {
                                        details += "x64 Name:" + c.name + "\n";
                                    }
                                    if (c.implementedcategies != null)
                                    {
                                        foreach (AppVManifest.ComImplementedCategory inx in c.implementedcategies)
                                        {
                                            /* General Analysis Description shows names of the categories.
                                             * We don't need to know the names here. Probably never do.
                                             * If we decide we need to know, come back and implement
                                             * a mechanism to determine the names.  We can search
                                             * the registry at: HKLM:\SOFTWARE\Classes\Component Categories
                                             * to get the names and descriptions.
                                             */
                                            string mytype = GenerateGuidType(inx.id);
                                            if (mytype != null)
                                            {
                                                if (mysubsubcategory.Length == 0)
                                                    mysubsubcategory = "Type: ";
                                                else
                                                    mysubsubcategory += "      ";
                                                mysubsubcategory += mytype + "\n";
                                            }
                                        }
                                    }
                                }
                            }
                            mywarnings += "Publishing Warning:\n"
                                       +  "      Probably appears inside the VE only\n"
                                       +  "      Probably cannot trigger JitV.\n";
                        }
                        // ToolBand.location may be null, which skips both architecture blocks, but
                        // ToolBand itself is dereferenced without a check earlier in this branch.
                        if (bpl.registration.ToolBand.location != null)
                        {
                            if (bpl.registration.ToolBand.location.x86 != null)
                            {
                                details += "x86 Name:" + bpl.registration.ToolBand.location.x86.name + "\r\n";
                                details += "x86 Register:" + bpl.registration.ToolBand.location.x86.register + "\r\n";
                            }
                            if (bpl.registration.ToolBand.location.x64 != null)
                            {
                                details += "x64 Name:" + bpl.registration.ToolBand.location.x64.name + "\r\n";
                                details += "x64 Register:" + bpl.registration.ToolBand.location.x64.register + "\r\n";
                            }
                        }
                        if (hasOverrideKey)
                        {
                            if (mywarnings.Length > 0)
                                mywarnings += "\n";
                            mywarnings += "Conflict Warning:\n"
                                       + "      Reg Key marked Override,\n"
                                       + "      may hide other plugins.\n";
                        }
                        break;
                    // The helper-object branch reads no COM or per-architecture data. It prints id
                    // and location directly and adds the publishing warning unconditionally, so
                    // mywarnings is never empty here.
                    case "BROWSERHELPEROBJECT":
                        details += "ID: " + bpl.registration.BrowserHelperObject.id + "\r\n";
                        details += "LOCATION: "+ bpl.registration.BrowserHelperObject.location + "\r\n";
                        mywarnings += "Publishing Warning:\n";
                        mywarnings += "      Outside VE doesn't work.\n";
                        mywarnings += "      Operates OK inside the VE.\n";
                        mywarnings += "      JitV activates if MachinePub only.\n";
                        // Because a publishing warning always precedes it in this branch, the
                        // conflict warning here is always preceded by a blank line.
                        if (hasOverrideKey)
                        {
                            if (mywarnings.Length > 0)
                                mywarnings += "\n";
                            mywarnings += "Conflict Warning:\n"
                                       + "      Reg Key marked Override,\n"
                                       + "      may hide other plugins.\n";
                        }
                        break;
                    // The extension branch first lists every non-null location field per
                    // architecture in details. It then classifies the extension kind for
                    // mysubsubcategory and adds the matching warning or info block.
                    case "BROWSEREXTENSION":
                        details += "ID: " + bpl.registration.BrowserExtension.id + "\r\n";
                        // Without a location, details holds only the id, and no type line or
                        // publishing text is produced.
                        if (bpl.registration.BrowserExtension.location != null)
                        {
                            if (bpl.registration.BrowserExtension.location.x86 != null)
                            {
                                // Each x86 field gets its own null check, so only the fields that
                                // exist appear, always in this fixed order ending with exec and
                                // script.
                                if (bpl.registration.BrowserExtension.location.x86.name != null)
                                {
                                    details += "x86 Name:" + bpl.registration.BrowserExtension.location.x86.name + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.buttontext != null)
                                {
                                    details += "x86 ButtonText:" + bpl.registration.BrowserExtension.location.x86.buttontext + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.menutext != null)
                                {
                                    details += "x86 MenuText:" + bpl.registration.BrowserExtension.location.x86.menutext + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.menustatusbar != null)
                                {
                                    details += "x86 MenuStatusbar:" + bpl.registration.BrowserExtension.location.x86.menustatusbar + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.defaultvisible != null)
                                {
                                    details += "x86 Default Visible:" + bpl.registration.BrowserExtension.location.x86.defaultvisible + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.icon != null)
                                {
                                    details += "x86 Icon:" + bpl.registration.BrowserExtension.location.x86.icon + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.hoticon != null)
                                {
                                    details += "x86 HotIcon:" + bpl.registration.BrowserExtension.location.x86.hoticon + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.tooltip != null)
                                {
                                    details += "x86 ToolTip:" + bpl.registration.BrowserExtension.location.x86.tooltip + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.menucustomize != null)
                                {
                                    details += "x86 MenuCustomize:" + bpl.registration.BrowserExtension.location.x86.menucustomize + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.register != null)
                                {
                                    details += "x86 Register:" + bpl.registration.BrowserExtension.location.x86.register + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.classid != null)
                                {
                                    details += "x86 ClasID:" + bpl.registration.BrowserExtension.location.x86.classid + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.classidextension != null)
                                {
                                    details += "x86 ClasIdExtension:" + bpl.registration.BrowserExtension.location.x86.classidextension + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.bandclassid != null)
                                {
                                    details += "x86 BandClasID:" + bpl.registration.BrowserExtension.location.x86.bandclassid + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.exec != null)
                                {
                                    details += "x86 exec:" + bpl.registration.BrowserExtension.location.x86.exec + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x86.script != null)
                                {
                                    details += "x86 script:" + bpl.registration.BrowserExtension.location.x86.script + "\r\n";
                                }
                                // The above section is to print everything.  The easy-to-miss
                                // warnings are as follows:
                                if (bpl.registration.BrowserExtension.location.x86.classidextension != null)
                                {
                                    // The extension kind is chosen by the first present field in
                                    // the order classidextension, script, exec. A location with a
                                    // classidextension is therefore called COM-based even if it
                                    // also has script or exec. When none of the three is present,
                                    // the type line is left unchanged.
                                    mysubsubcategory = "Type: COM-based browser extension";
                                    mywarnings += "Publishing Warning(x86):\n";
                                    mywarnings += "      Outside VE appears but doesn't work.\n";
                                    mywarnings += "      Operates OK inside the VE.\n";
                                    // The duplicate add-on note names the opposite publishing
                                    // mode. Machine-based packages are told about UserPub, and
                                    // user-based ones are told about MachinePub.
                                    if (isMachineBased)
                                        mywarnings += "      With UserPub, appears twice in Tool-->Manage AddOns.\n";
                                    else
                                        mywarnings += "      With MachinePub, appears twice in Tool-->Manage AddOns.\n";
                                }
                                else if (bpl.registration.BrowserExtension.location.x86.script != null)
                                {
                                    mysubsubcategory = "Type: SCRIPT-based browser extension";
                                    mywarnings += "Publishing Warning(x86):\n"
                                               + "      Appears in IE inside and outside the VE.\n"
                                               + "      Only works inside the VE.\n";
                                }
                                else if (bpl.registration.BrowserExtension.location.x86.exec != null)
                                {
                                    mysubsubcategory = "Type: EXEC-based browser extension";
                                    mywarnings += "Publishing Info(x86):\n"
                                               + "      Appears in IE inside and outside the VE.\n"
                                               + "      External program will get virtualized.\n";
                                }
                                // A non-empty tooltip is appended as a second line after the type.
                                // If no type was chosen, mysubsubcategory therefore begins with
                                // the line break.
                                if (bpl.registration.BrowserExtension.location.x86.tooltip != null
                                    && (bpl.registration.BrowserExtension.location.x86.tooltip.Length > 0))
                                {
                                    mysubsubcategory += "\r\n" + "Tooltip: " + bpl.registration.BrowserExtension.location.x86.tooltip;
                                }
                            }
                            // x64 repeats the x86 handling after it. Because the type is assigned
                            // with =, an x64 classification replaces the whole x86 type line,
                            // including its tooltip, while the x86 warnings remain in mywarnings.
                            // With no x64 classification, an x64 tooltip is appended after
                            // whatever x86 produced.
                            if (bpl.registration.BrowserExtension.location.x64 != null)
                            {
                                if (bpl.registration.BrowserExtension.location.x64.name != null)
                                {
                                    details += "x64 Name:" + bpl.registration.BrowserExtension.location.x64.name + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.buttontext != null)
                                {
                                    details += "x64 ButtonText:" + bpl.registration.BrowserExtension.location.x64.buttontext + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.menutext != null)
                                {
                                    details += "x64 MenuText:" + bpl.registration.BrowserExtension.location.x64.menutext + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.menustatusbar != null)
                                {
                                    details += "x64 MenuStatusbar:" + bpl.registration.BrowserExtension.location.x64.menustatusbar + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.defaultvisible != null)
                                {
                                    details += "x64 Default Visible:" + bpl.registration.BrowserExtension.location.x64.defaultvisible + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.icon != null)
                                {
                                    details += "x64 Icon:" + bpl.registration.BrowserExtension.location.x64.icon + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.hoticon != null)
                                {
                                    details += "x64 HotIcon:" + bpl.registration.BrowserExtension.location.x64.hoticon + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.tooltip != null)
                                {
                                    details += "x64 ToolTip:" + bpl.registration.BrowserExtension.location.x64.tooltip + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.menucustomize != null)
                                {
                                    details += "x64 MenuCustomize:" + bpl.registration.BrowserExtension.location.x64.menucustomize + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.register != null)
                                {
                                    details += "x64 Register:" + bpl.registration.BrowserExtension.location.x64.register + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.classid != null)
                                {
                                    details += "x64 ClasID:" + bpl.registration.BrowserExtension.location.x64.classid + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.classidextension != null)
                                {
                                    details += "x64 ClasIdExtension:" + bpl.registration.BrowserExtension.location.x64.classidextension + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.bandclassid != null)
                                {
                                    details += "x64 BandClasID:" + bpl.registration.BrowserExtension.location.x64.bandclassid + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.exec != null)
                                {
                                    details += "x64 exec:" + bpl.registration.BrowserExtension.location.x64.exec + "\r\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.script != null)
                                {
                                    details += "x64 script:" + bpl.registration.BrowserExtension.location.x64.script + "\r\n";
                                }
                                // Finished adding everything to the Analysis Description field
                                if (bpl.registration.BrowserExtension.location.x64.classidextension != null)
                                {
                                    // When both architectures are COM-based, mywarnings ends up
                                    // with two COM warning blocks, one for x86 and one for x64,
                                    // while mysubsubcategory shows the type once.
                                    mysubsubcategory = "Type: COM-based browser extension";
                                    mywarnings += "Publishing Warning(x64):\n";
                                    mywarnings += "      Outside VE appears but doesn't work.\n";
                                    mywarnings += "      Operates OK inside the VE.\n";
                                    if (isMachineBased)
                                        mywarnings += "      With UserPub, appears twice in Tool-->Manage AddOns.\n";
                                    else
                                        mywarnings += "      With MachinePub, appears twice in Tool-->Manage AddOns.\n";
                                }
                                else if (bpl.registration.BrowserExtension.location.x64.script != null)
                                {
                                    // In this branch the x64 script case is headed "Publishing
                                    // Info", whereas the x86 script case is headed "Publishing
                                    // Warning". Any code or reader matching on the heading text
                                    // sees the two differently.
                                    mysubsubcategory = "Type: SCRIPT-based browser extension";
                                    mywarnings += "Publishing Info(x64):\n"
                                               + "      Appears in IE inside and outside the VE.\n"
                                               + "      Only works inside the VE.\n";
                                }
                                else if (bpl.registration.BrowserExtension.location.x64.exec != null)
                                {
                                    mysubsubcategory = "Type: EXEC-based browser extension";
                                    mywarnings += "Publishing Info(x64):\n"
                                               + "      Appears in IE inside and outside the VE.\n"
                                               + "      External program will get virtualized.\n";
                                }
                                if (bpl.registration.BrowserExtension.location.x64.tooltip != null
                                    && (bpl.registration.BrowserExtension.location.x64.tooltip.Length > 0))
                                {
                                    mysubsubcategory += "\r\n" + "Tooltip: " + bpl.registration.BrowserExtension.location.x64.tooltip;
                                }
                            }
                        }
                        // This conflict warning refers to the parent key, and unlike those in the
                        // first three branches it ends without a trailing newline.
                        if (hasOverrideKey)
                        {
                            if (mywarnings.Length > 0)
                                mywarnings += "\n";
                            mywarnings += "Conflict Warning:\n"
                                       + "      Parent Reg Key marked Override,\n"
                                       + "      may hide other plugins.";
                        }
                        break;
                    // Each architecture that has a location contributes its non-null register,
                    // target, contexts and flags fields plus its own info block. A menu defined
                    // for both architectures therefore gets two info blocks.
                    case "BROWSERCONTEXTMENU":
                        /* Script-based context menus require a language parser, so they cannot be tested.
                         * They also will need to have the VBSCript file specified in the Register
                         * Settings so the App-V will pickup the script file, so we can analyze it.
                         * Compiled-code examples do not show the DLL or code being specified in the
                         * appxmanifest.xml file.
                         */
                        details += "ID: " + bpl.registration.BrowserContextMenu.id + "\r\n";
                        if (bpl.registration.BrowserContextMenu.location != null)
                        {
                            if (bpl.registration.BrowserContextMenu.location.x86 != null)
                            {
                                if (bpl.registration.BrowserContextMenu.location.x86.register != null)
                                {
                                    details += "x86 Register:" + bpl.registration.BrowserContextMenu.location.x86.register + "\r\n";
                                }
                                if (bpl.registration.BrowserContextMenu.location.x86.target != null)
                                {
                                    details += "x86 Target:" + bpl.registration.BrowserContextMenu.location.x86.target + "\r\n";
                                }
                                if (bpl.registration.BrowserContextMenu.location.x86.contexts != null)
                                {
                                    details += "x86 Contexts:" + bpl.registration.BrowserContextMenu.location.x86.contexts + "\r\n";
                                }
                                if (bpl.registration.BrowserContextMenu.location.x86.flags != null)
                                {
                                    details += "x86 Flags:" + bpl.registration.BrowserContextMenu.location.x86.flags + "\r\n";
                                }
                                // The info block is added whenever the x86 location exists, even
                                // if all four of its fields were null.
                                mywarnings += "Publishing Info(x86):\n"
                                           + "      Appears in IE inside and outside the VE.\n"
                                           + "      Will fail with error is used outside the VE.\n";
                            }
                            if (bpl.registration.BrowserContextMenu.location.x64 != null)
                            {
                                if (bpl.registration.BrowserContextMenu.location.x64.register != null)
                                {
                                    details += "x64 Register:" + bpl.registration.BrowserContextMenu.location.x64.register + "\r\n";
                                }
                                if (bpl.registration.BrowserContextMenu.location.x64.target != null)
                                {
                                    details += "x64 Target:" + bpl.registration.BrowserContextMenu.location.x64.target + "\r\n";
                                }
                                if (bpl.registration.BrowserContextMenu.location.x64.contexts != null)
                                {
                                    details += "x64 Contexts:" + bpl.registration.BrowserContextMenu.location.x64.contexts + "\r\n";
                                }
                                if (bpl.registration.BrowserContextMenu.location.x64.flags != null)
                                {
                                    details += "x64 Flags:" + bpl.registration.BrowserContextMenu.location.x64.flags + "\r\n";
                                }
                                mywarnings += "Publishing Info(x64):\n"
                                           + "      Appears in IE inside and outside the VE.\n"
                                           + "      Will fail with error is used outside the VE.\n";
                            }
                        }
                        // If neither architecture had a location, mywarnings is still empty here,
                        // so the conflict warning starts the text without a blank line.
                        if (hasOverrideKey)
                        {
                            if (mywarnings.Length > 0)
                                mywarnings += "\n";
                            mywarnings += "Conflict Warning:\n"
                                       + "      Reg Key marked Override,\n"
                                       + "      may hide other plugins.";
                        }
                        break;
                }

            }
        }
        /// <summary>
        /// Maps a component-category GUID string to a bar-type name using string.Equals, which is
        /// an exact ordinal comparison. Braces, hyphens and uppercase hex must match exactly; for
        /// example, "{00021493-0000-0000-C000-000000000046}" returns "Vertical Bar". Any other
        /// string returns null, which both callers treat as "no type". guid must be non-null
        /// because Equals is called on it.
        /// </summary>
        private string GenerateGuidType(string guid)
        {
            /* Possibilities:
            { 00021492 - 0000 - 0000 - C000 - 000000000046}  -ToolBar - Horizontal Top on Windows Display
            { 00021493 - 0000 - 0000 - C000 - 000000000046}  -VerticalBar - Vertical Left Side
            { 00021494 - 0000 - 0000 - C000 - 000000000046}  -HorizontalBar = Horizontal Bottom
            */
            if (guid.Equals("{00021492-0000-0000-C000-000000000046}"))
                return ("Tool Bar");
            if (guid.Equals("{00021493-0000-0000-C000-000000000046}"))
                return ("Vertical Bar");
            if (guid.Equals("{00021494-0000-0000-C000-000000000046}"))
                return ("Horizontal Bar");
            return null;
        }

    }
    /// <summary>
    /// One analysis row for a manifest file extension. Each property starts with its label, and the
    /// constructor appends the manifest value only when that value is not null.
    /// </summary>
    public class Anal_Ax_Fext
    {
        public string name { get; set; }
        public string progid { get; set; }
        public string contenttype { get; set; }
        public string perceivedtype { get; set; }
        /// <summary>
        /// Ends up as either "Has PreviewHandler: YES ClsID=" followed by the class id, or "Has
        /// PreviewHandler: NO".
        /// </summary>
        public string has_previewhandler { get; set; }
        public string mimeassociation { get; set; }
        /// <summary>
        /// fext must not be null because its fields are read without a check. The strings are built
        /// once here, so later changes to fext do not show up in this row.
        /// </summary>
        public Anal_Ax_Fext(AppVManifest.AX_FileExtension fext)
        {
            name = "FileExtension: ";
            progid = "ProgID: ";
            contenttype = "ContentType: ";
            perceivedtype = "PerceivedType: ";
            mimeassociation = "MimeAssociation: ";
            has_previewhandler = "Has PreviewHandler: ";

            if (fext.name != null)
                name += fext.name;
            if (fext.progid != null)
                progid += fext.progid;
            if (fext.contenttype != null)
                contenttype += fext.contenttype;
            if (fext.perceivedtype != null)
                perceivedtype += fext.perceivedtype;
            // A preview handler counts only when it also carries a class id, so a handler without
            // one reports NO. For example, a classid of "{X}" yields "Has PreviewHandler: YES
            // ClsID={X}".
            if (fext.previewhandler!=null 
                && fext.previewhandler.classid != null)
                has_previewhandler += "YES ClsID="+fext.previewhandler.classid;
            else
                has_previewhandler += "NO";
        }
    }
}
