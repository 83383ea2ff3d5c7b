/*
 * Plain data model for a parsed package manifest, rooted at Manifest. Manifest creates its
 * identity, properties, resources, prerequisites, extensions, extension configuration and
 * application list empty, while asset intelligence and both script elements stay null until set.
 * Extensions pairs a boolean flag with a list for each extension kind; nested types such as shell
 * extensions, browser plugins and ActiveX registrations are field bags, with separate x86 and x64
 * halves where the registration differs by architecture. Analysis code reads these objects; for
 * example, the capability walk reads ApplicationCapabilitiesList, and the ActiveX check reads
 * ActiveXs. BPL_CATEGORY is the one type with behaviour: it upper-cases its category once and
 * answers which of five browser plugin categories it names.
 */
using System;
using System.Collections.Generic;

namespace AppV_Manage.AppVManifest
{
    /// <summary>
    /// Holds just the name of a service this service depends on; the parameterless constructor
    /// allows the name to be assigned afterwards.
    /// </summary>
    public class DependentService
    {
        public string name;

        public DependentService()
        {
        }
        public DependentService(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// All service settings, including start type and service type, are kept as raw strings with no
    /// parsing or checking. dependentServiceList starts empty rather than null.
    /// </summary>
    public class Service
    {
        public string name;
        public string displayname;
        public string description;
        public string imagepath;
        public string starttype;
        public string servicetype;
        public string objectname;

        public List<DependentService> dependentServiceList = new List<DependentService>();

        public Service()
        { }
    }


    /// <summary>
    /// IsolateLegacyListOfObjects starts as an empty string; NoIsolate stays null until an entry is
    /// assigned.
    /// </summary>
    public class ObjectsExtension
    {
        public string IsolateLegacyListOfObjects = string.Empty;
        public NotIsolateObject NoIsolate;

        public ObjectsExtension()
        { }
    }


    /// <summary>
    /// names starts as an empty list, so callers can add or enumerate without a null check.
    /// </summary>
    public class NotIsolateObject
    {
        public string IsolateLegacyListOfObjects = string.Empty;
        public List<string> names = new List<string>();

        public NotIsolateObject()
        {         }
    }


    /// <summary>
    /// isInclude is set to false explicitly, which matches the bool default; name and value stay
    /// null until assigned.
    /// </summary>
    public class EnvironmentVariableChange
    {
        public bool isInclude;
        public string name;
        public string value;

        public EnvironmentVariableChange()
        { isInclude = false; }
    }

    /// <summary>
    /// bitness starts at 32, so a class counts as 32-bit unless it is set otherwise; it is a plain
    /// int with no range check.
    /// </summary>
    public class ShellExtension_Class
    {
        public int bitness;
        public string name;
        public string value;

        public ShellExtension_Class()
        { bitness = 32; }
    }

    /// <summary>
    /// A class id plus the classes registered under it; the list starts empty.
    /// </summary>
    public class ShellExtension_Handler
    {
        public string classid;

        public List<ShellExtension_Class> classes = new List<ShellExtension_Class>();

        public ShellExtension_Handler()
        { }
    }

    public class ShellExtension_Registration
    {
        public ShellExtension_Handler handler;
        public ShellExtension_Registration() { }
    }

    /// <summary>
    /// This and each handler type after it share one shape: a registration and a COM object, both
    /// null until assigned. They differ only in type, which lets ShellExtension keep each kind in
    /// its own list.
    /// </summary>
    public class ShellExtension_ColumnHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_ColumnHandler() { }
    }

    public class ShellExtension_ContextMenuHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_ContextMenuHandler() { }
    }

