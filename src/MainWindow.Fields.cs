/*
 * Declares MainWindow's shared static state. This includes the registry key paths and value names
 * under which configuration is stored, and the current setting values with their defaults. It also
 * holds the observable collections for events, client configuration, publishing servers,
 * RunVirtual entries, virtual processes and packages. A stage-to-percentage enum, two privilege
 * structs laid out like their Win32 counterparts, a translation helper and a lock object complete
 * the set. Because the fields are static, every MainWindow instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.IO.Compression;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using AppV_Manage.Analyzer;
using DocumentFormat.OpenXml.Wordprocessing;
using Gat.Controls;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace AppV_Manage;

public partial class MainWindow : Window
{
    /// <summary>
    /// The fields follow the Win32 LUID layout, LowPart then HighPart, in sequential order;
    /// reordering them would change the marshaled layout.
    /// </summary>
    public struct LUID
    {
        public Int32 LowPart;
        public Int32 HighPart;
    }

    /// <summary>
    /// Same layout rule as LUID: the fields follow the Win32 TOKEN_PRIVILEGES layout with its one
    /// LUID_AND_ATTRIBUTES entry (count first, then the LUID and its attributes).
    /// </summary>
    public struct TOKEN_PRIVILEGES
    {
        public Int32 PrivilegeCount;
        public LUID Luid;
        public Int32 Attributes;
    }

    /// <summary>
    /// Defaults to on until changed.
    /// </summary>
    public static bool R_UseNewGroupFeatures = true;

    /// <summary>
    /// The Code Integrity settings are kept as enum names in strings, which matches how their
    /// registry values are named below.
    /// </summary>
    private static string R_CIPolicyPrimaryLevel = CodeIntegrityLevels.FilePublisher.ToString(); //default
    private static string R_CIPolicyFallbackLevel = CodeIntegrityLevels.Hash.ToString(); //default
    private static string R_CIPolicyDenyAudit = CodeIntegrityModes.None.ToString(); //default
    /// <summary>
    /// Lists of exclusion and error strings, which start empty.
    /// </summary>
    private static List<string> R_WindowParse_ExclusionStrings = new();
    private static List<string> R_WindowParse_ErrorStrings = new();

    /// <summary>
    /// Base key for the configuration; the 64 variant is the same path under Wow6432Node, the
    /// 32-bit registry view as seen from a 64-bit process.
    /// </summary>
    private static string sBaseRegKeyOn86 = @"SOFTWARE\LorroTia\AppV_Manage\Configuration";
    private static string sBaseRegKeyOn64 = @"SOFTWARE\Wow6432Node\LorroTia\AppV_Manage\Configuration";
    /// <summary>
    /// The sReg_ names are value names under the base key; the sRegKey_ names below are subkey
    /// names.
    /// </summary>
    private static string sReg_ContentUNC = "ContentUNC";
    private static string sReg_DebugLogLevel = "DebugLogLevel";
    private static string sReg_FolderParsingLevel = "FolderParsingLevel";
    private static string sReg_UseNewGroupFeatures = "UseNewGroupFeatures";
    private static string sReg_SetExecutionPolicyOrImportModule = "SetExecutionPolicyOrImportModule";
    private static string sReg_UseAdvancedUI = "UseAdvancedUI";
    private static string sReg_SimpleUI_Add = "SimpleUI_Add";
    private static string sReg_SimpleUI_Pub = "SimpleUI_Pub";
    private static string sReg_SimpleUI_Mount = "SimpleUI_Mount";
    private static string sReg_SimpleUI_ScanAV = "SimpleUI_ScanAV";
    private static string sReg_SimpleUI_ScanCI = "SimpleUI_ScanCI";
    private static string sReg_SimpleUI_Analyze = "SimpleUI_Analyze";
    private static string sReg_RolePub = "RolePub";

    private static string sReg_RoleClientPkg = "RoleClientPkg";
    private static string sReg_RoleConGroup = "RoleConGroup";
    private static string sReg_RoleDebugPkg = "RoleDebugPkg";
    private static string sReg_RoleClientCfg = "RoleClientCfg";
    private static string sReg_RolePowerShell = "RolePowerShell";

    private static string sReg_RoleEvents = "RoleEvents";

    private static string sReg_RoleDebugEvents = "RoleDebugEvents";

    private static string sReg_RoleToolConfig = "RoleToolConfig";
    private static string sReg_CIPolicyPrimaryLevel = "CIPolicyPrimaryLevel";
    private static string sReg_CIPolicyFallbackLevel = "CIPolicyFallbackLevel";
    private static string sReg_CIPolicyDenyAudit = "CIPolicyDenyAudit";

    private static string sRegKey_WindowsParseExclusions = "WindowParseExclusions";
    private static string sRegKey_WindowParseErrors = "WindowParseErrors";

    /// <summary>
    /// These collections are created once, and since they are static all windows share the same
    /// event, configuration, server, RunVirtual, process and package data.
    /// </summary>
    private static ObservableCollection<EventDebugLogName> _EventDebugLogName_Collection = new();
    private static ObservableCollection<MyEventRecord> _EvDebugDetail_Collection = new();
    private static ObservableCollection<MyEventRecord> _EventViewer_Admin_Collection = new();
    private static ObservableCollection<MyEventRecord> _EventViewer_Operational_Collection = new();
    private static ObservableCollection<MyEventRecord> _EventViewer_VApp_Collection = new();
    private static ObservableCollection<ClientConfigItem> _ClientConfigCollection = new();

    private static ObservableCollection<RunVirtualEntry> _ClientRunVirtualCollection = new();
    private static ObservableCollection<PubSvrItem> _ClientPubSvrCollection = new();

    private static ObservableCollection<VirtualProcessItem> _VirtualProcessCollection = new();
    /// <summary>
    /// Unlike the other collections this one is public, so it can be reached from outside
    /// MainWindow.
    /// </summary>
    public static ObservableCollection<PkgItem> _ClientPkgCollection = new();


    /// <summary>
    /// Progress percentages for the package refresh stages, rising from 0 to 100 in the order the
    /// stages are listed.
    /// </summary>
    private enum WORKPCTS_PKG
    {
        STARTING = 0,
        READING_PKGS_FROM_SHARE = 1,
        READING_PKGS_FROM_CLIENT = 20,
        READING_CG_FROM_CLIENT = 65,
        CORRELATE_CGS_TO_PKGS = 80,
        CORRELATE_PKGS_TO_UNCPKGS = 85,
        CORRELATE_PENDINGS = 90,
        CORRELATE_RUNVIRTUALS = 95,
        DONE = 100
    }

    /// <summary>
    /// Content UNC path, empty until set.
    /// </summary>
    static string R_UNC = "";

    static int R_DebugLogLevel = 0; //default
    static int R_FolderParseLevel = 0; //default

    public static StringTranslationClass StringTranslationClass = new();

    /// <summary>
    /// One static lock object shared by all MainWindow instances.
    /// </summary>
    private static object lockpoint = new();
}
