/*
 * Turns one ActiveX extension from the manifest model into display text for a single row. Each
 * string property starts as a label in the constructor and then gets YES, NO, a count or the
 * manifest values appended to it. The x86 and x64 registrations go through two matching blocks,
 * and a missing registration section sets every flag of both architectures to NO. COM data is kept
 * both as text and as booleans, along with lists of ProgId, AppId and type library strings. File
 * extensions are not flattened into text; each one is wrapped in its own Anal_Ax_Fext object.
 */
using System;
using System.Collections.Generic;
using AppV_Manage.AppVManifest;

namespace AppV_Manage
{
    /// <summary>
    /// Every member is a public settable property, so the values the constructor builds are what a
    /// view or caller reads, unless a caller later sets them again.
    /// </summary>
    public class Anal_DisplayAxRow
    {
        public String applicationId { get; set; }
        public String classid { get; set; }

        /// <summary>
        /// Each of these strings holds a label plus a result. For example, x86_present ends as
        /// "x86: YES " or "x86: NO". The x86 and x64 sets mirror each other field by field.
        /// </summary>
        public String x86_present { get; set; }
        public String x86_preapproved { get; set; }

        public String x86_has_fileextensions { get; set; }
        /// <summary>
        /// Holds one Anal_Ax_Fext per manifest file extension, in manifest order; the matching
        /// has_fileextensions string carries only the count.
        /// </summary>
        public List<Anal_Ax_Fext> x86_fileextensions { get; set; }

        /// <summary>
        /// Besides YES or NO and a count, this string gets one CRLF-separated line per content
        /// type.
        /// </summary>
        public String x86_has_mimedatabase { get; set; }

        /// <summary>
        /// After YES, this string can gain a compatibility line and a low-rights policy line, each
        /// on its own CRLF line.
        /// </summary>
        public String x86_has_internetexplorer { get; set; }

        public String x64_present { get; set; }
        public String x64_preapproved { get; set; }

        public String x64_has_fileextensions { get; set; }
        public List<Anal_Ax_Fext> x64_fileextensions { get; set; }

        public String x64_has_mimedatabase { get; set; }

        public String x64_has_internetexplorer { get; set; }

        /// <summary>
        /// hasCom is the text form and bHasCom the flag form of the same fact: whether the manifest
        /// has a COM section.
        /// </summary>
        public String hasCom { get; set; }
        public Boolean bHasCom { get; set; }
        public Boolean bComHasx86 { get; set; }
        /// <summary>
        /// bComHasx86 and bComHasx64 only record whether com.typex86 or com.typex64 is present.
        /// </summary>
        public Boolean bComHasx64 { get; set; }
        public List<String> ComProgIds { get; set; }  // these have a classid to go with them
        public List<String> ComAppIds { get; set; }   // there are non-clasid
        /// <summary>
        /// Filled with TypeLibraryId values, gathered under the same conditions as ComProgIds.
        /// </summary>
        public List<String> ComTypeLibraries { get; set; }


