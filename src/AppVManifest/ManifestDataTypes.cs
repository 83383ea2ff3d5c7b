/*
 * Declares field-only containers for App-V manifest data: identity and display properties,
 * prerequisites with per-architecture target OS flags, applications, file type associations, URL
 * protocols, COM registrations, application capabilities, software clients, shortcuts and fonts.
 * Only TargetOsList has logic: it sets all its flags at once and renders the set ones as text. The
 * other types carry no behaviour and are filled and read by code outside them. Several nested
 * groupings are structs, so they are copied on assignment. Only some classes create their child
 * objects and lists up front; the rest leave them null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Xml.Linq;

namespace AppV_Manage.AppVManifest
{
    /// <summary>
    /// Two groups of independent yes/no flags, one group per architecture. The groups are not
    /// symmetric: x86 has a Windows10 flag, while x64 has a combined Windows10Server2016 flag plus
    /// Server2008R2, Server2012 and Server2012R2, which have no x86 counterpart.
    /// </summary>
    public class TargetOsList
    {
        public struct Targetsx86
        {
            public bool Vista;
            public bool Windows7;
            public bool Windows8;
            public bool Windows81;
            public bool Windows10;
            public bool Server2003;
            public bool Server2008;
        }
        public struct Targetsx64
        {
            public bool Vista;
            public bool Windows7;
            public bool Windows8;
            public bool Windows81;
            public bool Server2003;
            public bool Server2008;
            public bool Server2008R2;
            public bool Server2012;
            public bool Server2012R2;
            public bool Windows10Server2016;
        }
        /// <summary>
        /// Both groups are structs held by value. Reading targetsX86 or targetsX64 into a local
        /// gives a copy, and setting a flag on that copy leaves this list unchanged. Flags must be
        /// set through the field itself, as SetAllToValue does.
        /// </summary>
        public Targetsx86 targetsX86;
        public Targetsx64 targetsX64;
        /// <summary>
        /// ClearAll leaves a new list with every flag false, so no target is selected until a
        /// caller sets one or calls SetAll.
        /// </summary>
        public TargetOsList()
        {
            ClearAll();
        }
        /// <summary>
        /// Writes the same value into all seven x86 flags and all ten x64 flags. A flag added to
        /// either struct must also be added here, or SetAll and ClearAll will not touch it.
        /// </summary>
        public void SetAllToValue(bool value)
        {
            targetsX86.Vista = value;
            targetsX86.Windows7 = value;
            targetsX86.Windows8 = value;
            targetsX86.Windows81 = value;
            targetsX86.Server2003 = value;
            targetsX86.Server2008 = value;
            targetsX86.Windows10 = value;

            targetsX64.Vista = value;
            targetsX64.Windows7 = value;
            targetsX64.Windows8 = value;
            targetsX64.Windows81 = value;
            targetsX64.Server2003 = value;
            targetsX64.Server2008 = value;
            targetsX64.Server2008R2 = value;
            targetsX64.Server2012 = value;
            targetsX64.Server2012R2 = value;
            targetsX64.Windows10Server2016 = value;
        }
        public void SetAll()
        {
            SetAllToValue(true);
        }
        public void ClearAll()
        {
            SetAllToValue(false);
        }
        /// <summary>
        /// Builds a list of the set flags, x86 first and then x64, appending each label followed by
        /// ", ". For example, Vista x86 plus Server2012 x64 first gives "Vistax86, Server2012, ",
        /// which is trimmed to "Vistax86, Server2012". With no flag set, the result is an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            string returnResultString = "";
            if (targetsX86.Vista)
            {
                returnResultString += "Vistax86, ";
            }
            if (targetsX86.Windows7)
            {
                returnResultString += "Windows7x86, ";
            }
            if (targetsX86.Windows8)
            {
                returnResultString += "Windows8x86, ";
            }
            if (targetsX86.Windows81)
            {
                returnResultString += "Windows81x86, ";
            }
            if (targetsX86.Server2003)
            {
                returnResultString += "Server2003x86, ";
            }
            if (targetsX86.Server2008)
            {
                returnResultString += "Server2008x86, ";
            }
            if (targetsX86.Windows10)
            {
                returnResultString += "Windows10x86, ";
            }
            if (targetsX64.Vista)
            {
                returnResultString += "Vistax64, ";
            }
            if (targetsX64.Windows7)
            {
                returnResultString += "Windows7x64, ";
            }
            if (targetsX64.Windows8)
            {
                returnResultString += "Windows8x64, ";
            }
            if (targetsX64.Windows81)
            {
                returnResultString += "Windows81x64, ";
            }
            if (targetsX64.Server2003)
            {
                returnResultString += "Server2003x64, ";
            }
            if (targetsX64.Server2008)
            {
                returnResultString += "Server2008x64, ";
            }
            // The three x64-only server labels carry no architecture suffix, so text consumers see
            // "Server2008R2" and not a name ending in x64.
            if (targetsX64.Server2008R2)
            {
                returnResultString += "Server2008R2, ";
            }
            if (targetsX64.Server2012)
            {
                returnResultString += "Server2012, ";
            }
            if (targetsX64.Server2012R2)
            {
                returnResultString += "Server2012R2, ";
            }
            // This last label is appended without a trailing separator, so when this flag is set
            // the trimming step below finds nothing to remove.
            if (targetsX64.Windows10Server2016)
            {
                returnResultString += "Windows10Server2016x64";
            }
            // if string ends with ", " remove ending ", "
            if (returnResultString.EndsWith(", "))
            {
                // Only reached when the x64 Windows10Server2016 flag is false and at least one
                // other flag is set.
                returnResultString = returnResultString.Remove(returnResultString.Length - 2);
                return returnResultString;
            }
            return returnResultString;
        }
    }
    /// <summary>
    /// Identity values are kept as raw strings; Version, PackageId and VersionId are neither parsed
    /// nor checked here.
    /// </summary>
    public class Identity
    {
        public string Name;
        public string Publisher;
        public string Version;
        public string PackageId;
        public string VersionId;
    }
    public class Properties
    {
        public string DisplayName;
        public string PublisherDisplayName;
        public string Description;
        public string Logo;
        public string AppVPackageDescription;
        public string AppVInProcExt;
        /// <summary>
        /// Starts as the text "Default" rather than null, so a Properties object that never had
        /// this value assigned still carries that text.
        /// </summary>
        public string FullVFSWriteMode = "Default";
        public Properties()
        {
        }
    }
    public class Resources
    {
        public string Language;
    }
    /// <summary>
    /// targetOsList starts null and must be assigned before its flags are read. AllOsAreOK starts
    /// true and stays so until a caller changes it.
    /// </summary>
    public class Prerequisites
    {
        public string OsMinVersion;
        public string OsMaxVersionTested;
        public bool SequencedOnX64;
        public TargetOsList targetOsList;
        public bool AllOsAreOK = true;
    }
    public class Application
    {
        /// <summary>
        /// Name, version, icon and description grouped as a value type. Reading visualelements into
        /// a local and editing it does not change the Application until the copy is written back.
        /// </summary>
        public struct VisualElements
        {
            public string name;
            public string version;
            public string icon;
            public string description;
        }
        public string target;               // just the short filename - without path
        public VisualElements visualelements;
        public string id;                   // No apparent use for this, but present
        public string origin;
        public bool targetinpackage;
    }
    public class DdeExec
    {
        public string application;
        public string topic;
        public string ddecommand;
        public string ifexec;
        public string noactivatehandler;
    }
    /// <summary>
    /// One shell verb. DdeExec starts null and is not created here, so readers must check it before
    /// use.
    /// </summary>
    public class ShellCommandFtaStyle
    {
        public string applicationid;
        public string name;
        public string friendlyname;
        public string commandline;
        public DdeExec DdeExec;
        public string extended;

    }
    /// <summary>
    /// shellcommands is not initialized, so the list is null until a caller assigns one.
    /// DefaultCommand is stored as a separate string beside the list.
    /// </summary>
    public class ShellCommandsFtaStyle
    {
        public List<ShellCommandFtaStyle> shellcommands;
        public string DefaultCommand;
    }
    public class ShellNewFtaStyle
    {
        public string NullFile;
    }
    public class ProgIdShellNewFtaStyle
    {
        public string NullFile;
    }
    /// <summary>
    /// Combines a file extension entry and its ProgId entry, both embedded by value as structs,
    /// with the ShellNew holders, which are classes and start null.
    /// </summary>
    public class FileTypeAssociation
    {
        public struct PreviewHandler
        {
            public string classid;
        }
        public struct OpenWithProgId
        {
            public string progid;
        }
        public struct FileExtension
        {
            public string name;
            public string progrid;
            public string mimeassociation;
            public string contenttype;
            public string perceivedtype;
            public PreviewHandler previewHandler;
            public OpenWithProgId openwithProgId;
        }
        public FileExtension fileextension;
        
        public struct ProgIdFtaStyle
        {
            public string name;
            public string description;
            public string friendlytypename;
            public string editflags;
            public string defaulticon;
            public string currentversionprogid;
            public string appusermodelid;
            /// <summary>
            /// A class reference inside a struct: copying progid copies only the reference, so both
            /// copies share one ShellCommandsFtaStyle.
            /// </summary>
            public ShellCommandsFtaStyle shellcommandsHolder;
            public string infotip;
            public string browserflags;
        }
        public ProgIdFtaStyle progid;
        public ShellNewFtaStyle shellnew;
        public ProgIdShellNewFtaStyle progidshellnew;
        /// <summary>
        /// Explicitly nulls the extension and ProgId fields, including the nested preview handler
        /// and open-with entries. infotip, browserflags, appusermodelid, shellnew and
        /// progidshellnew are not assigned here but start null as reference-type defaults.
        /// </summary>
        public FileTypeAssociation()
        {
            fileextension.name = null;
            fileextension.progrid = null;
            fileextension.mimeassociation = null;
            fileextension.contenttype = null;
            fileextension.perceivedtype = null;
            fileextension.previewHandler.classid = null;
            fileextension.openwithProgId.progid = null;
            progid.name = null;
            progid.description = null;
            progid.friendlytypename = null;
            progid.editflags = null;
            progid.defaulticon = null;
            progid.currentversionprogid = null;
            progid.shellcommandsHolder = null;
        }
    }
    public class UrlProtocol
    {
        public string name;
        public struct ApplicationUrlProtocol
        {
            public string description;
            public string defaulticon;
            public string friendlytypename;
            public string editflags;
            public ShellCommandsFtaStyle shellcommandsHolder;
            public string shellfolder;
            public string sourcefilter;
            public string appusermodelid;
            public string useoriginalurlencoding;
        }
        public ApplicationUrlProtocol applicationurlprotocol;

        /// <summary>
        /// Nulls the name and most protocol fields. shellfolder, sourcefilter and appusermodelid
        /// are not listed but are also null by default, and shellcommandsHolder must be assigned
        /// before its list can be used.
        /// </summary>
        public UrlProtocol()
        {
            name = null;
            applicationurlprotocol.description = null;
            applicationurlprotocol.defaulticon = null;
            applicationurlprotocol.friendlytypename = null;
            applicationurlprotocol.editflags = null;
            applicationurlprotocol.shellcommandsHolder = null;
            applicationurlprotocol.useoriginalurlencoding = null;
        }
    }
    public class ComInprocServer
    {
        public string library;
        public string threadingmodel;
        public string class_string;
        public string assembly;
        public string runtimeversion;
    }
    public class ComLocalServer
    {
        public string commandline;
        public string serverexecutable;
    }
    public class ComFormat
    {
        public string index;
        public string value;
    }
    public class ComDataFormat
    {
        public string Default;
        /// <summary>
        /// Created up front so formats can be added without a null check, unlike AspectList in
        /// ComMiscStatus, which starts null.
        /// </summary>
        public List<ComFormat> FormatsList = new List<ComFormat>();
    }
    public class ComAspect
    {
        public string aspectvalue;
        public string olemisc;
    }
    public class ComMiscStatus
    {
        public string Default;
        public List<ComAspect> AspectList;
    }
    public class ComVerb
    {
        public string Index;
        public string Value;
    }
    public class ComConversion
    {
        public string Readable;
        public string ReadWritable;
    }
    public class ComImplementedCategory
    {
        public string id;
        public string name;
    }
    public class CommFullPageExtension
    {
        public string Name;
        public string Desc;
    }
    public class ComEnableFullPage
    {
        public List<CommFullPageExtension> extensions = new List<CommFullPageExtension>();
    }
    /// <summary>
    /// Registration data for one COM class. inprocserver, localserver, DataFormat, MiscStatus,
    /// VerbList and conversion start null, while implementedcategories and enablefullpages start as
    /// empty lists. Code reading a ComClass must null-check the former group only.
    /// </summary>
    public class ComClass
    {
        public string classid;
        public string name;
        public string progid;
        public string versionindependentprogid;
        public string typelibraryid;
        public ComInprocServer inprocserver;
        public string inprochandler;
        public ComLocalServer localserver;
        public string shortdisplayname;
        public string applicationname;
        public ComDataFormat DataFormat;
        public string defaulticon;
        public string insertableobject;
        public ComMiscStatus MiscStatus;
        public List<ComVerb> VerbList;
        public string defaultextension;
        public string activexcontrol;
        public string toolboxbitmap32;
        public string version;
        public string displayname;
        public string disablelowilprocessisolation;
        public string autotreatas;
        public string treatas;
        public string appid;
        public string autoconvertto;
        public ComConversion conversion;
        public List<ComImplementedCategory> implementedcategies = new List<ComImplementedCategory>();
        public List<ComEnableFullPage> enablefullpages = new List<ComEnableFullPage>();
    }
    /// <summary>
    /// nummethods defaults to 0 and TypeLibraryList starts null; each interface can point at its
    /// own type library entries.
    /// </summary>
    public class ComInterface
    {
        public string interfaceid;
        public string description;
        public int nummethods;
        public string proxystubclassid;
        public List<ComTypeLibrary> TypeLibraryList;
        public string baseinterface;
    }
    public class ComStdFileEditingProtocol
    {
        public string server;
        public List<ComVerb> verblist;
    }
    /// <summary>
    /// Comx86 and Comx64 have identical shapes but are distinct types, so neither can be assigned
    /// to a field of the other. Both lists start null.
    /// </summary>
    public class Comx86
    {
        public List<ComClass> comclasslist;
        public List<ComInterface> cominterfacelist;
    }
    public class Comx64
    {
        public List<ComClass> comclasslist;
        public List<ComInterface> cominterfacelist;
    }
    public class ComProgId
    {
        public string name;
        public string description;
        public string classid;
        public string currentversionprogid;
        public string insertableobject;
        public ComStdFileEditingProtocol StdFileEditingProtocol;
    }
    public class ComAppId
    {
        public string name;
        public string runas;
        public string appid;
    }
    public class ComTypeLibraryVersionLibrary
    {
        public string index;
        public string win32;
        public string win64;
    }
    public class ComTypeLibraryVersion
    {
        public string versionnumber;
        public string name;
        public string flags;
        public string helpdirectory;
        public List<ComTypeLibraryVersionLibrary> libraries = new List<ComTypeLibraryVersionLibrary>();
    }
    /// <summary>
    /// Nests versions, and each version has its own library list with per-architecture entries.
    /// Both list levels start empty.
    /// </summary>
    public class ComTypeLibrary
    {
        public string TypeLibraryId;
        public string versionnumber;
        public List<ComTypeLibraryVersion> versions = new List<ComTypeLibraryVersion>();
    }
    /// <summary>
    /// ProgIds, AppIds and type libraries are held once here, not per architecture, and start as
    /// empty lists. The per-architecture typex86 and typex64 holders start null.
    /// </summary>
    public class ComObject
    {
        public Comx86 typex86;
        public Comx64 typex64;
        public List<ComProgId> ProgIdList = new List<ComProgId>();
        public List<ComAppId> AppIdList = new List<ComAppId>();
        public List<ComTypeLibrary> TypeLibraries = new List<ComTypeLibrary>();
    }
    public class ApplicationCabilitiesReference
    {
        public string name;
        public string path;
    }
    public class ACFileAssociation
    {
        public string extension;
        public string progid;
    }
    public class ACMimeAssociation
    {
        public string type;
        public string progid;
    }
    public class ACUrlAssociation
    {
        public string scheme;
        public string progid;
    }
    /// <summary>
    /// Each association list pairs a key (extension, MIME type or URL scheme) with a ProgId and
    /// starts empty. hidden is kept as a string, not a bool.
    /// </summary>
    public class ApplicationCapability
    {
        public string name;
        public string description;
        public string emailsoftwareclient;
        public string hidden;
        public List<ACFileAssociation> FileAssociationList = new List<ACFileAssociation>();
        public List<ACMimeAssociation> MimeAssociationList = new List<ACMimeAssociation>();
        public List<ACUrlAssociation> UrlAssociationList = new List<ACUrlAssociation>();
    }
    public class ApplicationCapabilitiesGroup
    {
        public List<ApplicationCapability> capabilitieslist = new List<ApplicationCapability>();
        public List<ApplicationCapability> capabilitieslistWow64 = new List<ApplicationCapability>();
    }
    /// <summary>
    /// Both members are created on construction, so a new object has a reference and a capability
    /// group ready to fill.
    /// </summary>
    public class ApplicationCapabilities
    {
        public ApplicationCabilitiesReference reference = new ApplicationCabilitiesReference();
        public ApplicationCapabilitiesGroup capabilitygroup = new ApplicationCapabilitiesGroup(); 
    }
    public class ScRegistrationCommands
    {
        public string reinstall;
        public string hideicons;
        public string showicons;
    }
    /// <summary>
    /// RegistrationCommands is created up front, so a new object always has one whose three command
    /// strings start null.
    /// </summary>
    public class ScInstallationInformation
    {
        public string iconvisible;
        public string oemsettings;
        public ScRegistrationCommands RegistrationCommands = new ScRegistrationCommands();
    }
    public class ScShellCommands
    {
        public string ApplicationId;
        public string Open;
    }
    public class ScMailToProtocol
    {
        public string description;
        public string editflags;
        public string defaulticon;
        public ScShellCommands shellcommands = new ScShellCommands();
    }
    /// <summary>
    /// All three sub-objects are created up front, and MakeDefault starts false. The
    /// ScShellCommands here and the one inside MailToProtocol are separate instances, so setting
    /// one does not change the other.
    /// </summary>
    public class ScEmail
    {
        public string name;
        public string description;
        public string localizeddescription;
        public string defaulticon;
        public string mapilibrary;
        public string extendedmapilibrary;
        public bool MakeDefault = false;
        public ScInstallationInformation InstallationInformation = new ScInstallationInformation();
        public ScShellCommands ShellCommands = new ScShellCommands();
        public ScMailToProtocol MailToProtocol = new ScMailToProtocol();
    }
    /// <summary>
    /// Same layout as ScEmail without the mail-specific fields; each sub-object is again its own
    /// instance.
    /// </summary>
    public class ScBrowser
    {
        public string name;
        public string description;
        public string defaulticon;
        public bool MakeDefault = false;
        public ScInstallationInformation InstallationInformation = new ScInstallationInformation();
        public ScShellCommands ShellCommands = new ScShellCommands();
    }
    /// <summary>
    /// Keeps its data as one unparsed string rather than as separate fields, as do the
    /// instant-messaging and Java virtual machine entries below.
    /// </summary>
    public class ScMediaPlayer
    {
        public string innerxml;
    }
    public class ScInstantMessaging
    {
        public string innerxml;
    }
    public class ScJavaVirtualMachine
    {
        public string innerxml;
    }
    /// <summary>
    /// Every client entry is created on construction, so a new SoftwareClient can be filled at
    /// either level without null checks.
    /// </summary>
    public class SoftwareClient
    {
        public ScEmail Email = new ScEmail();
        public ScBrowser Browser = new ScBrowser();
        public ScMediaPlayer MediaPlayer = new ScMediaPlayer();
        public ScInstantMessaging InstantMessaging = new ScInstantMessaging();
        public ScJavaVirtualMachine JavaVirtualMachine = new ScJavaVirtualMachine();
    }
    /// <summary>
    /// Every value, including hotkey and showcommand, is kept as a string and not converted here.
    /// </summary>
    public class Shortcut
    {
        public string file;
        public string target;
        public string icon;
        public string arguments;
        public string workingdirectory;
        public string description;
        public string appusermodelid;
        public string showcommand;
        public string applicationid;
        public string hotkey;
        public string aumefsini;
        public string aumspo;
    }
    /// <summary>
    /// delayload defaults to false when not set.
    /// </summary>
    public class Font
    {
        public string path;
        public bool delayload;
    }
}
