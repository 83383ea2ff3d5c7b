/*
 * Builds nested TreeView branches that show manifest data: application capabilities, software
 * clients, app paths, fonts, services, non-isolated objects and environment variables. Each one
 * goes under a parent TreeViewItem that the caller supplies. Each method walks its input, creates
 * a header item per entry with CreateTVI, attaches it to the parent, then adds one leaf per field
 * as "Label: value" text. Almost every leaf add sits in its own empty try/catch, and most entries
 * sit in a wider one, so a failure drops only that leaf or the rest of that entry, and nodes
 * already added stay. The methods share no state besides CreateTVI and the items passed in. A null
 * input throws to the caller in every method except the font and service ones, which swallow it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AppV_Manage
{
    /// <summary>
    /// Detailed interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Show all Application Capabilities in TreeView
        /// </summary>
        /// <param name="tviAppCapabilitiesList"></param>
        /// <param name="ApplicationCapabilitiesList"></param>
        private void ShowDetailExtApplicationCapabilities(TreeViewItem tviAppCapabilitiesList, List<AppVManifest.ApplicationCapabilities> ApplicationCapabilitiesList)
        {
            // Each capability entry gets its own "Application Capabilities:" node under the given
            // parent. A null list throws here, before any try, and the exception reaches the
            // caller.
            foreach (AppVManifest.ApplicationCapabilities apc in ApplicationCapabilitiesList)
            {
                // This try covers one entry. An exception that no leaf try catches abandons the
                // rest of this entry, but nodes already attached stay in the tree and the loop
                // moves on to the next entry.
                try
                {
                    TreeViewItem tviAppCapabilities = CreateTVI("Application Capabilities:");
                    // The header is attached before its children are built, so it still shows,
                    // possibly empty or half filled, if building its children fails later.
                    tviAppCapabilitiesList.Items.Add(tviAppCapabilities);

                    //Reference
                    if (apc.reference != null)
                    {
                        TreeViewItem tviReference = CreateTVI("Reference:");
                        tviAppCapabilities.Items.Add(tviReference);
                        // Concatenating a null value with a string gives just the label, e.g.
                        // "Name: " with nothing after it. A null name or path therefore still adds
                        // a leaf; the try blocks only guard the add itself.
                        try { tviReference.Items.Add(CreateTVI("Name: " + apc.reference.name)); } catch { }
                        try { tviReference.Items.Add(CreateTVI("Path: " + apc.reference.path)); } catch { }
                    }

                    //CapabilityGroup
                    if (apc.capabilitygroup != null)
                    {
                        TreeViewItem tviCapabilityGroup = CreateTVI("Capability Group:");
                        tviAppCapabilities.Items.Add(tviCapabilityGroup);

                        // capabilitieslist is walked without a null check. If it is null, the
                        // exception goes to the entry's outer catch. That leaves the Capability
                        // Group node empty and skips the Wow64 list for this entry.
                        foreach (AppVManifest.ApplicationCapability ac in apc.capabilitygroup.capabilitieslist)
                        {
                            TreeViewItem tviCapabilities = CreateTVI("Capabilities:");
                            tviCapabilityGroup.Items.Add(tviCapabilities);
                            // These three leaves are always added when a capability exists, even
                            // if their values are null, so the tree shows a bare label for each
                            // missing value.
                            try { tviCapabilities.Items.Add(CreateTVI("Name: " + ac.name)); } catch { }
                            try { tviCapabilities.Items.Add(CreateTVI("Description: " + ac.description)); } catch { }
                            try { tviCapabilities.Items.Add(CreateTVI("Email Software Client: " + ac.emailsoftwareclient)); } catch { }

                            //FileAssociationList
                            if (ac.FileAssociationList != null)
                            {
                                TreeViewItem tviFileAssociations = CreateTVI("File Associations:");
                                tviCapabilities.Items.Add(tviFileAssociations);
                                // One "File Association:" node per entry, holding its extension
                                // and ProgID as two separate leaves in that order.
                                foreach (AppVManifest.ACFileAssociation acfa in ac.FileAssociationList)
                                {
                                    TreeViewItem tviFileAssociation = CreateTVI("File Association:");
                                    tviFileAssociations.Items.Add(tviFileAssociation);
                                    try { tviFileAssociation.Items.Add(CreateTVI("Extension: " + acfa.extension)); } catch { }
                                    try { tviFileAssociation.Items.Add(CreateTVI("ProgID: " + acfa.progid)); } catch { }
                                }
                            }

                            //MimeAssociationList
                            if (ac.MimeAssociationList != null)
                            {
                                TreeViewItem tviMimeAssociations = CreateTVI("Mime Associations:");
                                tviCapabilities.Items.Add(tviMimeAssociations);
                                // The loop variable reuses the name acfa, but here it holds a MIME
                                // association, so its leaves show type instead of extension.
                                foreach (AppVManifest.ACMimeAssociation acfa in ac.MimeAssociationList)
                                {
                                    TreeViewItem tviMimeAssociation = CreateTVI("Mime Association:");
                                    tviMimeAssociations.Items.Add(tviMimeAssociation);
                                    try { tviMimeAssociation.Items.Add(CreateTVI("Type: " + acfa.type)); } catch { }
                                    try { tviMimeAssociation.Items.Add(CreateTVI("ProgID: " + acfa.progid)); } catch { }
                                }
                            }

                            //UrlAssociationList
                            if (ac.UrlAssociationList != null)
                            {
                                TreeViewItem tviUrlAssociations = CreateTVI("URL Associations:");
                                tviCapabilities.Items.Add(tviUrlAssociations);
                                // URL associations follow the same pattern, with the scheme taking
                                // the place of the extension or type.
                                foreach (AppVManifest.ACUrlAssociation acfa in ac.UrlAssociationList)
                                {
                                    TreeViewItem tviUrlAssociation = CreateTVI("Url Association:");
                                    tviUrlAssociations.Items.Add(tviUrlAssociation);
                                    try { tviUrlAssociation.Items.Add(CreateTVI("Scheme: " + acfa.scheme)); } catch { }
                                    try { tviUrlAssociation.Items.Add(CreateTVI("ProgID: " + acfa.progid)); } catch { }
                                }
                            }
                        }

                        // The Wow64 capabilities go into the same Capability Group node after all
                        // the ordinary ones, under "CapabilitiesWow64:" headers, with the same
                        // leaves and association groups. The two loops are kept alike by hand, so
                        // a layout change in one is not picked up by the other. A null
                        // capabilitieslistWow64 ends the entry through the outer catch after the
                        // ordinary capabilities have been shown.
                        foreach (AppVManifest.ApplicationCapability ac in apc.capabilitygroup.capabilitieslistWow64)
                        {
                            TreeViewItem tviCapabilitiesWow64 = CreateTVI("CapabilitiesWow64:");
                            tviCapabilityGroup.Items.Add(tviCapabilitiesWow64);
                            try { tviCapabilitiesWow64.Items.Add(CreateTVI("Name: " + ac.name)); } catch { }
                            try { tviCapabilitiesWow64.Items.Add(CreateTVI("Description: " + ac.description)); } catch { }
                            try { tviCapabilitiesWow64.Items.Add(CreateTVI("Email Software Client: " + ac.emailsoftwareclient)); } catch { }
                            if (ac.FileAssociationList != null)
                            {
                                TreeViewItem tviFileAssociations = CreateTVI("File Associations:");
                                tviCapabilitiesWow64.Items.Add(tviFileAssociations);

                                foreach (AppVManifest.ACFileAssociation acfa in ac.FileAssociationList)
                                {
                                    TreeViewItem tviFileAssociation = CreateTVI("File Association:");
                                    tviFileAssociations.Items.Add(tviFileAssociation);
                                    try { tviFileAssociation.Items.Add(CreateTVI("Extension: " + acfa.extension)); } catch { }
                                    try { tviFileAssociation.Items.Add(CreateTVI("ProgID: " + acfa.progid)); } catch { }
                                }
                            }

                            //MimeAssociationList
                            if (ac.MimeAssociationList != null)
                            {
                                TreeViewItem tviMimeAssociations = CreateTVI("Mime Associations:");
                                tviCapabilitiesWow64.Items.Add(tviMimeAssociations);

                                foreach (AppVManifest.ACMimeAssociation acfa in ac.MimeAssociationList)
                                {
                                    TreeViewItem tviMimeAssociation = CreateTVI("Mime Association:");
                                    tviMimeAssociations.Items.Add(tviMimeAssociation);
                                    try { tviMimeAssociation.Items.Add(CreateTVI("Type: " + acfa.type)); } catch { }
                                    try { tviMimeAssociation.Items.Add(CreateTVI("ProgID: " + acfa.progid)); } catch { }
                                }
                            }

                            //UrlAssociationList
                            if (ac.UrlAssociationList != null)
                            {
                                TreeViewItem tviUrlAssociations = CreateTVI("URL Associations:");
                                tviCapabilitiesWow64.Items.Add(tviUrlAssociations);

                                foreach (AppVManifest.ACUrlAssociation acfa in ac.UrlAssociationList)
                                {
                                    TreeViewItem tviUrlAssociation = CreateTVI("Url Association:");
                                    tviUrlAssociations.Items.Add(tviUrlAssociation);
                                    try { tviUrlAssociation.Items.Add(CreateTVI("Scheme: " + acfa.scheme)); } catch { }
                                    try { tviUrlAssociation.Items.Add(CreateTVI("ProgID: " + acfa.progid)); } catch { }
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Show software clients in TreeView
        /// </summary>
        /// <param name="tviSoftwareClients"></param>
        /// <param name="SoftwareClientList"></param>
        private void ShowDetailExtSoftwareClientsInTree(TreeViewItem tviSoftwareClients, List<AppVManifest.SoftwareClient> SoftwareClientList)
        {
            // Each client can add an "Email:" node, a "Browser:" node, both or neither. They go
            // straight under tviSoftwareClients, so the nodes of different clients are not grouped
            // per client. A null list throws to the caller here.
            foreach (AppVManifest.SoftwareClient sc in SoftwareClientList)
            {
                //email clients
                try
                {
                    // The email part and the browser part sit in separate try blocks, so a failure
                    // inside the email part does not stop the browser part of the same client from
                    // being shown.
                    if (sc.Email != null)
                    {
                        TreeViewItem tviEmailClient = CreateTVI("Email:");
                        tviSoftwareClients.Items.Add(tviEmailClient);
                        try { tviEmailClient.Items.Add(CreateTVI("Name: " + sc.Email.name)); } catch { }
                        try { tviEmailClient.Items.Add(CreateTVI("Description: " + sc.Email.description)); } catch { }
                        try { tviEmailClient.Items.Add(CreateTVI("Default Icon: " + sc.Email.defaulticon)); } catch { }

                        //InstallationInformation
                        if (sc.Email.InstallationInformation != null)
                        {
                            // The installation information node is added only when that object
                            // exists. Within it, the registration command group depends on its own
                            // null check.
                            TreeViewItem tviInstallationInformation = CreateTVI("Installation Information:");
                            tviEmailClient.Items.Add(tviInstallationInformation);

                            //RegistrationCommands
                            if (sc.Email.InstallationInformation.RegistrationCommands != null)
                            {
                                // Registration commands appear only when present, while the icon
                                // visibility and OEM settings leaves after this block are added
                                // whenever InstallationInformation exists, even with null values.
                                TreeViewItem tviRegistrationCommands = CreateTVI("Registration Commands:");
                                tviInstallationInformation.Items.Add(tviRegistrationCommands);
                                try { tviRegistrationCommands.Items.Add(CreateTVI("Reinstall: " + sc.Email.InstallationInformation.RegistrationCommands.reinstall)); } catch { }
                                try { tviRegistrationCommands.Items.Add(CreateTVI("Hide Icons: " + sc.Email.InstallationInformation.RegistrationCommands.hideicons)); } catch { }
                                try { tviRegistrationCommands.Items.Add(CreateTVI("Show Icons: " + sc.Email.InstallationInformation.RegistrationCommands.showicons)); } catch { }
                            }
                            try { tviInstallationInformation.Items.Add(CreateTVI("Icon Visible: " + sc.Email.InstallationInformation.iconvisible)); } catch { }
                            try { tviInstallationInformation.Items.Add(CreateTVI("OEM Settings: " + sc.Email.InstallationInformation.oemsettings)); } catch { }
                        }

                        //ShellCommands
                        if (sc.Email.ShellCommands != null)
                        {
                            // Shell commands hold an application id and an open command; both
                            // leaves are added even if either value is null.
                            TreeViewItem tviShellCommands = CreateTVI("Shell Commands:");
                            tviEmailClient.Items.Add(tviShellCommands);

                            try { tviShellCommands.Items.Add(CreateTVI("Application ID: " + sc.Email.ShellCommands.ApplicationId)); } catch { }
                            try { tviShellCommands.Items.Add(CreateTVI("Open: " + sc.Email.ShellCommands.Open)); } catch { }
                        }

                        // The two MAPI library leaves come after the shell commands and before the
                        // MailTo protocol node, and that placement sets their order in the tree.
                        // The browser part has no such leaves.
                        try { tviEmailClient.Items.Add(CreateTVI("MAPI Library: " + sc.Email.mapilibrary)); } catch { }
                        try { tviEmailClient.Items.Add(CreateTVI("Extended MAPI Library: " + sc.Email.extendedmapilibrary)); } catch { }

                        //MailToProtocol
                        if (sc.Email.MailToProtocol != null)
                        {
                            // The MailTo protocol node carries its own description, edit flags,
                            // icon and an optional nested shell command group.
                            TreeViewItem tviMailToProtocol = CreateTVI("MailTo Protocol:");
                            tviEmailClient.Items.Add(tviMailToProtocol);
                            try { tviMailToProtocol.Items.Add(CreateTVI("Description: " + sc.Email.MailToProtocol.description)); } catch { }
                            try { tviMailToProtocol.Items.Add(CreateTVI("Edit Flags: " + sc.Email.MailToProtocol.editflags)); } catch { }
                            try { tviMailToProtocol.Items.Add(CreateTVI("Default Icon: " + sc.Email.MailToProtocol.defaulticon)); } catch { }

                            //ShellCommands
                            if (sc.Email.MailToProtocol.shellcommands != null)
                            {
                                TreeViewItem tviShellCommands = CreateTVI("Shell Commands:");
                                tviMailToProtocol.Items.Add(tviShellCommands);
                                try { tviShellCommands.Items.Add(CreateTVI("Application ID: " + sc.Email.MailToProtocol.shellcommands.ApplicationId)); } catch { }
                                try { tviShellCommands.Items.Add(CreateTVI("Open: " + sc.Email.MailToProtocol.shellcommands.Open)); } catch { }
                            }
                        }
                        // MakeDefault is converted with ToString() and added last. If that call
                        // throws, its leaf try drops only this leaf and leaves the rest of the
                        // email node intact.
                        try { tviEmailClient.Items.Add(CreateTVI("Make Default: " + sc.Email.MakeDefault.ToString())); } catch { }
                    }
                }
                catch { }

                //browsers

                try
                {
                    // The browser part repeats the email layout but has no MAPI or MailTo entries.
                    // Its own try keeps its failures from affecting the next client in the list.
                    if (sc.Browser != null)
                    {
                        TreeViewItem tviBrowser = CreateTVI("Browser:");
                        tviSoftwareClients.Items.Add(tviBrowser);
                        try { tviBrowser.Items.Add(CreateTVI("Name: " + sc.Browser.name)); } catch { }
                        try { tviBrowser.Items.Add(CreateTVI("Description: " + sc.Browser.description)); } catch { }
                        try { tviBrowser.Items.Add(CreateTVI("Default Icon: " + sc.Browser.defaulticon)); } catch { }

                        // As in the email part, registration commands are nested inside
                        // installation information and shown only when both objects are present.
                        if (sc.Browser.InstallationInformation != null)
                        {
                            TreeViewItem tviInstallationInformation = CreateTVI("Installation Information:");
                            tviBrowser.Items.Add(tviInstallationInformation);

                            if (sc.Browser.InstallationInformation.RegistrationCommands != null)
                            {
                                TreeViewItem tviRegistrationCommands = CreateTVI("Registration Commands:");
                                tviInstallationInformation.Items.Add(tviRegistrationCommands);
                                try { tviRegistrationCommands.Items.Add(CreateTVI("Reinstall: " + sc.Browser.InstallationInformation.RegistrationCommands.reinstall)); } catch { }
                                try { tviRegistrationCommands.Items.Add(CreateTVI("Hide Icons: " + sc.Browser.InstallationInformation.RegistrationCommands.hideicons)); } catch { }
                                try { tviRegistrationCommands.Items.Add(CreateTVI("Show Icons: " + sc.Browser.InstallationInformation.RegistrationCommands.showicons)); } catch { }
                            }
                            try { tviInstallationInformation.Items.Add(CreateTVI("Icon Visible: " + sc.Browser.InstallationInformation.iconvisible)); } catch { }
                            try { tviInstallationInformation.Items.Add(CreateTVI("OEM Settings: " + sc.Browser.InstallationInformation.oemsettings)); } catch { }
                        }

                        //ShellCommands
                        if (sc.Browser.ShellCommands != null)
                        {
                            TreeViewItem tviShellCommands = CreateTVI("Shell Commands:");
                            tviBrowser.Items.Add(tviShellCommands);
                            try { tviShellCommands.Items.Add(CreateTVI("Application ID: " + sc.Browser.ShellCommands.ApplicationId)); } catch { }
                            try { tviShellCommands.Items.Add(CreateTVI("Open: " + sc.Browser.ShellCommands.Open)); } catch { }
                        }
                        // The browser's MakeDefault leaf is added last, after the optional shell
                        // command group, matching the email node's order.
                        try { tviBrowser.Items.Add(CreateTVI("Make Default: " + sc.Browser.MakeDefault.ToString())); } catch { }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Show all exte AppPaths in TreeView
        /// </summary>
        /// <param name="tviAppPaths"></param>
        /// <param name="_AppPathList"></param>
        private void ShowDetailExtAppPaths(TreeViewItem tviAppPaths, List<AppPath> _AppPathList)
        {
            // Each AppPath entry gets an "AppPath:" header followed only by the fields that are
            // set. A null list throws to the caller, since the loop is outside any try.
            foreach (AppPath ap in _AppPathList)
            {
                try
                {
                    TreeViewItem tviAppPath = CreateTVI("AppPath:");
                    tviAppPaths.Items.Add(tviAppPath);

                    // Every reference field is checked for null before its leaf is added. Unlike
                    // the capability and client methods, an absent value here adds no leaf at all,
                    // not a bare label.
                    if (ap.Name != null) { try { tviAppPath.Items.Add(CreateTVI("Name: " + ap.Name)); } catch { } }
                    // Default is shown under the label ApplicationPath and Paths under
                    // PathEnvironmentVariablePrefix, so the labels in the tree differ from the
                    // field names.
                    if (ap.Default != null) { try { tviAppPath.Items.Add(CreateTVI("ApplicationPath: " + ap.Default)); } catch { } }
                    if (ap.Paths != null) { try { tviAppPath.Items.Add(CreateTVI("PathEnvironmentVariablePrefix: " + ap.Paths)); } catch { } }
                    if (ap.AppId != null) { try { tviAppPath.Items.Add(CreateTVI("Application ID: " + ap.AppId)); } catch { } }
                    // UNKNOWN is treated as absent, so an enum value that was never assigned adds
                    // no Dest or Source node.
                    if (ap.Dest != RegistryDest.UNKNOWN) { try { tviAppPath.Items.Add(CreateTVI("Dest: " + ap.Dest.ToString())); } catch { } }
                    if (ap.Source != AppPathSource.UNKNOWN) { try { tviAppPath.Items.Add(CreateTVI("Source: " + ap.Source.ToString())); } catch { } }
                    // CanAcceptURL and SaveURL are added last and, like the fields above, only
                    // when not null.
                    if (ap.CanAcceptURL != null) { try { tviAppPath.Items.Add(CreateTVI("CanAcceptURL: " + ap.CanAcceptURL)); } catch { } }
                    if (ap.SaveURL != null) { try { tviAppPath.Items.Add(CreateTVI("SaveURL: " + ap.SaveURL)); } catch { } }
                }
                catch { }
            }
        }

        /// <summary>
        /// Show Added Fonts in TreeView
        /// </summary>
        /// <param name="tviFonts"></param>
        /// <param name="FontList"></param>
        private void ShowDetailExtFontsInTree(TreeViewItem tviFonts, List<AppVManifest.Font> FontList)
        {
            // The whole loop is inside a try, so even a null FontList is swallowed and leaves
            // tviFonts unchanged.
            try
            {
                foreach (AppVManifest.Font font in FontList)
                {
                    // Each font is one flat leaf with its path in quotes, e.g. a path fonts\a.ttf
                    // shows as Font: Path="fonts\a.ttf". A null path shows as empty quotes.
                    try { tviFonts.Items.Add(CreateTVI("Font: Path=\"" + font.path + "\"")); } catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Show all Added Services in TreeView
        /// </summary>
        /// <param name="tviSvcs"></param>
        /// <param name="ServiceList"></param>
        private void ShowDetailExtServicesInTree(TreeViewItem tviSvcs, List<AppVManifest.Service> ServiceList)
        {
            // One try spans every service. An exception outside the leaf tries stops the loop, so
            // later services are not shown while earlier ones stay.
            try
            {
                foreach (AppVManifest.Service svc in ServiceList)
                {
                    // Each service header is attached before its fields, and only fields that are
                    // not null add a leaf.
                    TreeViewItem tviSvc = CreateTVI("Service:");
                    tviSvcs.Items.Add(tviSvc);

                    if (svc.name != null) { try { tviSvc.Items.Add(CreateTVI("Name: " + svc.name)); } catch { } }
                    if (svc.displayname != null) { try { tviSvc.Items.Add(CreateTVI("DisplayName: " + svc.displayname)); } catch { } }
                    if (svc.description != null) { try { tviSvc.Items.Add(CreateTVI("Description: " + svc.description)); } catch { } }
                    if (svc.imagepath != null) { try { tviSvc.Items.Add(CreateTVI("ImagePath: " + svc.imagepath)); } catch { } }
                    if (svc.starttype != null) { try { tviSvc.Items.Add(CreateTVI("StartType: " + svc.starttype)); } catch { } }
                    if (svc.servicetype != null) { try { tviSvc.Items.Add(CreateTVI("ServiceType: " + svc.servicetype)); } catch { } }
                    if (svc.objectname != null) { try { tviSvc.Items.Add(CreateTVI("ObjectName: " + svc.objectname)); } catch { } }

                    // Count() is called on the dependent list without a null check. If the list is
                    // null, the resulting exception ends the whole service loop through the outer
                    // catch. The DependentServices node is added only when there is at least one
                    // entry.
                    if (svc.dependentServiceList.Count() > 0)
                    {
                        TreeViewItem tviDependentServices = CreateTVI("DependentServices");
                        tviSvc.Items.Add(tviDependentServices);

                        foreach (AppVManifest.DependentService ds in svc.dependentServiceList)
                        {
                            // Dependent services are shown by bare name with no label prefix. A
                            // null name is passed to CreateTVI as it is.
                            try { tviDependentServices.Items.Add(CreateTVI(ds.name)); } catch { }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Show all added NotIsolate Objects in TreeView
        /// </summary>
        /// <param name="tviObjects"></param>
        /// <param name="Objectext"></param>
        private void ShowDetailExtObjectsInTree(TreeViewItem tviObjects, AppVManifest.NotIsolateObject Objectext)
        {
            //NotIsolate
            TreeViewItem tviObjExt = CreateTVI("NotIsolate (IsolateLegacyListOfObjects=" + Objectext.IsolateLegacyListOfObjects + "):");

            // The header is built first but attached to tviObjects only after its children, and
            // only when names has at least one entry, so an empty list leaves the tree unchanged.
            // There is no outer try: a null Objectext or names list throws to the caller.
            if (Objectext.names.Count > 0)
            {
                foreach (string extentry in Objectext.names)
                {
                    try
                    {
                        TreeViewItem tviObjExt2 = CreateTVI(extentry);
                        // Each name becomes a child leaf with no label prefix; a failure adding
                        // one name skips only that name.
                        tviObjExt.Items.Add(tviObjExt2);
                    }
                    catch { }
                }
                // The header text already carries the IsolateLegacyListOfObjects value, so the
                // flag is visible without expanding the node.
                tviObjects.Items.Add(tviObjExt);
            }
        }

        /// <summary>
        /// Show all Added Environment Variables in TreeView
        /// </summary>
        /// <param name="tviEnvVars"></param>
        /// <param name="IncList"></param>
        private void ShowDetailExtEnvVarsInTree(TreeViewItem tviEnvVars, List<AppVManifest.EnvironmentVariableChange> IncList)
        {
            // Each change becomes one flat leaf under tviEnvVars, with no header per entry. A null
            // list throws to the caller.
            foreach (AppVManifest.EnvironmentVariableChange inc in IncList)
            {
                try
                {
                    // Only entries with isInclude set get text. For example, name PATH and value
                    // bin give INCLUDE: NAME="PATH" VALUE="bin". For any other entry incstr stays
                    // empty, and a node is still created from the empty string and added.
                    string incstr = "";
                    if (inc.isInclude) { incstr = "INCLUDE: NAME=\"" + inc.name + "\" VALUE=\"" + inc.value + "\""; }
                    TreeViewItem tviInc = CreateTVI(incstr);
                    tviEnvVars.Items.Add(tviInc);
                }
                catch { }
            }
        }
    }
}
