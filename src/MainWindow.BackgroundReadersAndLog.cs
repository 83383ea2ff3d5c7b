/*
 * Runs several slow lookups on BackgroundWorker threads so the window stays responsive, and holds
 * a few shared helpers. Each DoWork fills temporary collections or fields, and its
 * RunWorkerCompleted handler then publishes them and refreshes the matching tab. Most starters
 * drop a request while their previous worker is still busy, and otherwise build a new worker. The
 * rest of the file holds a lock-guarded text log shared by all threads, a package-to-file name
 * matcher, menu item styling, an administrator check and a help page launcher.
 */
using Depends4Net;
using Gat.Controls;
using Microsoft.Diagnostics.Tracing.Session;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        // Prepare for Background call for getting Available Versions list from the vendor site
        private void GetAVMAvailVersionsInBackground()
        {
            // A new worker is made on each call rather than reused, because each call attaches
            // handlers with +=; on a reused instance a second set would stack up and the work
            // would run twice.
            if (BGAVMAvailVersions_BackgroundWorker == null)
            {
                BGAVMAvailVersions_BackgroundWorker = new BackgroundWorker();
            }
            else
            {
                // Returning while busy drops the overlapping request rather than queuing it; the
                // pass already running still calls UpdateTabConfiguration when it ends.
                if (BGAVMAvailVersions_BackgroundWorker.IsBusy)
                {
                    // If a Busy Signal
                    return;
                }
                BGAVMAvailVersions_BackgroundWorker = new BackgroundWorker();
            }

            BGAVMAvailVersions_BackgroundWorker.WorkerSupportsCancellation = false;
            BGAVMAvailVersions_BackgroundWorker.WorkerReportsProgress = false;
            BGAVMAvailVersions_BackgroundWorker.DoWork += new DoWorkEventHandler(BGAVMAvailVersions_DoWork);
            BGAVMAvailVersions_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGAVMAvailVersions_RunWorkerCompleted);

            BGAVMAvailVersions_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Streams the remote XML and takes the Version attribute of the CURRENTRELEASE and
        /// PREPRODRELEASE elements into the two version fields. Element names are upper-cased
        /// before comparing, so their case in the file does not matter. Example: &lt;CurrentRelease
        /// Version="3.1"/&gt; sets AVM_ProductionAvailVersion to "3.1". If the download or parse
        /// throws, both fields keep the values they held before.
        /// </summary>
        private void BGAVMAvailVersions_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The name is only assigned when none is set, as a pool thread may already carry one
            // from earlier work.
            if ((Thread.CurrentThread.Name == null) || (Thread.CurrentThread.Name.Length == 0))
            {
                Thread.CurrentThread.Name = "Avail Versions Reader";
            }
            try
            {
                // Given a URI string, XmlReader.Create fetches the document itself, so a network
                // failure surfaces here or during Read and lands in the outer catch.
                using (XmlReader reader = XmlReader.Create("http://www.vendor.example//AppV/images/Tools/AppV_Manage/V3/AVM.xml"))
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case System.Xml.XmlNodeType.Element: // The node is an element.
                                switch (reader.Name.ToUpper())
                                {
                                    case "CURRENTRELEASE":
                                        if (reader.HasAttributes)
                                        {
                                            try
                                            {
                                                AVM_ProductionAvailVersion = reader.GetAttribute("Version");
                                            }
                                            catch { }
                                        }
                                        break;
                                    case "PREPRODRELEASE":
                                        try
                                        {
                                            AVM_PreProductionAvailVersion = reader.GetAttribute("Version");
                                        }
                                        catch { }
                                        break;
                                }
                                break;
                            case System.Xml.XmlNodeType.Attribute: // The node is an attribute.
                                break;
                            case System.Xml.XmlNodeType.Whitespace: // The node is a whitespace.
                                break;
                            case System.Xml.XmlNodeType.EndElement: //Display the end of the element.
                                break;
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Runs after DoWork ends whether or not any version was found, so the configuration tab is
        /// refreshed in every case.
        /// </summary>
        private void BGAVMAvailVersions_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            UpdateTabConfiguration();
        }

        // Prepare for Background call for getting Available EventLogs and the Enablement status
        private void GetDebugEventLogNamessInBackground()
        {
            if (BGEventDebugLogNameGet_BackgroundWorker == null)
            {
                BGEventDebugLogNameGet_BackgroundWorker = new BackgroundWorker();
            }
            else
            {
                if (BGEventDebugLogNameGet_BackgroundWorker.IsBusy)
                {
                    // If a Busy Signal
                    return;
                }
                BGEventDebugLogNameGet_BackgroundWorker = new BackgroundWorker();
            }
            BGEventDebugLogNameGet_BackgroundWorker = new BackgroundWorker();
            BGEventDebugLogNameGet_BackgroundWorker.WorkerSupportsCancellation = false;
            BGEventDebugLogNameGet_BackgroundWorker.WorkerReportsProgress = true;
            BGEventDebugLogNameGet_BackgroundWorker.DoWork += new DoWorkEventHandler(BGEventDebugLogNameGet_DoWork);
            BGEventDebugLogNameGet_BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(BGEventDebugLogNameGet_ProgressChanged);
            BGEventDebugLogNameGet_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGEventDebugLogNameGet_RunWorkerCompleted);

            BGEventDebugLogNameGet_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Progress comes in two phases: 0 to 19 while GetCollection enumerates the log names, then
        /// the remaining 80 points are split evenly across the names while each one's enablement is
        /// read. Example: with 4 names the spread is 20, so the loop reports 40, 60, 80 and 100,
        /// and 100 is sent once more at the end.
        /// </summary>
        private void BGEventDebugLogNameGet_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as BackgroundWorker;
            if ((Thread.CurrentThread.Name == null) || (Thread.CurrentThread.Name.Length == 0))
            {
                Thread.CurrentThread.Name = "Debug EventLog Enumerator";
            }

            worker.ReportProgress(0);

            const int BaseProgress = 20; // Use 20% of the timeline for the first step

            // Results go into fresh temporary lists owned by this thread; the bound
            // _EventDebugLogName_Collection is only swapped in by the completion handler, so the
            // UI never sees a half-built list.
            _TEventDebugLogName_Collection = new ObservableCollection<EventDebugLogName>();
            _TPSError_EventDebugLogNames = new List<PSError>();

            // Get List
            List_EventDebugLogName.GetCollection(worker, 0, BaseProgress - 1);

            // Add Errors
            for (int i = 0; i < List_EventDebugLogName.TheCommand.Count; i++)
            {
                // TheCommand and TheResult are read at the same index, so each command is paired
                // with its own result. The errors are held here and only added to the grid on the
                // UI side in the completion handler.
                PSError psi = CreatePsResultInfo(List_EventDebugLogName.TheCommand[i], List_EventDebugLogName.TheResult[i]);
                _TPSError_EventDebugLogNames.Add(psi);
            }

            worker.ReportProgress(BaseProgress);

            // Checking Count first avoids dividing by zero in spread; with no names, progress goes
            // straight from 20 to 100.
            if (List_EventDebugLogName.pList.Count > 0)
            {
                double p = BaseProgress;
                double spread = (100.0 - BaseProgress) / List_EventDebugLogName.pList.Count;
                for (int i = 0; i < List_EventDebugLogName.pList.Count; i++)
                {

                    // Get The Enablement Status
                    List_EventDebugLogName.GetEventDebugLogEnablement(i);

                    // Add EventDebugLog Name and Enablement to Collection
                    _TEventDebugLogName_Collection.Add(List_EventDebugLogName.pList[i]);

                    // p is kept as a double so the fractional spread adds up without rounding
                    // loss, and only the reported value is truncated. Example: 3 names give a
                    // spread of about 26.67, so the bar shows 46 and 73 before the final 100.
                    p = p + spread;
                    worker.ReportProgress((int)p);
                }
            }
            worker.ReportProgress(100);
        }

        private void BGEventDebugLogNameGet_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The name enumerator and the log reader drive the same EVDbgLog_Progress bar.
            EVDbgLog_Progress.Value = e.ProgressPercentage;
        }

        private void BGEventDebugLogNameGet_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Publishes the finished collection by replacing the reference, then moves the queued
            // errors into the error list and clears the temporary list so the next pass starts
            // empty.
            _EventDebugLogName_Collection = _TEventDebugLogName_Collection;

            // Add Errors
            foreach (var psi in _TPSError_EventDebugLogNames)
            {
                AddPsResultInfo(psi);
            }
            _TPSError_EventDebugLogNames.Clear();
            // Items.Refresh makes DG_PSErrors re-read its items after AddPsResultInfo has added
            // the new ones.
            DG_PSErrors.Items.Refresh();

            InitTabEventDebugLog();
            // The refresh button is re-enabled only here, after the new names have been shown.
            EVDbgLog_Refresh_Button.IsEnabled = true;
        }


        // Prepare for Background call for Reading Event Logs
        private void GetDebugEventLogReadAllInBackground(string filter)
        {
            if (BGEventDebugLogReadAll_BackgroundWorker == null)
            {
                BGEventDebugLogReadAll_BackgroundWorker = new BackgroundWorker();
            }
            else
            {
                if (BGEventDebugLogReadAll_BackgroundWorker.IsBusy)
                {
                    // If a Busy Signal
                    return;
                }
                BGEventDebugLogReadAll_BackgroundWorker = new BackgroundWorker();
            }
            BGEventDebugLogReadAll_BackgroundWorker = new BackgroundWorker();
            BGEventDebugLogReadAll_BackgroundWorker.WorkerSupportsCancellation = false;
            BGEventDebugLogReadAll_BackgroundWorker.WorkerReportsProgress = true;
            BGEventDebugLogReadAll_BackgroundWorker.DoWork += new DoWorkEventHandler(BGEventDebugLogReadAll_DoWork);
            BGEventDebugLogReadAll_BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(BGEventDebugLogReadAll_ProgressChanged);
            BGEventDebugLogReadAll_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGEventDebugLogReadAll_RunWorkerCompleted);

            // The filter reaches DoWork as e.Argument rather than through a field.
            BGEventDebugLogReadAll_BackgroundWorker.RunWorkerAsync(filter);
        }

        /// <summary>
        /// The reading itself happens in EvtDbg_ReadAll_GetCollection, which is handed the worker
        /// so it can report progress between the 0 and 100 sent here.
        /// </summary>
        private void BGEventDebugLogReadAll_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as BackgroundWorker;
            string filter = e.Argument as string;
            if ((Thread.CurrentThread.Name == null) || (Thread.CurrentThread.Name.Length == 0))
            {
                Thread.CurrentThread.Name = "Debug EventLog Reader";
            }

            worker.ReportProgress(0);

            EvtDbg_ReadAll_GetCollection(filter, worker);

            worker.ReportProgress(100);
        }

        private void BGEventDebugLogReadAll_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            EVDbgLog_Progress.Value = e.ProgressPercentage;
        }

        private void BGEventDebugLogReadAll_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Swaps in the detail collection built during the read, refreshes the log name tab,
            // and only then makes DG_EvEbg_Detail visible.
            _EvDebugDetail_Collection = _TEvDebugDetailCollection;
            UpdateTabEventDebugLogName();
            DG_EvEbg_Detail.Visibility = Visibility.Visible;
        }

        // Prepare for Background call for getting Running Virtual Processes
        private void GetVProcsInBackground()
        {
            // This starter has no busy check: every call builds and starts a new worker.
            BGVProcsRdr_BackgroundWorker = new BackgroundWorker();
            BGVProcsRdr_BackgroundWorker.WorkerSupportsCancellation = false;
            BGVProcsRdr_BackgroundWorker.WorkerReportsProgress = false;
            BGVProcsRdr_BackgroundWorker.DoWork += new DoWorkEventHandler(BGVProcsRdr_DoWork);
            BGVProcsRdr_BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGVProcsRdr_RunWorkerCompleted);

            BGVProcsRdr_BackgroundWorker.RunWorkerAsync();
        }

        private void BGVProcsRdr_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as BackgroundWorker;

            if ((Thread.CurrentThread.Name == null) || (Thread.CurrentThread.Name.Length == 0))
            {
                Thread.CurrentThread.Name = "Virtual Process Reader";
            }

            // The last pass's collection is kept and handed to GetCollection along with the new
            // empty one that this pass fills.
            ObservableCollection<VirtualProcessItem> _PrevVirtualProcessCollection = _TVirtualProcessCollection;
            _TVirtualProcessCollection = new ObservableCollection<VirtualProcessItem>();

            // Setup Active PowerShell Line
            string AdditionalPSCmds = null;
            // When R_RequirePSImport is set, the extra PowerShell text is the remote-signed line,
            // followed on a new line by Import-Module when PSImportString returns text; otherwise
            // AdditionalPSCmds stays null. Example: a return of "X" makes the text end with
            // "\r\nImport-Module X".
            if (R_RequirePSImport)
            {
                AdditionalPSCmds = PSRemoteSignedString();
                string s = PSImportString();
                if (s.Length > 0)
                {
                    AdditionalPSCmds += "\r\nImport-Module " + s;
                }
            }

            // Look from Oldest to Newest
            List_VirtualProcesses.GetCollection(_PrevVirtualProcessCollection, _TVirtualProcessCollection, AdditionalPSCmds, worker);

            // The collection is published from the worker thread itself; the completion handler
            // only calls UpdateTabDebugVirtualProcesses.
            _VirtualProcessCollection = _TVirtualProcessCollection;
        }

        private void BGVProcsRdr_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            UpdateTabDebugVirtualProcesses(true);
        }


        private bool CompareAppVFilenameToPackageNameWithVersion(PkgItem pkgItem, PkgItem AppVFileItem)
        {
            DumpToTextLog(9, "Check " + pkgItem.Name + " version " + pkgItem.Version + " VS " + AppVFileItem.Name);

            // Rule 1 Direct match is when Filename has no "_Version" and Version is 0.0.0.1
            if ((pkgItem.Version.Equals("0.0.0.1")) && (AppVFileItem.Name.Equals(pkgItem.Name)))
            {
                DumpToTextLog(9, "Is a direct match for initial version");
                return true;
            }

            // Pickup the last version number
            int PV = pkgItem.Version.LastIndexOf('.');
            try
            {
                // With no dot in the version, LastIndexOf gives -1, so Substring(0) takes the
                // whole version string.
                string verNumber = pkgItem.Version.Substring(PV + 1);
                if (AppVFileItem.Name.Equals(pkgItem.Name + "_" + verNumber))
                {
                    DumpToTextLog(9, "Is a version match");
                    return true;
                }
            }
            catch { }

            // Rule 2 is when the UNC is a perfect match
            try
            {
                // Both sides are upper-cased so the paths compare without regard to case; a null
                // path makes ToUpper throw into the catch, and the method then returns false.
                if (pkgItem.UNCPath.ToUpper().Equals(AppVFileItem.FilePathName.ToUpper()))
                {
                    DumpToTextLog(9, "Is a UNC match");
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Debug levels of the publishing actions: errors at 1, requests and results at 8, and UI
        /// tracing at 9, as the other handlers log them.
        /// </summary>
        private const int PsLogError = 1;
        private const int PsLogInfo = 8;
        private const int PsLogUIDebug = 9;

        /// <summary>
        /// Debug level of the anti-virus scan messages, cast to int for DumpToTextLog.
        /// </summary>
        private enum bitmask_logtype
        {
            operational = 5
        }

        /// <summary>
        /// Appends an entry to AppV_Manage.log in the working directory only when DebugLevel is at
        /// or below R_DebugLogLevel. The lock on lockpoint keeps writes from the background threads
        /// and ClearTextLog from interleaving. Each entry shows time, date and level, as in "... :
        /// [9] Check ...". A failed write is swallowed, so logging never throws to its callers.
        /// </summary>
        public static void DumpToTextLog(int DebugLevel, string msg)
        {
            if (DebugLevel > 9)
            {
                msg = msg + " ";
            }

            if (DebugLevel <= R_DebugLogLevel)
            {
                try
                {
                    string FName = @"AppV_Manage.log";
                    lock (lockpoint)
                    {
                        using (StreamWriter sw = File.AppendText(FName))
                        {
                            // The line break is written before each entry rather than after, so
                            // the first entry in a fresh file starts on its second line.
                            sw.Write("\r\n{0} {1} : [{2}] {3}", System.DateTime.Now.ToLongTimeString(), System.DateTime.Now.ToLongDateString(), DebugLevel.ToString(), msg);
                            sw.Flush();
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// File.CreateText truncates an existing log to empty, under the same lock as the appends.
        /// Unlike DumpToTextLog, this method does not catch exceptions.
        /// </summary>
        public static void ClearTextLog()
        {
            lock (lockpoint)
            {
                // Clear the file down, by Creating it
                using (StreamWriter sw = File.CreateText("AppV_Manage.log")) { }
            }
        }

        private void Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            // The marker is added before the refresh starts, so it separates this pass's messages
            // from earlier ones.
            AddPsResultInfo("~none~", "~~~~~~~~ Start of Refresh Pass ~~~~~~~~");
            GetDataFromClientInBackground();
        }

        /// <summary>
        /// Builds a readable command line: CommandText followed by each parameter's name and value,
        /// separated by spaces; a null value leaves an empty slot. Example: Get-AppvClientPackage
        /// with parameter All set to true gives "Get-AppvClientPackage All True".
        /// </summary>
        public string GetCmdStringFromPSLine(Command cmd)
        {
            string retVal = "";
            try
            {
                retVal = cmd.CommandText;
                // Show parameters
                foreach (CommandParameter par in cmd.Parameters)
                {
                    retVal = retVal + " " + par.Name + " " + par.Value?.ToString();
                }
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// A "disabled" item is hidden by collapsing it and is also styled gray and ultralight;
        /// Set_MI_Enabled restores visibility, the semibold weight and black.
        /// </summary>
        private void SetMI_Disabled(MenuItem mi)
        {
            mi.Visibility = Visibility.Collapsed;
            mi.FontWeight = System.Windows.FontWeights.UltraLight;
            mi.Foreground = c_BrushGray;
        }

        private void Set_MI_Enabled(MenuItem mi)
        {
            mi.Visibility = Visibility.Visible;
            mi.FontWeight = System.Windows.FontWeights.SemiBold;
            mi.Foreground = c_BrushBlack;
        }

        private void CheckIfUserIsAdmin()
        {
            // The flag starts false, so any failure in the identity lookup leaves the user treated
            // as not an administrator. The role test reads the process token, so a non-elevated
            // administrator under UAC gets false.
            IsUserAnAdmin = false;
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    IsUserAnAdmin = true;
                }
            }
            catch
            {
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Start the default browser w/Page
            ProcessStartInfo sInfo = new ProcessStartInfo("http://www.vendor.example/AppV/index.php/resources/AppV_Manage/221-appv-manage-introduction");
            sInfo.CreateNoWindow = false;
            sInfo.WindowStyle = ProcessWindowStyle.Normal;
            sInfo.RedirectStandardOutput = false;
            sInfo.RedirectStandardError = false;
            // With UseShellExecute set, the shell opens the URL in the default browser. The
            // redirect and window settings above have no effect under shell execution.
            sInfo.UseShellExecute = true;
            sInfo.LoadUserProfile = true;
            Process P = new Process();
            P.StartInfo = sInfo;
            P.Start();
        }
    }
}
