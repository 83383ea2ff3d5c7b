/*
 * Describes one VC++ runtime file found in a package: its name, version, architecture and a
 * classification worked out once in the constructor from its file version numbers. The constructor
 * sets defaults and marks any file under a VFS\Windows\WinSxS path as incompatible. It then picks
 * a build label, a designation class and a known-vulnerability flag, branching on the major
 * version and, within it, the minor, build and private parts. Those version checks can append a
 * security note to Notes. Architecture and ShortName are derived on each read from is64bit and
 * Filename.
 */
using System;
using System.Linq;

namespace AppV_Manage.Analyzer
{
    public class anal_vcRuntimeFile
    {
        System.Diagnostics.FileVersionInfo fvinfo;
        public string Filename { get; set;}
        public string Version { get; set;}
        /// <summary>
        /// Left at the enum default whenever no branch assigns it. Examples are major 8 with a
        /// build other than 50727, major 9 with a minor other than 0, or a 14.0 build below 25017.
        /// </summary>
        public VcDesignationClasses VcDesignationClass;
        public string VcBuild { get; set; }
        public bool is64bit;

        public string Architecture
        {
            get
            { 
                if (is64bit) 
                    return "x64"; 
                return "x86";
            }
        }
        public string Notes { get; set; }
        public bool KnownVulnerability { get; set; }
        public bool Incompatible { get; set; }

        /// <summary>
        /// Returns the text after the last backslash, for example "VFS\System32\msvcr100.dll" gives
        /// "msvcr100.dll". A name without a backslash is returned whole, and Filename must not be
        /// null.
        /// </summary>
        public string ShortName
        {
            get
            {
                if (Filename.Contains("\\"))
                    return Filename.Substring(Filename.LastIndexOf('\\') + 1);
                return Filename;
            }
        }


