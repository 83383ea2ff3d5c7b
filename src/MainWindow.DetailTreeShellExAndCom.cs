/*
 * Builds the detail tree for the shell extensions and COM objects of a parsed App-V manifest by
 * appending labelled TreeViewItem nodes from CreateTVI beneath the node that the caller passes in.
 * ShowDetailExtShellExsInTree walks each shell extension and its handler categories. It hands
 * every handler's COM object, wrapped in a one-element list, to ShowDetailExtComObjectsInTree,
 * which passes each architecture's class and interface lists on to ShowDetailExtComArchInTree. The
 * only state the methods share is the tree node each one appends to. Each node is attached before
 * its children are filled in, so an exception caught per item leaves a partly built node in place.
 */
using AppV_Manage.AppVManifest;
using Gat.Controls;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO.Compression;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace AppV_Manage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Adds one "ShellExtension:" node per entry under tviShellExs. Each of the eight handler
        /// categories it checks adds its own "Registration:" and "COM:" pair of child nodes. The
        /// categories are added in this order: column, context menu, data object, drag and drop,
        /// drop target, image, infotip and property sheet. The raw inner XML is added last.
        /// </summary>
        private void ShowDetailExtShellExsInTree(TreeViewItem tviShellExs, List<ShellExtension> seList)
        {
        // The loop sits outside the try, so seList must not be null. A null list throws to the
        // caller, while an empty list adds nothing.
        foreach (var se in seList)
            {
                // Each extension gets its own try. A failure in one extension stops the rest of
                // that extension's nodes, but the loop goes on with the next extension.
                try
                {
                    // The label is "ShellExtension: " on its own when there is no subcategory. A
                    // subcategory of Foo gives ShellExtension: SubCategory="Foo".
                    string sSE = "ShellExtension: ";
                    if (se.subcategory != null)
                    {
                        sSE += "SubCategory=\"" + se.subcategory + "\"";
                    }
                    TreeViewItem tviSE = CreateTVI(sSE);
                    // The node is attached to the parent before its children exist. If anything
                    // below throws, this partly filled node stays visible in the tree.
                    tviShellExs.Items.Add(tviSE);
                    // The Count check means an empty handler list adds no Registration or COM
                    // nodes. Only a list with at least one handler adds them.
                    if (se.columnhandlers != null && se.columnhandlers.Count > 0)
                    {
                        // The Registration and COM nodes are created once per category, not once
                        // per handler. An extension with handlers in two categories therefore
                        // shows two Registration nodes and two COM nodes, one pair for each
                        // category.
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        // The COM node is added even when no handler in the category carries a COM
                        // object. In that case it stays empty.
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var sech in se.columnhandlers)
                        {
                            // Each handler gets its own ShellExtensionHandler node under the
                            // category's shared Registration node, in list order.
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // registration and handler are read without a null check. If either
                            // one is null, the exception lands in the catch above and the rest of
                            // this extension is skipped.
                            if (sech.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + sech.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            // The Classes node appears only when the list is non-null. An empty
                            // list still adds an empty "Classes:" node.
                            if (sech.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in sech.registration.handler.classes)
                                {
                                    // The label builds from its parts: name a and value b give
                                    // Class: Name="a" Value="b". A name alone leaves a trailing
                                    // space, and neither part gives plain "Class: ".
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (sech.com != null)
                            {
                                // The single COM object is wrapped in a one-item list so the
                                // list-based COM renderer can be reused. Every handler in the
                                // category adds its own "COM Object:" node under the category's
                                // one COM node.
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(sech.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // Context menu handlers are rendered with the same node layout as column
                    // handlers. They get their own Registration and COM pair placed after any
                    // column handler pair.
                    if (se.contextmenuhandlers != null && se.contextmenuhandlers.Count > 0)
                    {
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var semh in se.contextmenuhandlers)
                        {
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // Here too, registration and handler are dereferenced without checks.
                            // A null on either one ends this extension's rendering at the catch.
                            if (semh.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + semh.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            if (semh.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in semh.registration.handler.classes)
                                {
                                    // The label is built the same way as the column handler class
                                    // labels, with Name and Value each included only when they are
                                    // present.
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (semh.com != null)
                            {
                                // The COM objects of context menu handlers are collected under
                                // this category's own COM node. They are never merged with another
                                // category's COM node.
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(semh.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // Data object handlers come third. Their pair of nodes sits after the column
                    // and context menu pairs when those are present.
                    if (se.dataobjecthandlers != null && se.dataobjecthandlers.Count > 0)
                    {
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var sedoh in se.dataobjecthandlers)
                        {
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // A missing registration or handler on any data object handler throws
                            // here and skips everything after it in this extension.
                            if (sedoh.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + sedoh.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            if (sedoh.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in sedoh.registration.handler.classes)
                                {
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (sedoh.com != null)
                            {
                                // Each data object handler's COM object becomes one "COM Object:"
                                // node under this category's COM node.
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(sedoh.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // Drag and drop handlers come fourth and follow the same layout: one
                    // ShellExtensionHandler node per handler and one COM node shared by the
                    // category.
                    if (se.draganddrophandlers != null && se.draganddrophandlers.Count > 0)
                    {
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var sedaddh in se.draganddrophandlers)
                        {
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // If registration or handler is null, this extension stops rendering
                            // here, including the later categories and the inner XML.
                            if (sedaddh.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + sedaddh.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            if (sedaddh.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in sedaddh.registration.handler.classes)
                                {
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (sedaddh.com != null)
                            {
                                // A handler without a COM object adds nothing here. It still keeps
                                // its ShellExtensionHandler node under Registration.
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(sedaddh.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // Drop target handlers come fifth. An empty or null list adds no nodes for
                    // this category.
                    if (se.droptargethandlers != null && se.droptargethandlers.Count > 0)
                    {
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var sedthd in se.droptargethandlers)
                        {
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // Reading registration.handler throws when either link is null. The
                            // catch then drops the remaining drop target handlers and the
                            // categories after them.
                            if (sedthd.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + sedthd.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            if (sedthd.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in sedthd.registration.handler.classes)
                                {
                                    // A class with only a value gives Class: Value="b", with no
                                    // Name part.
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (sedthd.com != null)
                            {
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(sedthd.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // Image handlers come sixth and use the same Registration and COM layout as
                    // the categories before them.
                    if (se.imagehandlers != null && se.imagehandlers.Count > 0)
                    {
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var seih in se.imagehandlers)
                        {
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // Both registration and handler must be non-null, or the rest of this
                            // extension is left out.
                            if (seih.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + seih.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            if (seih.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in seih.registration.handler.classes)
                                {
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (seih.com != null)
                            {
                                // The image handler's COM object is passed on as a one-item list,
                                // which adds exactly one "COM Object:" node.
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(seih.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // Infotip handlers come seventh, after image handlers and before property
                    // sheet handlers.
                    if (se.infotiphandlers != null && se.infotiphandlers.Count > 0)
                    {
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var seith in se.infotiphandlers)
                        {
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // A null registration or handler here skips the property sheet
                            // handlers and the inner XML of this extension.
                            if (seith.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + seith.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            if (seith.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in seith.registration.handler.classes)
                                {
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (seith.com != null)
                            {
                                // Each infotip handler's COM object is rendered under this
                                // category's COM node.
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(seith.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // Property sheet handlers are the last handler category checked, and they
                    // follow the same node layout.
                    if (se.propertysheethandlers != null && se.propertysheethandlers.Count > 0)
                    {
                        TreeViewItem tviRegistration = CreateTVI("Registration:");
                        tviSE.Items.Add(tviRegistration);
                        TreeViewItem tviCom = CreateTVI("COM:");
                        tviSE.Items.Add(tviCom);
                        foreach (var seph in se.propertysheethandlers)
                        {
                            TreeViewItem tviSEH = CreateTVI("ShellExtensionHandler:");
                            tviRegistration.Items.Add(tviSEH);
                            // A null registration or handler throws to the catch, so the inner XML
                            // node below is not added for this extension.
                            if (seph.registration.handler.classid != null)
                            {
                                TreeViewItem tviClassId = CreateTVI("ClassId: " + seph.registration.handler.classid);
                                tviSEH.Items.Add(tviClassId);
                            }
                            if (seph.registration.handler.classes != null)
                            {
                                TreeViewItem tviClasses = CreateTVI("Classes:");
                                tviSEH.Items.Add(tviClasses);
                                foreach (var sec in seph.registration.handler.classes)
                                {
                                    string sClass = "Class: ";
                                    if (sec.name != null)
                                    {
                                        sClass += "Name=\"" + sec.name + "\" ";
                                    }
                                    if (sec.value != null)
                                    {
                                        sClass += "Value=\"" + sec.value + "\"";
                                    }
                                    TreeViewItem tviSEC = CreateTVI(sClass);
                                    tviClasses.Items.Add(tviSEC);
                                }
                            }
                            if (seph.com != null)
                            {
                                // The property sheet handler's COM object is shown as its own "COM
                                // Object:" node under this category's COM node.
                                List<ComObject> comList = new List<ComObject>();
                                comList.Add(seph.com);
                                ShowDetailExtComObjectsInTree(tviCom, comList);
                            }
                        }
                    }
                    // The inner XML becomes the last child of the extension node, shown as one
                    // text node. It is only added when every handler category above rendered
                    // without an exception.
                    if (se.innerxml != null )
                    {
                        TreeViewItem tviInnerxml = CreateTVI(se.innerxml);
                        tviSE.Items.Add(tviInnerxml);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Renders each COM object as its own node: the x86 and x64 classes and interfaces, then
        /// its ProgIds, AppIds and type libraries. Only present fields are listed, and an exception
        /// in one object leaves what was added for it and goes on with the next.
        /// </summary>
        private void ShowDetailExtComObjectsInTree(TreeViewItem tviComObjects, List<ComObject> comList)
        {
            // Like the shell extension loop, this loop is outside the try, so comList must not be
            // null. The callers in this file always pass a one-element list.
            foreach (ComObject com in comList)
            {
                // Per-object try: an exception in one COM object leaves the nodes already added
                // for it and moves on to the next object.
                try
                {
                    TreeViewItem tviCom = CreateTVI("COM Object:");
                    tviComObjects.Items.Add(tviCom);

                    // x86 is checked before x64, and the two are independent. An object with both
                    // gets an "x86" node followed by an "x64" node.
                    if (com.typex86 != null)
                    {
                        TreeViewItem tvix86 = CreateTVI("x86");
                        tviCom.Items.Add(tvix86);
                        // ShowDetailExtComArchInTree has no try of its own. An exception inside it
                        // lands in the catch here and skips this object's x64, ProgId, AppId and
                        // type library nodes.
                        ShowDetailExtComArchInTree(tvix86, com.typex86.comclasslist, com.typex86.cominterfacelist);
                    }
                    if (com.typex64 != null)
                    {
                        TreeViewItem tvix64 = CreateTVI("x64");
                        tviCom.Items.Add(tvix64);
                        ShowDetailExtComArchInTree(tvix64, com.typex64.comclasslist, com.typex64.cominterfacelist);
                    }

                    if (com.ProgIdList != null && com.ProgIdList.Count > 0)
                    {
                        TreeViewItem tviProgIds = CreateTVI("ProgIds:");
                        tviCom.Items.Add(tviProgIds);
                        foreach (ComProgId progid in com.ProgIdList)
                        {
                            // The name is concatenated without a check. A null name yields the
                            // label "ProgId: " with nothing after it.
                            TreeViewItem tviProgId = CreateTVI("ProgId: " + progid.name);
                            tviProgIds.Items.Add(tviProgId);
                            if (progid.classid != null) { tviProgId.Items.Add(CreateTVI("ClassId: " + progid.classid)); }
                            if (progid.description != null) { tviProgId.Items.Add(CreateTVI("Description: " + progid.description)); }
                            if (progid.currentversionprogid != null) { tviProgId.Items.Add(CreateTVI("CurrentVersion ProgId: " + progid.currentversionprogid)); }
                            if (progid.insertableobject != null) { tviProgId.Items.Add(CreateTVI("InsertableObject: " + progid.insertableobject)); }
                            // Both the protocol object and its server must be present. A protocol
                            // that has no server adds no node.
                            if (progid.StdFileEditingProtocol != null && progid.StdFileEditingProtocol.server != null)
                            { tviProgId.Items.Add(CreateTVI("StdFileEditing Server: " + progid.StdFileEditingProtocol.server)); }
                        }
                    }

                    if (com.AppIdList != null && com.AppIdList.Count > 0)
                    {
                        TreeViewItem tviAppIds = CreateTVI("AppIds:");
                        tviCom.Items.Add(tviAppIds);
                        foreach (ComAppId appid in com.AppIdList)
                        {
                            // The AppId label always appears, and Name and RunAs are added beneath
                            // it only when they are set.
                            TreeViewItem tviAppId = CreateTVI("AppId: " + appid.appid);
                            tviAppIds.Items.Add(tviAppId);
                            if (appid.name != null) { tviAppId.Items.Add(CreateTVI("Name: " + appid.name)); }
                            if (appid.runas != null) { tviAppId.Items.Add(CreateTVI("RunAs: " + appid.runas)); }
                        }
                    }

                    if (com.TypeLibraries != null && com.TypeLibraries.Count > 0)
                    {
                        TreeViewItem tviTypeLibs = CreateTVI("TypeLibraries:");
                        tviCom.Items.Add(tviTypeLibs);
                        foreach (ComTypeLibrary typelib in com.TypeLibraries)
                        {
                            TreeViewItem tviTypeLib = CreateTVI("TypeLibrary: " + typelib.TypeLibraryId);
                            tviTypeLibs.Items.Add(tviTypeLib);
                            // versions is iterated without a null check. A null list throws to the
                            // catch, which drops this type library's versions and every later type
                            // library of the object.
                            foreach (ComTypeLibraryVersion tlv in typelib.versions)
                            {
                                TreeViewItem tviVersion = CreateTVI("Version: " + tlv.versionnumber);
                                tviTypeLib.Items.Add(tviVersion);
                                if (tlv.name != null) { tviVersion.Items.Add(CreateTVI("Name: " + tlv.name)); }
                                if (tlv.flags != null) { tviVersion.Items.Add(CreateTVI("Flags: " + tlv.flags)); }
                                if (tlv.helpdirectory != null) { tviVersion.Items.Add(CreateTVI("HelpDirectory: " + tlv.helpdirectory)); }
                                // libraries is iterated without a check as well. A null list ends
                                // rendering of this object at that version.
                                foreach (ComTypeLibraryVersionLibrary tll in tlv.libraries)
                                {
                                    // Index is always shown, and Win32 and Win64 are appended when
                                    // present. Index 0 with win32 a.tlb gives Library: Index="0"
                                    // Win32="a.tlb".
                                    string sLib = "Library: Index=\"" + tll.index + "\"";
                                    if (tll.win32 != null) { sLib += " Win32=\"" + tll.win32 + "\""; }
                                    if (tll.win64 != null) { sLib += " Win64=\"" + tll.win64 + "\""; }
                                    tviVersion.Items.Add(CreateTVI(sLib));
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Lists the classes and interfaces of one architecture of a COM object. Either list may be
        /// null, which adds nothing for it.
        /// </summary>
        private void ShowDetailExtComArchInTree(TreeViewItem tviArch, List<ComClass> classList, List<ComInterface> interfaceList)
        {
            // Classes are added before interfaces, so all class nodes appear ahead of any
            // interface node under the architecture node.
            if (classList != null)
            {
                foreach (ComClass cc in classList)
                {
                    // Each class node is labelled with its class id even when that id is null. In
                    // that case the label reads "Class: " with nothing after it.
                    TreeViewItem tviClass = CreateTVI("Class: " + cc.classid);
                    tviArch.Items.Add(tviClass);
                    if (cc.name != null) { tviClass.Items.Add(CreateTVI("Name: " + cc.name)); }
                    if (cc.progid != null) { tviClass.Items.Add(CreateTVI("ProgId: " + cc.progid)); }
                    if (cc.versionindependentprogid != null) { tviClass.Items.Add(CreateTVI("VersionIndependentProgId: " + cc.versionindependentprogid)); }
                    if (cc.typelibraryid != null) { tviClass.Items.Add(CreateTVI("TypeLibraryId: " + cc.typelibraryid)); }
                    // The in-process server gets its own child node, with each of its five fields
                    // listed only when set. A server object with no fields set leaves an empty
                    // "InprocServer:" node.
                    if (cc.inprocserver != null)
                    {
                        TreeViewItem tviInproc = CreateTVI("InprocServer:");
                        tviClass.Items.Add(tviInproc);
                        if (cc.inprocserver.library != null) { tviInproc.Items.Add(CreateTVI("Library: " + cc.inprocserver.library)); }
                        if (cc.inprocserver.threadingmodel != null) { tviInproc.Items.Add(CreateTVI("ThreadingModel: " + cc.inprocserver.threadingmodel)); }
                        if (cc.inprocserver.class_string != null) { tviInproc.Items.Add(CreateTVI("Class: " + cc.inprocserver.class_string)); }
                        if (cc.inprocserver.assembly != null) { tviInproc.Items.Add(CreateTVI("Assembly: " + cc.inprocserver.assembly)); }
                        if (cc.inprocserver.runtimeversion != null) { tviInproc.Items.Add(CreateTVI("RuntimeVersion: " + cc.inprocserver.runtimeversion)); }
                    }
                    // The in-process handler is shown as a single text line. It does not get a
                    // sub-node like the in-process server does.
                    if (cc.inprochandler != null) { tviClass.Items.Add(CreateTVI("InprocHandler: " + cc.inprochandler)); }
                    // The local server node lists the command line and the server executable only
                    // when each is present.
                    if (cc.localserver != null)
                    {
                        TreeViewItem tviLocal = CreateTVI("LocalServer:");
                        tviClass.Items.Add(tviLocal);
                        if (cc.localserver.commandline != null) { tviLocal.Items.Add(CreateTVI("CommandLine: " + cc.localserver.commandline)); }
                        if (cc.localserver.serverexecutable != null) { tviLocal.Items.Add(CreateTVI("ServerExecutable: " + cc.localserver.serverexecutable)); }
                    }
                    if (cc.shortdisplayname != null) { tviClass.Items.Add(CreateTVI("ShortDisplayName: " + cc.shortdisplayname)); }
                    if (cc.displayname != null) { tviClass.Items.Add(CreateTVI("DisplayName: " + cc.displayname)); }
                    if (cc.applicationname != null) { tviClass.Items.Add(CreateTVI("ApplicationName: " + cc.applicationname)); }
                    if (cc.appid != null) { tviClass.Items.Add(CreateTVI("AppId: " + cc.appid)); }
                    if (cc.defaulticon != null) { tviClass.Items.Add(CreateTVI("DefaultIcon: " + cc.defaulticon)); }
                    if (cc.defaultextension != null) { tviClass.Items.Add(CreateTVI("DefaultExtension: " + cc.defaultextension)); }
                    if (cc.insertableobject != null) { tviClass.Items.Add(CreateTVI("InsertableObject: " + cc.insertableobject)); }
                    if (cc.activexcontrol != null) { tviClass.Items.Add(CreateTVI("ActiveXControl: " + cc.activexcontrol)); }
                    if (cc.toolboxbitmap32 != null) { tviClass.Items.Add(CreateTVI("ToolboxBitmap32: " + cc.toolboxbitmap32)); }
                    if (cc.version != null) { tviClass.Items.Add(CreateTVI("Version: " + cc.version)); }
                    if (cc.treatas != null) { tviClass.Items.Add(CreateTVI("TreatAs: " + cc.treatas)); }
                    if (cc.autotreatas != null) { tviClass.Items.Add(CreateTVI("AutoTreatAs: " + cc.autotreatas)); }
                    if (cc.autoconvertto != null) { tviClass.Items.Add(CreateTVI("AutoConvertTo: " + cc.autoconvertto)); }
                    if (cc.disablelowilprocessisolation != null) { tviClass.Items.Add(CreateTVI("DisableLowILProcessIsolation: " + cc.disablelowilprocessisolation)); }
                    // Verbs are added directly under the class node, one line each. Index 0 with
                    // value Open gives Verb: Index="0" Value="Open".
                    if (cc.VerbList != null)
                    {
                        foreach (ComVerb verb in cc.VerbList)
                        {
                            tviClass.Items.Add(CreateTVI("Verb: Index=\"" + verb.Index + "\" Value=\"" + verb.Value + "\""));
                        }
                    }
                    // implementedcategies has no null check. A null list throws out of this method
                    // into the caller's catch, so no interfaces for this architecture are
                    // rendered.
                    foreach (ComImplementedCategory cat in cc.implementedcategies)
                    {
                        // Id and name are joined with one space, and a null name leaves a trailing
                        // space after the id.
                        tviClass.Items.Add(CreateTVI("ImplementedCategory: " + cat.id + " " + cat.name));
                    }
                }
            }
            if (interfaceList != null)
            {
                // Each interface node is labelled with its interface id and holds its details as
                // children.
                foreach (ComInterface ci in interfaceList)
                {
                    TreeViewItem tviInterface = CreateTVI("Interface: " + ci.interfaceid);
                    tviArch.Items.Add(tviInterface);
                    if (ci.description != null) { tviInterface.Items.Add(CreateTVI("Description: " + ci.description)); }
                    // NumMethods is added for every interface, unlike the optional fields around
                    // it.
                    tviInterface.Items.Add(CreateTVI("NumMethods: " + ci.nummethods.ToString()));
                    if (ci.proxystubclassid != null) { tviInterface.Items.Add(CreateTVI("ProxyStubClassId: " + ci.proxystubclassid)); }
                    if (ci.baseinterface != null) { tviInterface.Items.Add(CreateTVI("BaseInterface: " + ci.baseinterface)); }
                    if (ci.TypeLibraryList != null)
                    {
                        foreach (ComTypeLibrary tl in ci.TypeLibraryList)
                        {
                            // Each type library is listed as a single line holding its id and
                            // version number.
                            tviInterface.Items.Add(CreateTVI("TypeLibrary: " + tl.TypeLibraryId + " Version " + tl.versionnumber));
                        }
                    }
                }
            }
        }
    }
}
