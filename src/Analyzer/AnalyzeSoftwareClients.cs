/*
 * Turns each software-client entry in a package manifest into a display record made of a type
 * label and a list of detail strings. The first client kind with a non-null marker wins, checked
 * in this order: email, browser, media player, instant messaging, Java virtual machine. A client
 * matching none of them becomes an Unknown record, so SoftwareClientList gets one record per
 * manifest entry. Email and browser records list their named fields, skipping null ones, and end
 * with their MakeDefault value. The other kinds carry their raw inner XML as a single detail.
 */
using System;
using System.Collections.Generic;

namespace AppV_Manage.Analyzer
{
    /// <summary>
    /// type holds the full label including its prefix, for example "Type: Email". details holds
    /// lines that are prefixed the same way, ready for display.
    /// </summary>
    public class AnalyzeSoftwareClient
    {
        public string type;
        public List<string> details = new List<string>();
    }

    public class AnalyzeSoftwareClients
    {
        public List<AnalyzeSoftwareClient> SoftwareClientList = new List<AnalyzeSoftwareClient>();

        /// <summary>
        /// Email, Browser and the other parts are dereferenced without null checks, so each must
        /// exist even when its kind is absent. Only their name or innerxml is tested.
        /// </summary>
        public AnalyzeSoftwareClients(PkgItem p)
        {
            foreach (AppVManifest.SoftwareClient client in p.PkgAppxManifest.manifest.extensions.SoftwareClientList)
            {
                if (client.Email.name != null)
                {
                    AnalyzeSoftwareClient thisclient = new AnalyzeSoftwareClient();
                    thisclient.type = "Type: Email";
                    thisclient.details.Add("Name: " + client.Email.name);
                    if (client.Email.description != null)
                        thisclient.details.Add("Description: " + client.Email.description);
                    if (client.Email.localizeddescription != null)
                        thisclient.details.Add("Localized Description: " + client.Email.localizeddescription);
                    if (client.Email.mapilibrary != null)
                        thisclient.details.Add("MAPI Library: " + client.Email.mapilibrary);
                    if (client.Email.extendedmapilibrary != null)
                        thisclient.details.Add("Extended MAPI Library: " + client.Email.extendedmapilibrary);
                    // For MailToProtocol and ShellCommands only presence is reported, never their
                    // contents. ShellCommands counts as present when its ApplicationId is set.
                    if (client.Email.MailToProtocol != null)
                        thisclient.details.Add("MailToProtocol: Present");
                    if (client.Email.ShellCommands.ApplicationId != null)
                        thisclient.details.Add("ShellCommands: Present)");
                    // Added unconditionally. An email client with only a name yields just a Name
                    // line and a Make Default line.
                    thisclient.details.Add("Make Default: " + client.Email.MakeDefault.ToString());

                    SoftwareClientList.Add(thisclient);
                }
                else if (client.Browser.name != null)
                {
                    AnalyzeSoftwareClient thisclient = new AnalyzeSoftwareClient();
                    thisclient.type = "Type: Browser";
                    thisclient.details.Add("Name: " + client.Browser.name);
                    if (client.Browser.description != null)
                        thisclient.details.Add("Description: " + client.Browser.description);
                    if (client.Browser.defaulticon != null)
                        thisclient.details.Add("Default Icon: " + client.Browser.defaulticon);
                    if (client.Browser.ShellCommands.ApplicationId != null)
                        thisclient.details.Add("ShellCommands: Present");
                    thisclient.details.Add("Make Default: " + client.Browser.MakeDefault.ToString());
                    SoftwareClientList.Add(thisclient);
                }
                else if (client.MediaPlayer.innerxml != null)
                {
                    AnalyzeSoftwareClient thisclient = new AnalyzeSoftwareClient();
                    thisclient.type = "Type: MediaPlayer";
                    thisclient.details.Add("Details: " + client.MediaPlayer.innerxml);
                    SoftwareClientList.Add(thisclient);
                }
                else if (client.InstantMessaging.innerxml != null)
                {
                    AnalyzeSoftwareClient thisclient = new AnalyzeSoftwareClient();
                    thisclient.type = "Type: InstantMessaging";
                    thisclient.details.Add("Details: " + client.InstantMessaging.innerxml);
                    SoftwareClientList.Add(thisclient);
                }
                else if (client.JavaVirtualMachine.innerxml != null)
                {
                    AnalyzeSoftwareClient thisclient = new AnalyzeSoftwareClient();
                    thisclient.type = "Type: JavaVirtualMachine";
                    thisclient.details.Add("Details: " + client.JavaVirtualMachine.innerxml);
                    SoftwareClientList.Add(thisclient);
                }
                else
                {
                    AnalyzeSoftwareClient thisclient = new AnalyzeSoftwareClient();
                    thisclient.type = "Type: Unknown";
                    // An unrecognised client still gets a record, with a Details line that has
                    // nothing after the label.
                    thisclient.details.Add("Details: ");
                    SoftwareClientList.Add(thisclient);
                }
            }
        }
    }
}
