/*
 * Hooks up the main window's controls as WPF loads its markup. MainWindow implements
 * IComponentConnector.Connect, and WPF's XAML loader calls it once for each element in the
 * window's markup that carries a connection id. Each id picks one switch case. That case casts the
 * supplied object to the control type it expects, usually stores it in a named field so the rest
 * of the partial class can reach it, and subscribes that element's events to handlers defined
 * elsewhere in the class. The ids are grouped by tab: publishing, client packages, connection
 * groups, debug, client configuration, PowerShell errors, event viewer, debug event log and
 * configuration. A field declared for one of these controls stays null until the loader has passed
 * its id.
 */
using System.Windows.Controls;
using Gat.Controls;
using AppV_Manage;
using System.Diagnostics;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using Microsoft.Diagnostics.Tracing;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Receives a connection id and the object built for it. Every case uses a direct cast, so
        /// if the element's actual type differs from the type its case expects, an
        /// InvalidCastException is thrown. The ids and element types handled here must therefore
        /// match the markup exactly. Handlers are attached with +=, so a second call with the same
        /// id would subscribe the same handler again, and it would then run twice for each event.
        /// </summary>
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Every case ends in break, so each call runs exactly one case. Ids are matched
            // exactly, and any value without a case of its own goes to default.
            switch (connectionId)
            {
                // Id 1 is the window itself. Only its SizeChanged event is wired, to
                // Window_SizeChanged, and no field is stored for it.
                case 1:
                    ((MainWindow)target).SizeChanged += Window_SizeChanged;
                    break;
                case 2:
                    // The window-level context menu is only stored. Id 3, which follows, is a menu
                    // item whose Click is wired without storing the item in a field.
                    MainContextMenu = (ContextMenu)target;
                    break;
                case 3:
                    ((MenuItem)target).Click += MenuItem_Click_1;
                    break;
                case 4:
                    // TheTabs holds the TabControl. The TabItems stored later use ids 5, 59, 78,
                    // 99, 128, 169, 173, 190, 217 and 268.
                    TheTabs = (TabControl)target;
                    break;

                // Publishing tab
                case 5:
                    // Ids 5 through 58 belong to the publishing tab. Its package list, detail
                    // tree, action buttons and progress bar are all stored here.
                    Publishing = (TabItem)target;
                    break;
                case 6:
                    PublishingGrid = (Grid)target;
                    break;
                case 7:
                    UNCPackages_label1 = (Label)target;
                    break;
                case 8:
                    ((Grid)target).SizeChanged += Unc_SubGrid1_SizeChanged;
                    break;
                case 9:
                    UNCPackageList_label = (Label)target;
                    break;
                case 10:
                    // DG_UncPkgs gets two handlers. SelectionChanged runs when the selected rows
                    // change, and MouseRightButtonUp runs when the right button is released over
                    // the grid.
                    DG_UncPkgs = (DataGrid)target;
                    DG_UncPkgs.SelectionChanged += DG_UncPkgs_SelectionChanged;
                    DG_UncPkgs.MouseRightButtonUp += DG_UncPkgs_MouseRightButtonUp;
                    break;
                case 11:
                    // UncContextMenu is stored without events. Its items, ids 12 through 25, are
                    // each saved to their own field and get their own Click handler.
                    UncContextMenu = (ContextMenu)target;
                    break;
                case 12:
                    UncMi_TMEdit = (MenuItem)target;
                    // These menu items are wired to Click even though the handler names end in
                    // MouseDoubleClick. The handlers therefore run on an ordinary click of the
                    // item, not on a double click.
                    UncMi_TMEdit.Click += UncMi_TMEdit_MouseDoubleClick;
                    break;
                case 13:
                    UncMi_TMEditAutoFix = (MenuItem)target;
                    UncMi_TMEditAutoFix.Click += UncMi_TMEditAutoFix_MouseDoubleClick;
                    break;
                case 14:
                    UncMi_Analyze = (MenuItem)target;
                    UncMi_Analyze.Click += UncMi_Analyze_MouseDoubleClick;
                    break;
                case 15:
                    UncMi_Add = (MenuItem)target;
                    // The plain and "WithCfg" variants, such as UncMi_Add and UncMi_AddWithCfg or
                    // UncMi_Pub2 and UncMi_Pub2WithCfg, each have a separate handler. None of the
                    // handlers for ids 12 through 25 is shared with another case.
                    UncMi_Add.Click += UncMi_Add_MouseDoubleClick_1;
                    break;
                case 16:
                    UncMi_AddWithCfg = (MenuItem)target;
                    UncMi_AddWithCfg.Click += UncMi_AddWithCfg_MouseDoubleClick_1;
                    break;
                case 17:
                    UncMi_Remove = (MenuItem)target;
                    UncMi_Remove.Click += UncMi_Remove_MouseDoubleClick_1;
                    break;
                case 18:
                    UncMi_PubGlobal = (MenuItem)target;
                    UncMi_PubGlobal.Click += UncMi_PubGlobal_MouseDoubleClick_1;
                    break;
                case 19:
                    UncMi_Pub2 = (MenuItem)target;
                    UncMi_Pub2.Click += UncMi_Pub2_MouseDoubleClick_1;
                    break;
                case 20:
                    UncMi_Pub2WithCfg = (MenuItem)target;
                    UncMi_Pub2WithCfg.Click += UncMi_Pub2WithCfg_MouseDoubleClick_1;
                    break;
                case 21:
                    UncMi_UnPub = (MenuItem)target;
                    UncMi_UnPub.Click += UncMi_UnPub_MouseDoubleClick_1;
                    break;
                case 22:
                    UncMi_Load = (MenuItem)target;
                    UncMi_Load.Click += UncMi_Load_MouseDoubleClick_1;
                    break;
                case 23:
                    UncMi_CIPolicy = (MenuItem)target;
                    UncMi_CIPolicy.Click += UncMi_CIPolicy_MouseDoubleClick_1;
                    break;
                case 24:
                    UncMi_ViewCIPolicy = (MenuItem)target;
                    UncMi_ViewCIPolicy.Click += UncMi_ViewCIPolicy_MouseDoubleClick_1;
                    break;
                case 25:
                    UncMi_Repair = (MenuItem)target;
                    UncMi_Repair.Click += UncMi_Repair_MouseDoubleClick_1;
                    break;
                case 26:
                    ((Grid)target).SizeChanged += Unc_SubGrid2_SizeChanged;
                    break;
                case 27:
                    UNCPackageDetail_label = (Label)target;
                    break;
                case 28:
                    treeViewPubDetail = (TreeView)target;
                    // The detail tree gets three handlers. PreviewMouseRightButtonDown is a
                    // tunnelling event, so it runs on the tree before the press reaches the item
                    // under the pointer. MouseRightButtonUp follows when the button is released,
                    // and SelectedItemChanged reports selection changes.
                    treeViewPubDetail.SelectedItemChanged += treeViewUncDet_SelectedItemChanged;
                    treeViewPubDetail.PreviewMouseRightButtonDown += treeViewUncDet_PreviewMouseRightButtonDown;
                    treeViewPubDetail.MouseRightButtonUp += treeViewUncDet_MouseRightButtonUp;
                    break;
                case 29:
                    // This context menu is stored only. Its items, ids 30 through 33, each get
                    // their own Click handler.
                    UncDetailContextMenu = (ContextMenu)target;
                    break;
                case 30:
                    UncDetailMi_EditDep = (MenuItem)target;
                    UncDetailMi_EditDep.Click += UncDetMi_EditDep_MouseDoubleClick;
                    break;
                case 31:
                    UncDetailMi_ViewDep = (MenuItem)target;
                    UncDetailMi_ViewDep.Click += UncDetMi_ViewDep_MouseDoubleClick;
                    break;
                case 32:
                    UncDetailMi_EditUser = (MenuItem)target;
                    UncDetailMi_EditUser.Click += UncDetMi_EditUser_MouseDoubleClick;
                    break;
                case 33:
                    UncDetailMi_ViewUser = (MenuItem)target;
                    UncDetailMi_ViewUser.Click += UncDetMi_ViewUser_MouseDoubleClick;
                    break;
                case 34:
                    // RefreshGrid and the status label that follows are stored with no events.
                    // Only code elsewhere in the class can change them, through these fields.
                    RefreshGrid = (Grid)target;
                    break;
                case 35:
                    Packages_ActionStatusLabel = (Label)target;
                    break;
                case 36:
                    Packages_APUAll_Button = (Button)target;
                    // The three "All" buttons (ids 36 to 38) each have a handler of their own.
                    Packages_APUAll_Button.Click += Packages_APUAll_Click;
                    break;
                case 37:
                    Packages_CIAll_Button = (Button)target;
                    Packages_CIAll_Button.Click += Packages_CIAll_Click;
                    break;
                case 38:
                    Packages_AnalyzeAll_Button = (Button)target;
                    Packages_AnalyzeAll_Button.Click += Packages_AnalyzeAll_Click;
                    break;
                case 39:
                    UNC_Refresh_Button = (Button)target;
                    // Refresh_Button_Click also handles Packages_Refresh_Button (id 77) and
                    // Groups_Refresh_Button (id 88). A change to that one method affects the
                    // refresh buttons on three tabs, and it can tell them apart only by its
                    // sender.
                    UNC_Refresh_Button.Click += Refresh_Button_Click;
                    break;
                case 40:
                    // Grid_UNC_DetailButtons is stored without events. Ids 41 through 52 that
                    // follow are the detailed action buttons.
                    Grid_UNC_DetailButtons = (Grid)target;
                    break;
                case 41:
                    UNC_BDeploy = (Button)target;
                    UNC_BDeploy.Click += UNC_BDeploy_Click;
                    break;
                case 42:
                    UNC_BDeploy2 = (Button)target;
                    // UNC_BDeploy and UNC_BDeploy2 go to two different methods, UNC_BDeploy_Click
                    // and UNC_BDeploy_Click2. UNC_BPublishToMe and UNC_BPublishToMe2 (ids 45 and
                    // 46) are split the same way.
                    UNC_BDeploy2.Click += UNC_BDeploy_Click2;
                    break;
                case 43:
                    UNC_BRemove = (Button)target;
                    UNC_BRemove.Click += UNC_BRemove_Click;
                    break;
                case 44:
                    UNC_BPublishGlobally = (Button)target;
                    UNC_BPublishGlobally.Click += UNC_BPublishGlobally_Click;
                    break;
                case 45:
                    UNC_BPublishToMe = (Button)target;
                    UNC_BPublishToMe.Click += UNC_BPublishToMe_Click;
                    break;
                case 46:
                    UNC_BPublishToMe2 = (Button)target;
                    UNC_BPublishToMe2.Click += UNC_BPublishToMe_Click2;
                    break;
                case 47:
                    UNC_BUnPublish = (Button)target;
                    UNC_BUnPublish.Click += UNC_BUnPublish_Click;
                    break;
                case 48:
                    UNC_BLoad = (Button)target;
                    UNC_BLoad.Click += UNC_BLoad_Click;
                    break;
                case 49:
                    UNC_BCIPolicy = (Button)target;
                    UNC_BCIPolicy.Click += UNC_BCIPolicy_Click;
                    break;
                case 50:
                    UNC_BScan = (Button)target;
                    UNC_BScan.Click += UNC_BScan_Click;
                    break;
                case 51:
                    UNC_BAnalyze = (Button)target;
                    UNC_BAnalyze.Click += UNC_BAnalyze_Click;
                    break;
                case 52:
                    UNC_BRepair = (Button)target;
                    // UNC_BRepair_Click is wired here, to UNC_BRepair2 (id 56) and to
                    // Debug_URepair (id 125). Three buttons across the publishing and debug tabs
                    // therefore share one repair handler.
                    UNC_BRepair.Click += UNC_BRepair_Click;
                    break;
                case 53:
                    // Grid_UNC_SimplifiedButtons is stored without events. Ids 54 through 56 that
                    // follow are the simplified buttons.
                    Grid_UNC_SimplifiedButtons = (Grid)target;
                    break;
                case 54:
                    UNC_BSimpleProcess = (Button)target;
                    UNC_BSimpleProcess.Click += UNC_BSimpleProcess_Click;
                    break;
                case 55:
                    UNC_BSimpleRemove = (Button)target;
                    UNC_BSimpleRemove.Click += UNC_BSimpleRemove_Click;
                    break;
                case 56:
                    UNC_BRepair2 = (Button)target;
                    // This is the second button routed to UNC_BRepair_Click, alongside UNC_BRepair
                    // in case 52.
                    UNC_BRepair2.Click += UNC_BRepair_Click;
                    break;
                case 57:
                    // The processing grid and progress bar are stored only. They get no events, so
                    // any change to their visibility or value comes from code elsewhere through
                    // these fields.
                    UNC_Processing = (Grid)target;
                    break;
                case 58:
                    UNC_Progress = (ProgressBar)target;
                    break;

                // Client packages tab
                case 59:
                    // Ids 59 through 77 belong to the client packages tab.
                    Packages = (TabItem)target;
                    break;
                case 60:
                    Packages_SubGrid0 = (Grid)target;
                    // Unlike the unnamed grids at ids 8 and 26, Packages_SubGrid0 is both stored
                    // and given a SizeChanged handler. Id 66, Packages_SubGrid2, is handled the
                    // same way.
                    Packages_SubGrid0.SizeChanged += Packages_SubGrid0_SizeChanged;
                    break;
                case 61:
                    CLientPackages_label1 = (Label)target;
                    break;
                case 62:
                    Packages_label1 = (Label)target;
                    break;
                case 63:
                    DG_ClientPkgs = (DataGrid)target;
                    // DG_ClientPkgs gets only SelectionChanged. Unlike DG_UncPkgs, no
                    // MouseRightButtonUp handler is attached to it here.
                    DG_ClientPkgs.SelectionChanged += DG_ClientPkgs_SelectionChanged;
                    break;
                case 64:
                    ClientPkgscContextMenu = (ContextMenu)target;
                    break;
                case 65:
                    CliMI_Remove = (MenuItem)target;
                    // CliMI_Remove is the one item stored under ClientPkgscContextMenu in these
                    // cases. Its Click goes to CliMi_Remove_MouseDoubleClick.
                    CliMI_Remove.Click += CliMi_Remove_MouseDoubleClick;
                    break;
                case 66:
                    Packages_SubGrid2 = (Grid)target;
                    Packages_SubGrid2.SizeChanged += Packages_SubGrid2_SizeChanged;
                    break;
                case 67:
                    Packages_label2 = (Label)target;
                    break;
                case 68:
                    DG_ClientPkgDetail = (DataGrid)target;
                    DG_ClientPkgDetail.SelectionChanged += DG_ClientPkgDetail_SelectionChanged;
                    // DG_ClientPkgDetail gets both SelectionChanged and MouseRightButtonUp. Its
                    // context menu is id 69, and that menu's four view-file items are ids 70 to
                    // 73.
                    DG_ClientPkgDetail.MouseRightButtonUp += DG_ClientPkgDetail_MouseRightButtonUp;
                    break;
                case 69:
                    ClientPkgDetailContextMenu = (ContextMenu)target;
                    break;
                case 70:
                    CPD_Mi_ViewFileCAppX = (MenuItem)target;
                    // Each of the four view-file menu items has a separate handler. Changing what
                    // one of them shows does not affect the other three.
                    CPD_Mi_ViewFileCAppX.Click += CPD_MI_ViewFileCAppX_MouseDoubleClick;
                    break;
                case 71:
                    CPD_Mi_ViewFileCDCF = (MenuItem)target;
                    CPD_Mi_ViewFileCDCF.Click += CPD_MI_ViewFileCDCF_MouseDoubleClick;
                    break;
                case 72:
                    CPD_Mi_ViewFileCUCF_G = (MenuItem)target;
                    CPD_Mi_ViewFileCUCF_G.Click += CPD_MI_ViewFileCUCF_G_MouseDoubleClick;
                    break;
                case 73:
                    CPD_Mi_ViewFileCUCF_U = (MenuItem)target;
                    CPD_Mi_ViewFileCUCF_U.Click += CPD_MI_ViewFileCUCF_U_MouseDoubleClick;
                    break;
                case 74:
                    Packages_SubGrid3 = (Grid)target;
                    break;
                case 75:
                    Packages_Cleanout_Button = (Button)target;
                    // The button field is Packages_Cleanout_Button, and its handler is
                    // Packages_Clearout_Click. Both names are used as they stand elsewhere in the
                    // class.
                    Packages_Cleanout_Button.Click += Packages_Clearout_Click;
                    break;
                case 76:
                    Client_ActionStatusLabel = (Label)target;
                    break;
                case 77:
                    Packages_Refresh_Button = (Button)target;
                    // This is the second of the three refresh buttons that share
                    // Refresh_Button_Click.
                    Packages_Refresh_Button.Click += Refresh_Button_Click;
                    break;

                // Connection groups tab
                case 78:
                    // Ids 78 through 98 belong to the connection groups tab.
                    ConnectionGroups = (TabItem)target;
                    break;
                case 79:
                    CG_SubGrid0 = (Grid)target;
                    CG_SubGrid0.SizeChanged += CG_SubGrid0_SizeChanged;
                    break;
                case 80:
                    ConnectionGroups_label1 = (Label)target;
                    break;
                case 81:
                    ConnGroups_label1 = (Label)target;
                    break;
                case 82:
                    DG_ConnectionGroups = (DataGrid)target;
                    // DG_ConnectionGroups reports selection changes. The detail grid that follows
                    // (id 85) is stored with no events at all.
                    DG_ConnectionGroups.SelectionChanged += DG_ConnectionGroups_SelectionChanged;
                    break;
                case 83:
                    CG_SubGrid1 = (Grid)target;
                    CG_SubGrid1.SizeChanged += CG_SubGrid1_SizeChanged;
                    break;
                case 84:
                    ConnectionGroups_label2 = (Label)target;
                    break;
                case 85:
                    DG_ConnectionGroupDetail = (DataGrid)target;
                    break;
                case 86:
                    Groups_ActionStatusLabel = (Label)target;
                    break;
                case 87:
                    Groups_WantNew_Button = (Button)target;
                    Groups_WantNew_Button.Click += Groups_WantNew_Button_Click;
                    break;
                case 88:
                    Groups_Refresh_Button = (Button)target;
                    // This is the third refresh button wired to the shared Refresh_Button_Click.
                    Groups_Refresh_Button.Click += Refresh_Button_Click;
                    break;
                case 89:
                    Grid_CG_DetailButtons = (Grid)target;
                    break;
                case 90:
                    CG_BRemove = (Button)target;
                    // The connection group buttons, ids 90 through 96, each have a handler of
                    // their own. Enabling or disabling globally and enabling or disabling for the
                    // current user are separate methods.
                    CG_BRemove.Click += CG_BRemove_Click;
                    break;
                case 91:
                    CG_BEdit = (Button)target;
                    CG_BEdit.Click += CG_BEdit_Click;
                    break;
                case 92:
                    CG_BEnableGlobally = (Button)target;
                    CG_BEnableGlobally.Click += CG_BEnableGlobally_Click;
                    break;
                case 93:
                    CG_BEnableToMe = (Button)target;
                    CG_BEnableToMe.Click += CG_BEnableToMe_Click;
                    break;
                case 94:
                    CG_BDisableGlobally = (Button)target;
                    CG_BDisableGlobally.Click += CG_BDisableGlobally_Click;
                    break;
                case 95:
                    CG_BDisableToMe = (Button)target;
                    CG_BDisableToMe.Click += CG_BDisableToMe_Click;
                    break;
                case 96:
                    CG_BRepair = (Button)target;
                    CG_BRepair.Click += CG_BRepair_Click;
                    break;
                case 97:
                    CG_Processing = (Grid)target;
                    break;
                case 98:
                    CG_Progress = (ProgressBar)target;
                    break;

                // Debug tab
                case 99:
                    // Ids 99 through 127 belong to the debug tab.
                    Debug = (TabItem)target;
                    break;
                case 100:
                    // DebugRowEvents is a RowDefinition rather than a control. Storing it gives
                    // code a reference to that row, such as its Height.
                    DebugRowEvents = (RowDefinition)target;
                    break;
                case 101:
                    DebugPackages_label1 = (Label)target;
                    break;
                case 102:
                    DbgPackages_label1 = (Label)target;
                    break;
                case 103:
                    DG_DebugPkgs = (DataGrid)target;
                    DG_DebugPkgs.SelectionChanged += DG_DebugPkgs_SelectionChanged;
                    break;
                case 104:
                    ((Grid)target).SizeChanged += Debug_SubGrid2_SizeChanged;
                    break;
                case 105:
                    DebugPackages_label2 = (Label)target;
                    break;
                case 106:
                    DbgPkgs_label2 = (Label)target;
                    break;
                case 107:
                    DG_DebugVProcs = (DataGrid)target;
                    // DG_DebugVProcs gets only a right-button-up handler,
                    // DG_DetailVProcs_MouseRightButtonUp. Its context menu (id 108) and the kill
                    // item (id 109) follow.
                    DG_DebugVProcs.MouseRightButtonUp += DG_DetailVProcs_MouseRightButtonUp;
                    break;
                case 108:
                    DbgVProcessesContextMenu = (ContextMenu)target;
                    break;
                case 109:
                    DbgVProc_Kill = (MenuItem)target;
                    DbgVProc_Kill.Click += DbgVProc_Kill_MouseDoubleClick;
                    break;
                case 110:
                    DebugPackages_tracelabel0 = (Label)target;
                    break;
                case 111:
                    DebugPackages_tracelabel1 = (Label)target;
                    break;
                case 112:
                    Debug_app = (Button)target;
                    // Each launcher button, ids 112 through 122, has its own handler. The 32-bit
                    // and 64-bit variants of regedit, ie and ODBC are separate methods.
                    Debug_app.Click += Debug_AppBt_Click;
                    break;
                case 113:
                    Debug_cmd = (Button)target;
                    Debug_cmd.Click += Debug_CmdBt_Click;
                    break;
                case 114:
                    Debug_explorer = (Button)target;
                    Debug_explorer.Click += Debug_ExplorerBt_Click;
                    break;
                case 115:
                    Debug_regedit32 = (Button)target;
                    Debug_regedit32.Click += Debug_Regedit32Bt_Click;
                    break;
                case 116:
                    Debug_regedit64 = (Button)target;
                    Debug_regedit64.Click += Debug_Regedit64Bt_Click;
                    break;
                case 117:
                    Debug_ie32 = (Button)target;
                    Debug_ie32.Click += Debug_Ie32Bt_Click;
                    break;
                case 118:
                    Debug_ie64 = (Button)target;
                    Debug_ie64.Click += Debug_Ie64Bt_Click;
                    break;
                case 119:
                    Debug_ODBC32 = (Button)target;
                    Debug_ODBC32.Click += Debug_ODBC32Bt_Click;
                    break;
                case 120:
                    Debug_ODBC64 = (Button)target;
                    Debug_ODBC64.Click += Debug_ODBC64Bt_Click;
                    break;
                case 121:
                    Debug_Services = (Button)target;
                    Debug_Services.Click += Debug_ServicesBt_Click;
                    break;
                case 122:
                    Debug_Procmon = (Button)target;
                    Debug_Procmon.Click += Debug_ProcmonBt_Click;
                    break;
                case 123:
                    DebugPackages_tracelabel3 = (Label)target;
                    break;
                case 124:
                    DebugPackages_tracelabel4 = (Label)target;
                    break;
                case 125:
                    Debug_URepair = (Button)target;
                    // Debug_URepair reuses UNC_BRepair_Click from the publishing tab rather than
                    // having a handler of its own.
                    Debug_URepair.Click += UNC_BRepair_Click;
                    break;
                case 126:
                    Debug_UFiles = (Button)target;
                    Debug_UFiles.Click += Debug_UFilesBt_Click;
                    break;
                case 127:
                    Debug_URegs = (Button)target;
                    Debug_URegs.Click += Debug_URegsBt_Click;
                    break;

                // Client configuration tab
                case 128:
                    // Ids 128 through 168 belong to the client configuration tab. Its first four
                    // entries after the tab are RowDefinitions.
                    ClientConfig = (TabItem)target;
                    break;
                case 129:
                    // Rows 129 to 132 are stored only. Code can then reach them through these
                    // fields, for example to resize a row.
                    ClientConfigRow1 = (RowDefinition)target;
                    break;
                case 130:
                    ClientConfigRowRunVirtualSpacer = (RowDefinition)target;
                    break;
                case 131:
                    ClientConfigRowRunVirtual = (RowDefinition)target;
                    break;
                case 132:
                    ClientConfigRow5 = (RowDefinition)target;
                    break;
                case 133:
                    ClientConfig_label1 = (Label)target;
                    break;
                case 134:
                    DG_ClientConfig = (DataGrid)target;
                    // DG_ClientConfig and DG_ClientRunVirtual (id 161) share both the
                    // SelectionChanged and the MouseRightButtonUp handler. Those handlers run for
                    // either grid, and only their sender shows which grid raised the event.
                    DG_ClientConfig.SelectionChanged += DG_ClientConfig_SelectionChanged;
                    DG_ClientConfig.MouseRightButtonUp += DG_ClientConfig_MouseRightButtonUp;
                    break;
                case 135:
                    CCfgContextMenu = (ContextMenu)target;
                    break;
                case 136:
                    CCfg_Mi_ScriptsEnable = (MenuItem)target;
                    // The configuration menu items, ids 136 through 159, mostly come in On/Off
                    // pairs, each with a separate handler. Autoload has three items, 0, 1 and 2.
                    CCfg_Mi_ScriptsEnable.Click += CCfg_MI_ScriptEnable_MouseDoubleClick;
                    break;
                case 137:
                    CCfg_Mi_ScriptsDisable = (MenuItem)target;
                    CCfg_Mi_ScriptsDisable.Click += CCfg_MI_ScriptDisable_MouseDoubleClick;
                    break;
                case 138:
                    CCfg_Mi_Autoload0 = (MenuItem)target;
                    CCfg_Mi_Autoload0.Click += CCfg_MI_Autoload0_MouseDoubleClick;
                    break;
                case 139:
                    CCfg_Mi_Autoload1 = (MenuItem)target;
                    CCfg_Mi_Autoload1.Click += CCfg_MI_Autoload1_MouseDoubleClick;
                    break;
                case 140:
                    CCfg_Mi_Autoload2 = (MenuItem)target;
                    CCfg_Mi_Autoload2.Click += CCfg_MI_Autoload2_MouseDoubleClick;
                    break;
                case 141:
                    CCfg_Mi_SharedCM_On = (MenuItem)target;
                    CCfg_Mi_SharedCM_On.Click += CCfg_MI_SharedCM_On_MouseDoubleClick;
                    break;
                case 142:
                    CCfg_Mi_SharedCM_Off = (MenuItem)target;
                    CCfg_Mi_SharedCM_Off.Click += CCfg_MI_SharedCM_Off_MouseDoubleClick;
                    break;
                case 143:
                    CCfg_Mi_Migration_On = (MenuItem)target;
                    CCfg_Mi_Migration_On.Click += CCfg_MI_Migration_On_MouseDoubleClick;
                    break;
                case 144:
                    CCfg_Mi_Migration_Off = (MenuItem)target;
                    CCfg_Mi_Migration_Off.Click += CCfg_MI_Migration_Off_MouseDoubleClick;
                    break;
                case 145:
                    CCfg_Mi_HighCostlaunch_On = (MenuItem)target;
                    CCfg_Mi_HighCostlaunch_On.Click += CCfg_MI_HighCostlaunch_On_MouseDoubleClick;
                    break;
                case 146:
                    CCfg_Mi_HighCostlaunch_Off = (MenuItem)target;
                    CCfg_Mi_HighCostlaunch_Off.Click += CCfg_MI_HighCostlaunch_Off_MouseDoubleClick;
                    break;
                case 147:
                    // CCfg_Mi_PkgStACL_Deprecated is stored but gets no Click handler. Clicking it
                    // runs nothing wired by this method, and the working On/Off pair is ids 148
                    // and 149.
                    CCfg_Mi_PkgStACL_Deprecated = (MenuItem)target;
                    break;
                case 148:
                    CCfg_Mi_PkgStACL_On = (MenuItem)target;
                    CCfg_Mi_PkgStACL_On.Click += CCfg_MI_PkgStACL_On_MouseDoubleClick;
                    break;
                case 149:
                    CCfg_Mi_PkgStACL_Off = (MenuItem)target;
                    CCfg_Mi_PkgStACL_Off.Click += CCfg_MI_PkgStACL_Off_MouseDoubleClick;
                    break;
                case 150:
                    CCfg_Mi_PubRefreshUX_On = (MenuItem)target;
                    CCfg_Mi_PubRefreshUX_On.Click += CCfg_MI_PubUX_On_MouseDoubleClick;
                    break;
                case 151:
                    CCfg_Mi_PubRefreshUX_Off = (MenuItem)target;
                    CCfg_Mi_PubRefreshUX_Off.Click += CCfg_MI_PubUX_Off_MouseDoubleClick;
                    break;
                case 152:
                    CCfg_Mi_DynVirtShellEx_On = (MenuItem)target;
                    CCfg_Mi_DynVirtShellEx_On.Click += CCfg_MI_DynVirtShellEx_On_MouseDoubleClick;
                    break;
                case 153:
                    CCfg_Mi_DynVirtShellEx_Off = (MenuItem)target;
                    CCfg_Mi_DynVirtShellEx_Off.Click += CCfg_MI_DynVirtShellEx_Off_MouseDoubleClick;
                    break;
                case 154:
                    CCfg_Mi_ReqPubAsAdmin_On = (MenuItem)target;
                    CCfg_Mi_ReqPubAsAdmin_On.Click += CCfg_MI_ReqPubAsAdmin_On_MouseDoubleClick;
                    break;
                case 155:
                    CCfg_Mi_ReqPubAsAdmin_Off = (MenuItem)target;
                    CCfg_Mi_ReqPubAsAdmin_Off.Click += CCfg_MI_ReqPubAsAdmin_Off_MouseDoubleClick;
                    break;
                case 156:
                    CCfg_Mi_SupportBranchCache_On = (MenuItem)target;
                    CCfg_Mi_SupportBranchCache_On.Click += CCfg_MI_SupportBranchCache_On_MouseDoubleClick;
                    break;
                case 157:
                    CCfg_Mi_SupportBranchCache_Off = (MenuItem)target;
                    CCfg_Mi_SupportBranchCache_Off.Click += CCfg_MI_SupportBranchCache_Off_MouseDoubleClick;
                    break;
                case 158:
                    CCfg_Mi_VerifyCertificateRevocationList_On = (MenuItem)target;
                    CCfg_Mi_VerifyCertificateRevocationList_On.Click += CCfg_MI_VerifyCertificateRevocationList_On_MouseDoubleClick;
                    break;
                case 159:
                    CCfg_Mi_VerifyCertificateRevocationList_Off = (MenuItem)target;
                    CCfg_Mi_VerifyCertificateRevocationList_Off.Click += CCfg_MI_VerifyCertificateRevocationList_Off_MouseDoubleClick;
                    break;
                case 160:
                    ClientConfig_labelRVE = (Label)target;
                    break;
                case 161:
                    DG_ClientRunVirtual = (DataGrid)target;
                    // This is the second grid using the DG_ClientConfig handlers. See case 134.
                    DG_ClientRunVirtual.SelectionChanged += DG_ClientConfig_SelectionChanged;
                    DG_ClientRunVirtual.MouseRightButtonUp += DG_ClientConfig_MouseRightButtonUp;
                    break;
                case 162:
                    ClientConfig_labelPubSvrs = (Label)target;
                    break;
                case 163:
                    // The publishing servers grid is stored with no events.
                    DG_ClientPubSvrs = (DataGrid)target;
                    break;
                case 166:
                    // Ids 164 and 165 have no case of their own and reach default. The client
                    // configuration entries resume here at id 166.
                    ClientConfig_labelProgress = (Label)target;
                    break;
                case 167:
                    CCfg_Progress = (ProgressBar)target;
                    break;
                case 168:
                    CCfg_Refresh_Button = (Button)target;
                    // CCfg_Refresh_Button has its own refresh handler, CCfg_Refresh_Button_Click.
                    // It does not use the Refresh_Button_Click shared by three other tabs.
                    CCfg_Refresh_Button.Click += CCfg_Refresh_Button_Click;
                    break;

                // PowerShell errors tab
                case 169:
                    // Ids 169 through 172 belong to the PowerShell errors tab: a label, a results
                    // grid and a clear button.
                    PowershellError = (TabItem)target;
                    break;
                case 170:
                    PSErrors_label1 = (Label)target;
                    break;
                case 171:
                    DG_PSErrors = (DataGrid)target;
                    break;
                case 172:
                    PS_ClearResults = (Button)target;
                    // PS_ClearResults is the only element on this tab with an event handler.
                    // DG_PSErrors is stored only.
                    PS_ClearResults.Click += PS_ClearResults_Click;
                    break;

                // Event viewer tab
                case 173:
                    // Ids 173 through 189 belong to the event viewer tab.
                    MyEventViewer = (TabItem)target;
                    break;
                case 174:
                    EvTopper = (Grid)target;
                    break;
                case 175:
                    EventViewer_ColAdmin = (Grid)target;
                    // The admin column grid and the operational column grid (id 179) each have
                    // their own SizeChanged handler.
                    EventViewer_ColAdmin.SizeChanged += TabEvResults_ColAdmin_Handle_SizeChanged;
                    break;
                case 176:
                    EventViewer_labelAdmin = (Label)target;
                    break;
                case 177:
                    // DG_Ev_Admin, DG_Ev_Operational (id 181) and DG_Ev_VApp (id 184) are stored
                    // with no events. They are filled and read only through these fields.
                    DG_Ev_Admin = (DataGrid)target;
                    break;
                case 178:
                    ((GridSplitter)target).DragCompleted += TabEvResultsGridSplitterDragCompleted;
                    break;
                case 179:
                    EventViewer_ColOperational = (Grid)target;
                    EventViewer_ColOperational.SizeChanged += TabEvResults_ColOperational_Handle_SizeChanged;
                    break;
                case 180:
                    EventViewer_labelOperational = (Label)target;
                    break;
                case 181:
                    DG_Ev_Operational = (DataGrid)target;
                    break;
                case 182:
                    EvVAppAreaSP = (Grid)target;
                    break;
                case 183:
                    EventViewer_label3 = (Label)target;
                    break;
                case 184:
                    DG_Ev_VApp = (DataGrid)target;
                    break;
                case 185:
                    EventViewer_label4 = (Label)target;
                    break;
                case 186:
                    EV_Progress = (ProgressBar)target;
                    break;
                case 187:
                    EV_Refresh_Button = (Button)target;
                    // The refresh, clear-all and limit buttons, ids 187 to 189, each have a
                    // separate handler.
                    EV_Refresh_Button.Click += EV_Refresh_Button_Click;
                    break;
                case 188:
                    EV_ClearAll_Button = (Button)target;
                    EV_ClearAll_Button.Click += EV_ClearAll_Button_Click;
                    break;
                case 189:
                    EV_Limit_Button = (Button)target;
                    EV_Limit_Button.Click += EV_Limit_Button_Click;
                    break;

                // Debug event log tab
                case 190:
                    // Ids 190 through 216 belong to the debug event log tab.
                    MyDebugEventViewer = (TabItem)target;
                    break;
                case 191:
                    // Fred, EvDbgRow0 and EvDbgRow1 (id 213) are Grid objects, not RowDefinitions,
                    // and are stored with no events.
                    Fred = (Grid)target;
                    break;
                case 192:
                    EvDbgRow0 = (Grid)target;
                    break;
                case 193:
                    EventDebugLog_label = (Label)target;
                    break;
                case 194:
                    DG_EvDbg_List = (DataGrid)target;
                    // The list grid's right-button-up event goes to
                    // listBoxEvtDbg_MouseRightButtonUp. The context menu (id 195) and its six
                    // items follow.
                    DG_EvDbg_List.MouseRightButtonUp += listBoxEvtDbg_MouseRightButtonUp;
                    break;
                case 195:
                    EvtDbgContextMenu = (ContextMenu)target;
                    break;
                case 196:
                    EvtDbg_Enable = (MenuItem)target;
                    EvtDbg_Enable.Click += EvtDbg_Enable_MouseDoubleClick;
                    break;
                case 197:
                    EvtDbg_Disable = (MenuItem)target;
                    EvtDbg_Disable.Click += EvtDbg_Disable_MouseDoubleClick;
                    break;
                case 198:
                    EvtDbg_Read = (MenuItem)target;
                    EvtDbg_Read.Click += EvtDbg_Read_MouseDoubleClick;
                    break;
                case 199:
                    EvtDbg_EnableAll = (MenuItem)target;
                    // EvtDbg_EnableAll_MouseDoubleClick is also attached to the EVD_EnAll button
                    // (id 204). In the same way, DisableAll is shared with id 207 and ReadAll with
                    // id 210, so each of these three actions can be reached from both a menu item
                    // and a button.
                    EvtDbg_EnableAll.Click += EvtDbg_EnableAll_MouseDoubleClick;
                    break;
                case 200:
                    EvtDbg_DisableAll = (MenuItem)target;
                    EvtDbg_DisableAll.Click += EvtDbg_DisableAll_MouseDoubleClick;
                    break;
                case 201:
                    EvtDbg_ReadAll = (MenuItem)target;
                    EvtDbg_ReadAll.Click += EvtDbg_ReadAll_MouseDoubleClick;
                    break;
                case 202:
                    // Buttons 202 through 207 are stored in fields. Buttons 208 through 210 are
                    // not stored and only have their Click wired.
                    EVD_EnDeb = (Button)target;
                    EVD_EnDeb.Click += EvtDbg_EnableDebug_MouseDoubleClick;
                    break;
                case 203:
                    EVD_EnAnal = (Button)target;
                    EVD_EnAnal.Click += EvtDbg_EnableAnalytic_MouseDoubleClick;
                    break;
                case 204:
                    EVD_EnAll = (Button)target;
                    EVD_EnAll.Click += EvtDbg_EnableAll_MouseDoubleClick;
                    break;
                case 205:
                    EVD_DisDeb = (Button)target;
                    EVD_DisDeb.Click += EvtDbg_DisableDebug_MouseDoubleClick;
                    break;
                case 206:
                    EVD_DisAnal = (Button)target;
                    EVD_DisAnal.Click += EvtDbg_DisableAnalytic_MouseDoubleClick;
                    break;
                case 207:
                    EVD_DisAll = (Button)target;
                    EVD_DisAll.Click += EvtDbg_DisableAll_MouseDoubleClick;
                    break;
                case 208:
                    ((Button)target).Click += EvtDbg_ReadDebug_MouseDoubleClick;
                    break;
                case 209:
                    ((Button)target).Click += EvtDbg_ReadAnalytic_MouseDoubleClick;
                    break;
                case 210:
                    ((Button)target).Click += EvtDbg_ReadAll_MouseDoubleClick;
                    break;
                case 211:
                    EventDebugLogDefaul_label = (Label)target;
                    break;
                case 212:
                    // The detail grid is stored with no events.
                    DG_EvEbg_Detail = (DataGrid)target;
                    break;
                case 213:
                    EvDbgRow1 = (Grid)target;
                    break;
                case 214:
                    EventDebugLogs_label = (Label)target;
                    break;
                case 215:
                    EVDbgLog_Progress = (ProgressBar)target;
                    break;
                case 216:
                    EVDbgLog_Refresh_Button = (Button)target;
                    // This refresh button has its own handler, EVDbg_Refresh_Button_Click.
                    EVDbgLog_Refresh_Button.Click += EVDbg_Refresh_Button_Click;
                    break;

                // Configuration tab
                case 217:
                    // Ids 217 through 268 belong to the configuration tab.
                    Configuration = (TabItem)target;
                    break;
                case 218:
                    Config_label1 = (Label)target;
                    break;
                case 219:
                    // No events are wired to the source text box here. Its text is only seen when
                    // other code reads the field. Config_DebugLevelText (id 222) and
                    // Config_FolderParseLevelText (id 227) are handled the same way.
                    Config_SourceTb = (TextBox)target;
                    break;
                case 220:
                    Config_BrowseBt = (Button)target;
                    Config_BrowseBt.Click += Config_BrowseBt_Click;
                    break;
                case 221:
                    Config_label2 = (TextBlock)target;
                    break;
                case 222:
                    Config_DebugLevelText = (TextBox)target;
                    break;
                case 223:
                    DbgLog_Clear = (Button)target;
                    // DbgLog_Clear's Click goes to Config_DbgLogClearBt_Click.
                    DbgLog_Clear.Click += Config_DbgLogClearBt_Click;
                    break;
                case 224:
                    Config_label4 = (Label)target;
                    break;
                case 225:
                    Program_Path = (TextBlock)target;
                    break;
                case 226:
                    Config_label3 = (TextBlock)target;
                    break;
                case 227:
                    Config_FolderParseLevelText = (TextBox)target;
                    break;
                case 228:
                    Config_VerticalSpacer6 = (Grid)target;
                    break;
                case 229:
                    Config_label3b = (TextBlock)target;
                    break;
                case 230:
                    // Config_UseNewGroupFeaturesCheck and Config_SetExecutionPolicyCheck (id 233)
                    // have no Checked or Unchecked handlers. Their state is only read through
                    // these fields.
                    Config_UseNewGroupFeaturesCheck = (CheckBox)target;
                    break;
                case 231:
                    Config_VerticalSpacer8 = (Grid)target;
                    break;
                case 232:
                    Config_label3c = (TextBlock)target;
                    break;
                case 233:
                    Config_SetExecutionPolicyCheck = (CheckBox)target;
                    break;
                case 234:
                    Config_VerticalSpacer10 = (Grid)target;
                    break;
                case 235:
                    Config_UseAdvancedUICheck = (CheckBox)target;
                    // Both Checked and Unchecked route to the same method, so it runs on every
                    // toggle. Only the event args' RoutedEvent or the box's IsChecked value tells
                    // the two directions apart.
                    Config_UseAdvancedUICheck.Checked += Config_UseAdvancedUICheck_Checked;
                    Config_UseAdvancedUICheck.Unchecked += Config_UseAdvancedUICheck_Checked;
                    break;
                case 236:
                    Config_SimpleOptions = (Grid)target;
                    break;
                case 237:
                    Config_SimpleUI_CB_Add = (CheckBox)target;
                    // The simple UI check boxes, ids 237 through 245, are wired to Checked only.
                    // Clearing a box raises Unchecked, which has no handler here, so it runs none
                    // of these methods.
                    Config_SimpleUI_CB_Add.Checked += Config_SimpleUI_CB_Add_Checked;
                    break;
                case 238:
                    Config_SimpleUI_CB_AddWCfg = (CheckBox)target;
                    Config_SimpleUI_CB_AddWCfg.Checked += Config_SimpleUI_CB_AddWCfg_Checked;
                    break;
                case 239:
                    Config_SimpleUI_CB_PubUser = (CheckBox)target;
                    Config_SimpleUI_CB_PubUser.Checked += Config_SimpleUI_CB_PubUser_Checked;
                    break;
                case 240:
                    Config_SimpleUI_CB_PubUserWCfg = (CheckBox)target;
                    Config_SimpleUI_CB_PubUserWCfg.Checked += Config_SimpleUI_CB_PubUserWCfg_Checked;
                    break;
                case 241:
                    Config_SimpleUI_CB_PubGlobal = (CheckBox)target;
                    Config_SimpleUI_CB_PubGlobal.Checked += Config_SimpleUI_CB_PubGlobal_Checked;
                    break;
                case 242:
                    Config_SimpleUI_CB_Mount = (CheckBox)target;
                    Config_SimpleUI_CB_Mount.Checked += Config_SimpleUI_CB_Mount_Checked;
                    break;
                case 243:
                    Config_SimpleUI_CB_AVScan = (CheckBox)target;
                    Config_SimpleUI_CB_AVScan.Checked += Config_SimpleUI_CB_AVScan_Checked;
                    break;
                case 244:
                    Config_SimpleUI_CB_CIScan = (CheckBox)target;
                    Config_SimpleUI_CB_CIScan.Checked += Config_SimpleUI_CB_CIScan_Checked;
                    break;
                case 245:
                    Config_SimpleUI_CB_AnalyzeScan = (CheckBox)target;
                    Config_SimpleUI_CB_AnalyzeScan.Checked += Config_SimpleUI_CB_AnalyzeScan_Checked;
                    break;
                case 246:
                    Config_VerticalSpacer12 = (Grid)target;
                    break;
                case 247:
                    Config_label11 = (TextBlock)target;
                    break;
                case 248:
                    // The three combo boxes, ids 248 to 250, get no SelectionChanged handler here.
                    // Their selections are only seen through these fields.
                    CIAuditDenyCB = (ComboBox)target;
                    break;
                case 249:
                    CIPrimaryCB = (ComboBox)target;
                    break;
                case 250:
                    CIFallbackCB = (ComboBox)target;
                    break;
                case 251:
                    Config_VerticalSpacer16 = (Grid)target;
                    break;
                case 252:
                    Config_Version = (TextBlock)target;
                    break;
                case 253:
                    Config_OnLineHelp = (Button)target;
                    // Config_OnLineHelp shares MenuItem_Click_1 with the menu item at id 3.
                    Config_OnLineHelp.Click += MenuItem_Click_1;
                    break;
                case 254:
                    VersionIsUpToDate = (TextBlock)target;
                    break;
                case 255:
                    VersionProdAvail = (Button)target;
                    // The production and pre-production version buttons have separate handlers,
                    // Click_GetProdVersion and Click_GetPreProdVersion.
                    VersionProdAvail.Click += Click_GetProdVersion;
                    break;
                case 256:
                    VersionPreProdAvail = (Button)target;
                    VersionPreProdAvail.Click += Click_GetPreProdVersion;
                    break;
                case 257:
                    Client_Version = (TextBlock)target;
                    break;
                case 258:
                    Client_EnabledL = (TextBlock)target;
                    break;
                case 259:
                    Client_EnabledV = (TextBlock)target;
                    break;
                case 260:
                    Client_NeedsReboot = (TextBlock)target;
                    break;
                case 261:
                    Client_NeedEnable = (Button)target;
                    // Client_NeedEnable is the only element in the client status group, ids 257 to
                    // 261, that has an event handler.
                    Client_NeedEnable.Click += Client_NeedEnable_Click;
                    break;
                case 262:
                    TMEdit_Version = (TextBlock)target;
                    break;
                case 263:
                    ACE_Version = (TextBlock)target;
                    break;
                case 264:
                    AV_Used = (TextBlock)target;
                    break;
                case 265:
                    Config_HorizontalSpacer = (TextBlock)target;
                    break;
                case 266:
                    Config_Cancel = (Button)target;
                    // Cancel and Apply (id 267) have separate handlers.
                    Config_Cancel.Click += Config_CancelBt_Click;
                    break;
                case 267:
                    Config_Apply = (Button)target;
                    Config_Apply.Click += Config_ApplyBt_Click;
                    break;
                case 268:
                    // EasterEgg is a TabItem stored with no events. Id 268 is the highest id that
                    // has a case.
                    EasterEgg = (TabItem)target;
                    break;
                default:
                    // Any id without a case reaches this line, for example 164, 165, 0 or anything
                    // above 268. The only effect is setting _contentLoaded to true, and no field
                    // or handler is touched.
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