    public class ShellExtension_CopyHookHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_CopyHookHandler() {  }
    }

    public class ShellExtension_DataObjectHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_DataObjectHandler() { }
    }

    public class ShellExtension_DragAndDropHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_DragAndDropHandler() { }
    }

    public class ShellExtension_DropTargetHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_DropTargetHandler() { }
    }

    public class ShellExtension_IconHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_IconHandler() {  }
    }

    public class ShellExtension_IconOverlayHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_IconOverlayHandler() {  }
    }

    public class ShellExtension_ImageHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_ImageHandler() { }
    }

    public class ShellExtension_InfoTipHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_InfoTipHandler() { }
    }

    public class ShellExtension_PropertySheetHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_PropertySheetHandler() { }
    }

    public class ShellExtension_ThumbNailImageHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_ThumbNailImageHandler() {  }
    }

    public class ShellExtension_ShellLinkAnsiHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_ShellLinkAnsiHandler() { }
    }

    public class ShellExtension_ShellLinkHandler
    {
        public ShellExtension_Registration registration;
        public ComObject com;
        public ShellExtension_ShellLinkHandler(){  }
    }

    /// <summary>
    /// innerxml keeps the raw element text beside the parsed handler lists. Each handler list
    /// starts empty, and unknowntypehandlers holds only strings for handler kinds that have no
    /// typed list.
    /// </summary>
    public class ShellExtension
    {
        public string innerxml;
        public string subcategory;

        public List<ShellExtension_ColumnHandler> columnhandlers = new List<ShellExtension_ColumnHandler>();
        public List<ShellExtension_ContextMenuHandler> contextmenuhandlers = new List<ShellExtension_ContextMenuHandler>();
        public List<ShellExtension_CopyHookHandler> copyhookhandlers = new List<ShellExtension_CopyHookHandler>();
        public List<ShellExtension_DataObjectHandler> dataobjecthandlers = new List<ShellExtension_DataObjectHandler>();
        public List<ShellExtension_DragAndDropHandler> draganddrophandlers = new List<ShellExtension_DragAndDropHandler>();
        public List<ShellExtension_DropTargetHandler> droptargethandlers = new List<ShellExtension_DropTargetHandler>();
        public List<ShellExtension_IconHandler> iconhandlers = new List<ShellExtension_IconHandler>();
        public List<ShellExtension_IconOverlayHandler> iconoverlayhandlers = new List<ShellExtension_IconOverlayHandler>();
        public List<ShellExtension_ImageHandler> imagehandlers = new List<ShellExtension_ImageHandler>();
        public List<ShellExtension_InfoTipHandler> infotiphandlers = new List<ShellExtension_InfoTipHandler>();
        public List<ShellExtension_PropertySheetHandler> propertysheethandlers = new List<ShellExtension_PropertySheetHandler>();
        public List<ShellExtension_ThumbNailImageHandler> thumbnailimagehandlers = new List<ShellExtension_ThumbNailImageHandler>();
        public List<ShellExtension_ShellLinkAnsiHandler> shelllinkansihandlers = new List<ShellExtension_ShellLinkAnsiHandler>();
        public List<ShellExtension_ShellLinkHandler> shelllinkhandlers = new List<ShellExtension_ShellLinkHandler>();

        public List<string> unknowntypehandlers = new List<string>();
        public ShellExtension()
        { }

    }

    /// <summary>
    /// The constructor calls ToUpper, so a null argument throws there. Every Is method compares
    /// against upper-case text, so "ExplorerBar" and "explorerbar" both match.
    /// </summary>
    public class BPL_CATEGORY
    {
        private string category;

        public BPL_CATEGORY(string s)
        { category = s.ToUpper(); }

        /// <summary>
        /// Returns the upper-cased form, not the text originally passed in.
        /// </summary>
        public string Category()
        { return category; }

        /// <summary>
        /// Exact whole-string match. new BPL_CATEGORY("ExplorerBar") gives true here and false from
        /// the other four Is methods, while "Explorer Bar" with a space matches none of them.
        /// </summary>
        public bool IsExplorerBar()
        {
            if ((category != null) && (category.Equals("EXPLORERBAR")))
            { return true; }
            return false;
        }

        public bool IsToolBand()
        {
            if ((category != null) && (category.Equals("TOOLBAND")))
            { return true; }
            return false;
        }

        /// <summary>
        /// Matches only the upper-cased word BROWSERHELPEROBJECT, with no spaces.
        /// </summary>
        public bool IsBrowserHelperObject()
        {
            if ((category != null) && (category.Equals("BROWSERHELPEROBJECT")))
            { return true; }
            return false;
        }

        /// <summary>
        /// Matches only BROWSEREXTENSION, so a category that merely starts with it, such as a
        /// longer name, is not accepted.
        /// </summary>
        public bool IsBrowserExtension()
        {
            if ((category != null) && (category.Equals("BROWSEREXTENSION")))
            { return true; }
            return false;
        }

        /// <summary>
        /// Matches only BROWSERCONTEXTMENU; any other text makes all five Is methods return false.
        /// </summary>
        public bool IsBrowserContextMenu()
        {
            if ((category != null) && (category.Equals("BROWSERCONTEXTMENU")))
            { return true; }
            return false;
        }
    }

    /// <summary>
    /// The x86 and x64 classes of each plugin kind repeat the same string fields, so values for the
    /// two architectures are held side by side without being merged.
    /// </summary>
    public class BPL_EB_X86
    {
        public string barsize;
        public string register;

        public BPL_EB_X86()
        {
        }
    }

    public class BPL_EB_X64
    {
        public string barsize;
        public string register;

        public BPL_EB_X64()
        {
        }
    }

    /// <summary>
    /// Either architecture half can be null when the registration covers only one of them.
    /// </summary>
    public class BPL_EB_Location
    {
        public BPL_EB_X86 x86;
        public BPL_EB_X64 x64;
    }

    /// <summary>
    /// Ties an id to its per-architecture explorer bar values; location stays null until assigned.
    /// </summary>
    public class BPL_Reg_ExplorerBar
    {
        public string id;
        public BPL_EB_Location location;

        public BPL_Reg_ExplorerBar()
        {
        }
    }

    public class BPL_TB_X86
    {
        public string name;
        public string register;

        public BPL_TB_X86()
        {
        }
    }

    public class BPL_TB_X64
    {
        public string name;
        public string register;

        public BPL_TB_X64()
        {
        }
    }

    public class BPL_TB_Location
    {
        public BPL_TB_X86 x86;
        public BPL_TB_X64 x64;

        public BPL_TB_Location()
        {

        }
    }

    /// <summary>
    /// Same pattern for tool bands: an id with an optional location that holds x86 and x64 halves.
    /// </summary>
    public class BPL_Reg_ToolBand
    {
        public string id;
        public BPL_TB_Location location;

        public BPL_Reg_ToolBand()
        {
        }
    }

    /// <summary>
    /// The no-explorer values are kept as two separate strings, one for each form, and neither is
    /// converted.
    /// </summary>
    public class BPL_BHO_X86
    {
        public string register;
        public string name;
        public string noexplorerstring;
        public string noexplorerdword;

        public BPL_BHO_X86()
        {
        }
    }

    public class BPL_BHO_X64
    {
        public string register;
        public string name;
        public string noexplorerstring;
        public string noexplorerdword;
        public BPL_BHO_X64()
        {
        }
    }

    public class BPL_BHO_Location
    {
        public BPL_BHO_X86 x86;
        public BPL_BHO_X64 x64;
    }

    public class BPL_Reg_BHO
    {
        public string id;
        public BPL_BHO_Location location;

        public BPL_Reg_BHO()
        {
        }
    }

    public class BPL_BE_X86
    {
        public string register;
        public string name;
        public string classid;
        public string classidextension;
        public string bandclassid;
        public string exec;
        public string script;
        public string buttontext;
        public string defaultvisible;
        public string icon;
        public string hoticon;
        public string tooltip;
        public string menutext;
        public string menustatusbar;
        public string menucustomize;

        public BPL_BE_X86()
        {
        }
    }

    public class BPL_BE_X64
    {
        public string register;
        public string name;
        public string classid;
        public string classidextension;
        public string bandclassid;
        public string exec;
        public string script;
        public string buttontext;
        public string defaultvisible;
        public string icon;
        public string hoticon;
        public string tooltip;
        public string menutext;
        public string menustatusbar;
        public string menucustomize;

        public BPL_BE_X64()
        {
        }
    }

    public class BPL_BE_Location
    {
        public BPL_BE_X86 x86;
        public BPL_BE_X64 x64;
    }

    /// <summary>
    /// The two boolean flags start false, and nothing in this class sets them.
    /// </summary>
    public class BPL_Reg_BExtension
    {
        public string id;
        public BPL_BE_Location location;
        public bool be_internalonly;
        public bool be_comincluded;

        public BPL_Reg_BExtension()
        {
        }
    }

    /// <summary>
    /// target, contexts and flags are raw strings, so any numeric flag values are left unparsed.
    /// </summary>
    public class BPL_BCM_X86
    {
        public string register;
        public string target;
        public string contexts;
        public string flags;

        public BPL_BCM_X86()
        {
        }
    }

    public class BPL_BCM_X64
    {
        public string register;
        public string target;
        public string contexts;
        public string flags;

        public BPL_BCM_X64()
        {
        }
    }

    public class BPL_BCM_Location
    {

        public BPL_BCM_X86 x86;
        public BPL_BCM_X64 x64;
    }

    public class BPL_Reg_BContextMenu
    {

        public string id;
        public BPL_BCM_Location location;
        public BPL_Reg_BContextMenu()
        {
        }
    }

    /// <summary>
    /// Holds one slot for each of the five plugin kinds, all null at first. category can be tested
    /// with its Is methods to choose which slot to read.
    /// </summary>
    public class BPL_Registration
    {
        public BPL_CATEGORY category;
        public BPL_Reg_ExplorerBar ExplorerBar;
        public BPL_Reg_ToolBand ToolBand;
        public BPL_Reg_BHO BrowserHelperObject;
        public BPL_Reg_BExtension BrowserExtension;
        public BPL_Reg_BContextMenu BrowserContextMenu;

        public BPL_Registration()
        {

        }
    }

    /// <summary>
    /// unknownsubcaretories starts empty and holds only names of subcategories that have no typed
    /// field; registration and com stay null until assigned.
    /// </summary>
    public class Extension_BrowserPlugin
    {
        public string subcategory;
        public string applicationid;

        public BPL_Registration registration;
        public ComObject com;

        public List<String> unknownsubcaretories = new List<string>();

        public Extension_BrowserPlugin()
        {
        }
    }

    /// <summary>
    /// The field initializer is overwritten at once by the constructor, so a null argument leaves
    /// File null.
    /// </summary>
    public class SxS_PayloadFile
    {
        public string File = string.Empty;

        public SxS_PayloadFile(string value)
        {
            File = value;
        }

    }
    /// <summary>
    /// Every string starts empty rather than null, and payloadfiles starts as an empty list.
    /// </summary>
    public class Extension_SxSAssembly
    {
        public List<SxS_PayloadFile> payloadfiles = new List<SxS_PayloadFile>();

        public string Name = string.Empty;
        public string Type = string.Empty;
        public string Language = string.Empty;
        public string ProcessorArchitecture = string.Empty;
        public string Version = string.Empty;
        public string PublicKeyToken = string.Empty;
        public string ManifestFile = string.Empty;
    }

    public class AX_CompatibilityClass
    {
        public string classid;
        public string alternateclassid;
        public string compatibilityflags;

        public AX_CompatibilityClass()
        {
        }
    }

    public class AX_Compatibility
    {
        public AX_CompatibilityClass cclass;
        public AX_Compatibility()
        {
        }
    }

    public class AX_LowRightsElevationPolicy
    {
        public string policy;
        public string appname;
        public string apppath;
        public string comclsid;
        public AX_LowRightsElevationPolicy()
        {
        }
    }

    public class AX_InternetExplorer
    {
        public AX_Compatibility activexcompatibility;
        public AX_LowRightsElevationPolicy lowrightselevatinpolicy;

        public AX_InternetExplorer()
        {
        }
    }

    /// <summary>
    /// Unlike the lists in Extensions, progids is not created here and stays null until assigned.
    /// </summary>
    public class AX_FE_OPENWITHPROGID
    {
        public List<String> progids;

        public AX_FE_OPENWITHPROGID()
        {
        }
    }

    /// <summary>
    /// applicationnames is also left null until assigned, so reading it needs a null check.
    /// </summary>
    public class AX_FE_OPENWITHLIST
    {
        public List<string> applicationnames;

        public AX_FE_OPENWITHLIST()
        {
        }
    }

    public class AX_FE_SHELLNEW
    {
        public string command;
        public string databinary;
        public string datatext;
        public string filename;
        public string nullfile;

        public string itemname;
        public string iconpath;
        public string menutext;
        public string handler;

        public AX_FE_SHELLNEW()
        {

        }
    }

    public class AX_FE_PREVIEWHANDLER
    {
        public string classid;

        public AX_FE_PREVIEWHANDLER()
        { }
    }

    /// <summary>
    /// Has two separate SHELLNEW slots, one under the progid and one on the extension itself; both
    /// stay null until assigned.
    /// </summary>
    public class AX_FileExtension
    {
        public string name;
        public string progid;
        public AX_FE_SHELLNEW progidshellnew;
        public string contenttype;
        public string perceivedtype;
        public AX_FE_OPENWITHLIST openwithlist;
        public AX_FE_OPENWITHPROGID openwithprogid;
        public AX_FE_SHELLNEW shellnew;
        public AX_FE_PREVIEWHANDLER previewhandler;
        public string mimeassociation;

        public AX_FileExtension()
        { }
    }

    public class AX_ContentType
    {
        public string name;
        public string extension;
        public string classid;

        public AX_ContentType()
        {

        }
    }

    /// <summary>
    /// contenttypes is not created in the constructor and stays null until assigned.
    /// </summary>
    public class AX_MimeDatabase
    {
        public List<AX_ContentType> contenttypes;

        public AX_MimeDatabase()
        {
        }
    }

    /// <summary>
    /// fileextensions, like the MIME database, starts null; preapproved is kept as a raw string.
    /// </summary>
    public class AX_ActiveXArchitecture
    {
        public AX_InternetExplorer internetexplorer;
        public string preapproved;
        public AX_MimeDatabase mimedatabase;

        public List<AX_FileExtension> fileextensions;
        public AX_ActiveXArchitecture()
        {
        }
    }

    /// <summary>
    /// A class id with separate x86 and x64 halves, either of which may stay null.
    /// </summary>
    public class AX_Registration
    {
        public string classid;

        public AX_ActiveXArchitecture x86;
        public AX_ActiveXArchitecture x64;
    }

    /// <summary>
    /// innerxml keeps the raw element text beside the parsed registration and COM object.
    /// </summary>
    public class Extension_ActiveX
    {
        public string innerxml;
        public AX_Registration registration;
        public ComObject com;
        public string applicationId;

        public Extension_ActiveX()
        {
        }
    }

    /// <summary>
    /// Each Has flag starts false and is a separate field from its list; the analyzer's ActiveX
    /// check reads the ActiveXs list count rather than HasActiveXs.
    /// </summary>
    public class Extensions
    {
        public bool HasAppPaths;
        public bool HasShortcuts;
        public bool HasFileTypeAssociations;
        public bool HasComObjects;
        public bool HasUrlProtocols;
        public bool HasApplicationCapabilities;
        public bool HasSoftwareClients;
        public bool HasFonts;
        public bool HasServices;
        public bool HasObjects;
        public bool HasEnvironmentVariables;
        public bool HasShellExtensions;
        public bool HasBrowserPlugins;
        public bool HasActiveXs;
        public bool HasSxsAssemblies;

        /// <summary>
        /// The app path collection and every list below are created empty, so the analysis code can
        /// enumerate them without a null check.
        /// </summary>
        public AppPathList ManifestAppPathList = new AppPathList();
        public List<FileTypeAssociation> FileTypeAssociationList = new List<FileTypeAssociation>();
        public List<ComObject> ComObjectlist = new List<ComObject>();
        public List<UrlProtocol> UrlProtocolList = new List<UrlProtocol>();
        public List<ApplicationCapabilities> ApplicationCapabilitiesList = new List<ApplicationCapabilities>();
        public List<SoftwareClient> SoftwareClientList = new List<SoftwareClient>();
        public List<Shortcut> ShortcutList = new List<Shortcut>();
        public List<Font> FontList = new List<Font>();
        public List<Service> ServiceList = new List<Service>();
        /// <summary>
        /// Created here, so an ObjectsExtension always exists on a new Extensions object even when
        /// the manifest has no objects entry.
        /// </summary>
        public ObjectsExtension ObjectsExtension = new ObjectsExtension();
        public List<EnvironmentVariableChange> EnvironmentVarChanges = new List<EnvironmentVariableChange>();
        public List<ShellExtension> ShellExtensions = new List<ShellExtension>();
        public List<Extension_BrowserPlugin> BrowserPlugins = new List<Extension_BrowserPlugin>();
        public List<Extension_ActiveX> ActiveXs = new List<Extension_ActiveX>();
        public List<Extension_SxSAssembly> SxSAssemblies = new List<Extension_SxSAssembly>();
    }

    public class ECSC_ClientConfiguration
    {
        public string emailenabled;

        public ECSC_ClientConfiguration()
        { }
    }

    public class EC_SoftwareClients
    {
        public string enabled;

        public ECSC_ClientConfiguration clientconfiguration;

        public EC_SoftwareClients()
        { }
    }

    public class EC_Objects
    {
        public string enabled;

        public EC_Objects()
        { }
    }

    /// <summary>
    /// outofprocessenabled starts true while inprocessenabled starts false. com_mode keeps its enum
    /// default, and both nested configuration objects stay null.
    /// </summary>
    public class ExtensionsConfiguration
    {
        public COMMode com_mode;
        public bool inprocessenabled;
        public bool outofprocessenabled = true;

        public EC_SoftwareClients ecsoftwareclients;
        public EC_Objects ecobjects;
        public ExtensionsConfiguration()
        { }
    }
    public class ScriptWait
    {
        public string rollback;
        public string timeout;

        public ScriptWait()
        { }
    }

    /// <summary>
    /// runinvirtualenvironment is a nullable bool, so "not given" (null) stays distinct from an
    /// explicit false.
    /// </summary>
    public class ScriptDetails
    {
        public string path;
        public string arguments;
        public Nullable<bool> runinvirtualenvironment;
        public ScriptWait wait;
        public string applicationid;
        public ScriptDetails() { }
    }

    /// <summary>
    /// This and each Script_ wrapper below create their ScriptDetails in the constructor, so
    /// scriptdetails is non-null right after construction.
    /// </summary>
    public class Script_Publish
    {
        public ScriptDetails scriptdetails;

        public Script_Publish()
        { scriptdetails = new ScriptDetails(); }
    }

    public class Script_UnPublish
    {
        public ScriptDetails scriptdetails;

        public Script_UnPublish()
        { scriptdetails = new ScriptDetails(); }
    }

    public class Script_Add
    {
        public ScriptDetails scriptdetails;

        public Script_Add()
        { scriptdetails = new ScriptDetails(); }
    }

    public class Script_Remove
    {
        public ScriptDetails scriptdetails;

        public Script_Remove()
        { scriptdetails = new ScriptDetails(); }
    }

    public class Script_StartVirtualEnvironment
    {
        public ScriptDetails scriptdetails;

        public Script_StartVirtualEnvironment()
        { scriptdetails = new ScriptDetails(); }
    }

    public class Script_TerminateVirtualEnvironment
    {
        public ScriptDetails scriptdetails;

        public Script_TerminateVirtualEnvironment()
        { scriptdetails = new ScriptDetails(); }
    }
    
    public class Script_StartProcess
    {
        public ScriptDetails scriptdetails;

        public Script_StartProcess()
        { scriptdetails = new ScriptDetails(); }
    }

    public class Script_ExitProcess
    {
        public ScriptDetails scriptdetails;

        public Script_ExitProcess()
        { scriptdetails = new ScriptDetails(); }
    }

    /// <summary>
    /// The six script slots have no initializers and stay null until assigned, so a script type
    /// that is absent from the manifest leaves its slot null.
    /// </summary>
    public class UserScriptsElement {
        public Script_Publish publish;
        public Script_UnPublish unpublish;

        public Script_StartVirtualEnvironment startvirtualenvironment;
        public Script_TerminateVirtualEnvironment terminatevirtualenvironment;

        public Script_StartProcess startprocess;
        public Script_ExitProcess exitprocess;
    }

    /// <summary>
    /// Only machine scripts have add and remove slots; all four slots start null.
    /// </summary>
    public class MachineScriptsElement {
        public Script_Add add;
        public Script_Remove remove;

        public Script_Publish publish;
        public Script_UnPublish unpublish;
    }
    /// <summary>
    /// Created with the first six members and the application list in place, so a new Manifest can
    /// be filled field by field.
    /// </summary>
    public class Manifest
    {
        public Identity identity = new Identity();
        public Properties properties = new Properties();
        public Resources resources = new Resources();
        public Prerequisites prerequisites = new Prerequisites();
        public Extensions extensions = new Extensions();
        public ExtensionsConfiguration extensionsconfiguration = new ExtensionsConfiguration();
        public List<Application> Applications = new List<Application>();
        /// <summary>
        /// This and the two script elements have no initializer and stay null when the manifest
        /// lacks them.
        /// </summary>
        public AssetIntelligenceProperties AssetIntelligence;
        public UserScriptsElement UserScripts;
        public MachineScriptsElement MachineScripts;
    }
}
