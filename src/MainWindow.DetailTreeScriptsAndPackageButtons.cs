/*
 * Renders parsed App-V manifest data (asset intelligence, file type associations, URL protocols,
 * and user and machine scripts) as nested WPF tree nodes, and handles the package-list buttons
 * that analyze, edit, deploy, remove or publish the row selected in DG_UncPkgs. Every tree node
 * comes from CreateTVI. A field becomes a child node only when it is non-null, and most adds sit
 * in their own empty catch, so one bad value skips just that line. Deploy and remove run the App-V
 * cmdlet in-process through a PowerShell runspace when IsUserAnAdmin is set; otherwise they start
 * a hidden, elevated powershell.exe and wait for it. Each action logs through DumpToTextLog and
 * records a readable command line plus its outcome through AddPsResultInfo. The click handlers
 * show a wait cursor, disable the action buttons, run the action, and then call
 * GetDataFromClientInBackground to reload client data.
 */
using Depends4Net;
using Gat.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Serialization;
using System.Xml.XPath;
using Microsoft.Win32;

namespace AppV_Manage
{
    public partial class MainWindow : Window
    {
        //---------------------------------------------------------------------
        private void ShowDetailAssetIntelligenceInTree( TreeViewItem tviAssetIntelligence,
                                                        AssetIntelligenceProperties AssetIntelligence )
        {
            // The outer empty catch swallows anything that escapes, keeping whatever child nodes
            // were already added. Each field also has its own try, so one failing add does not
            // stop the fields after it.
            try
            {
                // A null AssetIntelligence adds nothing, leaving the given node with no children.
                if (AssetIntelligence != null)
                {
                    // Properties are tested in a fixed order, and that order becomes the order of
                    // the child nodes. Each label is joined to the value by string concatenation;
                    // for example, SoftwareCode "X" becomes "Software Code: X".
                    if (AssetIntelligence.SoftwareCode != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Software Code: " + AssetIntelligence.SoftwareCode)); } catch { } }
                    if (AssetIntelligence.ProductName != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Product Name " + AssetIntelligence.ProductName)); } catch { } }
                    if (AssetIntelligence.ProductVersion != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Product Version: " + AssetIntelligence.ProductVersion)); } catch { } }
                    if (AssetIntelligence.Publisher != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Publisher: " + AssetIntelligence.Publisher)); } catch { } }
                    if (AssetIntelligence.ProductID != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Product ID: " + AssetIntelligence.ProductID)); } catch { } }
                    if (AssetIntelligence.Language != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Language: " + AssetIntelligence.Language)); } catch { } }
                    if (AssetIntelligence.ChannelCode != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Channel Code: " + AssetIntelligence.ChannelCode)); } catch { } }
                    if (AssetIntelligence.InstallDate != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Install Date: " + AssetIntelligence.InstallDate)); } catch { } }
                    if (AssetIntelligence.RegisteredUser != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Registered User: " + AssetIntelligence.RegisteredUser)); } catch { } }
                    if (AssetIntelligence.InstalledLocation != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Installed Location " + AssetIntelligence.InstalledLocation)); } catch { } }
                    if (AssetIntelligence.CM_DSLID != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("CM_DSLID: " + AssetIntelligence.CM_DSLID)); } catch { } }
                    if (AssetIntelligence.VersionMajor != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("VersionMajor: " + AssetIntelligence.VersionMajor)); } catch { } }
                    if (AssetIntelligence.VersionMinor != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("VersionMinor: " + AssetIntelligence.VersionMinor)); } catch { } }
                    if (AssetIntelligence.ServicePack != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Service Pack: " + AssetIntelligence.ServicePack)); } catch { } }
                    if (AssetIntelligence.UpgradeCode != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("Upgrade Code: " + AssetIntelligence.UpgradeCode)); } catch { } }
                    if (AssetIntelligence.OsComponent != null)
                    { try { tviAssetIntelligence.Items.Add(CreateTVI("OS Component: " + AssetIntelligence.OsComponent)); } catch { } }
                }
            }
            catch { }
        }
        //---------------------------------------------------------------------
        private void ShowDetailShellCommandsFtaUrlStyleInTree(TreeViewItem tviScs, List<AppVManifest.ShellCommandFtaStyle> shellcommands)
        {
            // There is no null guard on the list, so a null list would throw here. Both callers
            // below check shellcommands for null before calling.
            foreach (AppVManifest.ShellCommandFtaStyle sc in shellcommands)
            {
                // The "Shell Command:" node is attached to the parent first and filled afterwards.
                // Children added later still appear under it.
                TreeViewItem tvishellcommand = CreateTVI("Shell Command:");
                tviScs.Items.Add(tvishellcommand);
                if (sc.applicationid != null)
                { try { tvishellcommand.Items.Add(CreateTVI("Application ID: " + sc.applicationid)); } catch { } }
                if (sc.name != null)
                { try { tvishellcommand.Items.Add(CreateTVI("Name: " + sc.name)); } catch { } }
                if (sc.friendlyname != null)
                { try { tvishellcommand.Items.Add(CreateTVI("Friendly Name: " + sc.friendlyname)); } catch { } }
                if (sc.commandline != null)
                { try { tvishellcommand.Items.Add(CreateTVI("Command Line: " + sc.commandline)); } catch { } }
                // A DdeExec sub-node is created only when the DdeExec object exists. Its five
                // fields then follow the same skip-if-null rule.
                if (sc.DdeExec != null)
                {
                    TreeViewItem tviDDE = CreateTVI("DdeExec:");
                    tvishellcommand.Items.Add(tviDDE);
                    if (sc.DdeExec.application != null)
                    { try { tviDDE.Items.Add(CreateTVI("Application: " + sc.DdeExec.application)); }  catch { } }
                    if (sc.DdeExec.topic != null)
                    { try { tviDDE.Items.Add(CreateTVI("Topic: " + sc.DdeExec.topic)); } catch { } }
                    if (sc.DdeExec.ddecommand != null)
                    { try { tviDDE.Items.Add(CreateTVI("DdeCommand: " + sc.DdeExec.ddecommand)); } catch { } }
                    if (sc.DdeExec.ifexec != null)
                    { try { tviDDE.Items.Add(CreateTVI("IfExec: " + sc.DdeExec.ifexec)); } catch { } }
                    if (sc.DdeExec.noactivatehandler != null)
                    { try { tviDDE.Items.Add(CreateTVI("NoActivateHandler: " + sc.DdeExec.noactivatehandler)); } catch { } }
                }
                // Extended is added after the DdeExec block, so it is the last child of its shell
                // command node.
                if (sc.extended != null)
                { try { tvishellcommand.Items.Add(CreateTVI("Extended: " + sc.extended)); } catch { } }
            }
        }

        //---------------------------------------------------------------------
        private void ShowDetailExtFileTypeAssociations(TreeViewItem tviFtas, List<AppVManifest.FileTypeAssociation> ftaList)
        {
            // Each association has its own try, so one bad entry does not stop the rest. Under it
            // the extension's and the ProgId's fields are listed when present.
            foreach (AppVManifest.FileTypeAssociation fta in ftaList)
            {
                try
                {
                    // The association node is attached before any field is read. If a later
                    // dereference throws, the per-association catch leaves this partly filled node
                    // in the tree and moves on to the next association.
                    TreeViewItem tviFta = CreateTVI("FileTypeAssociation:");
                    tviFtas.Items.Add(tviFta);

                    TreeViewItem tviExtension = CreateTVI("FileExtension:");
                    tviFta.Items.Add(tviExtension);
                    // fileextension itself is not null-checked. A null one throws into the catch
                    // below, leaving only an empty FileExtension child and no ProgId section for
                    // this association.
                    if (fta.fileextension.name != null)
                    { try { tviExtension.Items.Add(CreateTVI("Name: " + fta.fileextension.name)); } catch { } }
                    if (fta.fileextension.progrid != null)
                    { try { tviExtension.Items.Add(CreateTVI("ProgId: " + fta.fileextension.progrid)); } catch { } }
                    if (fta.fileextension.mimeassociation != null)
                    { try { tviExtension.Items.Add(CreateTVI("MimeAssociation: " + fta.fileextension.mimeassociation)); } catch { } }
                    if (fta.fileextension.contenttype != null)
                    { try { tviExtension.Items.Add(CreateTVI("ContentType: " + fta.fileextension.contenttype)); } catch { } }
                    if (fta.fileextension.perceivedtype != null)
                    { try { tviExtension.Items.Add(CreateTVI("PerceivedType: " + fta.fileextension.perceivedtype)); } catch { } }
                    // previewHandler and openwithProgId are also dereferenced without a check. A
                    // null in either skips every later extension and ProgId line for this
                    // association.
                    if (fta.fileextension.previewHandler.classid != null)
                    { try { tviExtension.Items.Add(CreateTVI("PreviewHandler ClassId: " + fta.fileextension.previewHandler.classid)); } catch { } }
                    if (fta.fileextension.openwithProgId.progid != null)
                    { try { tviExtension.Items.Add(CreateTVI("OpenWithProgIds: " + fta.fileextension.openwithProgId.progid)); } catch { } }
                    // shellnew is checked before its NullFile is read, so a missing ShellNew
                    // object just omits this line instead of aborting the association.
                    if (fta.shellnew != null && fta.shellnew.NullFile != null)
                    { try { tviExtension.Items.Add(CreateTVI("ShellNew NullFile: " + fta.shellnew.NullFile)); } catch { } }

                    // The ProgId section is a sibling of FileExtension under the same association
                    // node. Like fileextension, progid is dereferenced without a null check.
                    TreeViewItem tviProgId = CreateTVI("ProgId:");
                    tviFta.Items.Add(tviProgId);
                    if (fta.progid.name != null)
                    { try { tviProgId.Items.Add(CreateTVI("Name: " + fta.progid.name)); } catch { } }
                    if (fta.progid.description != null)
                    { try { tviProgId.Items.Add(CreateTVI("Description: " + fta.progid.description)); } catch { } }
                    if (fta.progid.friendlytypename != null)
                    { try { tviProgId.Items.Add(CreateTVI("Friendly Type Name: " + fta.progid.friendlytypename)); } catch { } }
                    if (fta.progid.infotip != null)
                    { try { tviProgId.Items.Add(CreateTVI("InfoTip: " + fta.progid.infotip)); } catch { } }
                    if (fta.progid.editflags != null)
                    { try { tviProgId.Items.Add(CreateTVI("EditFlags: " + fta.progid.editflags)); } catch { } }
                    if (fta.progid.browserflags != null)
                    { try { tviProgId.Items.Add(CreateTVI("BrowserFlags: " + fta.progid.browserflags)); } catch { } }
                    if (fta.progid.defaulticon != null)
                    { try { tviProgId.Items.Add(CreateTVI("Default Icon: " + fta.progid.defaulticon)); } catch { } }
                    if (fta.progid.currentversionprogid != null)
                    { try { tviProgId.Items.Add(CreateTVI("CurrentVersion ProgId: " + fta.progid.currentversionprogid)); } catch { } }
                    if (fta.progid.appusermodelid != null)
                    { try { tviProgId.Items.Add(CreateTVI("App User Model ID: " + fta.progid.appusermodelid)); } catch { } }
                    // This is the same two-step null check as for the extension's ShellNew, but
                    // applied to the ProgId's own ShellNew object.
                    if (fta.progidshellnew != null && fta.progidshellnew.NullFile != null)
                    { try { tviProgId.Items.Add(CreateTVI("ShellNew NullFile: " + fta.progidshellnew.NullFile)); } catch { } }
                    // A null holder means the ProgId has no shell commands.
                    if (fta.progid.shellcommandsHolder != null)
                    {
                        TreeViewItem tviShellCommands = CreateTVI("Shell Commands:");
                        tviProgId.Items.Add(tviShellCommands);
                        // The default command is listed ahead of the individual commands inside
                        // the same "Shell Commands:" node.
                        if (fta.progid.shellcommandsHolder.DefaultCommand != null)
                        { try { tviShellCommands.Items.Add(CreateTVI("Default Command: " + fta.progid.shellcommandsHolder.DefaultCommand)); } catch { } }
                        if (fta.progid.shellcommandsHolder.shellcommands != null)
                        {
                            // This reuses the shell command renderer shared with URL protocols, so
                            // both kinds of command appear in the same layout.
                            ShowDetailShellCommandsFtaUrlStyleInTree(tviShellCommands, fta.progid.shellcommandsHolder.shellcommands);
                        }
                    }
                }
                catch { }
            }
        }

        //---------------------------------------------------------------------
        private void ShowDetailExtUrlProtocols(TreeViewItem tviUrls, List<AppVManifest.UrlProtocol> urlList)
        {
            // One node per protocol, named after it, with the present fields and shell commands of
            // its application protocol beneath.
            foreach (AppVManifest.UrlProtocol url in urlList)
            {
                try
                {
                    // The protocol name goes straight into the header. A null name yields "URL
                    // Protocol: ", because concatenation treats null as empty.
                    TreeViewItem tviUrl = CreateTVI("URL Protocol: " + url.name);
                    tviUrls.Items.Add(tviUrl);
                    // applicationurlprotocol is not null-checked. If it is null, the throw lands
                    // in the per-protocol catch and only the header node remains for that
                    // protocol.
                    if (url.applicationurlprotocol.description != null)
                    { try { tviUrl.Items.Add(CreateTVI("Description: " + url.applicationurlprotocol.description)); } catch { } }
                    if (url.applicationurlprotocol.friendlytypename != null)
                    { try { tviUrl.Items.Add(CreateTVI("Friendly Type Name: " + url.applicationurlprotocol.friendlytypename)); } catch { } }
                    if (url.applicationurlprotocol.defaulticon != null)
                    { try { tviUrl.Items.Add(CreateTVI("Default Icon: " + url.applicationurlprotocol.defaulticon)); } catch { } }
                    if (url.applicationurlprotocol.editflags != null)
                    { try { tviUrl.Items.Add(CreateTVI("EditFlags: " + url.applicationurlprotocol.editflags)); } catch { } }
                    if (url.applicationurlprotocol.shellfolder != null)
                    { try { tviUrl.Items.Add(CreateTVI("ShellFolder: " + url.applicationurlprotocol.shellfolder)); } catch { } }
                    if (url.applicationurlprotocol.sourcefilter != null)
                    { try { tviUrl.Items.Add(CreateTVI("Source Filter: " + url.applicationurlprotocol.sourcefilter)); } catch { } }
                    if (url.applicationurlprotocol.appusermodelid != null)
                    { try { tviUrl.Items.Add(CreateTVI("App User Model ID: " + url.applicationurlprotocol.appusermodelid)); } catch { } }
                    if (url.applicationurlprotocol.useoriginalurlencoding != null)
                    { try { tviUrl.Items.Add(CreateTVI("UseOriginalUrlEncoding: " + url.applicationurlprotocol.useoriginalurlencoding)); } catch { } }
                    // Shell commands are shown only when a holder exists, using the same layout as
                    // file type associations.
                    if (url.applicationurlprotocol.shellcommandsHolder != null)
                    {
                        TreeViewItem tviShellCommands = CreateTVI("Shell Commands:");
                        tviUrl.Items.Add(tviShellCommands);
                        if (url.applicationurlprotocol.shellcommandsHolder.DefaultCommand != null)
                        { try { tviShellCommands.Items.Add(CreateTVI("Default Command: " + url.applicationurlprotocol.shellcommandsHolder.DefaultCommand)); } catch { } }
                        if (url.applicationurlprotocol.shellcommandsHolder.shellcommands != null)
                        {
                            // The inner list is checked for null first, which
                            // ShowDetailShellCommandsFtaUrlStyleInTree relies on because it loops
                            // without a guard.
                            ShowDetailShellCommandsFtaUrlStyleInTree(tviShellCommands, url.applicationurlprotocol.shellcommandsHolder.shellcommands);
                        }
                    }
                }
                catch { }
            }
        }

        //---------------------------------------------------------------------
        private void ShowDetailUserScriptsInTree(TreeViewItem tviUserScripts, AppVManifest.UserScriptsElement us)
        {
            // Each script event gets a node only when it is present. The node is filled by
            // ShowScriptDetailsInTree before it is attached. The checks fix the display order:
            // publish, unpublish, start and terminate virtual environment, start process, exit
            // process.
            if (us.publish != null)
            {
                TreeViewItem tvipublish = CreateTVI("PublishPackage");
                // scriptdetails is passed unchecked, and ShowScriptDetailsInTree dereferences it.
                // A null there throws out of this method, which has no try of its own.
                ShowScriptDetailsInTree(tvipublish, us.publish.scriptdetails);
                tviUserScripts.Items.Add(tvipublish);
            }
            if (us.unpublish != null)
            {
                TreeViewItem tviunpublish = CreateTVI("UnPublishPackage");
                ShowScriptDetailsInTree(tviunpublish, us.unpublish.scriptdetails);
                tviUserScripts.Items.Add(tviunpublish);
            }
            // The StartVirtualEnvironment header carries the RunInVirtualEnvironment attribute
            // only when the nullable has a value. For example, a value that prints as True gives
            // StartVirtualEnvironment RunInVirtualEnvironment="True".
            if (us.startvirtualenvironment != null) { string text = "StartVirtualEnvironment";
                // scriptdetails is read here before ShowScriptDetailsInTree gets it, so a null
                // would throw at this check already.
                if (us.startvirtualenvironment.scriptdetails.runinvirtualenvironment.HasValue)
                { text = text + " RunInVirtualEnvironment=\"" + us.startvirtualenvironment.scriptdetails.runinvirtualenvironment.ToString() + "\""; }
                                                    TreeViewItem tvistartvirtualenvironment = CreateTVI(text);
                ShowScriptDetailsInTree(tvistartvirtualenvironment, us.startvirtualenvironment.scriptdetails);
                tviUserScripts.Items.Add(tvistartvirtualenvironment);
            }
            if (us.terminatevirtualenvironment != null)
            {
                TreeViewItem tviterminatevirtualenvironment = CreateTVI("TerminateVirtualEnvironment");
                ShowScriptDetailsInTree(tviterminatevirtualenvironment, us.terminatevirtualenvironment.scriptdetails);
                tviUserScripts.Items.Add(tviterminatevirtualenvironment);
            }
            // The StartProcess header uses the same optional RunInVirtualEnvironment suffix as
            // StartVirtualEnvironment.
            if (us.startprocess != null) { string text = "StartProcess";
                if (us.startprocess.scriptdetails.runinvirtualenvironment.HasValue)
                { text = text + " RunInVirtualEnvironment=\"" + us.startprocess.scriptdetails.runinvirtualenvironment.ToString() + "\""; }
                                                    TreeViewItem tvistartprocess = CreateTVI(text);
                ShowScriptDetailsInTree(tvistartprocess, us.startprocess.scriptdetails);
                tviUserScripts.Items.Add(tvistartprocess);
            }
            // ExitProcess, like the publish and terminate events, has a plain header with no
            // attribute.
            if (us.exitprocess != null) { TreeViewItem tviexitprocess = CreateTVI("ExitProcess");
                                                    ShowScriptDetailsInTree(tviexitprocess, us.exitprocess.scriptdetails);
                                                    tviUserScripts.Items.Add(tviexitprocess);
            }
        }

        //---------------------------------------------------------------------
        private void ShowDetailMachineScriptsInTree(TreeViewItem tviMachineScripts, AppVManifest.MachineScriptsElement ms)
        {
            // Machine scripts are shown in the order add, remove, publish, unpublish. None of
            // their headers carry a RunInVirtualEnvironment attribute.
            if (ms.add != null) { TreeViewItem tviadd = CreateTVI("AddPackage");
                                                                               ShowScriptDetailsInTree(tviadd, ms.add.scriptdetails);
                                                                               tviMachineScripts.Items.Add(tviadd);
            }
            if (ms.remove != null) { TreeViewItem tviremove = CreateTVI("RemovePackage");
                                                                               ShowScriptDetailsInTree(tviremove, ms.remove.scriptdetails);
                                                                               tviMachineScripts.Items.Add(tviremove);
            }
            if (ms.publish != null) { TreeViewItem tvipublish = CreateTVI("PublishPackage");
                                                                               ShowScriptDetailsInTree(tvipublish, ms.publish.scriptdetails);
                                                                               tviMachineScripts.Items.Add(tvipublish);
            }
            if (ms.unpublish != null) { TreeViewItem tviunpublish = CreateTVI("UnPublishPackage");
                                                                               ShowScriptDetailsInTree(tviunpublish, ms.unpublish.scriptdetails);
                                                                               tviMachineScripts.Items.Add(tviunpublish);
            }
        }

        //---------------------------------------------------------------------
        private void ShowScriptDetailsInTree(TreeViewItem parent, AppVManifest.ScriptDetails details)
        {
            // Each present field becomes its own child in NAME="value" form. For example, path
            // run.cmd gives PATH="run.cmd". Quotes inside the value are copied as they are.
            if (details.path != null) { parent.Items.Add(CreateTVI("PATH=\"" + details.path + "\"")); }
            if (details.arguments != null) { parent.Items.Add(CreateTVI("ARGUMENTS=\"" + details.arguments + "\"")); }
            if (details.applicationid != null) { parent.Items.Add(CreateTVI("APPLICATIONID=\"" + details.applicationid + "\"")); }
            // Timeout and rollback share one WAIT line, and each part ends with a space. Timeout
            // 30 with rollback true gives WAIT TIMEOUT="30" ROLLBACK="true" , while a wait with
            // neither gives just "WAIT ".
            if (details.wait != null) { string text = "WAIT ";
                                        if (details.wait.timeout != null) { text = text + "TIMEOUT=\"" + details.wait.timeout + "\" "; }
                                        if (details.wait.rollback != null) { text = text + "ROLLBACK=\"" + details.wait.rollback + "\" "; }
                                        parent.Items.Add(CreateTVI(text));
            }
        }

        //---------------------------------------------------------------------
        public string GetPackageNameFromGuids(string PackageId, string PackageVersionId)
        {
            // Stays null and is returned when no package matches.
            string     pkg_name = null;
            // This is a linear scan of _UncPkgCollection, and the first matching entry wins.
            foreach (PkgItem pkg in _UncPkgCollection)
            {
                // Both IDs are compared case-insensitively by upper-casing each side. A null
                // argument, or a null ID on a collection entry, throws NullReferenceException.
                if ((pkg.PackageId.ToUpper().Equals(PackageId.ToUpper())) && (pkg.VersionId.ToUpper().Equals(PackageVersionId.ToUpper())))
                { return pkg.Name; }
            }
            return pkg_name;
        }

        //---------------------------------------------------------------------
        // utilities
        //---------------------------------------------------------------------
        private string IfAdd( string label,
                              string value )
        {
            // A null value gives a null result, so a caller can test for null to skip the field.
            // Otherwise the result is label="value"; for example, ("PATH", "a") gives PATH="a".
            string ret = null;
            if (value != null) {   ret = label+"=\"" + value + "\""; }
            return ret;
        }

        //---------------------------------------------------------------------
        private static string PsQuote( string value)
        {
            // Builds a PowerShell single-quoted literal by doubling embedded single quotes; for
            // example, it's becomes 'it''s', and null becomes ''. Single-quoted strings are not
            // expanded by PowerShell, so $ or spaces in a path reach the cmdlet unchanged as one
            // argument.
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        //---------------------------------------------------------------------
        private TreeViewItem CreateTVI( string value)
        {
            // The header is a read-only TextBox rather than plain text, so the user can select and
            // copy the value but not change it.
            TextBox tb = new TextBox();
            tb.Text = value;
            tb.IsReadOnly = true;
            // A null background and border brush make the box look like plain text inside the
            // tree.
            tb.Background = null;
            tb.BorderBrush = null;
            tb.BorderThickness = c_Thickness1;
            // Turning off IsTabStop keeps keyboard Tab from stopping on every node's text box.
            tb.IsTabStop = false;
            return new TreeViewItem { Header = tb };
        }

        //---------------------------------------------------------------------
        private void UNC_DisableAllButtons()
        {
            // Turns off every package action button, so no second action can start while the
            // current one and the background refresh are pending. This method only disables; it
            // never re-enables.
            UNC_BAnalyze.IsEnabled = false;
            UNC_BDeploy.IsEnabled = false;
            UNC_BDeploy2.IsEnabled = false;
            UNC_BRemove.IsEnabled = false;
            UNC_BPublishGlobally.IsEnabled = false;
            UNC_BPublishToMe.IsEnabled = false;
            UNC_BPublishToMe2.IsEnabled = false;
            UNC_BUnPublish.IsEnabled = false;
            UNC_BLoad.IsEnabled = false;

            UNC_BCIPolicy.IsEnabled = false;
            UNC_BScan.IsEnabled = false;
            UNC_BRepair.IsEnabled = false;
            UNC_BSimpleProcess.IsEnabled = false;
            UNC_BSimpleRemove.IsEnabled = false;
            UNC_BRepair2.IsEnabled = false;

            // The apply-all and refresh buttons are disabled too, so the package list is not
            // reloaded during an action.
            Packages_APUAll_Button.IsEnabled = false;
            UNC_Refresh_Button.IsEnabled = false;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        private void UNC_BTMEdit_Click(object sender, RoutedEventArgs e)
        {   Mouse.OverrideCursor = Cursors.Wait;
            // - - - - - - - - - - - - - - 
                int idx = DG_UncPkgs.SelectedIndex;
                // The range check covers SelectedIndex -1 (no selection) as well as an index past
                // the current item count. Without a valid row, nothing happens except the cursor
                // change.
                if ((idx >= 0) && (idx < DG_UncPkgs.Items.Count))
                {   LaunchTMEditEditor(((PkgItem)DG_UncPkgs.Items[idx]).FilePathName);  }
            // - - - - - - - - - - - - - - 
            Mouse.OverrideCursor = null;
        }
        //---------------------------------------------------------------------
        private void UNC_BTMEditAutoFix_Click(object sender, RoutedEventArgs e)
        {   Mouse.OverrideCursor = Cursors.Wait;
            // - - - - - - - - - - - - - - 
                int idx = DG_UncPkgs.SelectedIndex;
                // Uses the same selection check as the editor button, but calls the autofix
                // launcher on the selected package's file.
                if ((idx >= 0) && (idx < DG_UncPkgs.Items.Count))
                {   LaunchTMEditAutofix(((PkgItem)DG_UncPkgs.Items[idx]).FilePathName);   }
            // - - - - - - - - - - - - - - 
            Mouse.OverrideCursor = null;
        }

        //---------------------------------------------------------------------
        private void UNC_BAnalyze_Click(object sender, RoutedEventArgs e)
        {   Mouse.OverrideCursor = Cursors.Wait;
            // - - - - - - - - - - - - - - 
                int idx = DG_UncPkgs.SelectedIndex;
                if ((idx >= 0) && (idx < DG_UncPkgs.Items.Count))
                {
                    try
                    {
                        // Constructing the popup is inside the try, so a package that fails to
                        // load ends in the warning below instead of an unhandled exception.
                        PkgStatsPopup popup = new PkgStatsPopup(((PkgItem)DG_UncPkgs.Items[idx]), false);
                        // The wait cursor is cleared before Show, because Show is modeless and the
                        // popup would otherwise open under the wait cursor.
                        Mouse.OverrideCursor = null;
                        popup.Show();
                    }
                    catch (Exception exp)
                    {   string msg = exp.Message;
                        // The box shows fixed text; the exception message is only kept in msg.
                        MessageBox.Show("An error occurred during analysis.  Possibly a bad package.", "Analyze Error",
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            // - - - - - - - - - - - - - - 
            Mouse.OverrideCursor = null;
        }

        //---------------------------------------------------------------------
        private bool UNC_PromptNeedClientEnabled()
        {
            bool ret = false;
            // When the "need enable" indicator is not visible, the client is treated as already
            // enabled and true is returned without prompting.
            if (Client_NeedEnable.Visibility != Visibility.Visible)
            { return true; }
            // OK runs EnableAppV_Client and returns its result. Cancel returns false, so the
            // deploy handlers stop before doing anything.
            if (MessageBox.Show("The App-V client needs to be enabled.  Shall we do it for you?", "Enable App-V Client?",
                                MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            { ret = EnableAppV_Client(); }
            return ret;
        }

        //---------------------------------------------------------------------
        private void UNC_BDeploy_Click(object sender, RoutedEventArgs e)
        {   if (!UNC_PromptNeedClientEnabled()) { return; }
            // The wait cursor is set only after the prompt, so the question box does not appear
            // under a wait cursor.
            Mouse.OverrideCursor = Cursors.Wait;
            // - - - - - - - - - - - - - - 
                int idx = DG_UncPkgs.SelectedIndex;
                if ((idx >= 0) && (idx < DG_UncPkgs.Items.Count))
                {
                    UNC_DisableAllButtons();
                    // Deploys without a deployment configuration. Client data is reloaded only
                    // when the deploy reports success.
                    if (UNC_BDeployWithCfg((PkgItem)DG_UncPkgs.Items[idx], "")) { GetDataFromClientInBackground(); }
                }
            // - - - - - - - - - - - - - - 
            Mouse.OverrideCursor = null;
        }

        //---------------------------------------------------------------------
        private void UNC_BDeploy_Click2(object sender, RoutedEventArgs e)
        {   if (!UNC_PromptNeedClientEnabled()) { return; }
            Mouse.OverrideCursor = Cursors.Wait;
            // - - - - - - - - - - - - - - 
                int idx = DG_UncPkgs.SelectedIndex;
                if ((idx >= 0) && (idx < DG_UncPkgs.Items.Count))
                {
                    // The configuration is chosen by count. With none, deploy without one. With
                    // exactly one, use it without asking. With more, let the user pick; for
                    // example, three files lead to the selection dialog.
                    if (((PkgItem)DG_UncPkgs.Items[idx]).DeploymentCfgFile.Count == 0)
                    {
                        UNC_DisableAllButtons();
                        if (UNC_BDeployWithCfg((PkgItem)DG_UncPkgs.Items[idx],""))
                        { GetDataFromClientInBackground(); }
                    }
                    else if (((PkgItem)DG_UncPkgs.Items[idx]).DeploymentCfgFile.Count == 1)
                    {
                        UNC_DisableAllButtons();
                        if (UNC_BDeployWithCfg((PkgItem)DG_UncPkgs.Items[idx],
                                                ((PkgItem)DG_UncPkgs.Items[idx]).DeploymentCfgFile[0]))
                        { GetDataFromClientInBackground(); }
                    }
                    else
                    {
                        SelectFromStrings popup = new SelectFromStrings("DeploymentConfig File Selection",
                                                                        "Select which DeploymentConfig file to use:");
                        popup.AddList(((PkgItem)DG_UncPkgs.Items[idx]).DeploymentCfgFile);
                        popup.ShowDialog();
                        // Only ExitCode 0 proceeds. popup.Selection is used as an index into the
                        // same list that was passed to AddList.
                        if (popup.ExitCode == 0)
                        {
                            UNC_DisableAllButtons();
                            if (UNC_BDeployWithCfg((PkgItem)DG_UncPkgs.Items[idx], ((PkgItem)DG_UncPkgs.Items[idx]).DeploymentCfgFile[popup.Selection]))
                            { GetDataFromClientInBackground(); }
                        }
                    }
                }
            // - - - - - - - - - - - - - - 
            Mouse.OverrideCursor = null;
        }
        //---------------------------------------------------------------------
        private bool UNC_BDeployWithCfg(PkgItem pkgitem, string ConfigFile = "")
        {
            string    ResultInfo = "";
            string    pstext = "";
            // Starts as true and is cleared on any failure. A null pkgitem skips all work and
            // still returns true.
            bool      DeploySucceeded = true;
            if (pkgitem != null)
            {   try
                {   DumpToTextLog(8, "Deploy requested on " + pkgitem.Name);
                    // Administrators run the cmdlet in-process and can read its errors. Other
                    // users get an elevated powershell.exe whose output is not captured.
                    if (IsUserAnAdmin)
                    {
                        Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                        runspace.Open();
                        // When required, the text from PSRemoteSignedString runs first, plus an
                        // Import-Module line when PSImportString is non-empty. This happens in the
                        // same runspace, so the cmdlet added below can be found.
                        if (R_RequirePSImport)
                        {
                            RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                            string text = PSRemoteSignedString();
                            string t2 = PSImportString();
                            if (t2.Length > 0) { text = text + "\r\nImport-Module " + t2; }
                            scriptInvoker.Invoke(text);
                        }


                        Pipeline pipeline = runspace.CreatePipeline();
                        // The package path is UNCPath, a backslash, Name, and then .AppV. For
                        // example, UNCPath P and Name N give P\N.AppV. The same form is used for
                        // the cmdlet parameter.
                        DumpToTextLog(1, "Pipeline created for " + pkgitem.UNCPath + @"\" + pkgitem.Name + ".AppV");
                        // .Add app-v module and the two commands we're going to use. 
                        Command tempcmd = new Command("Add-AppvClientPackage");
                        tempcmd.Parameters.Add("Path", pkgitem.UNCPath + @"\" + pkgitem.Name + ".AppV");
                        // An empty ConfigFile leaves out the DynamicDeploymentConfiguration
                        // parameter entirely instead of passing an empty value.
                        if (ConfigFile.Length>0)  { tempcmd.Parameters.Add("DynamicDeploymentConfiguration", ConfigFile); }
                        pipeline.Commands.Add(tempcmd);
                        // this is easy
                        pstext = tempcmd.CommandText + " -Path " + pkgitem.UNCPath + @"\" + pkgitem.Name + ".AppV";
                        // pstext is only a readable copy of the command for the result log. It is
                        // not executed and its values are not quoted.
                        if (ConfigFile.Length>0)   { pstext = pstext + " -DynamicDeploymentConfiguration " + ConfigFile; }
                        // - - - - - - - - - - - - - - - - - -  -
                        Command outdefault = new Command("Out-Default");
                        // Error records are merged into Out-Default's output stream before the
                        // pipeline runs.
                        outdefault.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                        pipeline.Commands.Add(outdefault);
                        // - - - - - - - - - - - - - - - - - -  -
                        // - - - - - - - - - - - - - - - - - -  -
                        System.Collections.ObjectModel.Collection<PSObject> results = pipeline.Invoke();
                        // This logs how many output objects came back, which can be zero even on
                        // success.
                        DumpToTextLog(8, "DetermineIfDeployWorked_ViaPS:  num results=" + results.Count.ToString());
                        // - - - - - - - - - - - - - - - - - - - 
                        if (pipeline.HadErrors)
                        {
                            // Drains the error reader. Each record read gets its own message box
                            // and its own AddPsResultInfo entry, so three errors mean three boxes.
                            while (!pipeline.Error.EndOfPipeline)
                            {
                                string s = "";
                                PSObject pso = pipeline.Error.Read() as PSObject;
                                if (pso != null) { if (s.Length > 0) { s += "\n"; }  s += pso.ToString(); DumpToTextLog(1, "DeployErrorResult=" + pso.ToString()); }
                                MessageBox.Show(s, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                                AddPsResultInfo(pstext, s);
                            }
                            // Any pipeline error marks the deploy as failed, so the caller skips
                            // the client data refresh.
                            DeploySucceeded = false; // bad return on deploy, so return false
                        }
                        else
                        {
                            // On success each result is logged at level 9, and a single "OK."
                            // entry is recorded.
                            foreach (PSObject result in results)
                            {
                                DumpToTextLog(9, "DeployResult=" + result.ToString());
                            }
                            AddPsResultInfo(pstext, "OK.");
                        }
                        // - - - - - - - - - - - - - - - - - - - -
                    }
                    else
                    {   pstext = "Add-AppvClientPackage -Path " + pkgitem.UNCPath + @"\" + pkgitem.Name + ".AppV";
                        // This is the display form of the command, without quotes, matching the
                        // one built in the admin path.
                        if (ConfigFile.Length>0)  { pstext = pstext + " -DynamicDeploymentConfiguration " + ConfigFile; } 
                        // The executed command wraps the path and the configuration file in
                        // PsQuote, so values containing spaces or apostrophes stay as single
                        // literal arguments.
                        string pscommand = "Add-AppvClientPackage -Path " + PsQuote(pkgitem.UNCPath + @"\" + pkgitem.Name + ".AppV");
                        if (ConfigFile.Length>0)  { pscommand = pscommand + " -DynamicDeploymentConfiguration " + PsQuote(ConfigFile); }
						// Everything after -Command is run as the script. The process skips the
						// profile, bypasses the execution policy, stays non-interactive and starts
						// hidden.
						string args = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + pscommand;
                        try
                        {   ProcessStartInfo psi = new ProcessStartInfo("powershell.exe", args);
                            // The runas verb only takes effect with UseShellExecute true and
                            // raises the elevation prompt. Shell execute also requires both
                            // redirections to stay off, otherwise Start throws.
                            psi.Verb = "runas";
                            psi.CreateNoWindow = true;
                            psi.WindowStyle = ProcessWindowStyle.Hidden;
                            psi.RedirectStandardOutput = false;
                            psi.RedirectStandardError = false;
                            psi.UseShellExecute = true;
                            psi.LoadUserProfile = true;
                            Process pr = new Process() { StartInfo = psi };
                            pr.Start();
                            // Waits at most 30000 ms, which is 30 seconds. The exit code is not
                            // read, so "OK." below means the process started and the wait
                            // returned, not that the cmdlet succeeded.
                            pr.WaitForExit(30000);
                            pr.Dispose();
                            AddPsResultInfo(pstext, "OK.");
                        }
                        catch (Exception exp12)
                        {   ResultInfo = "ERROR in Deploy_Click using RunAs: " + exp12.Message;
                            // Errors from Start land here; for example, declining the elevation
                            // prompt raises an exception. The deploy is then marked failed.
                            DumpToTextLog(1, ResultInfo);
                            AddPsResultInfo(pstext, ResultInfo);
                            DeploySucceeded = false;
                        }
                    }
                    // Reached whenever no exception escaped, including when the pipeline reported
                    // errors, so the share path is remembered on those outcomes too.
                    Publishing_RememberedUNC = pkgitem.UNCPath;
                }
                catch (Exception exp1)
                {   ResultInfo = "ERROR in Deploy_Click: " + exp1.Message;
                    // Catches failures in runspace creation, module import or pipeline invocation,
                    // logs them and marks the deploy as failed.
                    DumpToTextLog(1, ResultInfo);
                    AddPsResultInfo(pstext, ResultInfo);
                    DeploySucceeded = false;
                }
            }
            // True means either that no failure was recorded or that pkgitem was null.
            return DeploySucceeded;
        }
        //---------------------------------------------------------------------
        private void UNC_BRemove_Click(object sender, RoutedEventArgs e)
        {   Mouse.OverrideCursor = Cursors.Wait;
            // - - - - - - - - - - - - - - 
                UNC_DisableAllButtons();
                // Unlike deploy, the buttons are disabled here before the selection is checked.
                int idx = DG_UncPkgs.SelectedIndex;
                if ((idx >= 0) && (idx < DG_UncPkgs.Items.Count))
                {
                    // Both outcomes remember the share path and reload client data, so the list
                    // refreshes whether or not the removal reported success.
                    if (UNC_BRemove_Action((PkgItem)DG_UncPkgs.Items[idx]))
                    {   Publishing_RememberedUNC = ((PkgItem)DG_UncPkgs.Items[idx]).UNCPath;   GetDataFromClientInBackground(); }
                    else
                    {   Publishing_RememberedUNC = ((PkgItem)DG_UncPkgs.Items[idx]).UNCPath;   GetDataFromClientInBackground(); }
                }
            // - - - - - - - - - - - - - - 
            Mouse.OverrideCursor = null;
        }
        //---------------------------------------------------------------------
        private bool UNC_BRemove_Action(PkgItem pkgi)
        {
            string    ResultInfo = "";
            string    pstext = "";
            try
            {
                DumpToTextLog(8, "Remove requested " + pkgi.Name);
                // Uses the same admin and non-admin split as deploy: an in-process runspace or an
                // elevated powershell.exe.
                if (IsUserAnAdmin)
                {
                    Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    runspace.Open();
                    // Runs the same optional setup script as deploy before the cmdlet pipeline is
                    // built.
                    if (R_RequirePSImport)
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        string text = PSRemoteSignedString();
                        string t2 = PSImportString();
                        if (t2.Length > 0) { text = text + "\r\nImport-Module " + t2; }
                        scriptInvoker.Invoke(text);
                    }
                    Pipeline pipeline = runspace.CreatePipeline();
                    // .Add app-v module and the two commands we're going to use. 
                    Command tempcmd = new Command("Remove-AppvClientPackage");
                    // The package is identified by PackageId and VersionId, not by its file path.
                    tempcmd.Parameters.Add("PackageId", pkgi.PackageId);
                    tempcmd.Parameters.Add("VersionId", pkgi.VersionId);
                    pipeline.Commands.Add(tempcmd);
                    // this is easy
                    pstext = tempcmd.CommandText + " -PackageId " + pkgi.PackageId + " -VersionId " + pkgi.VersionId;
                    // - - - - - - - - - - - - - - - - - -  -
                    Command outdefault = new Command("Out-Default");
                    // Errors are merged into the output before Out-Default, as in deploy.
                    outdefault.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(outdefault);
                    // - - - - - - - - - - - - - - - - - -  -
                    // - - - - - - - - - - - - - - - - - -  -
                    System.Collections.ObjectModel.Collection<PSObject> results = pipeline.Invoke();
                    DumpToTextLog(8, "DetermineIfRemoveWorked_ViaPS:  num results=" + results.Count.ToString());
                    // - - - - - - - - - - - - - - - - - - - 
                    if (pipeline.HadErrors)
                    {
                        // Each error record is shown and recorded separately. Unlike deploy,
                        // errors here do not change the return value.
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            string s = "";
                            PSObject pso = pipeline.Error.Read() as PSObject;
                            if (pso != null) { if (s.Length > 0) { s += "\n"; }  s += pso.ToString(); DumpToTextLog(1, "RemoveErrorResult=" + pso.ToString()); }
                            MessageBox.Show(s, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                            AddPsResultInfo(pstext, s);
                        }
                    }
                    else
                    {
                        // Without errors, each result is logged at level 9 and one "OK." entry is
                        // recorded.
                        foreach (PSObject result in results)
                        {
                            DumpToTextLog(9, "RemoveResult=" + result.ToString());
                        }
                        AddPsResultInfo(pstext, "OK.");
                    }
                    // - - - - - - - - - - - - - - - - - - - -
                }
                else
                {   pstext = "Remove-AppvClientPackage -PackageId " + pkgi.PackageId + " -VersionId " + pkgi.VersionId;
                    // Both IDs go through PsQuote so each reaches the cmdlet as one literal value.
                    // pstext above stays unquoted for display.
                    string pscommand = "Remove-AppvClientPackage -PackageId " + PsQuote(pkgi.PackageId) + " -VersionId " + PsQuote(pkgi.VersionId);
                    string args = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + pscommand;
                    try
                    {   ProcessStartInfo psi = new ProcessStartInfo("powershell.exe", args);
                        psi.Verb = "runas";
                        psi.CreateNoWindow = true;
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.RedirectStandardOutput = false;
                        psi.RedirectStandardError = false;
                        psi.UseShellExecute = true;
                        psi.LoadUserProfile = true;
                        Process pr = new Process() { StartInfo = psi };
                        pr.Start();
                        // Waits up to 30 seconds without reading the exit code, so "OK." only
                        // reflects that the process launched.
                        pr.WaitForExit(30000);
                        pr.Dispose();
                        AddPsResultInfo(pstext, "OK.");
                    }
                    catch (Exception exp12)
                    {   ResultInfo = "ERROR in UNC_BRemove_Click using RunAs: " + exp12.Message;
                        DumpToTextLog(1, ResultInfo);
                        AddPsResultInfo(pstext, ResultInfo);
                    }
                }
                // True means only that no exception escaped the outer try, whatever the cmdlet
                // itself reported.
                return true;
            }
            catch (Exception exp1)
            {   ResultInfo = "ERROR in Remove_Click: " + exp1.Message;
                DumpToTextLog(1, ResultInfo);
                AddPsResultInfo(pstext, ResultInfo);
            }
            // False is reached only through the outer catch.
            return false;
        }
        //---------------------------------------------------------------------
        private void UNC_BPublishGlobally_Click(object sender, RoutedEventArgs e)
        {   Mouse.OverrideCursor = Cursors.Wait;
            // - - - - - - - - - - - - - - 
                int idx = DG_UncPkgs.SelectedIndex;
                if ((idx >= 0) && (idx < DG_UncPkgs.Items.Count))
                {
                    // Buttons are disabled only after a valid selection is confirmed. Client data
                    // is reloaded only when the global publish returns true, and it is passed an
                    // empty configuration path.
                    UNC_DisableAllButtons();
                    if (UNC_BPublishGlobally_WithCfg((PkgItem)DG_UncPkgs.Items[idx], ""))
                    {   GetDataFromClientInBackground(); }
                }
            // - - - - - - - - - - - - - - 
            Mouse.OverrideCursor = null;
        }
    }//class
}//namespace
