/*
 * Turns parsed App-V manifest extension records into nested WPF TreeView nodes for browser
 * plugins, ActiveX controls, side-by-side assemblies and the extensions configuration block. Each
 * entry method receives a parent TreeViewItem that the caller has already placed, along with the
 * parsed data. It builds child nodes through CreateTVI and attaches them under that parent, so the
 * caller decides where each subtree lands. Browser plugins hand their COM object to
 * ShowDetailExtComObjectsInTree, and ActiveX entries pass each architecture to
 * ShowDetailExtActiveXArchInTree, which calls ShowDetailExtActiveXArchShellNewInTree for ShellNew
 * records. Every method wraps its work in a try whose catch reports nothing, so a malformed entry
 * leaves a partly built subtree instead of stopping the display.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace AppV_Manage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Adds one node per plugin under tviBhos. Below it goes a registration subtree chosen by
        /// category and, when present, a COM subtree. Each optional manifest value becomes a child
        /// node only when it is non-null, so absent attributes leave no empty rows. The try sits
        /// inside the loop. A failure on one plugin stops only that plugin's remaining nodes, the
        /// nodes already attached stay visible, and the next plugin is still processed.
        /// </summary>
        private void ShowDetailExtBhosInTree(TreeViewItem tviBhos, List<AppVManifest.Extension_BrowserPlugin> bhoList)
        {
            // bhoList itself must not be null: the foreach is outside the try, so a null list
            // throws to the caller instead of being swallowed by the per-plugin catch.
            foreach (AppVManifest.Extension_BrowserPlugin bho in bhoList)
            {
                try
                {
                    // The label always starts with this prefix and gains a Type attribute only
                    // when subcategory is set. For subcategory "abc" the result is BrowserPlugin:
                    // Type="abc", with two spaces, because the appended text begins with its own
                    // space.
                    string tvBhoName = "BrowserPlugin: ";
                    if (bho.subcategory != null) tvBhoName += " Type=\"" + bho.subcategory + "\"";

                    // The plugin row is attached before any of its children are built, so it stays
                    // in the tree with whatever children exist even if a later step throws into
                    // the catch.
                    TreeViewItem tviBho = CreateTVI(tvBhoName);
                    tviBhos.Items.Add(tviBho);

                    // A null registration skips the whole category chain, but execution still
                    // falls through to the COM check below.
                    if (bho.registration != null)
                    {
                        // The category tests form an else-if chain in the order ExplorerBar,
                        // ToolBand, BrowserHelperObject, BrowserExtension, BrowserContextMenu.
                        // Only the first matching kind gets a Registration node, and a category
                        // matching none yields no registration node. The matching sub-object, here
                        // ExplorerBar, is read without its own null check. If it is null, the
                        // exception lands in the catch below, and this plugin's COM node is never
                        // added.
                        if (bho.registration.category.IsExplorerBar())
                        {
                            // The header text names the category so the five branches can be told
                            // apart in the tree. Every branch has the same shape: an optional ID
                            // child and an optional Location child holding x86 and x64 nodes.
                            TreeViewItem tviRegistration = CreateTVI("Registration:ExplorerBar:");
                            tviBho.Items.Add(tviRegistration);
                            if (bho.registration.ExplorerBar.id != null)
                            {
                                TreeViewItem tviId = CreateTVI("ID: " + bho.registration.ExplorerBar.id);
                                tviRegistration.Items.Add(tviId);
                            }
                            if (bho.registration.ExplorerBar.location != null)
                            {
                                // The Location node is added as soon as location is non-null, so
                                // it appears with no children when neither x86 nor x64 is set.
                                TreeViewItem tvLocation = CreateTVI("Location:");
                                tviRegistration.Items.Add(tvLocation);
                                if (bho.registration.ExplorerBar.location.x86 != null)
                                {
                                    // The Register attribute is folded into the architecture label
                                    // instead of becoming its own child. A register value of "1"
                                    // gives x86: Register="1", and without one the label stays
                                    // "x86: " with a trailing space.
                                    string tvx86 = "x86: ";
                                    if (bho.registration.ExplorerBar.location.x86.register != null)
                                        tvx86 += "Register=\"" + bho.registration.ExplorerBar.location.x86.register + "\"";
                                    TreeViewItem tvi86 = CreateTVI(tvx86);
                                    tvLocation.Items.Add(tvi86);

                                    // ExplorerBar is the only category whose architecture nodes
                                    // show BarSize. The other categories put a Name and their own
                                    // fields under each architecture.
                                    if (bho.registration.ExplorerBar.location.x86.barsize != null)
                                    {
                                        TreeViewItem tviBarSize = CreateTVI("BarSize: " + bho.registration.ExplorerBar.location.x86.barsize);
                                        tvi86.Items.Add(tviBarSize);
                                    }
                                }
                                // The x64 block mirrors the x86 block line for line, and both can
                                // sit under the same Location node with x86 first. A change to one
                                // side usually needs the same change to the other.
                                if (bho.registration.ExplorerBar.location.x64 != null)
                                {
                                    string tvx64 = "x64: ";
                                    if (bho.registration.ExplorerBar.location.x64.register != null)
                                        tvx64 += "Register=\"" + bho.registration.ExplorerBar.location.x64.register + "\"";
                                    TreeViewItem tvi64 = CreateTVI(tvx64);
                                    tvLocation.Items.Add(tvi64);

                                    if (bho.registration.ExplorerBar.location.x64.barsize != null)
                                    {
                                        TreeViewItem tviBarSize = CreateTVI("BarSize: " + bho.registration.ExplorerBar.location.x64.barsize);
                                        tvi64.Items.Add(tviBarSize);
                                    }
                                }
                            }
                        }
                        else if (bho.registration.category.IsToolBand())
                        {
                            // The ToolBand branch has the same layout as ExplorerBar, except that
                            // each architecture node's only extra child is Name.
                            TreeViewItem tviRegistration = CreateTVI("Registration:ToolBand:");
                            tviBho.Items.Add(tviRegistration);
                            if (bho.registration.ToolBand.id != null)
                            {
                                TreeViewItem tviId = CreateTVI("ID: " + bho.registration.ToolBand.id);
                                tviRegistration.Items.Add(tviId);
                            }
                            if (bho.registration.ToolBand.location != null)
                            {
                                TreeViewItem tvLocation = CreateTVI("Location:");
                                tviRegistration.Items.Add(tvLocation);
                                if (bho.registration.ToolBand.location.x86 != null)
                                {
                                    // The same inline Register labelling as in the other branches:
                                    // the attribute appears in the architecture row, and the
                                    // remaining fields become its children.
                                    string tvx86 = "x86: ";
                                    if (bho.registration.ToolBand.location.x86.register != null)
                                        tvx86 += "Register=\"" + bho.registration.ToolBand.location.x86.register + "\"";
                                    TreeViewItem tvi86 = CreateTVI(tvx86);
                                    tvLocation.Items.Add(tvi86);

                                    if (bho.registration.ToolBand.location.x86.name != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Name: " + bho.registration.ToolBand.location.x86.name);
                                        tvi86.Items.Add(tviName);
                                    }
                                }
                                // The x64 handling repeats the x86 handling, so a ToolBand with
                                // both architectures shows two sibling rows under Location, each
                                // with its own optional Name.
                                if (bho.registration.ToolBand.location.x64 != null)
                                {
                                    string tvx64 = "x64: ";
                                    if (bho.registration.ToolBand.location.x64.register != null)
                                        tvx64 += "Register=\"" + bho.registration.ToolBand.location.x64.register + "\"";
                                    TreeViewItem tvi64 = CreateTVI(tvx64);
                                    tvLocation.Items.Add(tvi64);

                                    if (bho.registration.ToolBand.location.x64.name != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Name: " + bho.registration.ToolBand.location.x64.name);
                                        tvi64.Items.Add(tviName);
                                    }
                                }
                            }
                        }
                        else if (bho.registration.category.IsBrowserHelperObject())
                        {
                            // The BrowserHelperObject branch adds, for each architecture, Name,
                            // NoExplorerString and NoExplorerDword, each only when set and always
                            // in that order.
                            TreeViewItem tviRegistration = CreateTVI("Registration:BrowserHelperObject:");
                            tviBho.Items.Add(tviRegistration);
                            if (bho.registration.BrowserHelperObject.id != null)
                            {
                                TreeViewItem tviId = CreateTVI("ID: " + bho.registration.BrowserHelperObject.id);
                                tviRegistration.Items.Add(tviId);
                            }
                            if (bho.registration.BrowserHelperObject.location != null)
                            {
                                TreeViewItem tvLocation = CreateTVI("Location:");
                                tviRegistration.Items.Add(tvLocation);
                                if (bho.registration.BrowserHelperObject.location.x86 != null)
                                {
                                    string tvx86 = "x86: ";
                                    if (bho.registration.BrowserHelperObject.location.x86.register != null)
                                        tvx86 += "Register=\"" + bho.registration.BrowserHelperObject.location.x86.register + "\"";
                                    TreeViewItem tvi86 = CreateTVI(tvx86);
                                    tvLocation.Items.Add(tvi86);

                                    if (bho.registration.BrowserHelperObject.location.x86.name != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Name: " + bho.registration.BrowserHelperObject.location.x86.name);
                                        tvi86.Items.Add(tviName);
                                    }
                                    // The NoExplorer values are kept as two separate optional
                                    // fields, so both, either or neither can appear under one
                                    // architecture node.
                                    if (bho.registration.BrowserHelperObject.location.x86.noexplorerstring != null)
                                    {
                                        TreeViewItem tviNoExplorerS = CreateTVI("NoExplorerString: " + bho.registration.BrowserHelperObject.location.x86.noexplorerstring);
                                        tvi86.Items.Add(tviNoExplorerS);
                                    }
                                    if (bho.registration.BrowserHelperObject.location.x86.noexplorerdword != null)
                                    {
                                        // String concatenation calls ToString on the value, so
                                        // whatever type noexplorerdword holds, its text form
                                        // becomes the label.
                                        TreeViewItem tviNoExplorerD = CreateTVI("NoExplorerDword: " + bho.registration.BrowserHelperObject.location.x86.noexplorerdword);
                                        tvi86.Items.Add(tviNoExplorerD);
                                    }
                                }
                                // This mirrors the x86 block above. Any field added to one
                                // architecture should be added to the other, or the two rows will
                                // differ.
                                if (bho.registration.BrowserHelperObject.location.x64 != null)
                                {
                                    string tvx64 = "x64: ";
                                    if (bho.registration.BrowserHelperObject.location.x64.register != null)
                                        tvx64 += "Register=\"" + bho.registration.BrowserHelperObject.location.x64.register + "\"";
                                    TreeViewItem tvi64 = CreateTVI(tvx64);
                                    tvLocation.Items.Add(tvi64);

                                    if (bho.registration.BrowserHelperObject.location.x64.name != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Name: " + bho.registration.BrowserHelperObject.location.x64.name);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserHelperObject.location.x64.noexplorerstring != null)
                                    {
                                        TreeViewItem tviNoExplorerS = CreateTVI("NoExplorerString: " + bho.registration.BrowserHelperObject.location.x64.noexplorerstring);
                                        tvi64.Items.Add(tviNoExplorerS);
                                    }
                                    if (bho.registration.BrowserHelperObject.location.x64.noexplorerdword != null)
                                    {
                                        TreeViewItem tviNoExplorerD = CreateTVI("NoExplorerDword: " + bho.registration.BrowserHelperObject.location.x64.noexplorerdword);
                                        tvi64.Items.Add(tviNoExplorerD);
                                    }
                                }
                            }
                        }
                        else if (bho.registration.category.IsBrowserExtension())
                        {
                            // BrowserExtension carries the most data. Each architecture can show
                            // up to fourteen optional children in this fixed order: Name, ClassId,
                            // ClassIdExtension, BandClassId, Exec, Script, ButtonText,
                            // DefaultVisible, Icon, HotIcon, ToolTip, MenuText, MenuStatusBar,
                            // MenuCustomize.
                            TreeViewItem tviRegistration = CreateTVI("Registration:BrowserExtension:");
                            tviBho.Items.Add(tviRegistration);
                            if (bho.registration.BrowserExtension.id != null)
                            {
                                TreeViewItem tviId = CreateTVI("ID: " + bho.registration.BrowserExtension.id);
                                tviRegistration.Items.Add(tviId);
                            }
                            if (bho.registration.BrowserExtension.location != null)
                            {
                                TreeViewItem tvLocation = CreateTVI("Location:");
                                tviRegistration.Items.Add(tvLocation);
                                if (bho.registration.BrowserExtension.location.x86 != null)
                                {
                                    // As in the other branches, Register goes into the
                                    // architecture row's label, and the fourteen fields below
                                    // become its children.
                                    string tvx86 = "x86: ";
                                    if (bho.registration.BrowserExtension.location.x86.register != null)
                                        tvx86 += "Register=\"" + bho.registration.BrowserExtension.location.x86.register + "\"";
                                    TreeViewItem tvi86 = CreateTVI(tvx86);
                                    tvLocation.Items.Add(tvi86);

                                    if (bho.registration.BrowserExtension.location.x86.name != null)
                                    {
                                        TreeViewItem tvName = CreateTVI("Name: " + bho.registration.BrowserExtension.location.x86.name);
                                        tvi86.Items.Add(tvName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.classid != null)
                                    {
                                        TreeViewItem tviClassId = CreateTVI("ClassId: " + bho.registration.BrowserExtension.location.x86.classid);
                                        tvi86.Items.Add(tviClassId);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.classidextension != null)
                                    {
                                        TreeViewItem tviClassIdExt = CreateTVI("ClassIdExtension: " + bho.registration.BrowserExtension.location.x86.classidextension);
                                        tvi86.Items.Add(tviClassIdExt);
                                    }
                                    // Many of the following blocks reuse the local name tviName
                                    // for unrelated labels. Each declaration is scoped to its own
                                    // if block, so the names do not clash.
                                    if (bho.registration.BrowserExtension.location.x86.bandclassid != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("BandClassId: " + bho.registration.BrowserExtension.location.x86.bandclassid);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.exec != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Exec: " + bho.registration.BrowserExtension.location.x86.exec);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.script != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Script: " + bho.registration.BrowserExtension.location.x86.script);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.buttontext != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("ButtonText: " + bho.registration.BrowserExtension.location.x86.buttontext);
                                        tvi86.Items.Add(tviName);
                                    }
                                    // The value is concatenated as-is, so the row shows exactly
                                    // the text form held in the parsed manifest object, with no
                                    // translation to a yes/no wording.
                                    if (bho.registration.BrowserExtension.location.x86.defaultvisible != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("DefaultVisible: " + bho.registration.BrowserExtension.location.x86.defaultvisible);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.icon != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Icon: " + bho.registration.BrowserExtension.location.x86.icon);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.hoticon != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("HotIcon: " + bho.registration.BrowserExtension.location.x86.hoticon);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.tooltip != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("ToolTip: " + bho.registration.BrowserExtension.location.x86.tooltip);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.menutext != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("MenuText: " + bho.registration.BrowserExtension.location.x86.menutext);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.menustatusbar != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("MenuStatusBar: " + bho.registration.BrowserExtension.location.x86.menustatusbar);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x86.menucustomize != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("MenuCustomize: " + bho.registration.BrowserExtension.location.x86.menucustomize);
                                        tvi86.Items.Add(tviName);
                                    }
                                }
                                // The x64 list has the same fourteen fields in the same order as
                                // x86. Keep both lists in step when adding or renaming a field.
                                if (bho.registration.BrowserExtension.location.x64 != null)
                                {
                                    string tvx64 = "x64: ";
                                    if (bho.registration.BrowserExtension.location.x64.register != null)
                                        tvx64 += "Register=\"" + bho.registration.BrowserExtension.location.x64.register + "\"";
                                    TreeViewItem tvi64 = CreateTVI(tvx64);
                                    tvLocation.Items.Add(tvi64);

                                    if (bho.registration.BrowserExtension.location.x64.name != null)
                                    {
                                        TreeViewItem tvName = CreateTVI("Name: " + bho.registration.BrowserExtension.location.x64.name);
                                        tvi64.Items.Add(tvName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.classid != null)
                                    {
                                        TreeViewItem tviClassId = CreateTVI("ClassId: " + bho.registration.BrowserExtension.location.x64.classid);
                                        tvi64.Items.Add(tviClassId);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.classidextension != null)
                                    {
                                        TreeViewItem tviClassIdExt = CreateTVI("ClassIdExtension: " + bho.registration.BrowserExtension.location.x64.classidextension);
                                        tvi64.Items.Add(tviClassIdExt);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.bandclassid != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("BandClassId: " + bho.registration.BrowserExtension.location.x64.bandclassid);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.exec != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Exec: " + bho.registration.BrowserExtension.location.x64.exec);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.script != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Script: " + bho.registration.BrowserExtension.location.x64.script);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.buttontext != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("ButtonText: " + bho.registration.BrowserExtension.location.x64.buttontext);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.defaultvisible != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("DefaultVisible: " + bho.registration.BrowserExtension.location.x64.defaultvisible);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.icon != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Icon: " + bho.registration.BrowserExtension.location.x64.icon);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.hoticon != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("HotIcon: " + bho.registration.BrowserExtension.location.x64.hoticon);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.tooltip != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("ToolTip: " + bho.registration.BrowserExtension.location.x64.tooltip);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.menutext != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("MenuText: " + bho.registration.BrowserExtension.location.x64.menutext);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.menustatusbar != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("MenuStatusBar: " + bho.registration.BrowserExtension.location.x64.menustatusbar);
                                        tvi64.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserExtension.location.x64.menucustomize != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("MenuCustomize: " + bho.registration.BrowserExtension.location.x64.menucustomize);
                                        tvi64.Items.Add(tviName);
                                    }
                                }
                            }
                        }
                        else if (bho.registration.category.IsBrowserContextMenu())
                        {
                            // The BrowserContextMenu branch shows Target, Contexts and Flags under
                            // each architecture, again only for non-null values.
                            TreeViewItem tviRegistration = CreateTVI("Registration:BrowserContextMenu:");
                            tviBho.Items.Add(tviRegistration);
                            if (bho.registration.BrowserContextMenu.id != null)
                            {
                                TreeViewItem tviId = CreateTVI("ID: " + bho.registration.BrowserContextMenu.id);
                                tviRegistration.Items.Add(tviId);
                            }
                            if (bho.registration.BrowserContextMenu.location != null)
                            {
                                TreeViewItem tvLocation = CreateTVI("Location:");
                                tviRegistration.Items.Add(tvLocation);
                                if (bho.registration.BrowserContextMenu.location.x86 != null)
                                {
                                    string tvx86 = "x86: ";
                                    if (bho.registration.BrowserContextMenu.location.x86.register != null)
                                        tvx86 += "Register=\"" + bho.registration.BrowserContextMenu.location.x86.register + "\"";
                                    TreeViewItem tvi86 = CreateTVI(tvx86);
                                    tvLocation.Items.Add(tvi86);

                                    if (bho.registration.BrowserContextMenu.location.x86.target != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Target: " + bho.registration.BrowserContextMenu.location.x86.target);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserContextMenu.location.x86.contexts != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Contexts: " + bho.registration.BrowserContextMenu.location.x86.contexts);
                                        tvi86.Items.Add(tviName);
                                    }
                                    if (bho.registration.BrowserContextMenu.location.x86.flags != null)
                                    {
                                        TreeViewItem tviName = CreateTVI("Flags: " + bho.registration.BrowserContextMenu.location.x86.flags);
                                        tvi86.Items.Add(tviName);
                                    }
                                }
                                // The x64 block matches the x86 block field for field. Only its
                                // local variable names differ, and they have no effect on the
                                // tree.
                                if (bho.registration.BrowserContextMenu.location.x64 != null)
                                {
                                    string tvx64 = "x64: ";
                                    if (bho.registration.BrowserContextMenu.location.x64.register != null)
                                        tvx64 += "Register=\"" + bho.registration.BrowserContextMenu.location.x64.register + "\"";
                                    TreeViewItem tvi64 = CreateTVI(tvx64);
                                    tvLocation.Items.Add(tvi64);

                                    if (bho.registration.BrowserContextMenu.location.x64.target != null)
                                    {
                                        TreeViewItem tvTarget = CreateTVI("Target: " + bho.registration.BrowserContextMenu.location.x64.target);
                                        tvi64.Items.Add(tvTarget);
                                    }
                                    if (bho.registration.BrowserContextMenu.location.x64.contexts != null)
                                    {
                                        TreeViewItem tvContexts = CreateTVI("Contexts: " + bho.registration.BrowserContextMenu.location.x64.contexts);
                                        tvi64.Items.Add(tvContexts);
                                    }
                                    if (bho.registration.BrowserContextMenu.location.x64.flags != null)
                                    {
                                        TreeViewItem tvFlags = CreateTVI("Flags: " + bho.registration.BrowserContextMenu.location.x64.flags);
                                        tvi64.Items.Add(tvFlags);
                                    }
                                }
                            }
                        }
                    }
                    // The COM object is handled independently of registration. It is attached
                    // after any registration subtree and is still shown when registration is null.
                    // It is wrapped in a one-element list to fit the list parameter of
                    // ShowDetailExtComObjectsInTree.
                    if (bho.com != null)
                    {
                        List<AppVManifest.ComObject> coms = new List<AppVManifest.ComObject>();
                        coms.Add(bho.com);
                        // The "COM:" header is attached to the plugin node before the helper runs,
                        // so the helper fills a parent that is already in the tree.
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviBho.Items.Add(tviCom);
                        ShowDetailExtComObjectsInTree(tviCom, coms);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Each ActiveX control becomes one node labelled with its bare class id. Under it go
        /// optional x86 and x64 nodes, each filled by ShowDetailExtActiveXArchInTree, and finally
        /// the application id. ax.registration is read without a null check. A null registration
        /// throws before the control's node is added, so that control gets no row at all, and the
        /// catch moves on to the next control.
        /// </summary>
        private void ShowDetailExtActiveExsInTree(TreeViewItem tviActiveExs, List<AppVManifest.Extension_ActiveX> axList)
        {
            foreach (AppVManifest.Extension_ActiveX ax in axList)
            {
                try
                {
                    // The row text is the raw class id with no "ClassID=" prefix, unlike the
                    // attribute-style labels used elsewhere in this file.
                    TreeViewItem tviAx = CreateTVI(ax.registration.classid);
                    tviActiveExs.Items.Add(tviAx);

                    if (ax.registration.x86 != null)
                    {
                        TreeViewItem tvx86 = CreateTVI("x86");
                        tviAx.Items.Add(tvx86);

                        // The architecture helper adds a single "Architecture" child here. The
                        // depth is therefore control, then x86 or x64, then Architecture, then
                        // details.
                        ShowDetailExtActiveXArchInTree(tvx86, ax.registration.x86);
                    }
                    if (ax.registration.x64 != null)
                    {
                        TreeViewItem tvx64 = CreateTVI("x64");
                        tviAx.Items.Add(tvx64);

                        ShowDetailExtActiveXArchInTree(tvx64, ax.registration.x64);
                    }
                    // The application id is added last, also as a bare value with no descriptive
                    // label, so it is only recognisable by its position after the architecture
                    // nodes.
                    if (ax.applicationId != null)
                    {
                        TreeViewItem tviAppId = CreateTVI(ax.applicationId);
                        tviAx.Items.Add(tviAppId);
                    }
                }
                catch
                {

                }
            }

        }
        /// <summary>
        /// Builds one "Architecture" node under tviXx and fills up to three groups in order:
        /// MimeDatabase, FileExtensions and InternetExplorer. A single try covers the whole method.
        /// An exception in an earlier group, such as a set mimedatabase with a null contenttypes
        /// list, ends the method, so later groups are not drawn, though nodes already attached
        /// remain.
        /// </summary>
        private void ShowDetailExtActiveXArchInTree(TreeViewItem tviXx, AppVManifest.AX_ActiveXArchitecture arch)
        {
            try
            {
                string archname = "Architecture";
                // The PreApproved attribute goes into the label when set. A value "x" gives
                // Architecture PreApproved="x", otherwise the label is just Architecture.
                if (arch.preapproved != null) archname += " PreApproved=\"" + arch.preapproved + "\"";
                TreeViewItem tviArch = CreateTVI(archname);
                tviXx.Items.Add(tviArch);
                if (arch.mimedatabase != null)
                {
                    TreeViewItem tvMimeContentDb = CreateTVI("MimeDatabase");
                    tviArch.Items.Add(tvMimeContentDb);

                    // Content types are flattened: the name, extension and classid of every
                    // content type are added directly under MimeDatabase, with no per-type node.
                    // Two content types with all three fields give six sibling rows, and only
                    // their order shows which rows belong together.
                    foreach (AppVManifest.AX_ContentType ct in arch.mimedatabase.contenttypes)
                    {
                        if (ct.name != null)
                        {
                            TreeViewItem tviName = CreateTVI("Name=\"" + ct.name + "\"");
                            tvMimeContentDb.Items.Add(tviName);
                        }
                        if (ct.extension != null)
                        {
                            TreeViewItem tviExtension = CreateTVI("Extension=\"" + ct.extension + "\"");
                            tvMimeContentDb.Items.Add(tviExtension);
                        }
                        if (ct.classid != null)
                        {
                            TreeViewItem tviClassID = CreateTVI("ClassID=\"" + ct.classid + "\"");
                            tvMimeContentDb.Items.Add(tviClassID);
                        }
                    }
                }
                // Unlike the MIME database, file extensions are a list read directly from arch,
                // and each entry gets its own grouping node.
                if (arch.fileextensions != null)
                {
                    TreeViewItem tviFileExtensions = CreateTVI("FileExtensions");
                    tviArch.Items.Add(tviFileExtensions);

                    foreach (AppVManifest.AX_FileExtension fe in arch.fileextensions)
                    {
                        // Each file extension gets a "FileExtension" node, so its fields stay
                        // grouped. The fields appear in a fixed order: name, ProgID, the ProgID
                        // ShellNew record, content type, perceived type, ShellNew record, MIME
                        // association.
                        TreeViewItem tviFileExtension = CreateTVI("FileExtension");
                        tviFileExtensions.Items.Add(tviFileExtension);
                        if (fe.name != null)
                        {
                            TreeViewItem tviName = CreateTVI("Name=\"" + fe.name + "\"");
                            tviFileExtension.Items.Add(tviName);
                        }
                        if (fe.progid != null)
                        {
                            TreeViewItem tviProgId = CreateTVI("ProgID=\"" + fe.progid + "\"");
                            tviFileExtension.Items.Add(tviProgId);
                        }
                        if (fe.progidshellnew != null)
                        {
                            // Both ShellNew records go through the same helper and are told apart
                            // only by the label passed as the third argument, here the ProgID one
                            // and below the plain ShellNew.
                            ShowDetailExtActiveXArchShellNewInTree(tviFileExtension, fe.progidshellnew, "ProgIdShelNew");
                        }
                        if (fe.contenttype != null)
                        {
                            TreeViewItem tviContentType = CreateTVI("ContentType=\"" + fe.contenttype + "\"");
                            tviFileExtension.Items.Add(tviContentType);
                        }
                        if (fe.perceivedtype != null)
                        {
                            TreeViewItem tviPreveivedTpe = CreateTVI("PreveivedTpe=\"" + fe.perceivedtype + "\"");
                            tviFileExtension.Items.Add(tviPreveivedTpe);
                        }
                        if (fe.shellnew != null)
                        {
                            ShowDetailExtActiveXArchShellNewInTree(tviFileExtension, fe.shellnew, "ShellNew");
                        }
                        if (fe.mimeassociation != null)
                        {
                            TreeViewItem tviMimeAssociation = CreateTVI("MimeAssociation=\"" + fe.mimeassociation + "\"");
                            tviFileExtension.Items.Add(tviMimeAssociation);
                        }
                    }
                }
                // The InternetExplorer group records only whether its two sub-records exist. Their
                // contents are never read.
                if (arch.internetexplorer != null)
                {
                    TreeViewItem tviInternetExplorer = CreateTVI("InternetExplorer");
                    tviArch.Items.Add(tviInternetExplorer);

                    if (arch.internetexplorer.activexcompatibility != null)
                    {
                        // The node text is a fixed "[not shown]" placeholder, so the tree signals
                        // that compatibility data is present without displaying it.
                        TreeViewItem tviActiveXCompatility = CreateTVI("ActiveXCompatibility=\"[not shown]\"");
                        tviInternetExplorer.Items.Add(tviActiveXCompatility);
                    }
                    if (arch.internetexplorer.lowrightselevatinpolicy != null)
                    {
                        TreeViewItem tviLowRightsElevationPolicy = CreateTVI("Name=\"[not shown]\"");
                        tviInternetExplorer.Items.Add(tviLowRightsElevationPolicy);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Adds a node labelled s under tviParent, then one child per non-null ShellNew field in
        /// the order Command, DataBinary, DataText, FileName, NullFile, ItemName, IconPath,
        /// MenuText, Handler. Its own try keeps a failure here from escaping into
        /// ShowDetailExtActiveXArchInTree. The caller then continues with the rest of that file
        /// extension and the following ones.
        /// </summary>
        private void ShowDetailExtActiveXArchShellNewInTree(TreeViewItem tviParent, AppVManifest.AX_FE_SHELLNEW sn, string s)
        {
            try
            {
                TreeViewItem tviMain = CreateTVI(s);
                tviParent.Items.Add(tviMain);

                if (sn.command != null)
                {
                    TreeViewItem tviCommand = CreateTVI("Command=\"" + sn.command + "\"");
                    tviMain.Items.Add(tviCommand);
                }
                if (sn.databinary != null)
                {
                    // Binary data is shown only as a placeholder. The other ShellNew fields print
                    // their values in quotes.
                    TreeViewItem tviDataBinary = CreateTVI("DataBinary=\"[not shown]\"");
                    tviMain.Items.Add(tviDataBinary);
                }
                if (sn.datatext != null)
                {
                    TreeViewItem tviDataText = CreateTVI("DataText=\"" + sn.datatext + "\"");
                    tviMain.Items.Add(tviDataText);
                }
                if (sn.filename != null)
                {
                    TreeViewItem tviFileName = CreateTVI("FileName=\"" + sn.filename + "\"");
                    tviMain.Items.Add(tviFileName);
                }
                if (sn.nullfile != null)
                {
                    TreeViewItem tviNullFile = CreateTVI("NullFile=\"" + sn.nullfile + "\"");
                    tviMain.Items.Add(tviNullFile);
                }
                // The remaining fields follow the same pattern of a quoted attribute-style label,
                // so the order of these blocks is the order the rows appear in.
                if (sn.itemname != null)
                {
                    TreeViewItem tviItemName = CreateTVI("ItemName=\"" + sn.itemname + "\"");
                    tviMain.Items.Add(tviItemName);
                }
                if (sn.iconpath != null)
                {
                    TreeViewItem tviIconpath = CreateTVI("IconPath=\"" + sn.iconpath + "\"");
                    tviMain.Items.Add(tviIconpath);
                }
                if (sn.menutext != null)
                {
                    TreeViewItem tviMenuText = CreateTVI("MenuText=\"" + sn.menutext + "\"");
                    tviMain.Items.Add(tviMenuText);
                }
                if (sn.handler != null)
                {
                    TreeViewItem tviHandler = CreateTVI("Handler=\"" + sn.handler + "\"");
                    tviMain.Items.Add(tviHandler);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each side-by-side assembly becomes a single leaf row that summarises it; no child nodes
        /// are created. As in the other loops, the try is inside the foreach, so one bad assembly
        /// does not hide the rest.
        /// </summary>
        private void ShowDetailExtSxsAssembliesInTree(TreeViewItem tviSxsAssemblies, List<AppVManifest.Extension_SxSAssembly> sxsList)
        {
            foreach (AppVManifest.Extension_SxSAssembly sxs in sxsList)
            {
                try
                {
                    TreeViewItem tviSxs = CreateTVI(sxs.Name + " (" + sxs.Version + " " + sxs.ProcessorArchitecture + " " + sxs.payloadfiles.Count.ToString() + " files)");
                    tviSxsAssemblies.Items.Add(tviSxs);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Shows the extensions configuration as three fixed attribute rows, followed by optional
        /// SoftwareClients and Objects nodes, all directly under tviExtensionCongifuration. One try
        /// covers everything, so an exception stops all rows not yet added.
        /// </summary>
        private void ShowDetailsExtConfigurationInTree(TreeViewItem tviExtensionCongifuration, AppVManifest.ExtensionsConfiguration extconf)
        {
            try
            {
                // All three rows are created before any is attached. If extconf is null or one of
                // the ToString calls throws, none of the three appear.
                TreeViewItem tviCOMMode = CreateTVI("COM Mode=\"" + extconf.com_mode.ToString() + "\"");
                TreeViewItem tviInProcessEnabled = CreateTVI("InProcessEnabled=\"" + extconf.inprocessenabled.ToString() + "\"");
                TreeViewItem tviOutofProcessEnabled = CreateTVI("OutOfProcessEnabled=\"" + extconf.outofprocessenabled.ToString() + "\"");
                tviExtensionCongifuration.Items.Add(tviCOMMode);
                tviExtensionCongifuration.Items.Add(tviInProcessEnabled);
                tviExtensionCongifuration.Items.Add(tviOutofProcessEnabled);

                if (extconf.ecsoftwareclients != null)
                {
                    TreeViewItem tviECSoftwareCliens;
                    // The Enabled attribute goes into the label only when set, otherwise the row
                    // reads just SoftwareClients.
                    if (extconf.ecsoftwareclients.enabled != null)
                    {
                        tviECSoftwareCliens = CreateTVI("SoftwareClients Enabled=\"" + extconf.ecsoftwareclients.enabled + "\"");
                    }
                    else
                    {
                        tviECSoftwareCliens = CreateTVI("SoftwareClients");
                    }

                    // ClientConfiguration is its only possible child, and EmailEnabled is folded
                    // into that child's label when present. For "y" the child reads
                    // ClientConfiguration EmailEnabled="y".
                    if (extconf.ecsoftwareclients.clientconfiguration != null)
                    {
                        string ccname = "ClientConfiguration";
                        if (extconf.ecsoftwareclients.clientconfiguration.emailenabled != null) ccname += " EmailEnabled=\"" + extconf.ecsoftwareclients.clientconfiguration.emailenabled + "\"";
                        TreeViewItem tviClientConfiguration = CreateTVI(ccname);
                        tviECSoftwareCliens.Items.Add(tviClientConfiguration);

                    }

                    // The SoftwareClients node is added to the tree only after its child is built.
                    // A failure while building ClientConfiguration therefore leaves no
                    // SoftwareClients row at all.
                    tviExtensionCongifuration.Items.Add(tviECSoftwareCliens);
                }

                // Objects is handled like SoftwareClients but never gets children; only its
                // optional Enabled attribute is shown in the label.
                if (extconf.ecobjects != null)
                {
                    TreeViewItem tviEcObjects;
                    if (extconf.ecobjects.enabled != null)
                    {
                        tviEcObjects = CreateTVI("Objects Enabled=\"" + extconf.ecobjects.enabled + "\"");
                    }
                    else
                    {
                        tviEcObjects = CreateTVI("Objects");
                    }
                    tviExtensionCongifuration.Items.Add(tviEcObjects);
                }
            }
            catch (Exception m)
            {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                String message = m.Message;
#pragma warning restore IDE0059
            }
        }
    }
}
