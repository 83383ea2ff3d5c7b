/*
 * Builds the whole package-statistics window in code, with no markup behind it.
 * InitializeComponent creates every named element, subscribes button clicks to handlers of this
 * partial class, and nests the elements into a header, a navigation column and one grid cell that
 * holds every detail panel. The static helpers Pairs, Group, Table, Section, Columns and Fix build
 * the shapes that repeat: caption/value grids, boxed groups, size tables, panels with their counts
 * and lists, list columns, and expandable fix entries. InitializeComponent assigns every field, so
 * code that reads them needs it to have run first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AppV_Manage
{
    /// <summary>
    /// Package statistics popup. Holds the named elements of the window, wires their click
    /// handlers and lays them out.
    /// </summary>
    public partial class PkgStatsPopup : Window
    {
        /// <summary>
        /// Identity values for the header row, where Pairs places each one to the right of its
        /// caption.
        /// </summary>
        internal TextBlock AppVFileName;
        internal TextBlock AppVPVAD;
        /// <summary>
        /// Red bold label docked at the right of the header. It starts collapsed, so it takes no
        /// space until it is made visible.
        /// </summary>
        internal Label CONVERTED_NOTE;
        internal TextBlock AppVGUID;
        internal TextBlock AppVVerGUID;
        internal TextBlock AppVVersion;
        /// <summary>
        /// Two-column grid: an auto-width column for ButtonArea and a star column for the grid that
        /// stacks the detail panels.
        /// </summary>
        internal Grid PrimarySection7;
        /// <summary>
        /// Holds one navigation entry per section, each docked to the top. LastChildFill is false,
        /// so the last entry keeps its natural height instead of stretching to the bottom of the
        /// window.
        /// </summary>
        internal DockPanel ButtonArea;

        /// <summary>
        /// Triangle markers, one per navigation entry. Each sits in a 14-wide Border, so collapsing
        /// a marker leaves its button where it is.
        /// </summary>
        internal Path AM_Summary;
        internal Path AM_Apps;
        /// <summary>
        /// Per-section counts beside the navigation buttons, right-aligned with a minimum width of
        /// 48 so the numbers line up in a column.
        /// </summary>
        internal TextBlock AVN_Apps;
        internal Path AM_Shortcuts;
        internal TextBlock AVN_Shortcuts;
        internal Path AM_FTA;
        internal TextBlock AVN_FTA;
        internal Path AM_URL;
        internal TextBlock AVN_URL;
        internal Path AM_BPL;
        internal TextBlock AVN_BPL;
        internal Path AM_AX;
        internal TextBlock AVN_AX;
        internal Path AM_SHEX;
        internal TextBlock AVN_SHEX;
        internal Path AM_COM;
        internal TextBlock AVN_COM;
        internal Path AM_AC;
        internal TextBlock AVN_AC;
        internal Path AM_AP;
        internal TextBlock AVN_AP;
        internal Path AM_SWC;
        internal TextBlock AVN_SWC;
        internal Path AM_SXS;
        internal TextBlock AVN_SXS;
        internal Path AM_SVC;
        internal TextBlock AVN_SVC;
        internal Path AM_FONT;
        internal TextBlock AVN_FONT;
        internal Path AM_ENV;
        internal TextBlock AVN_ENV;
        internal Path AM_OBJ;
        internal TextBlock AVN_OBJ;
        internal Path AM_SCRIPT;
        internal TextBlock AVN_SCRIPT;
        /// <summary>
        /// Starts disabled. ShowOnDisabled is set, so its tooltip still appears while the button
        /// cannot be clicked.
        /// </summary>
        internal Button B_BigFix;
        internal Path AM_BIGFIX;

        /// <summary>
        /// Summary panel. Its content sits inside a ScrollViewer because the sizes, configuration
        /// and count groups are taller than the window.
        /// </summary>
        internal DockPanel AVD_Summary;
        internal DockPanel AVD_Summary_Counts;
        internal DockPanel AVD_ZipSummary_Stuff;
        /// <summary>
        /// Cells of the sizes table, three per file row in the order Compressed, Uncompressed,
        /// Ratio. The row order is set by the Table call, so AVS_CD2 is the uncompressed size on
        /// the Central Directory row.
        /// </summary>
        internal TextBlock AVS_Arch1;
        internal TextBlock AVS_Arch2;
        internal TextBlock AVS_Arch3;
        internal TextBlock AVS_CD1;
        internal TextBlock AVS_CD2;
        internal TextBlock AVS_CD3;
        internal TextBlock AVS_BM1;
        internal TextBlock AVS_BM2;
        internal TextBlock AVS_BM3;
        internal TextBlock AVS_SM1;
        internal TextBlock AVS_SM2;
        internal TextBlock AVS_SM3;
        internal TextBlock AVS_AxM1;
        internal TextBlock AVS_AxM2;
        internal TextBlock AVS_AxM3;
        internal TextBlock AVS_Meta1;
        internal TextBlock AVS_Meta2;
        internal TextBlock AVS_Meta3;
        internal TextBlock AVS_PH1;
        internal TextBlock AVS_PH2;
        internal TextBlock AVS_PH3;
        internal TextBlock AVS_Reg1;
        internal TextBlock AVS_Reg2;
        internal TextBlock AVS_Reg3;
        internal TextBlock AVS_Reg641;
        internal TextBlock AVS_Reg642;
        internal TextBlock AVS_Reg643;
        internal TextBlock AVS_Template1;
        internal TextBlock AVS_Template2;
        internal TextBlock AVS_Template3;
        /// <summary>
        /// Receives a Pairs grid of configuration captions and values.
        /// </summary>
        internal DockPanel AVD_SummaryConfig;
        internal TextBlock AVC_ComMode;
        internal TextBlock AVC_ComInProc;
        internal TextBlock AVC_ComOutProc;
        internal TextBlock AVC_ObjMode;
        internal TextBlock AVC_VFSWRITE;
        internal TextBlock AVC_InProcExt;
        internal TextBlock AVC_Bitness;
        internal TextBlock AVC_OsMinimum;
        internal TextBlock AVC_OsLimited;
        internal TextBlock AVC_CustomTemplate;
        internal TextBlock AVS_CDEntries;
        internal TextBlock AVS_FldrsEmpty;
        internal TextBlock AVS_FldsrOpaque;
        internal TextBlock AVS_LongestFilePath;
        internal TextBlock AVS_RegistryKeysMerge;
        internal TextBlock AVS_RegistryKeysOverride;
        internal TextBlock AVS_RegistryDeletionKeys;
        internal TextBlock AVS_RegistryValues;
        internal TextBlock AVS_RegistryDeletionValues;
        internal TextBlock AVS_GAC_DLL;
        internal TextBlock AVS_GAC32_DLL;
        internal TextBlock AVS_GAC64_DLL;
        internal TextBlock AVS_GAC_MSIL_DLL;
        internal TextBlock AVS_V2_DLL;
        internal TextBlock AVS_V2_EXE;
        internal TextBlock AVS_V4_DLL;
        internal TextBlock AVS_V4_EXE;
        /// <summary>
        /// Placed last in the .NET group with no caption, so Pairs spans it across both columns.
        /// </summary>
        internal ListView DotNetWhenCached;
        internal TextBlock AVS_NET_EXE;
        internal TextBlock AVS_NET_DLL;
        internal TextBlock AVS_NET_NeedsV10;
        internal TextBlock AVS_NET_NeedsV11;
        internal TextBlock AVS_NET_NeedsV2;
        internal TextBlock AVS_NET_NeedsV3;
        internal TextBlock AVS_NET_NeedsV4;
        internal TextBlock AVS_NET_NeedsV8;
        /// <summary>
        /// Has no caption in the .NET group either, so it spans both columns. The same holds for
        /// the two buttons after it.
        /// </summary>
        internal TextBlock TextNotAddedDotNet;
        internal Button ButtonExamineDotNet;
        internal Button ButtonViewDotNet;
        /// <summary>
        /// Office plug-in cells, two per application row: the count, then the overrides.
        /// </summary>
        internal TextBlock AVS_Off_Word_Count;
        internal TextBlock AVS_Off_Word_ORide;
        internal TextBlock AVS_Off_Excel_Count;
        internal TextBlock AVS_Off_Excel_ORide;
        internal TextBlock AVS_Off_InfoPath_Count;
        internal TextBlock AVS_Off_InfoPath_ORide;
        internal TextBlock AVS_Off_PowerPoint_Count;
        internal TextBlock AVS_Off_PowerPoint_ORide;
        internal TextBlock AVS_Off_Outlook_Count;
        internal TextBlock AVS_Off_Outlook_ORide;
        internal TextBlock AVS_Off_Visio_Count;
        internal TextBlock AVS_Off_Visio_ORide;
        internal TextBlock AVS_Off_Project_Count;
        internal TextBlock AVS_Off_Project_ORide;
        internal TextBlock AVS_DeviceDriver;
        internal TextBlock AVS_UNSP_WMI_Count;
        internal TextBlock AVS_UNSP_SchedTask_Count;
        internal TextBlock AVS_UNSP_RunKey_Count;
        internal TextBlock AVS_UNSP_RunOnceKey_Count;
        internal TextBlock AVS_RegistryPolicyValues;
        internal TextBlock AVS_InstallerCacheFiles;

        /// <summary>
        /// Detail panels. Section puts each panel's counts in a wrapping strip at the top and gives
        /// its lists the remaining height.
        /// </summary>
        internal DockPanel AVDisp_Apps;
        internal TextBlock DISP_APPS_TotalCount;
        internal TextBlock DISP_APPS_NonAppsCount;
        internal TextBlock DISP_APPS_DllCount;
        internal TextBlock DISP_APPS_Nx86sCount;
        internal TextBlock DISP_APPS_Nx64sCount;
        internal TextBlock DISP_APPS_NAnyCPUsCount;
        internal TextBlock DISP_APPS_NUnksCount;
        internal TextBlock DISP_DLLS_Nx86sCount;
        internal TextBlock DISP_DLLS_Nx64sCount;
        internal TextBlock DISP_DLLS_NAnyCPUsCount;
        internal TextBlock DISP_DLLS_NUnksCount;
        internal TextBlock DISP_APPS_NRequireAdminCount;
        internal TextBlock DISP_APPS_NUIAccess;
        internal ListView AVD_Apps;
        internal ListView AVD_NonApps;
        internal ListView AVD_NonAppDlls;

        internal DockPanel AVDisp_Shortcuts;
        internal TextBlock DISP_SHORTS_TotalCount;
        internal TextBlock DISP_SHORTS_UniqueCount;
        internal TextBlock DISP_SHORTS_StartPinCount;
        internal TextBlock DISP_SHORTS_BadCount;
        internal ListView AVD_Shortcuts;

        internal DockPanel AVDisp_Ftas;
        internal TextBlock DISP_FTAS_TotalCount;
        internal TextBlock DISP_FTAS_Extensions;
        internal TextBlock DISP_FTAS_ExtensionsNormal;
        internal TextBlock DISP_FTAS_ExtensionsSpecial;
        internal TextBlock DISP_FTAs_ProgIDs;
        internal TextBlock DISP_FTAs_BadProgIDs;
        internal ListView AVD_FTAsOnly;
        internal ListView AVD_ProgIdsOnly;

        internal DockPanel AVDisp_Urls;
        internal TextBlock DISP_URLS_TotalCount;
        internal ListView AVD_Urls;

        internal DockPanel AVDisp_Bpls;
        internal TextBlock DISP_BPLS_TotalCount;
        internal TextBlock DISP_BPLS_nEB;
        internal TextBlock DISP_BPLS_nTB;
        internal TextBlock DISP_BPLS_nBHO;
        internal TextBlock DISP_BPLS_nBE;
        internal TextBlock DISP_BPLS_nBE_Com;
        internal TextBlock DISP_BPLS_nBE_Script;
        internal TextBlock DISP_BPLS_nBE_Exec;
        internal TextBlock DISP_BPLS_nBCM;
        internal TextBlock DISP_BPLS_nOther;
        internal ListView AVD_Bpls;

        internal DockPanel AVDisp_Axs;
        internal TextBlock DISP_AXS_TotalCount;
        internal TextBlock DISP_AXS_n86;
        internal TextBlock DISP_AXS_n64;
        internal TextBlock DISP_AXS_nPre;
        internal TextBlock DISP_AXS_nFext;
        internal ListView AVD_Axs;

        internal DockPanel AVDisp_ShellExts;
        internal TextBlock SEXT_TotalCount;
        internal TextBlock SEXT_ColumnHandlers;
        internal TextBlock SEXT_ContextHandlers;
        internal TextBlock SEXT_CopyHookHandlers;
        internal TextBlock SEXT_DataObjectsHandlers;
        internal TextBlock SEXT_DragDropHandlers;
        internal TextBlock SEXT_DropTargetHandlers;
        internal TextBlock SEXT_IconHandlers;
        internal TextBlock SEXT_IconOverlayHandlers;
        internal TextBlock SEXT_ImageHandlers;
        internal TextBlock SEXT_InfoTipHandlers;
        internal TextBlock SEXT_PropertySheetHandlers;
        internal TextBlock SEXT_ThumbNailImageHandlers;
        internal TextBlock SEXT_ShellLinkAnsiHandlers;
        internal TextBlock SEXT_ShellLinkHandlers;
        internal TextBlock SEXT_OtherHandlers;
        internal ListView AVD_Sexts;

        internal DockPanel AVDisp_Com;
        internal TextBlock DISP_COM;
        internal TextBlock DISP_COM_Internal;
        internal TextBlock DISP_COM_External;
        internal TextBlock DISP_COM_Interfaces;
        internal TextBlock DISP_COM_FtaRelated;
        internal TextBlock DISP_COM_Flotsam;
        internal TextBlock DISP_COM_X86;
        internal TextBlock DISP_COM_X64;
        /// <summary>
        /// Preset to "No DCOM" during layout, so the text stays that way unless it is overwritten
        /// later.
        /// </summary>
        internal TextBlock DISP_DCOM;
        internal ListView AVD_Coms;

        internal DockPanel AVDisp_AppCaps;
        internal TextBlock DISP_AC_TotalCount;
        internal TextBlock DISP_AC_nNative;
        internal TextBlock DISP_AC_nWow;
        internal TextBlock DISP_AC_nFta;
        internal TextBlock DISP_AC_nUrl;
        internal TextBlock DISP_AC_nMime;
        internal ListView AVD_AppCaps;

        internal DockPanel AVDisp_AppPaths;
        internal TextBlock DISP_AP_TotalCount;
        internal TextBlock DISP_AP_Search;
        internal TextBlock DISP_AP_Path;
        internal ListView AVD_AppPaths;

        internal DockPanel AVDisp_SoftClients;
        internal TextBlock DISP_SC_TotalCount;
        internal TextBlock DISP_SC_EMAILCOUNT;
        internal TextBlock DISP_SC_BROWSERCOUNT;
        internal TextBlock DISP_SC_MEDIAPLAYERCOUNT;
        internal TextBlock DISP_SC_INSTANTMESSAGINGCOUNT;
        internal TextBlock DISP_SC_JAVAVIRTUALMACHINECOUNT;
        internal ListView AVD_SoftClients;

        internal DockPanel AVDisp_SxSs;
        internal TextBlock DISP_SXS_TotalCount;
        internal TextBlock DISP_SXS_FILECOUNT;
        internal TextBlock DISP_VCS_TotalCount;
        internal TextBlock DISP_VCS_x86Count;
        internal TextBlock DISP_VCS_x64Count;
        internal TextBlock DISP_VCS_INCOMPAT;
        internal TextBlock DISP_VCS_SECWARN;
        internal ListView AVD_SxSs;
        internal ListView AVD_VCRuntimes;

        internal DockPanel AVDisp_Services;
        internal TextBlock DISP_SVC_TotalCount;
        internal TextBlock DISP_SVC_AUTO;
        internal TextBlock DISP_SVC_DISABLED;
        internal TextBlock DISP_SVC_MANUAL;
        internal TextBlock DISP_SVC_DEPS;
        internal TextBlock DISP_SVC_IGNORED;
        internal ListView AVD_Services;
        /// <summary>
        /// In its own auto-height row between the two service lists, and those two lists split the
        /// rest of the height.
        /// </summary>
        internal Label AVD_ServicesUnsupportedLabel;
        internal ListView AVD_ServicesUnsupported;

        internal DockPanel AVDisp_Fonts;
        internal TextBlock DISP_FONTS_TotalCount;
        internal TextBlock DISP_FONTS_DelayLoadCount;
        internal TextBlock DISP_FONTS_SupportedCount;
        internal ListView AVD_Fonts;

        internal DockPanel AVDisp_EnvVars;
        internal TextBlock DISP_ENVS_TotalCount;
        internal TextBlock DISP_ENVS_IncludeCount;
        internal TextBlock DISP_ENVS_DeleteCount;
        internal ListView AVD_EnvVars;

        internal DockPanel AVDisp_Objs;
        internal TextBlock DISP_OBJS_CONFIG;
        internal ListView AVD_Objs;

        internal DockPanel AVDisp_Scripts;
        /// <summary>
        /// Each script count is wrapped in its own one-row Pairs grid, so it appears with its
        /// caption in the panel's count strip.
        /// </summary>
        internal TextBlock DISP_SCR_Add;
        internal TextBlock DISP_SCR_REMOVE;
        internal TextBlock DISP_SCR_PUB_GLOBAL;
        internal TextBlock DISP_SCR_UNPUB_GLOBAL;
        internal TextBlock DISP_SCR_PUB_USER;
        internal TextBlock DISP_SCR_UNPUB_USER;
        internal TextBlock DISP_SCR_START_VE;
        internal TextBlock DISP_SCR_TERM_VE;
        internal TextBlock DISP_SCR_START_APP;
        internal TextBlock DISP_SCR_TERM_APP;
        internal ListView AVD_Scripts;

        /// <summary>
        /// Fix-script panel. It is built by hand rather than by Section and is added to the panel
        /// grid last.
        /// </summary>
        internal DockPanel AVDisp_BigFix;
        /// <summary>
        /// Each fix checkbox is also the header of its expander. Rad_Fix4HKCU is the exception: it
        /// stands alone above the generate button.
        /// </summary>
        internal CheckBox Rad_FixShortcut;
        internal CheckBox Rad_FixApplicationCapabilities;
        internal CheckBox Rad_FixAppPath;
        internal CheckBox Rad_FixPath;
        internal CheckBox Rad_FixPolicies;
        internal CheckBox Rad_FixInstallerCache;
        internal CheckBox Rad_FixServiceAccounts;
        internal CheckBox Rad_FixDotNet;
        internal CheckBox Rad_Fix4HKCU;
        internal Button ButtonGenerateBigFix;
        internal Expander Expander_Fix_Shortcut;
        internal StackPanel Area_Fix_Shortcut;
        internal Expander Expander_Fix_ApplicationCapabilities;
        internal StackPanel Area_Fix_ApplicationCapabilities;
        internal Expander Expander_Fix_AppPath;
        internal StackPanel Area_Fix_AppPath;
        internal Expander Expander_Fix_Path;
        internal StackPanel Area_Fix_Path;
        internal Expander Expander_Fix_Policies;
        internal StackPanel Area_Fix_Policies;
        internal Expander Expander_Fix_InstallerCache;
        internal StackPanel Area_Fix_InstallerCache;
        /// <summary>
        /// Note shown after the installer-cache fix description, inside the same expander area.
        /// </summary>
        internal TextBlock SomeInstallerCacheFilesReferenced;
        internal Expander Expander_Fix_ServiceAccounts;
        internal StackPanel Area_Fix_ServiceAccounts;
        internal Expander Expander_Fix_DotNet;
        internal StackPanel Area_Fix_DotNet;
        internal TextBlock CouldNotExamineDotNet;

        /// <summary>
        /// Creates a button whose Click is already subscribed. The callers set the caption and
        /// layout properties afterwards.
        /// </summary>
        private static Button NewButton(RoutedEventHandler handler)
        {
            Button button = new Button();
            button.Click += handler;
            return button;
        }

        /// <summary>
        /// Constructs the named elements, wires their handlers, then lays them out and sets the
        /// window's Content. Every field is non-null after this runs. Code that reads these fields
        /// must run after this method, or it will hit null references.
        /// </summary>
        private void InitializeComponent()
        {
            AppVFileName = new TextBlock();
            Button bSave = NewButton(SaveReport_Button_MouseLeftButtonUp);
            AppVPVAD = new TextBlock();
            CONVERTED_NOTE = new Label();
            AppVGUID = new TextBlock();
            AppVVerGUID = new TextBlock();
            AppVVersion = new TextBlock();
            PrimarySection7 = new Grid();
            ButtonArea = new DockPanel();

            Button bSummary = NewButton(LV_Summary_MouseLeftButtonUp);
            AM_Summary = new Path();
            Button bApps = NewButton(LV_Apps_MouseLeftButtonUp);
            AM_Apps = new Path();
            AVN_Apps = new TextBlock();
            Button bShortcuts = NewButton(LV_Shortcuts_MouseLeftButtonUp);
            AM_Shortcuts = new Path();
            AVN_Shortcuts = new TextBlock();
            Button bFTAs = NewButton(LV_FTAs_MouseLeftButtonUp);
            AM_FTA = new Path();
            AVN_FTA = new TextBlock();
            Button bURLs = NewButton(LV_URLs_MouseLeftButtonUp);
            AM_URL = new Path();
            AVN_URL = new TextBlock();
            Button bBPLs = NewButton(LV_BPLs_MouseLeftButtonUp);
            AM_BPL = new Path();
            AVN_BPL = new TextBlock();
            Button bAxs = NewButton(LV_Axs_MouseLeftButtonUp);
            AM_AX = new Path();
            AVN_AX = new TextBlock();
            Button bShellExs = NewButton(LV_ShellExs_MouseLeftButtonUp);
            AM_SHEX = new Path();
            AVN_SHEX = new TextBlock();
            Button bComs = NewButton(LV_Coms_MouseLeftButtonUp);
            AM_COM = new Path();
            AVN_COM = new TextBlock();
            Button bAppCapabilities = NewButton(LV_AppCapabilities_MouseLeftButtonUp);
            AM_AC = new Path();
            AVN_AC = new TextBlock();
            Button bAppPaths = NewButton(LV_AppPaths_MouseLeftButtonUp);
            AM_AP = new Path();
            AVN_AP = new TextBlock();
            Button bSwClients = NewButton(LV_SwClients_MouseLeftButtonUp);
            AM_SWC = new Path();
            AVN_SWC = new TextBlock();
            Button bSxSs = NewButton(LV_SxSs_MouseLeftButtonUp);
            AM_SXS = new Path();
            AVN_SXS = new TextBlock();
            Button bServices = NewButton(LV_Services_MouseLeftButtonUp);
            AM_SVC = new Path();
            AVN_SVC = new TextBlock();
            Button bFonts = NewButton(LV_Fonts_MouseLeftButtonUp);
            AM_FONT = new Path();
            AVN_FONT = new TextBlock();
            Button bEnvs = NewButton(LV_Envs_MouseLeftButtonUp);
            AM_ENV = new Path();
            AVN_ENV = new TextBlock();
            Button bObjs = NewButton(LV_Objs_MouseLeftButtonUp);
            AM_OBJ = new Path();
            AVN_OBJ = new TextBlock();
            Button bScripts = NewButton(LV_Scripts_MouseLeftButtonUp);
            AM_SCRIPT = new Path();
            AVN_SCRIPT = new TextBlock();
            B_BigFix = NewButton(LV_BigFix_MouseLeftButtonUp);
            AM_BIGFIX = new Path();

            AVD_Summary = new DockPanel();
            AVD_Summary_Counts = new DockPanel();
            AVD_ZipSummary_Stuff = new DockPanel();
            AVS_Arch1 = new TextBlock();
            AVS_Arch2 = new TextBlock();
            AVS_Arch3 = new TextBlock();
            AVS_CD1 = new TextBlock();
            AVS_CD2 = new TextBlock();
            AVS_CD3 = new TextBlock();
            AVS_BM1 = new TextBlock();
            AVS_BM2 = new TextBlock();
            AVS_BM3 = new TextBlock();
            AVS_SM1 = new TextBlock();
            AVS_SM2 = new TextBlock();
            AVS_SM3 = new TextBlock();
            AVS_AxM1 = new TextBlock();
            AVS_AxM2 = new TextBlock();
            AVS_AxM3 = new TextBlock();
            AVS_Meta1 = new TextBlock();
            AVS_Meta2 = new TextBlock();
            AVS_Meta3 = new TextBlock();
            AVS_PH1 = new TextBlock();
            AVS_PH2 = new TextBlock();
            AVS_PH3 = new TextBlock();
            AVS_Reg1 = new TextBlock();
            AVS_Reg2 = new TextBlock();
            AVS_Reg3 = new TextBlock();
            AVS_Reg641 = new TextBlock();
            AVS_Reg642 = new TextBlock();
            AVS_Reg643 = new TextBlock();
            AVS_Template1 = new TextBlock();
            AVS_Template2 = new TextBlock();
            AVS_Template3 = new TextBlock();
            AVD_SummaryConfig = new DockPanel();
            AVC_ComMode = new TextBlock();
            AVC_ComInProc = new TextBlock();
            AVC_ComOutProc = new TextBlock();
            AVC_ObjMode = new TextBlock();
            AVC_VFSWRITE = new TextBlock();
            AVC_InProcExt = new TextBlock();
            AVC_Bitness = new TextBlock();
            AVC_OsMinimum = new TextBlock();
            AVC_OsLimited = new TextBlock();
            AVC_CustomTemplate = new TextBlock();
            AVS_CDEntries = new TextBlock();
            AVS_FldrsEmpty = new TextBlock();
            AVS_FldsrOpaque = new TextBlock();
            AVS_LongestFilePath = new TextBlock();
            Button bViewFiles = NewButton(Click_ViewVirtualFiles);
            AVS_RegistryKeysMerge = new TextBlock();
            AVS_RegistryKeysOverride = new TextBlock();
            AVS_RegistryDeletionKeys = new TextBlock();
            AVS_RegistryValues = new TextBlock();
            AVS_RegistryDeletionValues = new TextBlock();
            Button bViewRegistry = NewButton(Click_ViewVirtualRegistry);
            AVS_GAC_DLL = new TextBlock();
            AVS_GAC32_DLL = new TextBlock();
            AVS_GAC64_DLL = new TextBlock();
            AVS_GAC_MSIL_DLL = new TextBlock();
            AVS_V2_DLL = new TextBlock();
            AVS_V2_EXE = new TextBlock();
            AVS_V4_DLL = new TextBlock();
            AVS_V4_EXE = new TextBlock();
            DotNetWhenCached = new ListView();
            AVS_NET_EXE = new TextBlock();
            AVS_NET_DLL = new TextBlock();
            AVS_NET_NeedsV10 = new TextBlock();
            AVS_NET_NeedsV11 = new TextBlock();
            AVS_NET_NeedsV2 = new TextBlock();
            AVS_NET_NeedsV3 = new TextBlock();
            AVS_NET_NeedsV4 = new TextBlock();
            AVS_NET_NeedsV8 = new TextBlock();
            TextNotAddedDotNet = new TextBlock();
            ButtonExamineDotNet = NewButton(Click_ExamineDotNet);
            ButtonViewDotNet = NewButton(Click_ViewDotNet);
            AVS_Off_Word_Count = new TextBlock();
            AVS_Off_Word_ORide = new TextBlock();
            AVS_Off_Excel_Count = new TextBlock();
            AVS_Off_Excel_ORide = new TextBlock();
            AVS_Off_InfoPath_Count = new TextBlock();
            AVS_Off_InfoPath_ORide = new TextBlock();
            AVS_Off_PowerPoint_Count = new TextBlock();
            AVS_Off_PowerPoint_ORide = new TextBlock();
            AVS_Off_Outlook_Count = new TextBlock();
            AVS_Off_Outlook_ORide = new TextBlock();
            AVS_Off_Visio_Count = new TextBlock();
            AVS_Off_Visio_ORide = new TextBlock();
            AVS_Off_Project_Count = new TextBlock();
            AVS_Off_Project_ORide = new TextBlock();
            AVS_DeviceDriver = new TextBlock();
            AVS_UNSP_WMI_Count = new TextBlock();
            AVS_UNSP_SchedTask_Count = new TextBlock();
            AVS_UNSP_RunKey_Count = new TextBlock();
            AVS_UNSP_RunOnceKey_Count = new TextBlock();
            AVS_RegistryPolicyValues = new TextBlock();
            AVS_InstallerCacheFiles = new TextBlock();

            AVDisp_Apps = new DockPanel();
            DISP_APPS_TotalCount = new TextBlock();
            DISP_APPS_NonAppsCount = new TextBlock();
            DISP_APPS_DllCount = new TextBlock();
            DISP_APPS_Nx86sCount = new TextBlock();
            DISP_APPS_Nx64sCount = new TextBlock();
            DISP_APPS_NAnyCPUsCount = new TextBlock();
            DISP_APPS_NUnksCount = new TextBlock();
            DISP_DLLS_Nx86sCount = new TextBlock();
            DISP_DLLS_Nx64sCount = new TextBlock();
            DISP_DLLS_NAnyCPUsCount = new TextBlock();
            DISP_DLLS_NUnksCount = new TextBlock();
            DISP_APPS_NRequireAdminCount = new TextBlock();
            DISP_APPS_NUIAccess = new TextBlock();
            AVD_Apps = new ListView();
            AVD_NonApps = new ListView();
            AVD_NonAppDlls = new ListView();

            AVDisp_Shortcuts = new DockPanel();
            DISP_SHORTS_TotalCount = new TextBlock();
            DISP_SHORTS_UniqueCount = new TextBlock();
            DISP_SHORTS_StartPinCount = new TextBlock();
            DISP_SHORTS_BadCount = new TextBlock();
            AVD_Shortcuts = new ListView();

            AVDisp_Ftas = new DockPanel();
            DISP_FTAS_TotalCount = new TextBlock();
            DISP_FTAS_Extensions = new TextBlock();
            DISP_FTAS_ExtensionsNormal = new TextBlock();
            DISP_FTAS_ExtensionsSpecial = new TextBlock();
            DISP_FTAs_ProgIDs = new TextBlock();
            DISP_FTAs_BadProgIDs = new TextBlock();
            AVD_FTAsOnly = new ListView();
            AVD_ProgIdsOnly = new ListView();

            AVDisp_Urls = new DockPanel();
            DISP_URLS_TotalCount = new TextBlock();
            AVD_Urls = new ListView();

            AVDisp_Bpls = new DockPanel();
            DISP_BPLS_TotalCount = new TextBlock();
            DISP_BPLS_nEB = new TextBlock();
            DISP_BPLS_nTB = new TextBlock();
            DISP_BPLS_nBHO = new TextBlock();
            DISP_BPLS_nBE = new TextBlock();
            DISP_BPLS_nBE_Com = new TextBlock();
            DISP_BPLS_nBE_Script = new TextBlock();
            DISP_BPLS_nBE_Exec = new TextBlock();
            DISP_BPLS_nBCM = new TextBlock();
            DISP_BPLS_nOther = new TextBlock();
            AVD_Bpls = new ListView();

            AVDisp_Axs = new DockPanel();
            DISP_AXS_TotalCount = new TextBlock();
            DISP_AXS_n86 = new TextBlock();
            DISP_AXS_n64 = new TextBlock();
            DISP_AXS_nPre = new TextBlock();
            DISP_AXS_nFext = new TextBlock();
            AVD_Axs = new ListView();

            AVDisp_ShellExts = new DockPanel();
            SEXT_TotalCount = new TextBlock();
            SEXT_ColumnHandlers = new TextBlock();
            SEXT_ContextHandlers = new TextBlock();
            SEXT_CopyHookHandlers = new TextBlock();
            SEXT_DataObjectsHandlers = new TextBlock();
            SEXT_DragDropHandlers = new TextBlock();
            SEXT_DropTargetHandlers = new TextBlock();
            SEXT_IconHandlers = new TextBlock();
            SEXT_IconOverlayHandlers = new TextBlock();
            SEXT_ImageHandlers = new TextBlock();
            SEXT_InfoTipHandlers = new TextBlock();
            SEXT_PropertySheetHandlers = new TextBlock();
            SEXT_ThumbNailImageHandlers = new TextBlock();
            SEXT_ShellLinkAnsiHandlers = new TextBlock();
            SEXT_ShellLinkHandlers = new TextBlock();
            SEXT_OtherHandlers = new TextBlock();
            AVD_Sexts = new ListView();

            AVDisp_Com = new DockPanel();
            DISP_COM = new TextBlock();
            DISP_COM_Internal = new TextBlock();
            DISP_COM_External = new TextBlock();
            DISP_COM_Interfaces = new TextBlock();
            DISP_COM_FtaRelated = new TextBlock();
            DISP_COM_Flotsam = new TextBlock();
            DISP_COM_X86 = new TextBlock();
            DISP_COM_X64 = new TextBlock();
            DISP_DCOM = new TextBlock();
            AVD_Coms = new ListView();

            AVDisp_AppCaps = new DockPanel();
            DISP_AC_TotalCount = new TextBlock();
            DISP_AC_nNative = new TextBlock();
            DISP_AC_nWow = new TextBlock();
            DISP_AC_nFta = new TextBlock();
            DISP_AC_nUrl = new TextBlock();
            DISP_AC_nMime = new TextBlock();
            AVD_AppCaps = new ListView();

            AVDisp_AppPaths = new DockPanel();
            DISP_AP_TotalCount = new TextBlock();
            DISP_AP_Search = new TextBlock();
            DISP_AP_Path = new TextBlock();
            AVD_AppPaths = new ListView();

            AVDisp_SoftClients = new DockPanel();
            DISP_SC_TotalCount = new TextBlock();
            DISP_SC_EMAILCOUNT = new TextBlock();
            DISP_SC_BROWSERCOUNT = new TextBlock();
            DISP_SC_MEDIAPLAYERCOUNT = new TextBlock();
            DISP_SC_INSTANTMESSAGINGCOUNT = new TextBlock();
            DISP_SC_JAVAVIRTUALMACHINECOUNT = new TextBlock();
            AVD_SoftClients = new ListView();

            AVDisp_SxSs = new DockPanel();
            DISP_SXS_TotalCount = new TextBlock();
            DISP_SXS_FILECOUNT = new TextBlock();
            DISP_VCS_TotalCount = new TextBlock();
            DISP_VCS_x86Count = new TextBlock();
            DISP_VCS_x64Count = new TextBlock();
            DISP_VCS_INCOMPAT = new TextBlock();
            DISP_VCS_SECWARN = new TextBlock();
            AVD_SxSs = new ListView();
            AVD_VCRuntimes = new ListView();

            AVDisp_Services = new DockPanel();
            DISP_SVC_TotalCount = new TextBlock();
            DISP_SVC_AUTO = new TextBlock();
            DISP_SVC_DISABLED = new TextBlock();
            DISP_SVC_MANUAL = new TextBlock();
            DISP_SVC_DEPS = new TextBlock();
            DISP_SVC_IGNORED = new TextBlock();
            AVD_Services = new ListView();
            AVD_ServicesUnsupportedLabel = new Label();
            AVD_ServicesUnsupported = new ListView();

            AVDisp_Fonts = new DockPanel();
            DISP_FONTS_TotalCount = new TextBlock();
            DISP_FONTS_DelayLoadCount = new TextBlock();
            DISP_FONTS_SupportedCount = new TextBlock();
            AVD_Fonts = new ListView();

            AVDisp_EnvVars = new DockPanel();
            DISP_ENVS_TotalCount = new TextBlock();
            DISP_ENVS_IncludeCount = new TextBlock();
            DISP_ENVS_DeleteCount = new TextBlock();
            AVD_EnvVars = new ListView();

            AVDisp_Objs = new DockPanel();
            DISP_OBJS_CONFIG = new TextBlock();
            AVD_Objs = new ListView();

            AVDisp_Scripts = new DockPanel();
            DISP_SCR_Add = new TextBlock();
            DISP_SCR_REMOVE = new TextBlock();
            DISP_SCR_PUB_GLOBAL = new TextBlock();
            DISP_SCR_UNPUB_GLOBAL = new TextBlock();
            DISP_SCR_PUB_USER = new TextBlock();
            DISP_SCR_UNPUB_USER = new TextBlock();
            DISP_SCR_START_VE = new TextBlock();
            DISP_SCR_TERM_VE = new TextBlock();
            DISP_SCR_START_APP = new TextBlock();
            DISP_SCR_TERM_APP = new TextBlock();
            AVD_Scripts = new ListView();

            AVDisp_BigFix = new DockPanel();
            Rad_FixShortcut = new CheckBox();
            Rad_FixApplicationCapabilities = new CheckBox();
            Rad_FixAppPath = new CheckBox();
            Rad_FixPath = new CheckBox();
            Rad_FixPolicies = new CheckBox();
            Rad_FixInstallerCache = new CheckBox();
            Rad_FixServiceAccounts = new CheckBox();
            Rad_FixDotNet = new CheckBox();
            Rad_Fix4HKCU = new CheckBox();
            ButtonGenerateBigFix = NewButton(Button_GenerateBigFixClick);
            Expander_Fix_Shortcut = new Expander();
            Area_Fix_Shortcut = new StackPanel();
            Expander_Fix_ApplicationCapabilities = new Expander();
            Area_Fix_ApplicationCapabilities = new StackPanel();
            Expander_Fix_AppPath = new Expander();
            Area_Fix_AppPath = new StackPanel();
            Expander_Fix_Path = new Expander();
            Area_Fix_Path = new StackPanel();
            Expander_Fix_Policies = new Expander();
            Area_Fix_Policies = new StackPanel();
            Expander_Fix_InstallerCache = new Expander();
            Area_Fix_InstallerCache = new StackPanel();
            SomeInstallerCacheFilesReferenced = new TextBlock();
            Expander_Fix_ServiceAccounts = new Expander();
            Area_Fix_ServiceAccounts = new StackPanel();
            Expander_Fix_DotNet = new Expander();
            Area_Fix_DotNet = new StackPanel();
            CouldNotExamineDotNet = new TextBlock();

            // Layout: the identity header and Save on top; below it PrimarySection7 holds the
            // navigation entries on the left and every detail panel in one cell on the right, where
            // hideAllPanels and the LV_ handlers leave one panel shown at a time.
            Title = "Package Analysis";
            Width = 1280;
            Height = 860;
            DockPanel root = new DockPanel();
            DockPanel header = new DockPanel { Margin = new Thickness(6) };
            bSave.Content = "Save Report...";
            bSave.VerticalAlignment = VerticalAlignment.Top;
            DockPanel.SetDock(bSave, Dock.Right);
            header.Children.Add(bSave);
            CONVERTED_NOTE.Visibility = Visibility.Collapsed;
            CONVERTED_NOTE.Foreground = Brushes.Red;
            CONVERTED_NOTE.FontWeight = FontWeights.Bold;
            DockPanel.SetDock(CONVERTED_NOTE, Dock.Right);
            header.Children.Add(CONVERTED_NOTE);
            header.Children.Add(Pairs("Package:", AppVFileName, "PVAD:", AppVPVAD, "Package Id:", AppVGUID, "Version Id:", AppVVerGUID, "Version:", AppVVersion));
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(PrimarySection7);
            Content = root;

            PrimarySection7.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            PrimarySection7.ColumnDefinitions.Add(new ColumnDefinition());
            ButtonArea.LastChildFill = false;
            PrimarySection7.Children.Add(ButtonArea);
            Grid panels = new Grid { Margin = new Thickness(6, 0, 6, 6) };
            Grid.SetColumn(panels, 1);
            PrimarySection7.Children.Add(panels);

            // Each navigation entry is [marker][button][count]; Summary and the fix entry have no
            // count. The marker sits in a fixed-width border so that collapsing it moves nothing.
            Button[] navButtons = { bSummary, bApps, bShortcuts, bFTAs, bURLs, bBPLs, bAxs, bShellExs, bComs, bAppCapabilities, bAppPaths, bSwClients, bSxSs, bServices, bFonts, bEnvs, bObjs, bScripts, B_BigFix };
            Path[] navMarkers = { AM_Summary, AM_Apps, AM_Shortcuts, AM_FTA, AM_URL, AM_BPL, AM_AX, AM_SHEX, AM_COM, AM_AC, AM_AP, AM_SWC, AM_SXS, AM_SVC, AM_FONT, AM_ENV, AM_OBJ, AM_SCRIPT, AM_BIGFIX };
            TextBlock[] navCounts = { null, AVN_Apps, AVN_Shortcuts, AVN_FTA, AVN_URL, AVN_BPL, AVN_AX, AVN_SHEX, AVN_COM, AVN_AC, AVN_AP, AVN_SWC, AVN_SXS, AVN_SVC, AVN_FONT, AVN_ENV, AVN_OBJ, AVN_SCRIPT, null };
            string[] navNames = { "Summary", "Applications", "Shortcuts", "FTAs / ProgIDs", "URL Protocols", "Browser Plug-ins", "ActiveX", "Shell Extensions", "COM", "App Capabilities", "App Paths", "Software Clients", "SxS / VC++ Runtimes", "Services", "Fonts", "Environment", "Kernel Objects", "Scripts", "Fix Script" };
            for (int i = 0; i < navButtons.Length; i++)
            {
                StackPanel entry = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4, 2, 4, 2) };
                navMarkers[i].Data = Geometry.Parse("M0,0 L10,6 L0,12 Z");
                navMarkers[i].Fill = Brushes.SteelBlue;
                navMarkers[i].VerticalAlignment = VerticalAlignment.Center;
                entry.Children.Add(new Border { Width = 14, Child = navMarkers[i] });
                navButtons[i].Content = navNames[i];
                navButtons[i].Width = 140;
                entry.Children.Add(navButtons[i]);
                if (navCounts[i] != null)
                {
                    navCounts[i].MinWidth = 48;
                    navCounts[i].TextAlignment = TextAlignment.Right;
                    navCounts[i].Padding = new Thickness(2, 2, 4, 2);
                    navCounts[i].Margin = new Thickness(4, 0, 0, 0);
                    entry.Children.Add(navCounts[i]);
                }
                DockPanel.SetDock(entry, Dock.Top);
                ButtonArea.Children.Add(entry);
            }
            // DisplayBigFix enables the fix entry only when some fix applies, else sets a tooltip.
            B_BigFix.IsEnabled = false;
            ToolTipService.SetShowOnDisabled(B_BigFix, true);

            StackPanel summary = new StackPanel();
            AVD_ZipSummary_Stuff.Children.Add(Table(new[] { "Compressed", "Uncompressed", "Ratio" },
                new[] { "AppV file", "Central Directory", "AppxBlockMap.xml", "StreamMap.xml", "AppxManifest.xml", "FilesystemMetadata.xml", "PackageHistory.xml", "Registry.dat", "Registry64.dat", "SequencerTemplate.appvt" },
                AVS_Arch1, AVS_Arch2, AVS_Arch3, AVS_CD1, AVS_CD2, AVS_CD3, AVS_BM1, AVS_BM2, AVS_BM3, AVS_SM1, AVS_SM2, AVS_SM3, AVS_AxM1, AVS_AxM2, AVS_AxM3,
                AVS_Meta1, AVS_Meta2, AVS_Meta3, AVS_PH1, AVS_PH2, AVS_PH3, AVS_Reg1, AVS_Reg2, AVS_Reg3, AVS_Reg641, AVS_Reg642, AVS_Reg643, AVS_Template1, AVS_Template2, AVS_Template3));
            summary.Children.Add(new GroupBox { Header = "Sizes", Content = AVD_ZipSummary_Stuff, Margin = new Thickness(2) });
            AVD_SummaryConfig.Children.Add(Pairs("COM Mode:", AVC_ComMode, "COM InProc Publishing:", AVC_ComInProc, "COM OutOfProc Publishing:", AVC_ComOutProc,
                "Named Kernel Objects:", AVC_ObjMode, "VFS Write Mode:", AVC_VFSWRITE, "InProcessExt Mode:", AVC_InProcExt, "Architecture:", AVC_Bitness,
                "Minimum Client OS:", AVC_OsMinimum, "Client OS Limits:", AVC_OsLimited, "Custom Sequencer Template:", AVC_CustomTemplate));
            summary.Children.Add(new GroupBox { Header = "Configuration", Content = AVD_SummaryConfig, Margin = new Thickness(2) });
            WrapPanel counts = new WrapPanel();
            bViewFiles.Content = "View Virtual Files...";
            counts.Children.Add(Group("Files", "Central Directory Entries:", AVS_CDEntries, "Empty Folders:", AVS_FldrsEmpty, "Opaque Folders:", AVS_FldsrOpaque,
                "Longest File Path:", AVS_LongestFilePath, bViewFiles));
            bViewRegistry.Content = "View Virtual Registry...";
            counts.Children.Add(Group("Registry", "Merge Keys:", AVS_RegistryKeysMerge, "Override Keys:", AVS_RegistryKeysOverride, "Deleted Keys:", AVS_RegistryDeletionKeys,
                "Values:", AVS_RegistryValues, "Deleted Values:", AVS_RegistryDeletionValues, bViewRegistry));
            TextNotAddedDotNet.Text = "The package is not added to this client, so its .NET files cannot be examined.";
            ButtonExamineDotNet.Content = "Examine .NET";
            ButtonViewDotNet.Content = "View .NET...";
            counts.Children.Add(Group(".NET", "GAC dlls:", AVS_GAC_DLL, "GAC_32 dlls:", AVS_GAC32_DLL, "GAC_64 dlls:", AVS_GAC64_DLL, "GAC_MSIL dlls:", AVS_GAC_MSIL_DLL,
                "v2 Native Image dlls/Aux:", AVS_V2_DLL, "v2 Native Image exes/Aux:", AVS_V2_EXE, "v4 Native Image dlls/Aux:", AVS_V4_DLL, "v4 Native Image exes/Aux:", AVS_V4_EXE,
                "Non-GAC exes/in package:", AVS_NET_EXE, "Non-GAC dlls/in package:", AVS_NET_DLL, "Needs .NET 1.0:", AVS_NET_NeedsV10, "Needs .NET 1.1:", AVS_NET_NeedsV11,
                "Needs .NET 2:", AVS_NET_NeedsV2, "Needs .NET 3.5:", AVS_NET_NeedsV3, "Needs .NET 4:", AVS_NET_NeedsV4, "Needs .NET 8:", AVS_NET_NeedsV8,
                TextNotAddedDotNet, ButtonExamineDotNet, ButtonViewDotNet, DotNetWhenCached));
            counts.Children.Add(new GroupBox { Header = "Office Plug-ins", Margin = new Thickness(2), Content = Table(new[] { "Count", "Overrides" },
                new[] { "Word", "Excel", "InfoPath", "PowerPoint", "Outlook", "Visio", "Project" },
                AVS_Off_Word_Count, AVS_Off_Word_ORide, AVS_Off_Excel_Count, AVS_Off_Excel_ORide, AVS_Off_InfoPath_Count, AVS_Off_InfoPath_ORide,
                AVS_Off_PowerPoint_Count, AVS_Off_PowerPoint_ORide, AVS_Off_Outlook_Count, AVS_Off_Outlook_ORide, AVS_Off_Visio_Count, AVS_Off_Visio_ORide,
                AVS_Off_Project_Count, AVS_Off_Project_ORide) });
            counts.Children.Add(Group("Unsupported", "Device Drivers:", AVS_DeviceDriver, "WMI Providers:", AVS_UNSP_WMI_Count, "Scheduled Tasks:", AVS_UNSP_SchedTask_Count,
                "Run Keys:", AVS_UNSP_RunKey_Count, "RunOnce Keys:", AVS_UNSP_RunOnceKey_Count));
            counts.Children.Add(Group("Interesting but Supported", "Registry Policies:", AVS_RegistryPolicyValues, "Installer Cache Files:", AVS_InstallerCacheFiles));
            AVD_Summary_Counts.Children.Add(counts);
            summary.Children.Add(AVD_Summary_Counts);
            AVD_Summary.Children.Add(new ScrollViewer { Content = summary });
            panels.Children.Add(AVD_Summary);

            Section(panels, AVDisp_Apps, DISP_APPS_TotalCount, DISP_APPS_NonAppsCount, DISP_APPS_DllCount, DISP_APPS_Nx86sCount, DISP_APPS_Nx64sCount, DISP_APPS_NAnyCPUsCount,
                DISP_APPS_NUnksCount, DISP_DLLS_Nx86sCount, DISP_DLLS_Nx64sCount, DISP_DLLS_NAnyCPUsCount, DISP_DLLS_NUnksCount, DISP_APPS_NRequireAdminCount, DISP_APPS_NUIAccess,
                AVD_Apps, AVD_NonApps, AVD_NonAppDlls);
            Section(panels, AVDisp_Shortcuts, DISP_SHORTS_TotalCount, DISP_SHORTS_UniqueCount, DISP_SHORTS_StartPinCount, DISP_SHORTS_BadCount, AVD_Shortcuts);
            Section(panels, AVDisp_Ftas, DISP_FTAS_TotalCount, DISP_FTAS_Extensions, DISP_FTAS_ExtensionsNormal, DISP_FTAS_ExtensionsSpecial, DISP_FTAs_ProgIDs, DISP_FTAs_BadProgIDs,
                AVD_FTAsOnly, AVD_ProgIdsOnly);
            Section(panels, AVDisp_Urls, DISP_URLS_TotalCount, AVD_Urls);
            Section(panels, AVDisp_Bpls, DISP_BPLS_TotalCount, DISP_BPLS_nEB, DISP_BPLS_nTB, DISP_BPLS_nBHO, DISP_BPLS_nBE, DISP_BPLS_nBE_Com, DISP_BPLS_nBE_Script, DISP_BPLS_nBE_Exec,
                DISP_BPLS_nBCM, DISP_BPLS_nOther, AVD_Bpls);
            Section(panels, AVDisp_Axs, DISP_AXS_TotalCount, DISP_AXS_n86, DISP_AXS_n64, DISP_AXS_nPre, DISP_AXS_nFext, AVD_Axs);
            Section(panels, AVDisp_ShellExts, SEXT_TotalCount, SEXT_ColumnHandlers, SEXT_ContextHandlers, SEXT_CopyHookHandlers, SEXT_DataObjectsHandlers, SEXT_DragDropHandlers,
                SEXT_DropTargetHandlers, SEXT_IconHandlers, SEXT_IconOverlayHandlers, SEXT_ImageHandlers, SEXT_InfoTipHandlers, SEXT_PropertySheetHandlers, SEXT_ThumbNailImageHandlers,
                SEXT_ShellLinkAnsiHandlers, SEXT_ShellLinkHandlers, SEXT_OtherHandlers, AVD_Sexts);
            // DisplayNewComs only writes DISP_DCOM when DCOM is found.
            DISP_DCOM.Text = "No DCOM";
            Section(panels, AVDisp_Com, DISP_COM, DISP_COM_Internal, DISP_COM_External, DISP_COM_Interfaces, DISP_COM_FtaRelated, DISP_COM_Flotsam, DISP_COM_X86, DISP_COM_X64,
                DISP_DCOM, AVD_Coms);
            Section(panels, AVDisp_AppCaps, DISP_AC_TotalCount, DISP_AC_nNative, DISP_AC_nWow, DISP_AC_nFta, DISP_AC_nUrl, DISP_AC_nMime, AVD_AppCaps);
            Section(panels, AVDisp_AppPaths, DISP_AP_TotalCount, DISP_AP_Search, DISP_AP_Path, AVD_AppPaths);
            Section(panels, AVDisp_SoftClients, DISP_SC_TotalCount, DISP_SC_EMAILCOUNT, DISP_SC_BROWSERCOUNT, DISP_SC_MEDIAPLAYERCOUNT, DISP_SC_INSTANTMESSAGINGCOUNT,
                DISP_SC_JAVAVIRTUALMACHINECOUNT, AVD_SoftClients);
            Section(panels, AVDisp_SxSs, DISP_SXS_TotalCount, DISP_SXS_FILECOUNT, DISP_VCS_TotalCount, DISP_VCS_x86Count, DISP_VCS_x64Count, DISP_VCS_INCOMPAT, DISP_VCS_SECWARN,
                AVD_SxSs, AVD_VCRuntimes);
            AVD_ServicesUnsupportedLabel.Content = "Services found only in the virtual registry (not supported):";
            Section(panels, AVDisp_Services, DISP_SVC_TotalCount, DISP_SVC_AUTO, DISP_SVC_DISABLED, DISP_SVC_MANUAL, DISP_SVC_DEPS, DISP_SVC_IGNORED,
                AVD_Services, AVD_ServicesUnsupportedLabel, AVD_ServicesUnsupported);
            Section(panels, AVDisp_Fonts, DISP_FONTS_TotalCount, DISP_FONTS_DelayLoadCount, DISP_FONTS_SupportedCount, AVD_Fonts);
            Section(panels, AVDisp_EnvVars, DISP_ENVS_TotalCount, DISP_ENVS_IncludeCount, DISP_ENVS_DeleteCount, AVD_EnvVars);
            Section(panels, AVDisp_Objs, DISP_OBJS_CONFIG, AVD_Objs);
            Section(panels, AVDisp_Scripts, Pairs("Add:", DISP_SCR_Add), Pairs("Remove:", DISP_SCR_REMOVE), Pairs("Publish (Global):", DISP_SCR_PUB_GLOBAL),
                Pairs("Unpublish (Global):", DISP_SCR_UNPUB_GLOBAL), Pairs("Publish (User):", DISP_SCR_PUB_USER), Pairs("Unpublish (User):", DISP_SCR_UNPUB_USER),
                Pairs("StartVirtualEnvironment:", DISP_SCR_START_VE), Pairs("TerminateVirtualEnvironment:", DISP_SCR_TERM_VE), Pairs("StartProcess:", DISP_SCR_START_APP),
                Pairs("ExitProcess:", DISP_SCR_TERM_APP), AVD_Scripts);

            // Row properties bound by each list; "list/member" shows one line per item of a nested list.
            Columns(AVD_Apps, "Name", "name", "Target", "target", "ApplicationId", "applicationid", "Bitness", "bitness", "Subsystem", "subsystem",
                "Run Level", "runlevel", "UIAccess", "uiaccess", "Warnings", "mywarnings");
            Columns(AVD_NonApps, "Path", "path", "Bitness", "bitness", "Subsystem", "subsystem", "Run Level", "runlevel", "UIAccess", "uiaccess", "Warnings", "mywarnings");
            Columns(AVD_NonAppDlls, "Path", "path", "Bitness", "bitness");
            Columns(AVD_Shortcuts, "File", "file", "Target", "target", "Arguments", "arguments", "Working Directory", "workingdirectory", "Icon", "icon",
                "Description", "description", "ApplicationId", "applicationid", "AppUserModelId", "appusermodelid", "Problems", "shortcutisbad");
            Columns(AVD_FTAsOnly, "Extension", "extensionname", "Friendly Name", "friendlytypename", "Content Type", "contenttype", "Perceived Type", "perceivedtype",
                "ProgIDs", "ProgIDList", "Shell Commands", "ShellCommandsList", "Shell Extensions", "ShellExList", "ShellNew", "ShellNew", "Open With", "OpenWithList",
                "Persistent Handler", "persistenthandler");
            Columns(AVD_ProgIdsOnly, "ProgID", "progidname", "Description", "description", "Friendly Name", "friendlytypename", "EditFlags", "editflags",
                "Default Icon", "defaulticon", "CLSID", "clsid", "CurVer", "curver", "Shell Commands", "ShellCommandsList", "Shell Extensions", "ShellExList", "ShellNew", "ShellNew");
            Columns(AVD_Urls, "Name", "name", "Description", "description", "Default Icon", "defaulticon", "Friendly Name", "friendlytypename", "EditFlags", "editflags",
                "ShellFolder", "shellfolder", "Source Filter", "sourcefilter", "AppUserModelId", "appusermodelid", "Original URL Encoding", "useoriginalurlencoding",
                "Default Command", "sc_DefaultCommand", "Commands", "sc/sc_smc_commandline");
            Columns(AVD_Bpls, "Category", "category", "Subcategory", "subcategory", "Type", "mysubsubcategory", "Warnings", "mywarnings", "ApplicationId", "applicationid", "Details", "details");
            Columns(AVD_Axs, "ApplicationId", "applicationId", "ClassId", "classid", "x86", "x86_present", "x86 PreApproved", "x86_preapproved", "x86 File Extensions", "x86_fileextensions/name",
                "x86 MimeDatabase", "x86_has_mimedatabase", "x86 IE", "x86_has_internetexplorer", "x64", "x64_present", "x64 PreApproved", "x64_preapproved",
                "x64 File Extensions", "x64_fileextensions/name", "x64 MimeDatabase", "x64_has_mimedatabase", "x64 IE", "x64_has_internetexplorer", "COM", "hasCom",
                "ProgIds", "ComProgIds/", "AppIds", "ComAppIds/", "TypeLibraries", "ComTypeLibraries/");
            Columns(AVD_Sexts, "Category", "category", "Subcategory", "subcategory", "CLSID", "clsid", "Details", "AdditionalDetails/stuff");
            Columns(AVD_Coms, "Entry Type", "EntryType", "Sub Type", "SubType", "ClassId", "ClassIdOrEquiv", "Name", "Name", "Detail 1", "detail1", "Detail 2", "detail2",
                "Detail 3", "detail3", "Usage", "Usage", "x86", "has_x86", "x64", "has_x64", "ProgIds", "has_progids", "TypeLibraries", "has_typelibraries", "AppIds", "has_appids");
            Columns(AVD_AppCaps, "Name", "name", "Path", "path", "Capabilities", "combinedcaplist/name");
            Columns(AVD_AppPaths, "Name", "Name", "Default", "Default", "Paths", "Paths", "ApplicationId", "ApplicationID", "Can Accept URL", "CanAcceptURL", "Save URL", "SaveURL");
            Columns(AVD_SoftClients, "Type", "type", "Details", "details");
            Columns(AVD_SxSs, "Name", "Name", "Type", "Type", "Language", "Language", "Architecture", "ProcessorArchitecture", "Version", "Version",
                "PublicKeyToken", "PublicKeyToken", "Manifest", "ManifestFile", "Files", "payloadfiles/File");
            Columns(AVD_VCRuntimes, "File", "ShortName", "Version", "Version", "Build", "VcBuild", "Architecture", "Architecture", "Known Vulnerability", "KnownVulnerability",
                "Incompatible", "Incompatible", "Notes", "Notes", "Path", "Filename");
            string[] serviceColumns = { "Name", "name", "Display Name", "displayname", "Description", "description", "Image Path", "imagepath", "Start", "starttype",
                "Type", "servicetype", "Account", "objectname", "Depends On", "dependentServiceList/name" };
            Columns(AVD_Services, serviceColumns);
            Columns(AVD_ServicesUnsupported, serviceColumns);
            Columns(AVD_Fonts, "Path", "path", "DelayLoad", "delayload", "Not Installed", "notinstalled", "Installed", "installed");
            Columns(AVD_EnvVars, "Type", "type", "Name", "name", "Value", "value");
            Columns(AVD_Objs, "Objects not isolated", ".");
            Columns(AVD_Scripts, "Type", "type", "Details", "details");

            StackPanel fixes = new StackPanel();
            fixes.Children.Add(new TextBlock { Text = "The fix script applies the selected fixes after the package is published; it uses the PassiveInstall PowerShell module.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) });
            Rad_Fix4HKCU.Content = "Write the registry fixes to HKCU (package published to the user) instead of HKLM";
            Rad_Fix4HKCU.Margin = new Thickness(4);
            fixes.Children.Add(Rad_Fix4HKCU);
            ButtonGenerateBigFix.Content = "Generate Fix Script...";
            ButtonGenerateBigFix.HorizontalAlignment = HorizontalAlignment.Left;
            ButtonGenerateBigFix.Margin = new Thickness(4);
            fixes.Children.Add(ButtonGenerateBigFix);
            Fix(fixes, Rad_FixShortcut, "Shortcuts", Expander_Fix_Shortcut, Area_Fix_Shortcut,
                "Shortcuts that target a .cmd, .bat or .reg file, or whose name ends with a space, do not work; the script repairs them in the Start Menu.");
            Fix(fixes, Rad_FixApplicationCapabilities, "Application Capabilities", Expander_Fix_ApplicationCapabilities, Area_Fix_ApplicationCapabilities,
                "The package has file type associations but no Application Capabilities; the script registers capabilities for them so that they can be chosen in Default Programs.");
            Fix(fixes, Rad_FixAppPath, "App Paths", Expander_Fix_AppPath, Area_Fix_AppPath,
                "Adds an App Path for application exes so that Start Menu search finds them.");
            Fix(fixes, Rad_FixPath, "Path variable", Expander_Fix_Path, Area_Fix_Path,
                "The package changes the Path variable; the script makes the change as App Paths of the applications instead.");
            Fix(fixes, Rad_FixPolicies, "Registry policies", Expander_Fix_Policies, Area_Fix_Policies,
                "Removes the registry policy items that the package holds.");
            SomeInstallerCacheFilesReferenced.Text = "Note: Some files in the installer cache are referenced (by shortcut icons or fonts) and are left in place.";
            Fix(fixes, Rad_FixInstallerCache, "Installer cache files", Expander_Fix_InstallerCache, Area_Fix_InstallerCache,
                "Removes the files under Windows\\Installer in the package that nothing references.", SomeInstallerCacheFilesReferenced);
            Fix(fixes, Rad_FixServiceAccounts, "Service accounts", Expander_Fix_ServiceAccounts, Area_Fix_ServiceAccounts,
                "Virtual services that log on with another account than LocalSystem are ignored by the client; the script sets them to LocalSystem.");
            CouldNotExamineDotNet.Text = "The .NET files could not be examined: the package must be published to this client.";
            Fix(fixes, Rad_FixDotNet, ".NET native images", Expander_Fix_DotNet, Area_Fix_DotNet,
                "Generates native images (ngen) for the package's .NET files that have none in the package.", CouldNotExamineDotNet);
            AVDisp_BigFix.Children.Add(new ScrollViewer { Content = fixes });
            panels.Children.Add(AVDisp_BigFix);
        }

        /// <summary>
        /// A two-column grid of caption and value. Each string is the caption of the element that
        /// follows it; an element without a caption spans both columns.
        /// </summary>
        private static Grid Pairs(params object[] items)
        {
            // Two auto-width columns: captions go in column 0 and values in column 1.
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Holds the caption waiting for the next element. If two strings come in a row, only
            // the second is used, and a trailing string with no element after it is dropped.
            string caption = null;
            foreach (object item in items)
            {
                if (item is string text)
                {
                    caption = text;
                    continue;
                }
                // Every item that is not a string must be a FrameworkElement, or this cast throws
                // InvalidCastException.
                FrameworkElement element = (FrameworkElement)item;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Each element gets its own new row, so its index is the last row just added.
                int row = grid.RowDefinitions.Count - 1;
                // Overwrites any margin or alignment the caller set on the element before the
                // call.
                element.Margin = new Thickness(2);
                element.HorizontalAlignment = HorizontalAlignment.Left;
                // The caption label stays in the default column 0, and the element moves to column
                // 1. For example, Pairs("Add:", DISP_SCR_Add) gives a single row: "Add:" on the
                // left and the value on the right.
                if (caption != null)
                {
                    TextBlock label = new TextBlock { Text = caption, FontWeight = FontWeights.Bold, Margin = new Thickness(2, 2, 8, 2) };
                    Grid.SetRow(label, row);
                    grid.Children.Add(label);
                    Grid.SetColumn(element, 1);
                }
                else
                {
                    // An element with no caption, such as the View buttons at the end of a Group,
                    // spans both columns.
                    Grid.SetColumnSpan(element, 2);
                }
                Grid.SetRow(element, row);
                grid.Children.Add(element);
                // Clears the caption so it applies to exactly one element.
                caption = null;
            }
            return grid;
        }

        /// <summary>
        /// Top alignment stops a short group from stretching to the height of the tallest group in
        /// its WrapPanel row.
        /// </summary>
        private static GroupBox Group(string header, params object[] items)
        {
            return new GroupBox { Header = header, Content = Pairs(items), Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Top };
        }

        /// <summary>
        /// A grid with a caption row and a caption column; the cells are given row by row.
        /// </summary>
        private static Grid Table(string[] columnCaptions, string[] rowCaptions, params TextBlock[] cells)
        {
            // Row 0 and column 0 hold the captions, so the grid is one larger than the caption
            // arrays in each direction.
            Grid grid = new Grid();
            for (int c = 0; c <= columnCaptions.Length; c++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            for (int r = 0; r <= rowCaptions.Length; r++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (int c = 0; c <= columnCaptions.Length; c++)
                {
                    // Caption cells are created here, and the top-left one has empty text. A data
                    // cell at row r and column c is cells[(r-1)*columns+c-1]. For the sizes table
                    // with 3 columns, r=2 and c=1 give index 3, which is AVS_CD1. There must be at
                    // least rows×columns cells, or the lookup throws IndexOutOfRangeException.
                    TextBlock cell = (r == 0 || c == 0) ? new TextBlock { FontWeight = FontWeights.Bold, Text = (r == 0) ? (c == 0 ? "" : columnCaptions[c - 1]) : rowCaptions[r - 1] }
                        : cells[(r - 1) * columnCaptions.Length + c - 1];
                    // Sets the margin on every cell, overwriting any margin a passed cell already
                    // had.
                    cell.Margin = new Thickness(4, 2, 8, 2);
                    // Right-aligns every column after the caption column, including its header
                    // caption, so the numbers line up.
                    if (c > 0) cell.TextAlignment = TextAlignment.Right;
                    Grid.SetRow(cell, r);
                    Grid.SetColumn(cell, c);
                    grid.Children.Add(cell);
                }
            }
            return grid;
        }

        /// <summary>
        /// Fills a detail panel: its counts wrap along the top and its lists share the rest, one
        /// row each, with a label (if any) in a row of its own. The panel then joins the others
        /// in the one cell of host.
        /// </summary>
        private static void Section(Grid host, DockPanel panel, params FrameworkElement[] items)
        {
            // Counts go into a wrapping strip and lists into a grid of rows. Items are sorted by
            // their type, not by their position in the argument list.
            WrapPanel counts = new WrapPanel();
            Grid lists = new Grid();
            foreach (FrameworkElement item in items)
            {
                // Each ListView gets a star row, so two lists split the height equally. A Label
                // gets an auto row sized to its text.
                if (item is ListView || item is Label)
                {
                    lists.RowDefinitions.Add(new RowDefinition { Height = (item is ListView) ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
                    Grid.SetRow(item, lists.RowDefinitions.Count - 1);
                    lists.Children.Add(item);
                }
                else
                {
                    // Any other element, a TextBlock or a Pairs grid, joins the count strip. Its
                    // margin is overwritten here.
                    item.Margin = new Thickness(4, 2, 12, 2);
                    if (item is TextBlock count) count.Padding = new Thickness(2, 0, 2, 0);
                    counts.Children.Add(item);
                }
            }
            // Counts dock at the top. The lists grid is added last, so the DockPanel's default
            // LastChildFill gives it the remaining space.
            DockPanel.SetDock(counts, Dock.Top);
            panel.Children.Add(counts);
            panel.Children.Add(lists);
            // Panels are added with no row or column set, so they all share the host's single cell
            // and lie on top of each other.
            host.Children.Add(panel);
        }

        /// <summary>
        /// Gives a list a GridView with one column per header and path pair. A path "list/member"
        /// shows the member of each item of a nested list, one per line.
        /// </summary>
        private static void Columns(ListView list, params string[] headersAndPaths)
        {
            GridView view = new GridView();
            // Reads pairs of header and path. A trailing header with no path is ignored.
            for (int i = 0; i + 1 < headersAndPaths.Length; i += 2)
            {
                GridViewColumn column = new GridViewColumn { Header = headersAndPaths[i] };
                // Splits on '/'. Only the first two parts are used.
                string[] path = headersAndPaths[i + 1].Split('/');
                if (path.Length == 1)
                {
                    // A plain path binds the cell text to that property of the row item. "." binds
                    // the item itself, as the AVD_Objs column does.
                    column.DisplayMemberBinding = new Binding(path[0]);
                }
                else
                {
                    // A nested path such as "x86_fileextensions/name" uses an ItemsControl. Its
                    // ItemsSource is bound to the list, and its DisplayMemberPath names the member
                    // to show. The ItemsControl's default vertical panel puts one item on each
                    // line.
                    FrameworkElementFactory nested = new FrameworkElementFactory(typeof(ItemsControl));
                    nested.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path[0]));
                    nested.SetValue(ItemsControl.DisplayMemberPathProperty, path[1]);
                    // The factory becomes the VisualTree of the cell template, so every row builds
                    // its own ItemsControl.
                    column.CellTemplate = new DataTemplate { VisualTree = nested };
                }
                view.Columns.Add(column);
            }
            list.View = view;
        }

        /// <summary>
        /// Builds one expandable fix entry and appends it to host. The entries stack in the order
        /// Fix is called, below the HKCU checkbox and the generate button.
        /// </summary>
        private static void Fix(Panel host, CheckBox rad, string caption, Expander expander, StackPanel area, string text, TextBlock note = null)
        {
            rad.Content = caption;
            // The checkbox serves as the expander header, so the fix's toggle stays visible while
            // its description is collapsed.
            expander.Header = rad;
            expander.Margin = new Thickness(4);
            // The description comes first. Its 24-unit left indent sets it apart from the header.
            area.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(24, 2, 4, 2) });
            // An optional note is added after the description with the same wrapping and indent.
            if (note != null)
            {
                note.TextWrapping = TextWrapping.Wrap;
                note.Margin = new Thickness(24, 2, 4, 2);
                area.Children.Add(note);
            }
            expander.Content = area;
            host.Children.Add(expander);
        }
    }
}
