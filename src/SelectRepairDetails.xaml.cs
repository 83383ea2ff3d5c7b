/*
 * Dialog that lets the user pick packages and connection groups, the part to repair and the
 * publishing scope, then runs the repair cmdlet for each choice. The constructor binds the
 * caller's item collection to the grid, so the Selected flags read at execution come from the
 * caller's objects. Execute turns the checkbox state into a scope and calls RepairPackageOrGroup
 * once for each selected item and matching scope. That method runs the cmdlet in-process when
 * MainWindow reports an admin user, or through an elevated powershell.exe otherwise, and reports
 * each outcome to MainWindow.AddPsResultInfo.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using System.Windows;

namespace AppV_Manage
{
    public partial class SelectRepairDetails : Window
    {
        /// <summary>
        /// The collection created here is replaced by the one passed to the constructor.
        /// </summary>
        ObservableCollection<SelRepairItem> RepairItems = new ObservableCollection<SelRepairItem>();

        /// <summary>
        /// Type follows the latest SetType call, but Scope is recomputed from the checkboxes in
        /// Execute, so the constructor's scope only sets the initial checkbox state.
        /// </summary>
        SelRepairTypes Type;
        SelRepairScopes Scope;

        public SelectRepairDetails(SelRepairTypes type, SelRepairScopes scope, ObservableCollection<SelRepairItem> repairitems)
        {
            InitializeComponent();

            Type = type;
            Scope = scope;
            RepairItems = repairitems;
            SetType(type);
            SetScope(scope);

            DG_SelRepair_PkgGroups.ItemsSource = RepairItems;
            DG_SelRepair_PkgGroups.Items.Refresh();

        }

        /// <summary>
        /// Stores the type and checks exactly one of the three options to match it.
        /// </summary>
        private void SetType(SelRepairTypes type)
        {
            Type = type;
            switch (type)
            {
                case SelRepairTypes.Extensions_Only:    SelRepair_TypeExt.IsChecked = true;
                                                        SelRepair_TypeData.IsChecked = false;
                                                        SelRepair_TypeBoth.IsChecked = false;       break;
                case SelRepairTypes.Data_Only:          SelRepair_TypeData.IsChecked = true;
                                                        SelRepair_TypeExt.IsChecked = false;
                                                        SelRepair_TypeBoth.IsChecked = false;       break;
                case SelRepairTypes.Both:               SelRepair_TypeBoth.IsChecked = true;
                                                        SelRepair_TypeExt.IsChecked = false;
                                                        SelRepair_TypeData.IsChecked = false;       break;
            }
        }


        /// <summary>
        /// Maps the scope onto the two checkboxes; None clears both.
        /// </summary>
        private void SetScope(SelRepairScopes scope)
        {
            switch (scope)
            {
                case SelRepairScopes.None:      SelRepair_user.IsChecked = false;
                                                SelRepair_global.IsChecked = false;     break;
                case SelRepairScopes.UserOnly:  SelRepair_user.IsChecked = true;
                                                SelRepair_global.IsChecked = false;     break;
                case SelRepairScopes.GlobalOnly:SelRepair_user.IsChecked = false;
                                                SelRepair_global.IsChecked = true;      break;
                case SelRepairScopes.Both:      SelRepair_user.IsChecked = true;
                                                SelRepair_global.IsChecked = true;      break;
            }
        }

        private void SelRep_CheckTypeExtOnly(object sender, RoutedEventArgs e)
        {
            SetType(SelRepairTypes.Extensions_Only);
        }
        /// <summary>
        /// Unchecking leaves Type unchanged; only the Check handlers update it.
        /// </summary>
        private void SelRep_UnCheckTypeExtOnly(object sender, RoutedEventArgs e) { }

        private void SelRep_CheckTypeDataOnly(object sender, RoutedEventArgs e)
        {
            SetType(SelRepairTypes.Data_Only);
        }
        private void SelRep_UnCheckTypeDataOnly(object sender, RoutedEventArgs e) { }

        private void SelRep_CheckTypeBoth(object sender, RoutedEventArgs e)
        {
            SetType(SelRepairTypes.Both);
        }
        private void SelRep_UnCheckTypeBoth(object sender, RoutedEventArgs e) { }

        private void SelRepair_BCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// An item published both ways under scope Both gets two calls, per-user first and then
        /// with -Global. An item published only globally under UserOnly gets none. The window
        /// closes in every case.
        /// </summary>
        private void SelRepair_BExecute(object sender, RoutedEventArgs e)
        {
            bool user = SelRepair_user.IsChecked == true;
            bool global = SelRepair_global.IsChecked == true;
            // Both boxes ticked gives Both, one box gives UserOnly or GlobalOnly, and neither
            // gives None, which then repairs nothing.
            Scope = user ? (global ? SelRepairScopes.Both : SelRepairScopes.UserOnly) : (global ? SelRepairScopes.GlobalOnly : SelRepairScopes.None);

            // The first pass only detects whether anything is selected, so a message can be shown
            // instead of closing silently.
            bool anyticked = false;
            foreach (SelRepairItem i in RepairItems)
            {
                if (i.Selected) anyticked = true;
            }
            if (anyticked)
            {
                foreach (SelRepairItem i in RepairItems)
                {
                    if (i.Selected)
                    {
                        if (Scope == SelRepairScopes.Both || Scope == SelRepairScopes.UserOnly)
                        {
                            if (i.isPubUser)
                            {
                                if (i.isGroup)
                                {
                                    RepairPackageOrGroup("Repair-AppVClientConnectionGroup", "GroupId", i.Id, i.VersionId, false, Type);
                                }
                                else
                                {
                                    RepairPackageOrGroup("Repair-AppVClientPackage", "PackageId", i.Id, i.VersionId, false, Type);
                                }
                            }
                        }
                        if (Scope == SelRepairScopes.Both || Scope == SelRepairScopes.GlobalOnly)
                        {
                            if (i.isPubGlobal)
                            {
                                if (i.isGroup)
                                {
                                    RepairPackageOrGroup("Repair-AppVClientConnectionGroup", "GroupId", i.Id, i.VersionId, true, Type);
                                }
                                else
                                {
                                    RepairPackageOrGroup("Repair-AppVClientPackage", "PackageId", i.Id, i.VersionId, true, Type);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("No packages or connection groups were selected.", "No action taken");
            }

            Close();
        }

        /// <summary>
        /// Used only on the elevated path, where the command travels as text. It wraps the value in
        /// single quotes, doubles embedded single quotes and backslash-escapes double quotes, so
        /// O'Neil becomes 'O''Neil' and null becomes ''.
        /// </summary>
        private static string QuoteForPS(string value)
        {
            return "'" + (value ?? "").Replace("'", "''").Replace("\"", "\\\"") + "'";
        }

        /// <summary>
        /// global adds -Global, and types adds -UserState or -Extensions, while Both adds neither
        /// switch. Failures are logged and recorded rather than rethrown, so the caller continues
        /// with the next item.
        /// </summary>
        private void RepairPackageOrGroup(string cmdletName, string idname, string id, string versionid, Boolean global, SelRepairTypes types)
        {
            String cmd = "";
            String errors = "";

            if (((MainWindow)System.Windows.Application.Current.MainWindow).IsUserAnAdmin)
            {
                try
                {
                    // A new runspace is created for each call.
                    Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    runspace.Open();

                    // The policy and import commands run in the same runspace before the repair
                    // pipeline.
                    if (((MainWindow)System.Windows.Application.Current.MainWindow).R_RequirePSImport)
                    {
                        RunspaceInvoke initialize = new RunspaceInvoke(runspace);
                        string cmds = ((MainWindow)System.Windows.Application.Current.MainWindow).PSRemoteSignedString();
                        string toimport = ((MainWindow)System.Windows.Application.Current.MainWindow).PSImportString();
                        if (toimport.Length > 0)
                        {
                            cmds = cmds + "\r\n" + "Import-Module " + toimport;
                        }

                        Collection<PSObject> rv0 = initialize.Invoke(cmds);
                    }

                    Pipeline pipeline = runspace.CreatePipeline();
                    // Parameters are passed as objects rather than parsed text, so no quoting is
                    // applied on this path.
                    Command cmd1 = new Command(cmdletName);
                    cmd1.Parameters.Add(idname, id);
                    cmd1.Parameters.Add("VersionId", versionid);
                    if (global) cmd1.Parameters.Add("Global");
                    switch (types)
                    {
                        case SelRepairTypes.Data_Only: cmd1.Parameters.Add("UserState"); break;
                        case SelRepairTypes.Extensions_Only: cmd1.Parameters.Add("Extensions"); break;
                    }
                    // cmd is a readable copy for the result log; switch parameters have a null
                    // Value, so only their names are appended.
                    cmd = cmd1.CommandText;
                    foreach (CommandParameter cp in cmd1.Parameters)
                    {
                        cmd += " -" + cp.Name + ((cp.Value != null) ? " " + cp.Value.ToString() : "");
                    }

                    pipeline.Commands.Add(cmd1);
                    // Error output is merged into the Out-Default step of the pipeline.
                    Command outcmd = new Command("Out-Default");
                    outcmd.MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
                    pipeline.Commands.Add(outcmd);

                    Collection<PSObject> results = pipeline.Invoke();
                    MainWindow.DumpToTextLog(8, "DetermineIfRepairWorked_ViaPS:  num results=" + results.Count);

                    // Reads error records until EndOfPipeline; each one is logged, shown in its
                    // own message box and recorded against cmd.
                    if (pipeline.HadErrors)
                    {
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            String curerr = "";
                            if (pipeline.Error.Read() is PSObject r)
                            {
                                if (curerr.Length > 0) curerr += "\n";
                                curerr += r.ToString();
                                MainWindow.DumpToTextLog(1, "RepairPackageOrGroupErrorResult=" + r.ToString());
                            }
                            MessageBox.Show(curerr, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                            ((MainWindow)System.Windows.Application.Current.MainWindow).AddPsResultInfo(cmd, curerr);
                        }
                    }
                    else 
                    {
                        // On success each result is logged at level 9, and one OK entry is
                        // recorded.
                        foreach (PSObject r in results)
                        {
                            MainWindow.DumpToTextLog(9, "RepairPackageOrGroupResult=" + r.ToString());
                        }
                        ((MainWindow)System.Windows.Application.Current.MainWindow).AddPsResultInfo(cmd, "OK.");
                    }

                }
                catch (Exception e)
                {
                    // Exceptions from creating the runspace or invoking it end up here.
                    errors = "ERROR in RepairPackageOrGroup: " + e.Message;
                    MainWindow.DumpToTextLog(1, errors);

                    ((MainWindow)System.Windows.Application.Current.MainWindow).AddPsResultInfo(cmd, errors);
                }
            }
            else
            {
                try
                {
                    String cml = "";
                    // Builds the command as text with the IDs quoted; switches are appended with
                    // surrounding spaces.
                    cml = cmdletName + " -" + idname + " " + QuoteForPS(id) + " -VersionId " + QuoteForPS(versionid);
                    if (global == true) cml += " -Global ";
                    switch (types)
                    {
                        case SelRepairTypes.Data_Only: cml += " -UserState "; break;
                        case SelRepairTypes.Extensions_Only: cml += " -Extensions "; break;
                    }
                    cmd = cml;

                    String args = "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + cml;

                    // The runas verb needs UseShellExecute true, which also rules out redirecting
                    // output, so both redirects stay off.
                    ProcessStartInfo proc = new ProcessStartInfo("powershell.exe", args);
                    proc.Verb = "runas";
                    proc.CreateNoWindow = true;
                    proc.WindowStyle = ProcessWindowStyle.Hidden;
                    proc.RedirectStandardOutput = false;
                    proc.RedirectStandardError = false;
                    proc.UseShellExecute = true;
                    proc.LoadUserProfile = true;

                    Process p = new Process();
                    p.StartInfo = proc;
                    p.Start();

                    // Waits at most 30000 ms, or 30 seconds. The outcome is then recorded as OK,
                    // since nothing from the process is read.
                    p.WaitForExit(30000);

                    p.Dispose();

                    ((MainWindow)System.Windows.Application.Current.MainWindow).AddPsResultInfo(cmd, "OK.");
                }
                catch (Exception e)
                {
                    // Reached, for example, when Process.Start throws because the elevation prompt
                    // is declined.
                    errors = "ERROR in RepairPackageOrGroup with RunAs: " + e.Message;
                    MainWindow.DumpToTextLog(1, errors);

                    ((MainWindow)System.Windows.Application.Current.MainWindow).AddPsResultInfo(cmd, errors);
                }
            }
        }
    }
}
