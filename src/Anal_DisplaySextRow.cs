/*
 * Summarises one shell extension from the manifest model as a display row: a category label, the
 * subcategory, one class id and a list of class detail lines. The constructor tests the handler
 * lists in a fixed order and stops at the first one holding exactly one entry, naming the category
 * after it. The helper then turns that handler's registration classes into detail lines. Lists
 * with zero or several entries are passed over, and if none qualifies, the unknown type names are
 * listed instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    /// <summary>
    /// Wraps one preformatted detail line in an object with a single stuff property.
    /// </summary>
    public class Anal_Sext_AdditionalDetails
    {
        public String stuff
        {
            get;
            set;
        }

        public Anal_Sext_AdditionalDetails(String s)
        {
            stuff = s;
        }
    }

    /// <summary>
    /// AdditionalDetails is assigned only when a qualifying handler has a registration, so it stays
    /// null otherwise.
    /// </summary>
    public class Anal_DisplaySextRow
    {
        public String category { get; set; }
        public String subcategory { get; set; }
        /// <summary>
        /// clsid starts empty and holds a single class id with its own prefix, rather than a label
        /// like the other two strings.
        /// </summary>
        public String clsid { get; set; }

        public List<Anal_Sext_AdditionalDetails> AdditionalDetails { get; set; }

        /// <summary>
        /// Every handler list is read through Count() without a null check, so all lists up to the
        /// one that matches must be non-null.
        /// </summary>
        public Anal_DisplaySextRow(ShellExtension sext)
        {
            category = "Category: ";
            subcategory = "SubCategory: ";
            clsid = "";     // singular

            // The subcategory is appended before any return, so it is filled whatever category is
            // found.
            if (sext.subcategory != null)
                subcategory += sext.subcategory;

            // Example: with no column handlers and one context menu handler, this test fails and
            // the next one matches. category becomes "Category: Context Menu Handler", clsid
            // becomes " CLSID=" plus its class id, and the constructor returns. A list with two
            // entries fails its test just as an empty one does.
            if (sext.columnhandlers.Count() == 1)
            {
                category += "Column Handler";
                if (sext.columnhandlers[0].registration != null)
                {
                    // Only this branch writes the prefix as " CLSID: "; every later branch uses "
                    // CLSID=".
                    if (sext.columnhandlers[0].registration.handler != null)
                        if (sext.columnhandlers[0].registration.handler.classid != null)
                            clsid = " CLSID: " + sext.columnhandlers[0].registration.handler.classid;

                    // The helper is called only when registration is non-null, which it needs
                    // because it reads registration.handler directly.
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.columnhandlers[0].registration);
                }
                // Each branch returns, so at most one category is taken even when several lists
                // hold one entry; the order of the tests therefore sets the priority.
                return;
            }

            if (sext.contextmenuhandlers.Count() == 1)
            {
                category += "Context Menu Handler";
                if (sext.contextmenuhandlers[0].registration != null)
                {
                    if (sext.contextmenuhandlers[0].registration.handler != null)
                        if (sext.contextmenuhandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.contextmenuhandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.contextmenuhandlers[0].registration);
                }
                return;
            }

            if (sext.copyhookhandlers.Count() == 1)
            {
                category += "Copy Hook Handler";
                if (sext.copyhookhandlers[0].registration != null)
                {
                    if (sext.copyhookhandlers[0].registration.handler != null)
                        if (sext.copyhookhandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.copyhookhandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.copyhookhandlers[0].registration);
                }
                return;
            }

            if (sext.dataobjecthandlers.Count() == 1)
            {
                category += "Data Object Handler";
                if (sext.dataobjecthandlers[0].registration != null)
                {
                    if (sext.dataobjecthandlers[0].registration.handler != null)
                        if (sext.dataobjecthandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.dataobjecthandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.dataobjecthandlers[0].registration);
                }
                return;

            }

            if (sext.draganddrophandlers.Count() == 1)
            {
                category += "Drag-and-drop Handler";
                if (sext.draganddrophandlers[0].registration != null)
                {
                    if (sext.draganddrophandlers[0].registration.handler != null)
                        if (sext.draganddrophandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.draganddrophandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.draganddrophandlers[0].registration);
                }
                return;
            }

            if (sext.droptargethandlers.Count() == 1)
            {
                category += "Drop Target Handler";
                if (sext.droptargethandlers[0].registration != null)
                {
                    if (sext.droptargethandlers[0].registration.handler != null)
                        if (sext.droptargethandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.droptargethandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.droptargethandlers[0].registration);
                }
                return;

            }

            if (sext.iconhandlers.Count() == 1)
            {
                category += "Icon Handler";
                if (sext.iconhandlers[0].registration != null)
                {
                    if (sext.iconhandlers[0].registration.handler != null)
                        if (sext.iconhandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.iconhandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.iconhandlers[0].registration);
                }
                return;
            }

            if (sext.iconoverlayhandlers.Count() == 1)
            {
                category += "Icon Overlay Handler";
                if (sext.iconoverlayhandlers[0].registration != null)
                {
                    if (sext.iconoverlayhandlers[0].registration.handler != null)
                        if (sext.iconoverlayhandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.iconoverlayhandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.iconoverlayhandlers[0].registration);
                }
                return;
            }

            if (sext.imagehandlers.Count() == 1)
            {
                category += "Image Handler";
                if (sext.imagehandlers[0].registration != null)
                {
                    if (sext.imagehandlers[0].registration.handler != null)
                        if (sext.imagehandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.imagehandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.imagehandlers[0].registration);
                }
                return;
            }

            if (sext.infotiphandlers.Count() == 1)
            {
                category += "Info Tip Handler";
                if (sext.infotiphandlers[0].registration != null)
                {
                    if (sext.infotiphandlers[0].registration.handler != null)
                        if (sext.infotiphandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.infotiphandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.infotiphandlers[0].registration);
                }
                return;
            }

            if (sext.propertysheethandlers.Count() == 1)
            {
                category += "Property Sheet Handler";
                if (sext.propertysheethandlers[0].registration != null)
                {
                    if (sext.propertysheethandlers[0].registration.handler != null)
                        if (sext.propertysheethandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.propertysheethandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.propertysheethandlers[0].registration);
                }
                return;
            }

            if (sext.thumbnailimagehandlers.Count() == 1)
            {
                category += "Thumbnail Image Handler";
                if (sext.thumbnailimagehandlers[0].registration != null)
                {
                    if (sext.thumbnailimagehandlers[0].registration.handler != null)
                        if (sext.thumbnailimagehandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.thumbnailimagehandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.thumbnailimagehandlers[0].registration);
                }
                return;
            }

            if (sext.shelllinkansihandlers.Count() == 1)
            {
                category += "ShellLinkAnsi Handler";
                if (sext.shelllinkansihandlers[0].registration != null)
                {
                    if (sext.shelllinkansihandlers[0].registration.handler != null)
                        if (sext.shelllinkansihandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.shelllinkansihandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.shelllinkansihandlers[0].registration);
                }
                return;
            }

            if (sext.shelllinkhandlers.Count() == 1)
            {
                category += "ShelllinkIcon Handler";
                if (sext.shelllinkhandlers[0].registration != null)
                {
                    if (sext.shelllinkhandlers[0].registration.handler != null)
                        if (sext.shelllinkhandlers[0].registration.handler.classid != null)
                            clsid = " CLSID=" + sext.shelllinkhandlers[0].registration.handler.classid;
                    AdditionalDetails = GenerateShexRegistrationsAdditonalDetails(sext.shelllinkhandlers[0].registration);
                }
                return;
            }

            // Exactly one unknown type name ends the constructor with category left as the bare
            // label and clsid empty.
            if (sext.unknowntypehandlers.Count() == 1)   // an unknown type?
                return;

            // Otherwise, including when the unknown list is empty, the label gets "[Unknown?] "
            // followed by each name and two spaces. For example, names A and B give "Category:
            // [Unknown?] A  B  ".
            category += "[Unknown?] ";
            foreach(String s in sext.unknowntypehandlers)
            {
                category += s + "  ";
            }
            return;
        }

        /// <summary>
        /// Builds one detail line per class in registration.handler.classes, in order. It returns
        /// an empty list, never null, when the handler or its classes are missing.
        /// </summary>
        private List<Anal_Sext_AdditionalDetails> GenerateShexRegistrationsAdditonalDetails(ShellExtension_Registration registration)
        {
            List<Anal_Sext_AdditionalDetails> lo = new List<Anal_Sext_AdditionalDetails>();
            
            if ((registration.handler != null) && (registration.handler.classes != null))
            {
                lo = new List<Anal_Sext_AdditionalDetails>();
                foreach(ShellExtension_Class sec in registration.handler.classes)
                {
                    // A class with name N, value V and bitness B yields "Name: N  value=V
                    // Bitness=B". A missing name becomes [UNKNOWN], and a missing value drops the
                    // value part.
                    String s = "Name: ";
                    if (sec.name != null)
                        s += sec.name + "  ";
                    else
                        s += "[UNKNOWN]  ";
                    if (sec.value != null)
                        s += "value=" + sec.value;
                    // Bitness is written for every class, using its ToString form.
                    s += "  Bitness=" + sec.bitness.ToString();

                    lo.Add(new Anal_Sext_AdditionalDetails(s));
                }
            }
            return lo;
        }
    }
}