        /// <summary>
        /// Requires a non-null ax, which is dereferenced without a check. All labels are assigned
        /// first so that each later branch only appends. On every path, each of the ten x86/x64
        /// strings receives either a YES or a value, or NO.
        /// </summary>
        public Anal_DisplayAxRow(Extension_ActiveX ax)
        {
            applicationId = "ApplicationId: ";
            classid = "Reg ClsId: ";
            x86_present = "x86: ";
            x86_preapproved = "Preapproved: ";
            x86_has_fileextensions = "Has FileExtensions: ";
            x86_has_internetexplorer = "Has InternetExplorer: ";
            x86_has_mimedatabase = "Has MimeDatabase: ";

            x64_present = "x64: ";
            x64_preapproved = "Preapproved: ";
            x64_has_fileextensions = "Has FileExtensions: ";
            x64_has_internetexplorer = "Has InternetExplorer: ";
            x64_has_mimedatabase = "Has MimeDatabase: ";

            // The lists and COM flags start empty or false, so a manifest without those sections
            // still leaves non-null members that can be enumerated.
            x86_fileextensions = new List<Anal_Ax_Fext>();
            x64_fileextensions = new List<Anal_Ax_Fext>();

            hasCom = "Has COM: ";
            bHasCom = false;
            bComHasx64 = false;
            bComHasx86 = false;
            ComProgIds = new List<string>();
            ComAppIds = new List<string>();
            ComTypeLibraries = new List<string>();

            // applicationId and classid keep only their label when the manifest value is absent.
            if (ax.applicationId != null)
                applicationId += ax.applicationId;

            if (ax.registration != null)
            {
                if (ax.registration.classid != null)
                    classid += ax.registration.classid;

                if (ax.registration.x86 != null)
                {
                    x86_present += "YES ";
                    // preapproved is appended exactly as the manifest gives it; NO is written only
                    // when it is missing.
                    if (ax.registration.x86.preapproved != null)
                        x86_preapproved += ax.registration.x86.preapproved;
                    else
                        x86_preapproved += "NO";
                    if (ax.registration.x86.mimedatabase != null)
                    {
                        // The count comes from contenttypes, or 0 when that list is null, and is
                        // formatted with N0, which uses grouped digits in the current culture.
                        // Three content types give "Has MimeDatabase: YES (3)".
                        x86_has_mimedatabase += "YES (" + (ax.registration.x86.mimedatabase.contenttypes != null ? ax.registration.x86.mimedatabase.contenttypes.Count : 0).ToString("N0") + ")";
                        if (ax.registration.x86.mimedatabase.contenttypes != null)
                        {
                            foreach (AX_ContentType ct in ax.registration.x86.mimedatabase.contenttypes)
                            {
                                // Each content type starts on a new CRLF line and writes only its
                                // non-null attributes, e.g. "  NAME=x  EXT=.y" when classid is
                                // missing.
                                x86_has_mimedatabase += "\r\n";

                                if (ct.name != null)
                                    x86_has_mimedatabase += "  NAME=" + ct.name;
                                if (ct.extension != null)
                                    x86_has_mimedatabase += "  EXT=" + ct.extension;
                                if (ct.classid != null)
                                    x86_has_mimedatabase += "  CLASSID=" + ct.classid;
                            }
                        }
                    }
                    else
                        x86_has_mimedatabase += "NO";

                    if (ax.registration.x86.fileextensions != null)
                    {
                        // Unlike the MIME case, the count reads fileextensions.Count directly,
                        // which the null check just above allows.
                        x86_has_fileextensions += "YES (" + ax.registration.x86.fileextensions.Count.ToString("N0") + ")";
                        foreach (AX_FileExtension fext in ax.registration.x86.fileextensions)
                        {
                            x86_fileextensions.Add(new Anal_Ax_Fext(fext));
                        }
                    }
                    else
                        x86_has_fileextensions += "NO";

                    if (ax.registration.x86.internetexplorer != null)
                    {
                        x86_has_internetexplorer += "YES";
                        // The compatibility line needs both activexcompatibility and its cclass;
                        // if either is null, nothing is added for it. Its header is written even
                        // when all three attributes are null.
                        if (ax.registration.x86.internetexplorer.activexcompatibility != null)
                            if (ax.registration.x86.internetexplorer.activexcompatibility.cclass != null)
                            {
                                x86_has_internetexplorer += "\r\n  AXCOMPATIBILITY:";
                                if (ax.registration.x86.internetexplorer.activexcompatibility.cclass.classid != null)
                                    x86_has_internetexplorer += " CLASSID=" + ax.registration.x86.internetexplorer.activexcompatibility.cclass.classid;
                                if (ax.registration.x86.internetexplorer.activexcompatibility.cclass.alternateclassid != null)
                                    x86_has_internetexplorer += " ALTCLASSID=" + ax.registration.x86.internetexplorer.activexcompatibility.cclass.alternateclassid;
                                if (ax.registration.x86.internetexplorer.activexcompatibility.cclass.compatibilityflags != null)
                                    x86_has_internetexplorer += " COMPATABILITYFLAGS=" + ax.registration.x86.internetexplorer.activexcompatibility.cclass.compatibilityflags;
                            }
                        // The low-rights section is tested independently, so the text after YES
                        // can show either section, both or neither.
                        if (ax.registration.x86.internetexplorer.lowrightselevatinpolicy != null)
                        {
                            x86_has_internetexplorer += "\r\n  LOWRIGHTSELEVATIONPOLICY:";
                            if (ax.registration.x86.internetexplorer.lowrightselevatinpolicy.policy != null)
                                x86_has_internetexplorer += " POLICY=" + ax.registration.x86.internetexplorer.lowrightselevatinpolicy.policy;
                            if (ax.registration.x86.internetexplorer.lowrightselevatinpolicy.appname != null)
                                x86_has_internetexplorer += " APPNAME=" + ax.registration.x86.internetexplorer.lowrightselevatinpolicy.appname;
                            if (ax.registration.x86.internetexplorer.lowrightselevatinpolicy.apppath != null)
                                x86_has_internetexplorer += " APPPATH=" + ax.registration.x86.internetexplorer.lowrightselevatinpolicy.apppath;
                            if (ax.registration.x86.internetexplorer.lowrightselevatinpolicy.comclsid != null)
                                x86_has_internetexplorer += " COMCLSID=" + ax.registration.x86.internetexplorer.lowrightselevatinpolicy.comclsid;
                        }
                    }
                    else
                        x86_has_internetexplorer += "NO";
                }
                else
                {
                    // A registration without an x86 entry marks all five x86 strings NO.
                    x86_present += "NO";
                    x86_preapproved += "NO";
                    x86_has_mimedatabase += "NO";
                    x86_has_fileextensions += "NO";
                    x86_has_internetexplorer += "NO";
                }

                // This block repeats the x86 logic on the x64 fields line for line, so a change to
                // one block normally belongs in the other as well.
                if (ax.registration.x64 != null)
                {
                    x64_present += "YES ";
                    if (ax.registration.x64.preapproved != null)
                        x64_preapproved += ax.registration.x64.preapproved;
                    else
                        x64_preapproved += "NO";
                    if (ax.registration.x64.mimedatabase != null)
                    {
                        x64_has_mimedatabase += "YES (" + (ax.registration.x64.mimedatabase.contenttypes != null ? ax.registration.x64.mimedatabase.contenttypes.Count : 0).ToString("N0") + ")";
                        if (ax.registration.x64.mimedatabase.contenttypes != null)
                        {
                            foreach (AX_ContentType ct in ax.registration.x64.mimedatabase.contenttypes)
                            {
                                x64_has_mimedatabase += "\r\n";
                                if (ct.name != null)
                                    x64_has_mimedatabase += "  NAME=" + ct.name;
                                if (ct.extension != null)
                                    x64_has_mimedatabase += "  EXT=" + ct.extension;
                                if (ct.classid != null)
                                    x64_has_mimedatabase += "  CLASSID=" + ct.classid;
                            }
                        }
                    }
                    else
                        x64_has_mimedatabase += "NO";

                    if (ax.registration.x64.fileextensions != null)
                    {
                        x64_has_fileextensions += "YES (" + ax.registration.x64.fileextensions.Count.ToString("N0") + ")";
                        foreach (AX_FileExtension fext in ax.registration.x64.fileextensions)
                        {
                            x64_fileextensions.Add(new Anal_Ax_Fext(fext));
                        }
                    }
                    else
                        x64_has_fileextensions += "NO";

                    if (ax.registration.x64.internetexplorer != null)
                    {
                        x64_has_internetexplorer += "YES";
                        if (ax.registration.x64.internetexplorer.activexcompatibility != null)
                            if (ax.registration.x64.internetexplorer.activexcompatibility.cclass != null)
                            {
                                x64_has_internetexplorer += "\r\n  AXCOMPATIBILITY:";
                                if (ax.registration.x64.internetexplorer.activexcompatibility.cclass.classid != null)
                                    x64_has_internetexplorer += " CLASSID=" + ax.registration.x64.internetexplorer.activexcompatibility.cclass.classid;
                                if (ax.registration.x64.internetexplorer.activexcompatibility.cclass.alternateclassid != null)
                                    x64_has_internetexplorer += " ALTCLASSID=" + ax.registration.x64.internetexplorer.activexcompatibility.cclass.alternateclassid;
                                if (ax.registration.x64.internetexplorer.activexcompatibility.cclass.compatibilityflags != null)
                                    x64_has_internetexplorer += " COMPATABILITYFLAGS=" + ax.registration.x64.internetexplorer.activexcompatibility.cclass.compatibilityflags;
                            }

                        if (ax.registration.x64.internetexplorer.lowrightselevatinpolicy != null)
                        {
                            x64_has_internetexplorer += "\r\n  LOWRIGHTSELEVATIONPOLICY:";
                            if (ax.registration.x64.internetexplorer.lowrightselevatinpolicy.policy != null)
                                x64_has_internetexplorer += " POLICY=" + ax.registration.x64.internetexplorer.lowrightselevatinpolicy.policy;
                            if (ax.registration.x64.internetexplorer.lowrightselevatinpolicy.appname != null)
                                x64_has_internetexplorer += " APPNAME=" + ax.registration.x64.internetexplorer.lowrightselevatinpolicy.appname;
                            if (ax.registration.x64.internetexplorer.lowrightselevatinpolicy.apppath != null)
                                x64_has_internetexplorer += " APPPATH=" + ax.registration.x64.internetexplorer.lowrightselevatinpolicy.apppath;
                            if (ax.registration.x64.internetexplorer.lowrightselevatinpolicy.comclsid != null)
                                x64_has_internetexplorer += " COMCLSID=" + ax.registration.x64.internetexplorer.lowrightselevatinpolicy.comclsid;
                        }
                    }
                    else
                        x64_has_internetexplorer += "NO";
                }
                else
                {
                    x64_present += "NO";
                    x64_preapproved += "NO";
                    x64_has_mimedatabase += "NO";
                    x64_has_fileextensions += "NO";
                    x64_has_internetexplorer += "NO";
                }
            }
            else // No registration at all
            {
                // With no registration at all, classid keeps its bare label and every x86 and x64
                // string reads NO.
                x86_present += "NO";
                x86_preapproved += "NO";
                x86_has_mimedatabase += "NO";
                x86_has_fileextensions += "NO";
                x86_has_internetexplorer += "NO";
                x64_present += "NO";
                x64_preapproved += "NO";
                x64_has_mimedatabase += "NO";
                x64_has_fileextensions += "NO";
                x64_has_internetexplorer += "NO";
            }

            // A COM section sets hasCom and bHasCom together; without one, hasCom reads NO and all
            // three booleans stay false.
            if (ax.com != null)
            {
                hasCom += "YES";
                bHasCom = true;
                if (ax.com.typex86 != null)
                {
                    bComHasx86 = true;
                    // ProgId, AppId and type library strings are collected only when the COM
                    // section has an x86 type and a ProgIdList; the AppIdList and TypeLibraries
                    // loops sit inside that same check.
                    if (ax.com.ProgIdList != null)
                    {
                        foreach(ComProgId cpi in ax.com.ProgIdList)
                        {
                            // Each ProgId becomes its name, followed by " CLSID=" and the class id
                            // when one is given. For example, name Foo.Bar with class id C gives
                            // "Foo.Bar CLSID=C".
                            String s = cpi.name;
                            if (cpi.classid != null)
                                s += " CLSID=" + cpi.classid;
                            ComProgIds.Add(s);
                        }
                        foreach (ComAppId cai in ax.com.AppIdList)
                            ComAppIds.Add(cai.name);
                        foreach (ComTypeLibrary ctl in ax.com.TypeLibraries)
                            ComTypeLibraries.Add(ctl.TypeLibraryId);
                    }
                }
                // An x64 COM type only sets bComHasx64; no ids are collected from it.
                if (ax.com.typex64 != null)
                {
                    bComHasx64 = true;
                }

            }
            else
            {
                hasCom += "NO";
            }
        }
    }
}