        /// <summary>
        /// info must not be null. Its FileVersion string is copied to Version, and its numeric
        /// parts drive the classification below.
        /// </summary>
        public anal_vcRuntimeFile(string name, System.Diagnostics.FileVersionInfo info, bool isIt64bit)
        {
            Filename = name;
            fvinfo = info;
            Version = info.FileVersion;
            is64bit = isIt64bit;

            //init vars
            VcBuild = "unknown";
            Notes = "Compatible with App-V.";
            KnownVulnerability = false;
            Incompatible = false;

            // The match is on the lower-cased name. This check only sets the incompatible flag and
            // note; the version checks still run and may append their security note to the
            // incompatible text.
            if (name.ToLower().Contains("\\vfs\\windows\\winsxs"))
            {
                Incompatible = true;
                Notes = "Not Compatible with App-V.";
            }
               
            // Major versions other than 7, 8, 9, 10, 11, 12 and 14 keep VcBuild as "unknown" and
            // leave the class unset.
            switch (info.FileMajorPart)
            {
                case 7:
                    // Only minor 0 and minor 10 are recognised for major 7. Any other minor keeps
                    // the defaults.
                    switch (info.FileMinorPart)
                    {
                        case 0:
                            VcDesignationClass = VcDesignationClasses.c2002;
                            VcBuild = "vc++ 2002";
                            break;
                        case 10:
                            VcDesignationClass = VcDesignationClasses.c2003;
                            VcBuild = "vc++ 2003";
                            break;
                    }
                    break;
                case 8:
                    // Only build 50727 is split by private part. For example, 8.0.50727.762 gets
                    // the SP1 label with the security note, while 8.0.50727.6195 gets the SP1
                    // class without the note.
                    if (info.FileBuildPart == 50727)
                    {
                        switch (info.FilePrivatePart)
                        {
                            case 42:
                                VcBuild = "vc++ 2005 RTM";
                                VcDesignationClass = VcDesignationClasses.c2005;
                                break;
                            case 762:
                                VcBuild = "vc++ 2005 SP1";
                                VcDesignationClass = VcDesignationClasses.c2005SP1;
                                Notes += "  Security fixes may exist";
                                break;
                            case 4053:
                                VcBuild = "vc++ 2005 SP1 (App-V 4.6 client build)";
                                VcDesignationClass = VcDesignationClasses.c2005SP1;
                                Notes += "  Security fixes may exist";
                                break;
                            case 4927:
                                VcBuild = "vc++ 2005 SP1 (private build)";
                                VcDesignationClass = VcDesignationClasses.c2005SP1;
                                Notes += "  Security fixes may exist";
                                break;
                            case 4940:
                                VcBuild = "vc++ 2005 SP1 (private build)";
                                VcDesignationClass = VcDesignationClasses.c2005SP1;
                                Notes += "  Security fixes may exist";
                                break;
                            case 6195:
                                VcBuild = "vc++ 2005 SP1 SU for MFC";
                                VcDesignationClass = VcDesignationClasses.c2005SP1;
                                break;
                            default:
                                // Unlisted private parts are split at 762: below it they get the
                                // base 2005 class, at or above it the SP1 class. Both cases get
                                // the note.
                                if (info.FilePrivatePart < 762)
                                {
                                    VcBuild = "vc++ 2005 unknown build";
                                    VcDesignationClass = VcDesignationClasses.c2005;
                                    Notes += "  Security fixes may exist";
                                }
                                else
                                {
                                    VcBuild = "vc++ 2005 SP1 unknown build";
                                    VcDesignationClass = VcDesignationClasses.c2005SP1;
                                    Notes += "  Security fixes may exist";
                                }
                                break;
                        }
                    }
                    else
                    {
                        VcBuild = "vc++ 2005";
                        Notes += "  Security fixes may exist";
                    }
                    break;
                case 9:
                    // Major 9 with a minor other than 0 keeps every default.
                    if (info.FileMinorPart == 0)
                    {
                        // Builds below 30729 are RTM and flagged vulnerable, but get no note. For
                        // SP1 builds the private part picks the label, and every private part
                        // except 6161 is flagged. For example, 9.0.30729.4148 is flagged with no
                        // note, while 9.0.30729.5000 gets both the flag and the note.
                        if (info.FileBuildPart < 30729)
                        {
                            VcBuild = "vc++ 2008 RTM";
                            VcDesignationClass = VcDesignationClasses.c2008;
                            this.KnownVulnerability = true;
                        }
                        else
                        {
                            VcDesignationClass = VcDesignationClasses.c2008SP1;
                            if (info.FilePrivatePart <= 177)
                            {
                                VcBuild = "vc++ 2008 SP1";
                                Notes += "  Security fixes may exist";
                                KnownVulnerability = true;
                            }
                            else if (info.FilePrivatePart == 4148)
                            {
                                VcBuild = "vc++ 2008 SP1 SU for ATL";
                                KnownVulnerability = true;
                            }
                            else if (info.FilePrivatePart == 4926)
                            {
                                VcBuild = "vc++ 2008 SP1 SU private build";
                                KnownVulnerability = true;
                            }
                            else if (info.FilePrivatePart == 4940)
                            {
                                VcBuild = "vc++ 2008 SP1 SU private build";
                                KnownVulnerability = true;
                            }
                            else if (info.FilePrivatePart == 6161)
                            {
                                VcBuild = "vc++ 2008 SP1 SU for MFC";
                            }
                            else
                            {
                                VcBuild = "vc++ 2008 SP1 unknown build";
                                Notes += "  Security fixes may exist";
                                KnownVulnerability = true;
                            }
                        }
                    }
                    break;
                case 10:
                    // Major 10 is split on the build part only; the minor part is ignored.
                    switch (info.FileBuildPart)
                    {
                        case 30319:
                            // Private parts below 415 get the note and the flag unless the name
                            // contains msdia100.dll. Parts of 415 or above get the MFC update
                            // label and no flag.
                            if (info.FilePrivatePart < 415)
                            {
                                VcBuild = "vc++ 2010 RTM";
                                VcDesignationClass = VcDesignationClasses.c2010;
                                if (!name.ToLower().Contains("msdia100.dll"))
                                {
                                    Notes += "  Security fixes may exist";
                                    this.KnownVulnerability = true;
                                }
                            }
                            else
                            {
                                VcBuild = "vc++ 2010 RTM SU for MFC";
                                VcDesignationClass = VcDesignationClasses.c2010;
                            }
                            break;
                        case 40219:
                            if (info.FilePrivatePart < 325)
                            {
                                VcBuild = "vc++ 2010 SP1";
                                VcDesignationClass = VcDesignationClasses.c2010SP1;
                                if (!name.ToLower().Contains("msdia100.dll"))
                                {
                                    Notes += "  Security fixes may exist";
                                    KnownVulnerability = true;
                                }
                            }
                            else
                            {
                                VcBuild = "vc++ 2010 SP1 SU for MFC";
                                VcDesignationClass = VcDesignationClasses.c2010SP1;
                            }
                            break;
                        // Other builds are split at 40219 to choose the class and are never
                        // flagged.
                        default:
                            if (info.FileBuildPart < 40219)
                            {
                                VcBuild = "vc++ 2010 unknown build";
                                VcDesignationClass = VcDesignationClasses.c2010;
                            }
                            else
                            {
                                VcBuild = "vc++ 2010 SP1 unknown build";
                                VcDesignationClass = VcDesignationClasses.c2010SP1;
                            }
                            break;
                    }
                    break;
                case 11:
                    // Ranges are tested in order: up to 50727, below 51106, exactly 51106, up to
                    // 60610, then anything above. For example, build 51000 falls in Update 1-2 and
                    // is flagged.
                    if (info.FileBuildPart <= 50727)
                    {
                        VcBuild = "vc++ 2012 RTM";
                        VcDesignationClass = VcDesignationClasses.c2012;
                        Notes += "  Security fixes may exist";
                        KnownVulnerability = true;
                    }
                    else if (info.FileBuildPart < 51106)
                    {
                        VcBuild = "vc++ 2012 Update 1-2";
                        VcDesignationClass = VcDesignationClasses.c2012;
                        Notes += "  Security fixes may exist";
                        KnownVulnerability = true;
                    }
                    else if (info.FileBuildPart == 51106)
                    {
                        VcBuild = "vc++ 2012 Update 3";
                        VcDesignationClass = VcDesignationClasses.c2012;
                        // For Update 3, names ending in msvcp110.dll, msvcr110.dll, vcamp110.dll
                        // or vcomp110.dll skip the note and the flag, while every other file gets
                        // both. The name is lower-cased first, so its case does not matter.
                        if (!name.ToLower().EndsWith("msvcp110.dll") && !name.ToLower().EndsWith("msvcr110.dll")
                            && !name.ToLower().EndsWith("vcamp110.dll") && !name.ToLower().EndsWith("vcomp110.dll"))
                        {
                            Notes += "  Security fixes may exist";
                            KnownVulnerability = true;
                        }
                    }
                    else if (info.FileBuildPart <= 60610)
                    {
                        VcBuild = "vc++ 2012 Update 4";
                        VcDesignationClass = VcDesignationClasses.c2012;
                    }
                    else
                    {
                        VcBuild = "vc++ 2012 unknown build";
                        VcDesignationClass = VcDesignationClasses.c2012;
                    }
                    break;
                case 12:
                    // Split at build 40660. Neither 2013 branch adds a note or a flag.
                    if (info.FileBuildPart < 40660)
                    {
                        VcBuild = "vc++ 2013";
                        VcDesignationClass = VcDesignationClasses.c2013;
                    }
                    else
                    {
                        VcBuild = "vc++ 2013 Update";
                        VcDesignationClass = VcDesignationClasses.c2013Update;
                    }
                    break;
                case 14:
                    // Recognises minor 0 and minor 10 only, and minor 10 is always labelled 2017.
                    switch (info.FileMinorPart)
                    {
                        case 0:
                            // Builds below 25017 are labelled by range but leave the class unset.
                            // Builds from 24216 to 25016 match no range and keep "unknown": for
                            // example, 14.0.24215 is Update 3 while 14.0.24500 stays unknown.
                            if (info.FileBuildPart < 25017)
                            {
                                if (info.FileBuildPart <= 23026)
                                    VcBuild = "vc++ 2015 RTM";
                                else if (info.FileBuildPart <= 23506)
                                    VcBuild = "vc++ 2015 Update 1";
                                else if (info.FileBuildPart <= 23918)
                                    VcBuild = "vc++ 2015 Update 2";
                                else if (info.FileBuildPart <= 24215)
                                    VcBuild = "vc++ 2015 Update 3";
                            }
                            else
                            {
                                VcBuild = "vc++ 2017";
                                VcDesignationClass = VcDesignationClasses.c2017;
                            }
                            break;
                        case 10:
                            VcBuild = "vc++ 2017";
                            VcDesignationClass = VcDesignationClasses.c2017;
                            break;
                    }
                    break;
            }
        }
    }
}
