using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace AppV_Manage
{
    /// <summary>
    /// Package statistics popup. Holds the named elements of the window and
    /// wires their click handlers.
    /// </summary>
    public partial class PkgStatsPopup : Window
    {
        /// <summary>
        /// Header fields for the package's identity. CONVERTED_NOTE is a Label rather than a
        /// TextBlock, so it is set through Content, not Text.
        /// </summary>
        internal TextBlock AppVFileName;
        internal TextBlock AppVPVAD;
        internal Label CONVERTED_NOTE;
        internal TextBlock AppVGUID;
        internal TextBlock AppVVerGUID;
        internal TextBlock AppVVersion;
        internal Grid PrimarySection7;
        internal DockPanel ButtonArea;

        /// <summary>
        /// Each navigation entry below pairs a Path marker (AM_) with a count TextBlock (AVN_) and
        /// is created right after its button in InitializeComponent. The summary and fix entries
        /// have a marker but no count field. Keep this pairing and order when adding a section, so
        /// that the marker, the count and the button stay together.
        /// </summary>
        internal Path AM_Summary;
        internal Path AM_Apps;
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
        /// B_BigFix is the only navigation button kept in a field. The other navigation buttons are
        /// created and wired, but their references are discarded, so they cannot be reached later
        /// from this class.
        /// </summary>
        internal Button B_BigFix;
        internal Path AM_BIGFIX;

        /// <summary>
        /// Summary panel fields. The 1/2/3 suffixes form parallel triples per row (Arch, CD, BM,
        /// SM, AxM, Meta, PH, Reg, Reg64, Template); a new row needs all three fields declared and
        /// created.
        /// </summary>
        internal DockPanel AVD_Summary;
        internal DockPanel AVD_Summary_Counts;
        internal DockPanel AVD_ZipSummary_Stuff;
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
        /// The cached-.NET list sits together with the examine and view buttons, which are the only
        /// summary buttons stored in fields. This lets their state be changed after creation.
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
        internal TextBlock TextNotAddedDotNet;
        internal Button ButtonExamineDotNet;
        internal Button ButtonViewDotNet;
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
        /// Each detail section below is a DockPanel (AVDisp_) followed by its count TextBlocks and
        /// one or more ListViews. Fields are declared in the same order they are created in
        /// InitializeComponent, which keeps the two lists easy to check against each other.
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
        /// The unsupported-services label and list are kept in their own fields, apart from
        /// AVD_Services, so they can be handled separately from the main service list.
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
        /// The fix panel pairs each CheckBox (Rad_Fix) with an Expander and a StackPanel area of
        /// the same suffix. Rad_Fix4HKCU has no expander or area of its own. ButtonGenerateBigFix
        /// is kept in a field, so it can be reached after creation.
        /// </summary>
        internal DockPanel AVDisp_BigFix;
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
        /// This TextBlock is created inside the installer-cache fix group and belongs with that
        /// group.
        /// </summary>
        internal TextBlock SomeInstallerCacheFilesReferenced;
        internal Expander Expander_Fix_ServiceAccounts;
        internal StackPanel Area_Fix_ServiceAccounts;
        internal Expander Expander_Fix_DotNet;
        internal StackPanel Area_Fix_DotNet;
        /// <summary>
        /// This TextBlock is created inside the .NET fix group and belongs with that group.
        /// </summary>
        internal TextBlock CouldNotExamineDotNet;

        /// <summary>
        /// Creates a button whose only setup is the Click subscription. The handler is attached
        /// before the button is returned, so a caller never sees an unwired button. Nothing here
        /// adds the button to a panel or sets its content; any placement has to be done by whoever
        /// holds the result.
        /// </summary>
        private static Button NewButton(RoutedEventHandler handler)
        {
            Button button = new Button();
            // The handlers passed in are instance methods of this window, so each button's
            // delegate holds a reference to the window for as long as the button is alive.
            button.Click += handler;
            return button;
        }

        /// <summary>
        /// Only constructs the named elements and wires their handlers. It does not parent, size or
        /// lay out anything, so every field is non-null after this runs, but none of them is in the
        /// visual tree because of this method alone. Code that reads these fields must run after
        /// this method, or it will hit null references.
        /// </summary>
        private void InitializeComponent()
        {
            AppVFileName = new TextBlock();
            NewButton(SaveReport_Button_MouseLeftButtonUp);
            AppVPVAD = new TextBlock();
            CONVERTED_NOTE = new Label();
            AppVGUID = new TextBlock();
            AppVVerGUID = new TextBlock();
            AppVVersion = new TextBlock();
            PrimarySection7 = new Grid();
            ButtonArea = new DockPanel();

            NewButton(LV_Summary_MouseLeftButtonUp);
            AM_Summary = new Path();
            NewButton(LV_Apps_MouseLeftButtonUp);
            AM_Apps = new Path();
            AVN_Apps = new TextBlock();
            NewButton(LV_Shortcuts_MouseLeftButtonUp);
            AM_Shortcuts = new Path();
            AVN_Shortcuts = new TextBlock();
            NewButton(LV_FTAs_MouseLeftButtonUp);
            AM_FTA = new Path();
            AVN_FTA = new TextBlock();
            NewButton(LV_URLs_MouseLeftButtonUp);
            AM_URL = new Path();
            AVN_URL = new TextBlock();
            NewButton(LV_BPLs_MouseLeftButtonUp);
            AM_BPL = new Path();
            AVN_BPL = new TextBlock();
            NewButton(LV_Axs_MouseLeftButtonUp);
            AM_AX = new Path();
            AVN_AX = new TextBlock();
            NewButton(LV_ShellExs_MouseLeftButtonUp);
            AM_SHEX = new Path();
            AVN_SHEX = new TextBlock();
            NewButton(LV_Coms_MouseLeftButtonUp);
            AM_COM = new Path();
            AVN_COM = new TextBlock();
            NewButton(LV_AppCapabilities_MouseLeftButtonUp);
            AM_AC = new Path();
            AVN_AC = new TextBlock();
            NewButton(LV_AppPaths_MouseLeftButtonUp);
            AM_AP = new Path();
            AVN_AP = new TextBlock();
            NewButton(LV_SwClients_MouseLeftButtonUp);
            AM_SWC = new Path();
            AVN_SWC = new TextBlock();
            NewButton(LV_SxSs_MouseLeftButtonUp);
            AM_SXS = new Path();
            AVN_SXS = new TextBlock();
            NewButton(LV_Services_MouseLeftButtonUp);
            AM_SVC = new Path();
            AVN_SVC = new TextBlock();
            NewButton(LV_Fonts_MouseLeftButtonUp);
            AM_FONT = new Path();
            AVN_FONT = new TextBlock();
            NewButton(LV_Envs_MouseLeftButtonUp);
            AM_ENV = new Path();
            AVN_ENV = new TextBlock();
            NewButton(LV_Objs_MouseLeftButtonUp);
            AM_OBJ = new Path();
            AVN_OBJ = new TextBlock();
            NewButton(LV_Scripts_MouseLeftButtonUp);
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
            NewButton(Click_ViewVirtualFiles);
            AVS_RegistryKeysMerge = new TextBlock();
            AVS_RegistryKeysOverride = new TextBlock();
            AVS_RegistryDeletionKeys = new TextBlock();
            AVS_RegistryValues = new TextBlock();
            AVS_RegistryDeletionValues = new TextBlock();
            NewButton(Click_ViewVirtualRegistry);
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
        }
    }
}
