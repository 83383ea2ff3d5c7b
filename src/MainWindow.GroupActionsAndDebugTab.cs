/*
 * Runs App-V connection-group actions and the Debug tab's launch buttons for the main window. Each
 * group action reads the selected row of DG_ConnectionGroups and disables the group buttons. It
 * then runs an App-V client cmdlet, either in an in-process PowerShell runspace or, for a global
 * action by a non-admin user, in an elevated hidden powershell.exe. It records the shown command
 * and its result through AddPsResultInfo and starts GetDataFromClientInBackground. The Debug tab
 * binds two grids to the package and virtual-process collections, and most of its buttons check
 * that the selected package is published before passing a tool path to LaunchExternalCmd or
 * LaunchInternalCmd, choosing 32- or 64-bit paths from the Processor_Architecture environment
 * variable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // ---------------------------------------------
        // Tab:  CONNECTION GROUPS
        // ---------------------------------------------

        private void CG_BEnableGlobally_Click(object sender, RoutedEventArgs e)
        {
            // psCommand is only the text shown in the result log, not what is executed on this
            // path, and it stays empty if an exception comes before the command is built.
            string psCommand = "";
            string resultString = "";

            // Buttons are disabled first; the background refresh that follows is started only
            // inside the index check below.
            CG_DisableAllButtons();
            // SelectedIndex is -1 when no row is selected, and the same index is used into
            // _ConnectionGroupCollection, so the grid rows must stay in the same order as that
            // collection.
            int i = DG_ConnectionGroups.SelectedIndex;
            if (i >= 0 && i < DG_ConnectionGroups.Items.Count)
            {
                try
                {
                    // Logged at level 8 with the index and group name before any PowerShell work,
                    // so the request shows in the log even if the runspace fails to open.
                    DumpToTextLog(8, "Enable (Global) requested on index=" + i.ToString() + " = " + _ConnectionGroupCollection[i].Name);
                    // Admins run the cmdlet in-process, where its error records can be read back;
                    // other users go through an elevated powershell.exe below whose output is not
                    // captured.
                    if (IsUserAnAdmin)
                    {
                        // A new runspace is created and opened for every click, and the App-V
                        // cmdlet is resolved inside it.
                        RunspaceConfiguration config = RunspaceConfiguration.Create();
                        Runspace runspace = RunspaceFactory.CreateRunspace(config);
                        runspace.Open();

                        // When R_RequirePSImport is set, the execution-policy script from
                        // PSRemoteSignedString and, if PSImportString is non-empty, an
                        // Import-Module line are run as one script before the cmdlet, so the
                        // module is loaded into this runspace first.
                        if (R_RequirePSImport)
                        {
                            RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                            // Win11 requires this:
                            string userPolicyFormula = PSRemoteSignedString();
                            string importString = PSImportString();
                            if (importString.Length > 0)
                            {
                                // With PSImportString returning X, the script is the policy text,
                                // a CR-LF line break, then Import-Module X, and both run in the
                                // single Invoke below.
                                userPolicyFormula += "\r\nImport-Module " + importString;
                            }
                            scriptInvoker.Invoke(userPolicyFormula);
                        }

                        // More setup for the main event
                        Pipeline pipeline = runspace.CreatePipeline();
                        // GroupId and VersionId come together from the selected row; Add with only
                        // a name adds Global as a switch parameter with no value.
                        Command command = new Command(@"Enable-AppvClientConnectionGroup");
                        command.Parameters.Add("GroupId", _ConnectionGroupCollection[i].GroupId);
                        command.Parameters.Add("VersionId", _ConnectionGroupCollection[i].VersionId);
                        command.Parameters.Add("Global");
                        pipeline.Commands.Add(command);

                        // The display text is built from the Command object before Invoke, so the
                        // catch below can still log it if Invoke throws.
                        psCommand = GetCmdStringFromPSLine(command);

                        // Invoke runs synchronously on the UI thread; a terminating error throws
                        // into the outer catch, while non-terminating errors are left in
                        // pipeline.Error.
                        var pipelineObjects = pipeline.Invoke();
                        // The count is of objects the cmdlet returned, logged at level 8 whether
                        // or not errors follow.
                        DumpToTextLog(8, "DetermineIfEnableWorked_ViaPS:  num results=" + pipelineObjects.Count.ToString());
                        // HadErrors is true when the cmdlet wrote to its error stream; records are
                        // then read one at a time until the stream reports its end.
                        if (pipeline.HadErrors)
                        {
                            while (!pipeline.Error.EndOfPipeline)
                            {
                                string errMessage = "";
                                // Records that cast to PSObject are logged at level 1 with their
                                // text.
                                var value = pipeline.Error.Read() as System.Management.Automation.PSObject;
                                if (value != null)
                                {
                                    if (errMessage.Length > 0)
                                    {
                                        errMessage += "\n";
                                    }
                                    errMessage += value.ToString();
                                    DumpToTextLog(1, "enableCGGloballyErrorResult=" + value.ToString());
                                }
                                // A message box is shown and resultString overwritten for every
                                // record read, so the text of the last record is what reaches the
                                // result log.
                                MessageBox.Show(errMessage, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                                resultString = "ERROR: " + errMessage;
                            }
                        }
                        else
                        {
                            // With no error records the result is OK.
                            resultString = "OK";
                            foreach (var result in pipelineObjects)
                            {
                                // this is the function return value collection.
                                // not the "Management Collection of commands sent to PowerShell"
                            }
                        }
                    }
                    else
                    {
                        // just for the TextLog display:
                        psCommand = @"Enable-AppvClientConnectionGroup -GroupId " + _ConnectionGroupCollection[i].GroupId + " -VersionId " + _ConnectionGroupCollection[i].VersionId + @" -Global";
                        // The whole cmdlet line follows -Command so powershell.exe runs it as one
                        // command; -NoProfile keeps profile scripts out, -ExecutionPolicy Bypass
                        // sets the policy for that process, and no Import-Module is added on this
                        // path.
                        string arguments = @"-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + psCommand;

                        try
                        {
                            ProcessStartInfo startInfoX = new ProcessStartInfo();
                            startInfoX = new ProcessStartInfo(@"powershell.exe", arguments);
                            startInfoX.Verb = "runas"; // indicates to elevate privileges
                            startInfoX.CreateNoWindow = true;
                            startInfoX.WindowStyle = ProcessWindowStyle.Hidden;
                            // Redirection has to stay off because UseShellExecute is true, so
                            // nothing the cmdlet prints is read back here.
                            startInfoX.RedirectStandardOutput = false;
                            startInfoX.RedirectStandardError = false;
                            startInfoX.UseShellExecute = true;              // required for "verb" and for "limits"
                            startInfoX.LoadUserProfile = true;

                            var processX = new Process
                            {
                                StartInfo = startInfoX
                            };
                            // Declining the elevation prompt makes Start throw, and the inner
                            // catch turns that into an ERROR result.
                            processX.Start();
                            // WaitForExit returns after at most 30000 ms (30 seconds); Dispose
                            // releases the handle without ending a process that is still running,
                            // and the exit code is not read.
                            processX.WaitForExit(30000);
                            processX.Dispose();

                            // OK. here means only that the elevated process started and the wait
                            // returned; whether the cmdlet itself succeeded is not known on this
                            // path.
                            resultString = "OK.";
                        }
                        catch (Exception e2)
                        {
                            resultString = "ERROR in EnableCGGlobal_Click using RunAs: " + e2.Message;
                            DumpToTextLog(1, resultString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from either path, including a failed runspace open or a
                    // terminating cmdlet error, end here, and the method still records the result
                    // and starts the refresh below.
                    resultString = "ERROR in EnableToGlobally_Click: " + ex.Message;
                    DumpToTextLog(1, resultString);
                }

                // Every outcome for a valid selection, including caught exceptions, is recorded
                // before the background refresh is started.
                AddPsResultInfo(psCommand, resultString);
                GetDataFromClientInBackground();
            }
        }


        /// <summary>
        /// Enables the selected group for the current user through the same runspace steps as the
        /// global enable, but with no admin check and no Global switch, so it always runs inside
        /// this process.
        /// </summary>
        private void CG_BEnableToMe_Click(object sender, RoutedEventArgs e)
        {
            CG_DisableAllButtons();
            string psCommand = "";
            string resultString = "";

            int i = DG_ConnectionGroups.SelectedIndex;
            if (i >= 0 && i < DG_ConnectionGroups.Items.Count)
            {
                try
                {
                    DumpToTextLog(8, "Enable (User) requested on index=" + i.ToString() + " = " + _ConnectionGroupCollection[i].Name);

                    RunspaceConfiguration config = RunspaceConfiguration.Create();
                    Runspace runspace = RunspaceFactory.CreateRunspace(config);
                    runspace.Open();

                    if (R_RequirePSImport)
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        // Win11 requires this:
                        string userPolicyFormula = PSRemoteSignedString();
                        string importString = PSImportString();
                        if (importString.Length > 0)
                        {
                            userPolicyFormula += "\r\nImport-Module " + importString;
                        }
                        scriptInvoker.Invoke(userPolicyFormula);
                    }

                    Pipeline pipeline = runspace.CreatePipeline();
                    Command command = new Command(@"Enable-AppvClientConnectionGroup");
                    command.Parameters.Add("GroupId", _ConnectionGroupCollection[i].GroupId);
                    command.Parameters.Add("VersionId", _ConnectionGroupCollection[i].VersionId);
                    // Without the Global switch only GroupId and VersionId are passed to the
                    // cmdlet.
                    pipeline.Commands.Add(command);

                    psCommand = GetCmdStringFromPSLine(command);

                    // OK. is recorded whenever Invoke returns without throwing; an ERROR entry
                    // comes only from the catch.
                    var pipelineObjects = pipeline.Invoke();
                    DumpToTextLog(8, "DetermineIfEnableWorked_ViaPS:  num results=" + pipelineObjects.Count.ToString());
                    foreach (var result in pipelineObjects)
                    {
                        // this is the function return value collection.
                        // not the "Management Collection of commands sent to PowerShell"
                    }

                    // The result entry and the refresh happen only on this success path; after an
                    // exception the catch adds the error entry and no refresh is started.
                    AddPsResultInfo(psCommand, "OK.");
                    GetDataFromClientInBackground();
                }
                catch (Exception ex)
                {
                    resultString = "ERROR in EnableToMe_Click: " + ex.Message;
                    DumpToTextLog(1, resultString);
                    AddPsResultInfo(psCommand, resultString);
                }
            }
        }

        /// <summary>
        /// Disables the selected group for all users, showing a wait cursor while
        /// DisableConnectionGroup_Global runs synchronously and then starting the refresh.
        /// </summary>
        private void CG_BDisableGlobally_Click(object sender, RoutedEventArgs e)
        {
            // we wait to disable the ConnectionGroup outside of the thread because
            // it has an "are you sure dialog".  otherwise, we'd need to use an
            // Application.Dispatcher to kluge-up showing a messagebox from the thread.

            Mouse.OverrideCursor = Cursors.Wait;

            CG_DisableAllButtons();
            int i = DG_ConnectionGroups.SelectedIndex;
            if (i >= 0 && i < DG_ConnectionGroups.Items.Count)
            {
                try
                {
                    DumpToTextLog(8, "disable (Global) requested on index=" + i.ToString() + " = " + _ConnectionGroupCollection[i].Name);

                    // The item is looked up by the grid index and handed on;
                    // DisableConnectionGroup_Global records its own result, so the empty catch
                    // only swallows failures from this lookup or from that call.
                    ConnectionGroupItem ci = _ConnectionGroupCollection[i];

                    DisableConnectionGroup_Global(ci);  // no checking, no messages
                }
                catch
                {
                }

                // The refresh is started here because DisableConnectionGroup_Global only records
                // its result and does not start one.
                GetDataFromClientInBackground();
            }

            // Setting OverrideCursor back to null lets each element show its own cursor again.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Disables a group for all users with the same two paths as the global enable: in-process
        /// for admins with error records read back, otherwise an elevated hidden powershell.exe. It
        /// records the result through AddPsResultInfo but leaves the refresh to its caller.
        /// </summary>
        private void DisableConnectionGroup_Global(ConnectionGroupItem cgi)
        {
            // In DisableConnectionGroup, all we need to do is extract needed info from ConnectionGroupItem
            // and call the PS API function.

            string psCommand = "";
            string resultString = "";

            try
            {
                if (IsUserAnAdmin)
                {
                    RunspaceConfiguration config = RunspaceConfiguration.Create();
                    Runspace runspace = RunspaceFactory.CreateRunspace(config);
                    runspace.Open();

                    // Same module preparation as the enable handlers, done before the cmdlet runs
                    // in this runspace.
                    if (R_RequirePSImport)
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        // Win11 requires this:
                        string userPolicyFormula = PSRemoteSignedString();
                        string importString = PSImportString();
                        if (importString.Length > 0)
                        {
                            userPolicyFormula += "\r\nImport-Module " + importString;
                        }
                        scriptInvoker.Invoke(userPolicyFormula);
                    }

                    // More setup for the main event
                    Pipeline pipeline = runspace.CreatePipeline();
                    // The lower-case cmdlet name still resolves because PowerShell command names
                    // are not case-sensitive.
                    Command command = new Command(@"disable-AppvClientConnectionGroup");
                    command.Parameters.Add("GroupId", cgi.GroupId);
                    command.Parameters.Add("VersionId", cgi.VersionId);
                    command.Parameters.Add("Global");
                    pipeline.Commands.Add(command);

                    psCommand = GetCmdStringFromPSLine(command);

                    var pipelineObjects = pipeline.Invoke();
                    DumpToTextLog(8, "DetermineIfdisableWorked_ViaPS:  num results=" + pipelineObjects.Count.ToString());
                    // Error handling matches the global enable: each error record gets its own
                    // message box, and the last one ends up in resultString.
                    if (pipeline.HadErrors)
                    {
                        while (!pipeline.Error.EndOfPipeline)
                        {
                            string errMessage = "";
                            var value = pipeline.Error.Read() as System.Management.Automation.PSObject;
                            if (value != null)
                            {
                                if (errMessage.Length > 0)
                                {
                                    errMessage += "\n";
                                }
                                errMessage += value.ToString();
                                DumpToTextLog(1, "disableCGGloballyErrorResult=" + value.ToString());
                            }
                            MessageBox.Show(errMessage, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Warning);
                            resultString = "ERROR: " + errMessage;
                        }
                    }
                    else
                    {
                        resultString = "OK";
                        foreach (var result in pipelineObjects)
                        {
                            // this is the function return value collection.
                            // not the "Management Collection of commands sent to PowerShell"
                        }
                    }
                }
                else
                {
                    // On this path the text is both the log entry and the command that runs, built
                    // by joining the two ids into the -Command argument.
                    psCommand = @"Disable-AppvClientConnectionGroup -GroupId " + cgi.GroupId + " -VersionId " + cgi.VersionId + @" -Global";
                    string arguments = @"-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden -Command " + psCommand;

                    try
                    {
                        ProcessStartInfo startInfoX = new ProcessStartInfo();
                        startInfoX = new ProcessStartInfo(@"powershell.exe", arguments);
                        startInfoX.Verb = "runas"; // indicates to elevate privileges
                        startInfoX.CreateNoWindow = true;
                        startInfoX.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfoX.RedirectStandardOutput = false;
                        startInfoX.RedirectStandardError = false;
                        startInfoX.UseShellExecute = true;              // required for "verb" and for "limits"
                        startInfoX.LoadUserProfile = true;

                        var processX = new Process
                        {
                            StartInfo = startInfoX
                        };
                        processX.Start();
                        // Waits up to 30 seconds; a hidden process that runs longer is left
                        // running and the result is still OK.
                        processX.WaitForExit(30000);
                        processX.Dispose();

                        resultString = "OK.";
                    }
                    catch (Exception e2)
                    {
                        resultString = "ERROR in DisableCGGlobal_Click using RunAs: " + e2.Message;
                        DumpToTextLog(1, resultString);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from either path ends here, and the result is still recorded
                // below.
                resultString = "ERROR in disableCGGlobally_Click: " + ex.Message;
                DumpToTextLog(1, resultString);
            }

            AddPsResultInfo(psCommand, resultString);
        }

        /// <summary>
        /// Same wait cursor, index check and refresh as the global disable, but it calls the
        /// per-user variant.
        /// </summary>
        private void CG_BDisableToMe_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            CG_DisableAllButtons();
            int i = DG_ConnectionGroups.SelectedIndex;
            if (i >= 0 && i < DG_ConnectionGroups.Items.Count)
            {
                try
                {
                    DumpToTextLog(8, "disable (User) requested on index=" + i.ToString() + " = " + _ConnectionGroupCollection[i].Name);
                    // The row is taken from _ConnectionGroupCollection by the grid index, so the
                    // grid and collection order must match.
                    ConnectionGroupItem cgi = _ConnectionGroupCollection[i];

                    DisableConnectionGroup_User(cgi);      // no checking, no messages
                }
                catch
                {
                }

                // DisableConnectionGroup_User already starts a refresh when it succeeds, so after
                // a successful disable this is a second call.
                GetDataFromClientInBackground();
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Disables the group for the current user in a new runspace, passing its Name instead of
        /// GroupId and VersionId. On success it records OK. and starts a refresh itself; an
        /// exception is recorded as ERROR with whatever psCommand held by then.
        /// </summary>
        private void DisableConnectionGroup_User(ConnectionGroupItem cgi)
        {
            // Intent:
            //  - In DisableConnectionGroup, all we need to do is extract needed info from ConnectionGroupItem and call the PS API function.

            string psCommand = "";
            string resultString = "";

            try
            {
                RunspaceConfiguration config = RunspaceConfiguration.Create();
                Runspace runspace = RunspaceFactory.CreateRunspace(config);
                runspace.Open();

                if (R_RequirePSImport)
                {
                    RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                    // Win11 requires this:
                    string userPolicyFormula = PSRemoteSignedString();
                    string importString = PSImportString();
                    if (importString.Length > 0)
                    {
                        userPolicyFormula += "\r\nImport-Module " + importString;
                    }
                    scriptInvoker.Invoke(userPolicyFormula);
                }

                // More setup for the main event
                Pipeline pipeline = runspace.CreatePipeline();

                Command command = new Command(@"disable-AppvClientConnectionGroup");
                command.Parameters.Add("Name", cgi.Name);       // here as a name!
                pipeline.Commands.Add(command);

                // The log text is joined by hand here, so a name containing spaces appears
                // unquoted in the log, while the parameter value itself is passed to the cmdlet
                // whole.
                psCommand = command.CommandText+" -Name "+cgi.Name;
                var pipelineObjects = pipeline.Invoke();
                DumpToTextLog(8, "DetermineIfdisableWorked_ViaPS:  num results=" + pipelineObjects.Count.ToString());
                foreach (var result in pipelineObjects)
                {
                    // this is the function return value collection.
                    // not the "Management Collection of commands sent to PowerShell"
                }
                // OK. is recorded whenever Invoke returns without throwing.
                AddPsResultInfo(psCommand, "OK.");
                GetDataFromClientInBackground();
            }
            catch (Exception ex)
            {
                resultString = "ERROR in disableToMe_Click: " + ex.Message;
                DumpToTextLog(1, resultString);
                AddPsResultInfo(psCommand, resultString);
            }
        }

        /// <summary>
        /// Repairs the selected group in a new runspace, addressed by Name, with no admin branch
        /// and no Global switch.
        /// </summary>
        private void CG_BRepair_Click(object sender, RoutedEventArgs e)
        {
            CG_DisableAllButtons();
            string psCommand = "";
            string resultString = "";
            int i = DG_ConnectionGroups.SelectedIndex;
            if (i >= 0 && i < DG_ConnectionGroups.Items.Count)
            {
                try
                {
                    DumpToTextLog(8, "repair requested on index=" + i.ToString() + " = " + _ConnectionGroupCollection[i].Name);

                    RunspaceConfiguration config = RunspaceConfiguration.Create();
                    Runspace runspace = RunspaceFactory.CreateRunspace(config);
                    runspace.Open();

                    if (R_RequirePSImport)
                    {
                        RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
                        // Win11 requires this:
                        string userPolicyFormula = PSRemoteSignedString();
                        string importString = PSImportString();
                        if (importString.Length > 0)
                        {
                            userPolicyFormula += "\r\nImport-Module " + importString;
                        }
                        scriptInvoker.Invoke(userPolicyFormula);
                    }

                    // More setup for the main event
                    Pipeline pipeline = runspace.CreatePipeline();
                    Command command = new Command(@"repair-AppvClientConnectionGroup");
                    command.Parameters.Add("Name", _ConnectionGroupCollection[i].Name);
                    pipeline.Commands.Add(command);

                    // As in the per-user disable, the log text is assembled from CommandText and
                    // the name rather than through GetCmdStringFromPSLine.
                    psCommand = command.CommandText + " -Name " + _ConnectionGroupCollection[i].Name;

                    var pipelineObjects = pipeline.Invoke();
                    DumpToTextLog(8, "DetermineIfRepairWorked_ViaPS:  num results=" + pipelineObjects.Count.ToString());
                    foreach (var result in pipelineObjects)
                    {
                        // this is the function return value collection.
                        // not the "Management Collection of commands sent to PowerShell"
                    }

                    // The result entry and the refresh happen only when Invoke returns; after an
                    // exception only the error entry is added.
                    AddPsResultInfo(psCommand, "OK.");
                    GetDataFromClientInBackground();
                }
                catch (Exception ex)
                {
                    resultString = "ERROR in CG_BRepair_Click: " + ex.Message;
                    DumpToTextLog(1, resultString);
                    AddPsResultInfo(psCommand, resultString);
                }
            }
        }

        /// <summary>
        /// Opens NewConnGroup on the selected row; the dialog runs its own commands and hands back
        /// their text and result for the log.
        /// </summary>
        private void CG_BEdit_Click(object sender, RoutedEventArgs e)
        {
            CG_DisableAllButtons();

            string psCommand = "";
            string resultString = "";
            int i = DG_ConnectionGroups.SelectedIndex;
            if (i >= 0 && i < DG_ConnectionGroups.Items.Count)
            {
                try
                {
                    DumpToTextLog(8, "Edit Group requested on index=" + i.ToString() + " = " + _ConnectionGroupCollection[i].Name);

                    // The dialog is built the same way for editing and creating; the third
                    // InitData argument picks the row, and Groups_WantNew_Button_Click passes -1
                    // for a new group.
                    NewConnGroup MyNewConnGroup = new NewConnGroup(true);
                    MyNewConnGroup.InitData(ConnectionGroupCollection, _ClientPkgCollection, i);
                    // ShowDialog is modal, so TheCommand and TheResult are read only after the
                    // dialog has closed.
                    MyNewConnGroup.ShowDialog();

                    AddPsResultInfo(MyNewConnGroup.TheCommand, MyNewConnGroup.TheResult);

                    GetDataFromClientInBackground();
                }
                catch (Exception ex)
                {
                    resultString = "ERROR in CG_Bedit_Click: " + ex.Message;
                    DumpToTextLog(1, resultString);
                    // psCommand is still empty here because the dialog's command text is only read
                    // on the success path.
                    AddPsResultInfo(psCommand, resultString);
                }
            }
        }

        /// <summary>
        /// Opens NewConnGroup with index -1 to create a group, then stores the GUID it reports
        /// before starting the refresh. Unlike the other group actions it needs no selection and
        /// does not disable the group buttons first.
        /// </summary>
        private void Groups_WantNew_Button_Click(object sender, RoutedEventArgs e)
        {
            // edit group info (prio, name)
            // choose included App-V Packages

            try
            {
                DumpToTextLog(5, "NewConnWizard requested");

                NewConnGroup MyNewConnGroup = new NewConnGroup(true);
                MyNewConnGroup.InitData(ConnectionGroupCollection, _ClientPkgCollection, -1);
                MyNewConnGroup.ShowDialog();

                // ConnectionGroups_RememberedGID is assigned before GetDataFromClientInBackground
                // is started, so the value is already set when that refresh begins.
                ConnectionGroups_RememberedGID = MyNewConnGroup._NewGroupGuid;
                AddPsResultInfo(MyNewConnGroup.TheCommand, MyNewConnGroup.TheResult);

                GetDataFromClientInBackground();
            }
            catch (Exception ex)
            {
                // Errors are only logged here; no result entry is added.
                DumpToTextLog(1, "ERROR = " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the named groups as name and priority pairs in ascending priority. Each name is
        /// looked up in _ConnectionGroupCollection and placed by an insertion step, so the work
        /// grows with names times groups. Names with no matching group are left out, and an empty
        /// input gives an empty list.
        /// </summary>
        public List<CG_GroupNamePrioItem> GenCGOrderedListByPriority(List<string> Names)
        {
            // Given a list of CG Names, create a list of the <Priority,Name> and return sorted by Priority

            List<CG_GroupNamePrioItem> CG_GNPIList = new List<CG_GroupNamePrioItem>();

            foreach (string name in Names)
            {
                // Matching uses string.Equals, so it is exact and case-sensitive, and the break
                // below stops at the first group with that name.
                foreach (ConnectionGroupItem row in _ConnectionGroupCollection)
                {
                    if (row.Name.Equals(name))
                    {
                        CG_GroupNamePrioItem CGi = new CG_GroupNamePrioItem();         // temp var for sort
                        CGi.Name = name;
                        CGi.Priority = row.Priority;

                        // n counts the entries with a strictly lower priority; since the list is
                        // kept ascending, inserting at n keeps it sorted. Example: with priorities
                        // 1, 3, 5 already in the list, a new 3 gives n = 1 and goes before the
                        // existing 3, so among equal priorities later names come first.
                        int n = 0;
                        foreach (CG_GroupNamePrioItem CGj in CG_GNPIList)         // insertion sort
                        {
                            if (CGi.Priority > CGj.Priority)
                            {
                                n++;
                            }
                        }
                        CG_GNPIList.Insert(n, CGi);
                        break;
                    }
                }
            }
            // A name that appears twice in Names yields two entries.
            return CG_GNPIList;
        }

        // -------------------------- Table 2 is Debug -------------------------
        public ObservableCollection<PkgItem> DebugPkgCollection { get { return _DebugPkgCollection; } }
        /// <summary>
        /// These properties return the backing collections themselves, so the grids bind to the
        /// same instances that the rest of the window fills.
        /// </summary>
        public ObservableCollection<VirtualProcessItem> VirtualProcessCollection { get { return _VirtualProcessCollection; } }

        /// <summary>
        /// Binds both Debug grids to their collections and refreshes their views.
        /// </summary>
        private void InitTabDebug()
        {
            DG_DebugPkgs.ItemsSource = DebugPkgCollection;
            DG_DebugPkgs.Items.Refresh();

            DG_DebugVProcs.ItemsSource = VirtualProcessCollection;
            DG_DebugVProcs.Items.Refresh();
        }

        /// <summary>
        /// Clears only the package list, while the virtual-process list keeps its items; pass
        /// refresh as true to redraw the package grid right away.
        /// </summary>
        private void ClearTabDebug(bool refresh)
        {
            _DebugPkgCollection.Clear();
            if (refresh)
            {
                UpdateTabDebug();
            }
        }

        /// <summary>
        /// Items.Refresh rebuilds the grid's view, so changes to item properties show even when the
        /// collection itself raised no change.
        /// </summary>
        private void UpdateTabDebug()
        {
            DG_DebugPkgs.Items.Refresh();
        }

        /// <summary>
        /// ItemsSource is assigned again before the refresh, so the virtual-process grid is rebound
        /// to VirtualProcessCollection each time.
        /// </summary>
        private void UpdateTabDebugVirtualProcesses(bool something)
        {
            DG_DebugVProcs.ItemsSource = VirtualProcessCollection;
            DG_DebugVProcs.Items.Refresh();
        }

        private void DG_DebugPkgs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection that adds an item enables the buttons; clearing the selection
            // leaves them as they were.
            if (e.AddedItems.Count > 0)
            {
                try
                {
                    int i = DG_DebugPkgs.SelectedIndex;
                    Debug_EnDisableButtons(true);           // we do not know if this pkg has no buttons enabled or is still disabled
                }
                catch (Exception MyExec)
                {
                    DumpToTextLog(1, "ERROR Displaying DbgInfo=" + MyExec.Message);
                }
            }
        }

        /* Turn on/Off the Debug tab's launch buttons together */
        private void Debug_EnDisableButtons(bool enable)
        {
            // All fourteen Debug buttons are set together, so a new button must be added here to
            // follow the selection.
            Debug_app.IsEnabled = enable;
            Debug_cmd.IsEnabled = enable;
            Debug_explorer.IsEnabled = enable;
            Debug_regedit32.IsEnabled = enable;
            Debug_regedit64.IsEnabled = enable;
            Debug_ie32.IsEnabled = enable;
            Debug_ie64.IsEnabled = enable;
            Debug_ODBC32.IsEnabled = enable;
            Debug_ODBC64.IsEnabled = enable;
            Debug_Services.IsEnabled = enable;
            Debug_Procmon.IsEnabled = enable;
            Debug_URepair.IsEnabled = enable;
            Debug_UFiles.IsEnabled = enable;
            Debug_URegs.IsEnabled = enable;
        }

        private void DG_DetailVProcs_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                TextBlock texBlk = e.OriginalSource as TextBlock;
                // A right-click outside a row's TextBlock makes texBlk null. The exception is
                // caught, and the menu entry is left in its previous state.
                VirtualProcessItem vpi = (VirtualProcessItem)texBlk.DataContext;
                if (vpi != null)
                {
                    // The context menu opens at the mouse point, and the kill entry becomes
                    // visible only when the clicked text belongs to a VirtualProcessItem row; a
                    // DataContext of another type throws at the cast and is swallowed by the empty
                    // catch.
                    ContextMenuService.SetPlacement(dataGrid, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
                    DbgVProc_Kill.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        /// <summary>
        /// Ends the selected virtual process. The list is read again afterwards, whether or not the
        /// process could be ended.
        /// </summary>
        private void DbgVProc_Kill_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            int i = DG_DebugVProcs.SelectedIndex;
            if (i >= 0 && i < DG_DebugVProcs.Items.Count)
            {
                VirtualProcessItem vpi = (VirtualProcessItem)DG_DebugVProcs.Items[i];
                // killCmd is only the text written to the result log; the process is ended with
                // Process.Kill, not by running Stop-Process.
                string killCmd = "Stop-Process -Id " + vpi.Pid.ToString() + " (" + vpi.Name + ")";
                string killResult = "OK.";
                try
                {
                    DumpToTextLog(5, "KILL requested on index=" + i.ToString() + " = " + vpi.Name + " pid " + vpi.Pid.ToString());
                    // GetProcessById throws if no process with that id is running, which becomes
                    // an ERROR entry; after Kill the handler waits up to 5 seconds for the exit.
                    Process proc = Process.GetProcessById(vpi.Pid);
                    proc.Kill();
                    proc.WaitForExit(5000);
                    proc.Dispose();
                }
                catch (Exception MyExec)
                {
                    killResult = "ERROR = " + MyExec.Message;
                    DumpToTextLog(1, killResult);
                }
                AddPsResultInfo(killCmd, killResult);
                GetVProcsInBackground();
            }
        }

        private void Debug_ProcmonBt_Click(object sender, RoutedEventArgs e)
        {
            // Detach & launch Process Monitor, found through the search path

            try
            {
                // With no row selected the index is -1 and the indexer throws, which the catch
                // logs instead of showing a message; every Debug button handler below reads the
                // selection this way.
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                // Procmon is passed by file name alone with empty arguments, and null, 0 and an
                // empty string fill the last three places, the same tail every fixed tool in this
                // file uses.
                DumpToTextLog(5, "PROCMON requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                // The published check reads the grid row's own flags; an unpublished package gets
                // a message and nothing is launched.
                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // Process Monitor loads its driver, so it asks for elevation like the other
                    // system tools.
                    LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, @"procmon.exe", @"", null, 0, "");
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_UFilesBt_Click(object sender, RoutedEventArgs e)
        {
            // The package's files with this user's local and roaming changes laid over them

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "USER FILES requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // The wait cursor covers creating the window and loading its data; the window
                    // is shown before GetPackageLVVs fills it, and Show does not block, so the
                    // handler returns while the window stays open.
                    Mouse.OverrideCursor = Cursors.Wait;
                    VFiles vFiles = new VFiles();
                    vFiles.Show();
                    vFiles.GetPackageLVVs(CurrentPkg);
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                // The cursor is cleared here too, because an exception between setting and
                // clearing it would otherwise leave the wait cursor in place.
                Mouse.OverrideCursor = null;
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_URegsBt_Click(object sender, RoutedEventArgs e)
        {
            // The package's registry with this user's changes laid over it

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "USER REGISTRY requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // Same flow as the user-files view, with VRegs in place of VFiles.
                    Mouse.OverrideCursor = Cursors.Wait;
                    VRegs vRegs = new VRegs();
                    vRegs.Show();
                    vRegs.GetPackageLVVs(CurrentPkg);
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                Mouse.OverrideCursor = null;
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_AppBt_Click(object sender, RoutedEventArgs e)
        {
            // Application.Start

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "App requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                PkgItem registeredPackage = null;
                // The grid row is matched to a registered package by its UNC path; when no match
                // is found r is negative and the handler ends without a message.
                int r = UncPackage_FindByFilePath(CurrentPkg.UNCPath);
                if (r >= 0)
                {
                    registeredPackage = _UncPkgCollection[r];
                }

                if (registeredPackage != null)
                {
                    // temporary window to collect additional info
                    DebugApp myDialog = new DebugApp();
                    // The dialog is filled from the registered package rather than the grid row,
                    // and the launch below uses the registered package's name and ids.
                    myDialog.InitializeMe(registeredPackage);
                    myDialog.ShowDialog();

                    // user did not cancel
                    if (myDialog.ExitCode == 0)
                    {
                        // This published check reads the registered package's flags, and an
                        // unpublished package is skipped without a message.
                        if (registeredPackage.IsPublishedToUser || registeredPackage.IsPublishedGlobally)
                        {
                            // A target containing the client's package install root followed by a
                            // backslash goes to LaunchInternalCmd, and any other target goes to
                            // LaunchExternalCmd. Example: with root R, a target of
                            // R\P\V\Root\a.exe goes internal, while notepad.exe goes external.
                            if (myDialog.DoTarget.Contains(Get_ClientConfigPackageInstallRoot()+"\\"))
                            {
                                LaunchInternalCmd(myDialog.DoElevated, registeredPackage.Name, registeredPackage.PackageId, registeredPackage.VersionId, myDialog.DoTarget, myDialog.DoArguments, myDialog.RequestResultsState, myDialog.DoLimitSec, myDialog.DoWorkingDirectory);
                            }
                            else
                            {
                                LaunchExternalCmd(myDialog.DoElevated, registeredPackage.Name, registeredPackage.PackageId, registeredPackage.VersionId, myDialog.DoTarget, myDialog.DoArguments, myDialog.RequestResultsState, myDialog.DoLimitSec, myDialog.DoWorkingDirectory);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception, including the one from an unselected grid, ends in this generic
                // message rather than a log entry.
                MessageBox.Show("An error occurred during selection.", "AppV_Manage Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Debug_CmdBt_Click(object sender, RoutedEventArgs e)
        {
            // Command Shell (cmd.exe) to run App-V "Debug" operations

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "CMD requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // /K runs the cd and keeps the shell open in the package's Root folder. With
                    // PackageId P and VersionId V the argument is /K cd root\P\V\Root inside
                    // double quotes; cmd and explorer are the only tools here launched with the
                    // elevate flag false.
                    LaunchExternalCmd(false, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, "cmd.exe", @"""/K cd " + Get_ClientConfigPackageInstallRoot() + "\\" + CurrentPkg.PackageId + "\\" + CurrentPkg.VersionId + @"\Root""", null, 0, "");
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_ExplorerBt_Click(object sender, RoutedEventArgs e)
        {
            // Explorer Shell (explorer.exe) to run App-V "Debug" operations

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "EXPLORER requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // Explorer gets the same root\PackageId\VersionId\Root folder as its argument,
                    // unquoted.
                    LaunchExternalCmd(false, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, @"explorer.exe", Get_ClientConfigPackageInstallRoot() + "\\" + CurrentPkg.PackageId + "\\" + CurrentPkg.VersionId + "\\Root", null, 0, "");
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_Regedit32Bt_Click(object sender, RoutedEventArgs e)
        {
            // Detach & launch the 32-bit registry editor

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "REGEDIT requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                // SystemRoot is used to build the full SysWOW64 path on a 64-bit system.
                string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
                bool is64BitOs = false;
                try
                {
                    // If Processor_Architecture is missing, GetEnvironmentVariable returns null
                    // and Equals throws, so the catch leaves is64BitOs false; only the exact value
                    // AMD64 counts as 64-bit.
                    if (Environment.GetEnvironmentVariable("Processor_Architecture").Equals("AMD64"))
                        is64BitOs = true;
                }
                catch
                {
                    // ignore.  treat as 32-bit. don't break anything.
                }

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    if (is64BitOs)
                    {
                        // On 64-bit the SysWOW64 copy of regedit.exe is started by full path;
                        // otherwise regedt32.exe is found by name.
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, systemRoot + @"\SysWOW64\regedit.exe", @"", null, 0, "");
                    }
                    else
                    {
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, @"regedt32.exe", @"",  null, 0, "");
                    }
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_Regedit64Bt_Click(object sender, RoutedEventArgs e)
        {
            // Check Architecture to inhibit this brute-force attempt to open the registry in 64-bit mode on a 32-bit*OS
            //** we expected an explicit error in the results.  couldn't find an obvious one, so had to add this test

            // Detach & launch the 64-bit registry editor

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "REGEDIT64 requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
                bool is64BitOs = false;
                try
                {
                    if (Environment.GetEnvironmentVariable("Processor_Architecture").Equals("AMD64"))
                        is64BitOs = true;
                }
                catch
                {
                    // ignore.  treat as 32-bit. don't break anything.
                }

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // On a system not detected as 64-bit this button launches nothing and shows no
                    // message.
                    if (is64BitOs)
                    {
                        // The System32 copy is the 64-bit editor on a 64-bit system.
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, systemRoot + @"\System32\regedt32.exe", @"", null, 0, "");
                    }
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_Ie32Bt_Click(object sender, RoutedEventArgs e)
        {
            // Detach & launch the 32-bit Internet Explorer

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "IEXPLORE requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                // The browser path is built from SystemDrive and fixed folder names and wrapped in
                // quotes because those names contain spaces.
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                bool is64BitOs = false;
                try
                {
                    if (Environment.GetEnvironmentVariable("Processor_Architecture").Equals("AMD64"))
                        is64BitOs = true;
                }
                catch
                {
                    // ignore.  treat as 32-bit. don't break anything.
                }

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    if (is64BitOs)
                    {
                        // On 64-bit the 32-bit browser is taken from Program Files (x86); on
                        // 32-bit the plain Program Files path holds it.
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, "\"" + systemDrive + "\\Program Files (x86)\\Internet Explorer\\iexplore.exe\"", @"", null, 0, "");
                    }
                    else
                    {
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, "\"" + systemDrive + "\\Program Files\\Internet Explorer\\iexplore.exe\"", @"", null, 0, "");
                    }
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_Ie64Bt_Click(object sender, RoutedEventArgs e)
        {
            // Check Architecture to inhibit this brute-force attempt to open the 64-bit IE on a 32-bit OS


            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "IEXPLORE64 requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                bool is64BitOs = false;
                try
                {
                    if (Environment.GetEnvironmentVariable("Processor_Architecture").Equals("AMD64"))
                        is64BitOs = true;
                }
                catch
                {
                    // ignore.  treat as 32-bit. don't break anything.
                }

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // Only a system detected as 64-bit launches the browser from Program Files;
                    // otherwise the click has no effect.
                    if (is64BitOs)
                    {
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, "\"" + systemDrive + "\\Program Files\\Internet Explorer\\iexplore.exe\"", @"", null, 0, "");
                    }
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_ServicesBt_Click(object sender, RoutedEventArgs e)
        {
            // Detach & launch the services console

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "SERVICES requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // services.msc is a console file rather than an executable, passed by name
                    // with elevation like the other system tools.
                    LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, @"services.msc", @"", null, 0, "");
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_ODBC32Bt_Click(object sender, RoutedEventArgs e)
        {
            // Check Architecture to inhibit this brute-force attempt to open the 32- or 64-bit ODBC Manager on a 32- or 64-bit OS

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "ODBCAD requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                // The ODBC paths are built from SystemDrive and a fixed Windows folder name.
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                bool is64BitOs = false;
                try
                {
                    if (Environment.GetEnvironmentVariable("Processor_Architecture").Equals("AMD64"))
                        is64BitOs = true;
                }
                catch
                {
                    // ignore.  treat as 32-bit. don't break anything.
                }

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // On 64-bit the SysWOW64 copy of odbcad32.exe is used; on 32-bit the System32
                    // copy.
                    if (is64BitOs)
                    {
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, "\"" + systemDrive + "\\Windows\\SysWOW64\\odbcad32.exe\"", @"", null, 0, ""); //quotes to get around spaces in filepaths
                    }
                    else
                    {
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, "\"" + systemDrive + "\\Windows\\System32\\odbcad32.exe\"", @"", null, 0, "");
                    }
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

        private void Debug_ODBC64Bt_Click(object sender, RoutedEventArgs e)
        {
            // Check Architecture to inhibit this brute-force attempt to open the 64-bit ODBC manager on a 32-bit OS

            try
            {
                int i = DG_DebugPkgs.SelectedIndex;
                PkgItem CurrentPkg = (PkgItem)DG_DebugPkgs.Items[i];
                DumpToTextLog(5, "ODBCAD requested on index=" + i.ToString() + " = " + CurrentPkg.Name);

                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                bool is64BitOs = false;
                try
                {
                    if (Environment.GetEnvironmentVariable("Processor_Architecture").Equals("AMD64"))
                        is64BitOs = true;
                }
                catch
                {
                    // ignore.  treat as 32-bit. don't break anything.
                }

                if (CurrentPkg.IsPublishedToUser || CurrentPkg.IsPublishedGlobally)
                {
                    // The System32 copy is launched only when the system is detected as 64-bit;
                    // otherwise nothing happens and no message is shown.
                    if (is64BitOs)
                    {
                        LaunchExternalCmd(true, CurrentPkg.Name, CurrentPkg.PackageId, CurrentPkg.VersionId, "\"" + systemDrive + "\\Windows\\System32\\odbcad32.exe\"", @"", null, 0, "");
                    }
                }
                else
                {
                    MessageBox.Show("Please select a different package that has been published", "Unable to process request");
                }
            }
            catch (Exception MyExec)
            {
                DumpToTextLog(1, "ERROR = " + MyExec.Message);
            }
        }

    }
}
