/*
 * Turns parts of a parsed package manifest into analysis records and numbered issues. Two
 * constructors read the manifest extensions of a PkgItem and report to an Analyze_IssueTracking
 * object. AnalyzeActiveXs raises issue 33 when ActiveX entries are present.
 * AnalyzeApplicationCapabilities flattens every file, MIME and URL association into three lists,
 * each entry tagged with a bitness flag, and raises issue 21. The remaining classes hold detection
 * results: BitWin pairs an executable's bit type with its window type, and the analyzed
 * application, non-application and DLL records are created with a parameterless BitWin whose two
 * enum fields keep their default values until later code assigns them.
 */
using System.Collections.Generic;
using AppV_Manage.AppVManifest;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeActiveXs
    {
        /// <summary>
        /// Stores nothing and only reports: issue 33 is added once, however many ActiveX entries
        /// there are. The null test comes before Count, so a null list adds no issue instead of
        /// throwing.
        /// </summary>
        public AnalyzeActiveXs(PkgItem p, Analyze_IssueTracking IssueTrack)
        {
            if ((p.PkgAppxManifest.manifest.extensions.ActiveXs != null) && (p.PkgAppxManifest.manifest.extensions.ActiveXs.Count > 0))
            { IssueTrack.AddIssue(33); }
        }
    }

    /// <summary>
    /// One file association copied out of an application capability, with is64bit recording which
    /// of the capability group's two lists it came from.
    /// </summary>
    public class AnalyzedAC_FileAssociation
    {
        public string extension;
        public bool is64bit;
        /// <summary>
        /// Starts empty, and the constructor overwrites it only with a non-null progid, so a source
        /// without a progid leaves an empty string here rather than null.
        /// </summary>
        public string progid = string.Empty;

        public AnalyzedAC_FileAssociation(ACFileAssociation fta, bool Is64bit)
        {
            extension = fta.extension;
            if (fta.progid != null)
            { progid = fta.progid; }
            is64bit = Is64bit;
        }
    }

    /// <summary>
    /// Same shape as the file association record, keyed by MIME type instead of extension; progid
    /// falls back to an empty string in the same way.
    /// </summary>
    public class AnalyzedAC_MimeAssociation
    {
        public string type;
        public bool is64bit;
        public string progid = string.Empty;

        public AnalyzedAC_MimeAssociation(ACMimeAssociation ma, bool Is64bit)
        {
            type = ma.type;
            if (ma.progid != null)
            { progid = ma.progid; }
            is64bit = Is64bit;
        }
    }

    /// <summary>
    /// Same shape again, keyed by URL scheme; a null progid in the source leaves the empty default.
    /// </summary>
    public class AnalyzedAC_UrlAssociation
    {
        public string scheme;
        public bool is64bit;
        public string progid = string.Empty;
        public AnalyzedAC_UrlAssociation(ACUrlAssociation url, bool Is64bit)
        {
            scheme = url.scheme;
            if (url.progid != null)
            { progid = url.progid; }
            is64bit = Is64bit;
        }
    }

    public class AnalyzeApplicationCapabilities
    {
        public List<AnalyzedAC_FileAssociation> ftas = new List<AnalyzedAC_FileAssociation>();
        public List<AnalyzedAC_MimeAssociation> mimes = new List<AnalyzedAC_MimeAssociation>();
        public List<AnalyzedAC_UrlAssociation> urls = new List<AnalyzedAC_UrlAssociation>();

        /// <summary>
        /// Walks every ApplicationCapabilities entry into its capability group and then both of the
        /// group's lists, skipping any level that is null. Entries from capabilitieslist get
        /// is64bit false and entries from capabilitieslistWow64 get true. Example: one capability
        /// with two file associations in the first list and one in the Wow64 list yields ftas with
        /// three records, flagged false, false, true, in that order. The mimes and urls lists stay
        /// empty.
        /// </summary>
        public AnalyzeApplicationCapabilities(PkgItem p, Analyze_IssueTracking IssueTrack)
        {
            if (p.PkgAppxManifest.manifest.extensions.ApplicationCapabilitiesList != null)
            {
                foreach (ApplicationCapabilities APC in p.PkgAppxManifest.manifest.extensions.ApplicationCapabilitiesList)
                {
                    if(APC.capabilitygroup != null)
                    {
                        if(APC.capabilitygroup.capabilitieslist != null)
                        {
                            foreach (ApplicationCapability AC32 in APC.capabilitygroup.capabilitieslist)
                            {
                                if(AC32.FileAssociationList != null)
                                {
                                    foreach(ACFileAssociation fta in AC32.FileAssociationList)
                                    {
                                        ftas.Add(new AnalyzedAC_FileAssociation(fta, false));
                                    }
                                }

                                if (AC32.MimeAssociationList != null)
                                {
                                    foreach (ACMimeAssociation ma in AC32.MimeAssociationList)
                                    {
                                        mimes.Add(new AnalyzedAC_MimeAssociation(ma, false));
                                    }
                                }

                                if (AC32.UrlAssociationList != null)
                                {
                                    foreach (ACUrlAssociation url in AC32.UrlAssociationList)
                                    {
                                        urls.Add(new AnalyzedAC_UrlAssociation(url, false));
                                    }
                                }
                            }
                        }

                        // Records built from this list are tagged true, which is the only thing
                        // that sets them apart from the first list's records.
                        if (APC.capabilitygroup.capabilitieslistWow64 != null)
                        {
                            foreach (ApplicationCapability AC64 in APC.capabilitygroup.capabilitieslistWow64)
                            {

                                if (AC64.FileAssociationList != null)
                                {
                                    foreach (ACFileAssociation fta in AC64.FileAssociationList)
                                    {
                                        ftas.Add(new AnalyzedAC_FileAssociation(fta, true));
                                    }
                                }

                                if (AC64.MimeAssociationList != null)
                                {
                                    foreach (ACMimeAssociation ma in AC64.MimeAssociationList)
                                    {
                                        mimes.Add(new AnalyzedAC_MimeAssociation(ma, true));
                                    }
                                }

                                if (AC64.UrlAssociationList != null)
                                {
                                    foreach (ACUrlAssociation url in AC64.UrlAssociationList)
                                    {
                                        urls.Add(new AnalyzedAC_UrlAssociation(url, true));
                                    }
                                }
                            }
                        }
                    }
                }


                // Depends on the number of top-level capability entries, not on how many
                // associations were collected, so an entry whose group is null still raises issue
                // 21 while leaving all three lists empty.
                if (p.PkgAppxManifest.manifest.extensions.ApplicationCapabilitiesList.Count > 0)
                { IssueTrack.AddIssue(21); }
            }
        }
    }

    /// <summary>
    /// The parameterless constructor leaves both enums at their default values; the two-argument
    /// form sets both fields at once.
    /// </summary>
    public class BitWin
    {
        public ExeBitType exebittype;
        public ExeWinType exewintype;
        public BitWin()
        { }

        public BitWin(ExeBitType bit, ExeWinType win)
        { exebittype = bit; exewintype = win; }
    }

    /// <summary>
    /// Only ManifestUIAccess is given an explicit start value, NotSpecified. The manifest type and
    /// run level keep their enum defaults until set.
    /// </summary>
    public class AnalyzedExeManifest
    {
        public ManifestTypes ManifestType;
        public ManifestRunLevels ManifestHasElevation;
        public ManifestUIAcccesses ManifestUIAccess = ManifestUIAcccesses.NotSpecified;
    }

    /// <summary>
    /// Wraps a manifest Application with detection results. bitwin and AnalyzedExeManifest are
    /// created up front, so callers can assign their fields without creating the objects first.
    /// </summary>
    public class AnalyzedApplication
    {
        public Application app;
        public BitWin bitwin;
        public AnalyzedExeManifest AnalyzedExeManifest = new AnalyzedExeManifest();

        public AnalyzedApplication(Application theApp)
        {
            app = theApp;
            bitwin = new BitWin();
        }
    }

    /// <summary>
    /// Same detection results as an application record, but for an executable found by path rather
    /// than listed as an application.
    /// </summary>
    public class AnalyzedNonApplication
    {
        public string pathname;
        public BitWin bitwin;
        public AnalyzedExeManifest AnalyzedExeManifest = new AnalyzedExeManifest();
        public AnalyzedNonApplication(string PathName)
        {
            pathname = PathName;
            bitwin = new BitWin();
        }
    }

    /// <summary>
    /// Holds only a path and bitness; unlike the executable records, it has no exe-manifest result.
    /// </summary>
    public class AnalyzedDll
    {
        public string pathname;
        public BitWin bitwin;
        public AnalyzedDll(string PathName)
        {
            pathname = PathName;
            bitwin = new BitWin();
        }
    }
}
