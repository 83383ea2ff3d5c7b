/*
 * Turns a manifest's application capabilities into display rows of labelled strings.
 * Anal_DisplayACRow takes one ApplicationCapabilities entry, fills its name and path labels, and
 * builds one Anal_DisplayAC_CapRow per capability, native ones first and then Wow64 ones. Each
 * capability row then flattens its file, URL and MIME associations into one list of
 * Anal_Display_AC_GenericDetailRow items, so all three kinds share the same three columns.
 */
using AppV_Manage;
using AppV_Manage.AppVManifest;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace AppV_Manage
{
    /// <summary>
    /// Holder for one association: a kind label, the extension, scheme or MIME type it matches, and
    /// the ProgID it points to.
    /// </summary>
    public class Anal_Display_AC_GenericDetailRow
    {
        public string type { get; set; }
        public string identifier { get; set; }
        public string progid { get; set; }

        public Anal_Display_AC_GenericDetailRow(string Type, string Identifier, string ProgId)
        {
            type = Type;
            identifier = Identifier;
            progid = ProgId;
        }
    }

    /// <summary>
    /// One capability held as ready-to-show text; each field starts with its own label, so a
    /// missing manifest value still shows the label alone.
    /// </summary>
    public class Anal_DisplayAC_CapRow
    {
        public string isItWow { get; set; }
        public string name { get; set; }

        public string description { get; set; }
        public string emailsoftwareclient { get; set; }
        public string hidden { get; set; }

        public List<Anal_Display_AC_GenericDetailRow> detaillist { get; set; }

        /// <summary>
        /// isWow only changes the isItWow text; the caller sets it by which manifest list the
        /// capability came from.
        /// </summary>
        public Anal_DisplayAC_CapRow(ApplicationCapability aca, bool isWow)
        {
            detaillist = new List<Anal_Display_AC_GenericDetailRow>();
            isItWow = "Reference is Wow64: " + isWow.ToString();
            name = "Name: ";
            description = "Description: ";
            hidden = "Hidden: ";
            emailsoftwareclient = "EmailSoftwareClient: ";

            if (aca.name != null)
            {
                name += aca.name;
            }
            if (aca.description != null)
            {
                description += aca.description;
            }
            if (aca.hidden != null)
            {
                hidden += aca.hidden;
            }
            if (aca.emailsoftwareclient != null)
            {
                emailsoftwareclient += aca.emailsoftwareclient;
            }

            // Rows are added in a fixed order: all file associations, then URL, then MIME. Any of
            // the three lists may be null and is then skipped.
            if (aca.FileAssociationList != null)
            {
                foreach (ACFileAssociation fa in aca.FileAssociationList)
                {
                    string type = "File Type Association";
                    // Empty strings, not null, go into each row, so an entry missing its extension
                    // or ProgID shows a blank cell.
                    string identifier = "";
                    string progid = "";
                    if (fa.extension != null)
                    {
                        identifier += fa.extension;
                    }
                    if (fa.progid != null)
                    {
                        progid += fa.progid;
                    }
                    detaillist.Add(new Anal_Display_AC_GenericDetailRow(type, identifier, progid));
                }
            }
            if (aca.UrlAssociationList != null)
            {
                foreach (ACUrlAssociation ua in aca.UrlAssociationList)
                {
                    string type = "URL Association";
                    string identifier = "";
                    string progid = "";
                    if (ua.scheme != null)
                    {
                        identifier = identifier + ua.scheme + "://";
                    }
                    if (ua.progid != null)
                    {
                        progid += ua.progid;
                    }
                    detaillist.Add(new Anal_Display_AC_GenericDetailRow(type, identifier, progid));
                }
            }
            if (aca.MimeAssociationList != null)
            {
                foreach (ACMimeAssociation ma in aca.MimeAssociationList)
                {
                    string type = "Mime Association";
                    string identifier = "";
                    string progid = "";
                    if (ma.type != null)
                    {
                        identifier += ma.type;
                    }
                    if (ma.progid != null)
                    {
                        progid += ma.progid;
                    }
                    detaillist.Add(new Anal_Display_AC_GenericDetailRow(type, identifier, progid));
                }
            }

        }
    }



    /// <summary>
    /// Top-level display row for one ApplicationCapabilities entry, holding its reference labels
    /// and every capability row beneath it.
    /// </summary>
    public class Anal_DisplayACRow
    {
        public  string name { get; set; }
        public  string path { get; set; }

        public List<Anal_DisplayAC_CapRow> combinedcaplist { get; set; }

        public Anal_DisplayACRow(ApplicationCapabilities ac)
        {
            combinedcaplist = new List<Anal_DisplayAC_CapRow>();
            name = "Name: ";
            path = "Path: ";
            // A missing reference, or a missing name or path within it, leaves the bare "Name: "
            // or "Path: " label.
            if (ac.reference != null)
            {
                if (ac.reference.name != null)
                {
                    name += ac.reference.name;
                }
                if (ac.reference.path != null)
                {
                    path += ac.reference.path;
                }
            }
            // Native capabilities go in first, tagged false, and Wow64 ones after, tagged true.
            // With two native and one Wow64 capability, the list holds three rows in that order.
            if (ac.capabilitygroup != null)
            {
                if (ac.capabilitygroup.capabilitieslist != null)
                {
                    foreach (ApplicationCapability aca in ac.capabilitygroup.capabilitieslist)
                    {
                        combinedcaplist.Add(new Anal_DisplayAC_CapRow(aca, false));
                    }
                }
                if (ac.capabilitygroup.capabilitieslistWow64 != null)
                {
                    foreach (ApplicationCapability aca in ac.capabilitygroup.capabilitieslistWow64)
                    {
                        combinedcaplist.Add(new Anal_DisplayAC_CapRow(aca, true));
                    }
                }

            }
        }
    }
}
