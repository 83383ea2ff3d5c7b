/*
 * Shows a window that collects and displays live diagnostic data while a virtual application runs.
 * PreLaunch starts up to three background workers in a fixed order and waits for each to signal
 * readiness: a user-mode ETW session that listens to several client providers, a poller for the
 * Application event log, and a kernel ETW session for process start, stop and image-load events.
 * Each worker parses events on its own thread and passes typed items through ReportProgress to a
 * ProgressChanged handler. Those handlers add the items to observable collections, link processes
 * to virtual environments and build Gantt rows, using shared lock objects. A five-second timer
 * reorders the Gantt rows and redraws only the lists marked as changed, and PleaseStopCollecting,
 * set by the pause button or an optional time limit, makes every handler drop new events.
 */
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Analysis;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Threading;
using AppV_Manage.GP;
namespace AppV_Manage
{
    public partial class DebugApp_Results : Window
    {
        /// <summary>
        /// Dirty flags, one per result list. Each is set when its list gains or changes an item,
        /// and OnTimedEventVGantt clears it just before redrawing that list, so a list is redrawn
        /// at most once per five-second tick however many events arrived. They all start true so
        /// the first tick redraws every list once.
        /// </summary>
        bool ImageLoads_NeedsSynch = true;
        bool ListProcs_NeedsUpdate = true;
        bool SubSys_NeedsUpdate = true;
        bool COM_NeedsUpdate = true;
        bool VSVC_NeedsUpdate = true;
        bool VOBJ_NeedsUpdate = true;
        bool Scripts_NeedsUpdate = true;
        bool Apps_NeedsUpdate = true;

        /// <summary>
        /// Package and connection-group lists handed in by InitializeMe. The assignment there
        /// shares the caller's collection objects rather than duplicating them.
        /// GetPackageNameFromGuids and GetConnGroupNameFromGuids iterate them, so they must be set
        /// before any virtual-environment event arrives; otherwise those lookups throw and their
        /// callers carry on with no name.
        /// </summary>
        ObservableCollection<PkgItem> uncpackagecollectionCopy;
        ObservableCollection<ConnectionGroupItem> connectiongroupcollectionCopy;

        /// <summary>
        /// Process ids used by the kernel Process/Start handler to label a parent as this tool or
        /// as the client process. PID_AppVClient is -1 when no process named AppVClient was running
        /// at construction, and no real parent id equals -1.
        /// </summary>
        public int PID_AppV_Manage;
        public int PID_AppVClient;

        //---------------------------- access to the VCOM events.---
        public const string ProviderName_VCOM = "Microsoft-AppV-Subsystems-VCOM";
        #region Collection of VCOM instances.
        /// <summary>
        /// Guards the COM list. The ETW worker thread scans that list to skip GUIDs already seen
        /// and to mark entries for events 112 and 113, while ProcessItemVCOM adds to it, so both
        /// sides take this lock.
        /// </summary>
        public object Lock_DbgResListCOM_Collection = new object();
        private ObservableCollection<VCOM_ITEM> _DbgResListCOM_Collection = new ObservableCollection<VCOM_ITEM>();
        public ObservableCollection<VCOM_ITEM> DbgResListCOM_Collection { get { return _DbgResListCOM_Collection; } }
        #endregion

        //---------------------------- access to the VOBJ events.---
        #region Collection of VOBJ instances.
        public object Lock_DbgResListObj_Collection = new object();
        /// <summary>
        /// Virtual object items, added under Lock_DbgResListObj_Collection by ProcessItemVOBJ and
        /// bound to DbgResListVOBJ_detail in PreLaunch.
        /// </summary>
        private ObservableCollection<VOBJ_ITEM> _DbgResListObj_Collection = new ObservableCollection<VOBJ_ITEM>();
        public ObservableCollection<VOBJ_ITEM> DbgResListObj_Collection { get { return _DbgResListObj_Collection; } }
        #endregion

        //---------------------------- access to the VSVC events.---
        public const string ProviderName_VSVC = "Microsoft-AppV-Client";

        #region Collection of VSVC instances.
        /// <summary>
        /// Virtual service items. They come from client provider events and from kernel start and
        /// stop of processes whose command line contains /appvpid:. No lock object is used for this
        /// list.
        /// </summary>
        private ObservableCollection<VSVC_ITEM> _DbgResListVSVC_Collection = new ObservableCollection<VSVC_ITEM>();
        public ObservableCollection<VSVC_ITEM> DbgResListVSVC_Collection { get { return _DbgResListVSVC_Collection; } }
        #endregion

        //---------------------------- access to the VCAL events.---
        public const string ProviderName_VCAL = "Microsoft-AppV-Client-Reporting";

        #region Collection of VCAL instances.
        /// <summary>
        /// Client-reporting items. PreLaunch does not bind this list to a control; the kernel
        /// progress handler and ProcessInboundVCAL search it to give process rows a virtual
        /// environment name by matching image paths.
        /// </summary>
        private ObservableCollection<VCAL_ITEM> _DbgResListVCAL_Collection = new ObservableCollection<VCAL_ITEM>();
        public ObservableCollection<VCAL_ITEM> DbgResListVCAL_Collection { get { return _DbgResListVCAL_Collection; } }
        #endregion


        //---------------------------- access to the Processes events.---
        //---------------------------- use Logman query providers microsoft-?microsoft?-kernel-process as sanity check for event availability
        public Microsoft.Diagnostics.Tracing.Session.TraceEventSession myTraceEventSession_ProcsKernel = null;
        /// <summary>
        /// Guards _DbgResListProcs_Collection between the kernel progress handler and
        /// ProcessInboundVCAL.
        /// </summary>
        public object KernelProckLock = new object();

        /// <summary>
        /// Set when EnableKernelProvider returned false or threw, so that the completion handler
        /// disables the provider before it disposes the session.
        /// </summary>
        public bool rememberToDisableSession_ProcsKernel = false;
        /// <summary>
        /// Only used for DisableProvider during cleanup; the kernel session is enabled through
        /// EnableKernelProvider keywords, not through this name.
        /// </summary>
        public string ProviderName_ProcsKernel = "Microsoft-Windows-Kernel-Process";
        /// <summary>
        /// Readiness handshake with PreLaunch. It stays true until the kernel worker has attached
        /// its callback or seen an event, and PreLaunch polls it with a limit of about ten seconds.
        /// </summary>
        private bool WaitingForEventStart_ProcsKernel = true;

        /// <summary>
        /// Worker that owns the kernel session. It is null until started and is set back to null by
        /// UpdateMeComplete, and callers use that null test to decide whether a kernel trace still
        /// needs stopping.
        /// </summary>
        private BackgroundWorker TraceBgWorker_ProcsKernel = null;

        #region Collection of processes instances.
        /// <summary>
        /// One entry per process start seen while collecting; stop events and image loads update
        /// the matching entry instead of adding a new one.
        /// </summary>
        private ObservableCollection<PROC_ITEM> _DbgResListProcs_Collection = new ObservableCollection<PROC_ITEM>();
        public ObservableCollection<PROC_ITEM> DbgResListProcs_Collection { get { return _DbgResListProcs_Collection; } }
        #endregion

        /// <summary>
        /// Set when PreLaunch stopped waiting for the kernel worker after its time limit. The
        /// completion handler then leaves the kernel session alone instead of stopping and
        /// disposing it.
        /// </summary>
        private bool GaveUpOnWaitingForEventStart_ProcsKernel = false;

        //---------------------------- access to the Subsystem Control events.---
        public const string ProviderName_SubSysCtrlr = "Microsoft-AppV-Client-SubsystemController";
        /// <summary>
        /// Providers enabled on the user session by the helper methods. Each handler compares
        /// data.ProviderName against these strings exactly, so events under any other name are
        /// ignored by that handler.
        /// </summary>
        public const string ProviderName_SubSysSharedPerformance = "Microsoft-AppV-Client-SharedPerformance";
        public const string ProviderName_ServiceLog_OLD = "Microsoft-AppV-ClientTest"; //  Older clients used this, in addition to it now being a debug protocol.
        /// <summary>
        /// The service-log handler accepts events under both this name and the older one, and
        /// enables both.
        /// </summary>
        public const string ProviderName_ServiceLog = "Microsoft-AppV-ServiceLog";
        //---------------------------- access to the Dot Net Runtime events.---
        public string ProviderName_DotNETRuntime = "Microsoft-Windows-DotNETRuntime";
        public string ProviderName_DotNETRuntimeRundown = "Microsoft-Windows-DotNETRuntimeRundown";
        /// <summary>
        /// This provider is handled by GUID rather than by name: its handler compares
        /// data.ProviderGuid, and enabling and disabling use the Guid overloads, each parsing a new
        /// Guid from this string.
        /// </summary>
        public string ProviderGUID_DotNetRuntimePrivate = "763fd754-7086-4dfe-95eb-c01a46faf4ca";

        //---------------------------- access to the User Consent Verifier events.---
        public string ProviderName_UserConsentVerifier = "Microsoft-Windows-Security-UserConsentVerifier";

        #region Collection of subsystem control instances.
        /// <summary>
        /// Guards the subsystem list. The locate methods take it from the ETW worker thread, and
        /// ProcessInboundSubs adds to the list under it.
        /// </summary>
        public object Lock_SubSysCtrlr = new object();
        private ObservableCollection<SUBS_ITEM> _DbgResListSubSysCtrlr_Collection = new ObservableCollection<SUBS_ITEM>();
        public ObservableCollection<SUBS_ITEM> DbgResListSubSysCtrlr_Collection { get { return _DbgResListSubSysCtrlr_Collection; } }
        #endregion

        #region Collection of all similar instances.
        /// <summary>
        /// Rows of the Gantt chart: virtual environments, virtual processes and regular processes.
        /// Every read and write of this list in this class is done under LockTest, since the
        /// progress handlers and the refresh timer all change it.
        /// </summary>
        private ObservableCollection<AppV_Manage.GP.GanttTaskItem> _DbgResListTest_Collection = new ObservableCollection<AppV_Manage.GP.GanttTaskItem>();
        public ObservableCollection<AppV_Manage.GP.GanttTaskItem> DbgResListTest_Collection { get { return _DbgResListTest_Collection; } }
        #endregion


        //---------------------------- access to the APP_V events.---
        #region Collection of APP_V instances.
        private ObservableCollection<APPS_ITEM> _DbgResListAPPS_Collection = new ObservableCollection<APPS_ITEM>();
        /// <summary>
        /// Application log entries appended by ETWTraceInBackground_ProgressChanged_APPS.
        /// </summary>
        public ObservableCollection<APPS_ITEM> DbgResListAPPS_Collection { get { return _DbgResListAPPS_Collection; } }
        #endregion

        /// <summary>
        /// A log name, not an ETW provider: the APPS worker passes it to EventLogQuery with
        /// PathType.LogName, so it reads the Windows Application event log.
        /// </summary>
        public string ProviderName_APPS = "Application";

        /// <summary>
        /// Worker that polls the Application log; replaced on each start and set to null by
        /// UpdateMeComplete.
        /// </summary>
        private BackgroundWorker TraceBgWorker_APPS = null;

        /// <summary>
        /// Cleared by the APPS worker once it is positioned at the end of the log, or on any
        /// failure, so the PreLaunch wait ends. PreLaunch also clears it directly when APPS
        /// collection is not requested.
        /// </summary>
        private bool WaitingForEventStart_APPS = true;

        /// <summary>
        /// Drives OnTimedEventVGantt. setupGantDisplay replaces this initial instance with a new
        /// timer each time it runs.
        /// </summary>
        public System.Windows.Forms.Timer VGanttTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Each flag is set when EnableProvider for the matching provider returned false.
        /// ETWTraceInBackground_RunWorkerCompleted_USER checks it at shutdown, disables that
        /// provider and clears the flag.
        /// </summary>
        public bool rememberToDisableSession_USER_ClientReporting = false;
        public bool rememberToDisableSession_USER_ClientVirtualServices = false;
        public bool rememberToDisableSession_USER_ClientVirtualCOM = false;
        public bool rememberToDisableSession_USER_ClientSubsystemController = false;
        public bool rememberToDisableSession_USER_ClientSharedPerformance = false;
        public bool rememberToDisableSession_USER_DotNETRuntime = false;
        public bool rememberToDisableSession_USER_DotNETRuntimeRundown = false;
        public bool rememberToDisableSession_USER_DotNETRuntimePrivate = false;
        public bool rememberToDisableSession_USER_UserConsentVerifier = false;
        public bool rememberToDisableSession_USER_ClientServiceLog = false;
        public bool rememberToDisableSession_USER_ClientServiceLog_OLD = false;


        /// <summary>
        /// Worker that owns the user-mode session; null until started and after UpdateMeComplete.
        /// </summary>
        private BackgroundWorker TraceBgWorker_USER = null;
        /// <summary>
        /// Handshake with PreLaunch, which polls this with no time limit. DoWork_USER clears it on
        /// the worker thread both after attaching its handlers and before rethrowing a session
        /// creation failure, so the wait always ends.
        /// </summary>
        private bool WaitingForEventStart_USER = true;
        /// <summary>
        /// Real-time session named AppV_Manage_TraceUser. It is created on the worker thread, and
        /// its Source.Dynamic.All event carries every handler attached by the DoWork_USER helper
        /// methods.
        /// </summary>
        public Microsoft.Diagnostics.Tracing.Session.TraceEventSession myTraceEventSession_USER = null;

        /// <summary>
        /// Lock_Scripts guards the scripts list; LockTest below guards the Gantt list.
        /// </summary>
        public object Lock_Scripts = new object();
        public object LockTest = new object();

        #region Collection of Scripts instances.
        /// <summary>
        /// Script entries, from provider events, from kernel starts and stops of /appvruninve:
        /// command lines, and with environment ids filled in later by the VE handlers.
        /// </summary>
        private ObservableCollection<SCRIPTS_ITEM> _DbgResListSCRIPTS_Collection = new ObservableCollection<SCRIPTS_ITEM>();
        public ObservableCollection<SCRIPTS_ITEM> DbgResListSCRIPTS_Collection { get { return _DbgResListSCRIPTS_Collection; } }
        #endregion

        /// <summary>
        /// Package name from InitializeMe, reused in the completion title written by
        /// UpdateMeComplete.
        /// </summary>
        private string rememberName = "";

        /// <summary>
        /// Usable interior of the window: frame size minus 70 in height and minus 40 in width. The
        /// starting values match a 600 by 820 frame, since 600 - 40 - 30 = 530 and 820 - 20 - 20 =
        /// 780.
        /// </summary>
        private double FrameInteriorWorkingHeight = 530;
        private double FrameInteriorWorkingWidth = 780;
        /// <summary>
        /// Open state of the nine collapsible sections, indexed 0 to 8 in the order the
        /// Check*_IsCheckedChanged handlers use. All start open.
        /// </summary>
        private bool[] PartsOpen = new bool[] { true, true, true, true, true, true, true, true, true };

        /// <summary>
        /// Fires once after LimitSeconds seconds to stop collection. setupLimitSecondsTimer
        /// replaces this initial instance, and a LimitSeconds of zero or less means no limit is set
        /// up.
        /// </summary>
        public System.Windows.Forms.Timer LimitSecondsTimer = new System.Windows.Forms.Timer();
        private int LimitSeconds = 0;
        /// <summary>
        /// Global stop switch read by every event handler and by the APPS poll loop. While it is
        /// true, incoming events are dropped rather than queued, so resuming does not recover what
        /// arrived during the pause.
        /// </summary>
        private bool PleaseStopCollecting = false;

        /// <summary>
        /// Records this process's id and the client's process id, then on systems at version
        /// 10.0.15000 or later hides and disables the subsystem, COM, object, service and script
        /// sections. Example: 10.0.19045 passes all three tests and hides them; 6.3.9600 fails the
        /// major-version test and keeps them.
        /// </summary>
        public DebugApp_Results()
        {
            InitializeComponent();
            MainWindow.DumpToTextLog(29, "DebugApp_Results: Start");

            PID_AppV_Manage = System.Diagnostics.Process.GetCurrentProcess().Id;
            try
            {
                Process[] myProcesses;
                // GetProcessesByName returns an empty array when no process has that name, so
                // reading element 0 throws and the catch stores -1. With several matches the first
                // one in the array is used.
                myProcesses = System.Diagnostics.Process.GetProcessesByName("AppVClient");
                PID_AppVClient = myProcesses[0].Id;
            }
            catch
            {
                PID_AppVClient = -1;
            }
            // Build is the third part of the version; all three tests must pass, and Minor is
            // compared against 0.
            if ((Environment.OSVersion.Version.Major >= 10) && (Environment.OSVersion.Version.Minor >= 0) && (Environment.OSVersion.Version.Build >= 15000))
            {
                // OhCrap is made visible, and each hidden section's checkbox is unchecked and
                // disabled so the user cannot reopen it.
                OhCrap.Visibility = Visibility.Visible;

                DbgResListSubSysCtrlr_detail.Visibility = Visibility.Collapsed;
                Row_VCOM.Visibility = Visibility.Collapsed;
                Row_VOBJ.Visibility = Visibility.Collapsed;
                Row_VSVC.Visibility = Visibility.Collapsed;
                Row_SCRIPTS.Visibility = Visibility.Collapsed;
                CheckSubsystems.IsChecked = false;
                CheckSubsystems.IsEnabled= false;
                CheckVCOM.IsChecked = false;
                CheckVCOM.IsEnabled = false;
                CheckVOBJ.IsChecked = false;
                CheckVOBJ.IsEnabled = false;
                CheckVSVC.IsChecked = false;
                CheckVSVC.IsEnabled = false;
                CheckSCRIPTS.IsChecked = false;
                CheckSCRIPTS.IsEnabled = false;
            }
            MainWindow.DumpToTextLog(29, "DebugApp_Results: Initialize complete.");
        }

        /// <summary>
        /// Finishes the capture through UpdateMeComplete, telling it which workers still exist,
        /// then closes the window. Window does not define Dispose, so this is an ordinary method
        /// the owner calls.
        /// </summary>
        public void Dispose()
        {
            UpdateMeComplete(rememberName,
                TraceBgWorker_USER != null, TraceBgWorker_ProcsKernel != null, TraceBgWorker_APPS != null);
            this.Close();
        }

        /// <summary>
        /// Close button. UpdateMeComplete stops the workers first; then each trace source is
        /// disposed again in its own empty catch, so a source already disposed, or one that fails,
        /// does not stop the window from closing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            UpdateMeComplete(rememberName,
                TraceBgWorker_USER != null, TraceBgWorker_ProcsKernel != null, TraceBgWorker_APPS != null);
            try
            {
                if (myTraceEventSession_USER != null)
                {
                    // Disposing a source makes its blocking Process call return, which lets that
                    // worker's DoWork finish.
                    myTraceEventSession_USER.Source.Dispose();
                }
            }
            catch
            {
            }
            try
            {
                if (myTraceEventSession_ProcsKernel != null)
                {
                    myTraceEventSession_ProcsKernel.Source.Dispose();
                }
            }
            catch
            {
            }
            this.Close();
        }
        /// <summary>
        /// Pauses collection by setting the shared stop switch; each handler then drops events. The
        /// APPS poll loop exits on this flag, and nothing in the resume handler starts it again.
        /// </summary>
        private void Button_PauseMonitoring(object sender, RoutedEventArgs e)
        {
            PauseMonitoring.Visibility = Visibility.Hidden;
            // Enabling the limit timer here does not reset its countdown; an instance created
            // without a limit has no Tick handler.
            LimitSecondsTimer.Enabled = true;

            PleaseStopCollecting = true;
            this.Title = "Results for debugging virtual app (Monitoring stopped by request).";
            ResumeMonitoring.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Resumes collection by clearing the stop switch. Events that arrived while paused were
        /// dropped and are not recovered.
        /// </summary>
        private void Button_ResumeMonitoring(object sender, RoutedEventArgs e)
        {
            ResumeMonitoring.Visibility = Visibility.Hidden;
            LimitSecondsTimer.Enabled = true;

            PleaseStopCollecting = false;
            this.Title = "Results for debugging virtual app (Monitoring restarted by request).";
            PauseMonitoring.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stores the package name, the package and connection-group collections and the time
        /// limit. It must run before PreLaunch, which reads LimitSeconds, and before any
        /// virtual-environment event, whose name lookups iterate the stored collections.
        /// </summary>
        public void InitializeMe(string Name,
            ObservableCollection<PkgItem> uncpackagecollection,
            ObservableCollection<ConnectionGroupItem> connectiongroupcollection,
            int DoLimitSec)
        {
            this.Title = "Results for debugging virtual app (setting up monitors...)";
            DbgResPackageName.Content = Name;

            uncpackagecollectionCopy = uncpackagecollection;
            connectiongroupcollectionCopy = connectiongroupcollection;

            rememberName = Name;

            LimitSeconds = DoLimitSec;
        }

        /// <summary>
        /// Starts the user ETW worker, then the Application log poller, then the kernel worker,
        /// waiting after each one until its readiness flag clears, so the earlier sessions are live
        /// before the later ones start. Only the kernel wait has a time limit. Afterwards it binds
        /// every list to its control, starts the five-second Gantt timer and, for a positive limit,
        /// the stop timer.
        /// </summary>
        public void PreLaunch(DebugAppResultsState RequestResultsState)
        {
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 1a");
            this.Title = "Results for debugging virtual app (setting up monitors[1]...)";
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 1a");
            ETWTraceInBackground_Start_USER();
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 1b");
            // Polls every 50 ms with no upper bound. The loop ends because DoWork_USER clears the
            // flag on the worker thread, also when the session cannot be created, so the wait does
            // not depend on the progress handler running.
            while (WaitingForEventStart_USER == true)
            {
                System.Threading.Thread.Sleep(50);
            }
            Thread.Sleep(50);
            this.Title = "Results for debugging virtual app (setting up monitors[2]...)";
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 2a");
            if (RequestResultsState.DoAPPS)
            {
                // The event name passed here becomes the worker argument and is the log the APPS
                // worker queries.
                ETWTraceInBackground_Start_APPS(ProviderName_APPS);
            }
            else
            {
                // When APPS is not requested the section is unchecked and the flag cleared
                // directly, so the wait below falls through at once.
                CheckApps.IsChecked = false;
                WaitingForEventStart_APPS = false;
            }
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 2b");
            while (WaitingForEventStart_APPS == true)
            {
                System.Threading.Thread.Sleep(50);
            }
            this.Title = "Results for debugging virtual app (setting up monitors[3]...)";
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 3a");
            if (RequestResultsState.DoProcs)
            {
                // The kernel session is started only when image loads or process start and stop
                // are wanted; otherwise the flag is cleared so the wait below is skipped.
                if ( RequestResultsState.DoProcsKernelImageLoad ||
                     RequestResultsState.DoProcsKernelStartStop)
                {
                    ETWTraceInBackground_Start_ProcsKernel(ProviderName_ProcsKernel);
                }
                else
                {
                    WaitingForEventStart_ProcsKernel = false;
                }
                MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 3b");
                // Gives up after 200 polls of 50 ms, about ten seconds.
                // GaveUpOnWaitingForEventStart_ProcsKernel then tells the completion handler not
                // to stop or dispose that session.
                int count = 0;
                while (WaitingForEventStart_ProcsKernel == true)
                {
                    System.Threading.Thread.Sleep(50);
                    if (++count>200)
                    {
                        GaveUpOnWaitingForEventStart_ProcsKernel = true;
                        WaitingForEventStart_ProcsKernel = false;
                    }
                }
            }
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch 4");
            this.Title = "Results for debugging virtual app (monitors ready...)";
            // The controls are bound only now, after the workers are running. The collections may
            // already hold items, and binding shows whatever they contain.
            GanttChart.ItemsSource = DbgResListTest_Collection;
            DbgResListCOM_detail.ItemsSource = DbgResListCOM_Collection;
            DbgResListVOBJ_detail.ItemsSource = DbgResListObj_Collection;
            DbgResListVSVC_detail.ItemsSource = DbgResListVSVC_Collection;
            DbgResListProcs_detail.ItemsSource = DbgResListProcs_Collection;
            DbgResListSubSysCtrlr_detail.ItemsSource = DbgResListSubSysCtrlr_Collection;
            DbgResListSCRIPTS_detail.ItemsSource = DbgResListSCRIPTS_Collection;
            DbgResListAPPS_detail.ItemsSource = DbgResListAPPS_Collection;

            // Clears the chart's sorting and starts the five-second redraw timer.
            setupGantDisplay();

            // A limit of zero or less leaves collection running until it is paused or the window
            // closes.
            if (LimitSeconds > 0)
            {
                setupLimitSecondsTimer();
            }
            MainWindow.DumpToTextLog(29, "DebugApp_Results: PreLaunch end.");
       }

        /// <summary>
        /// Creates a new Windows Forms timer with an interval of LimitSeconds in milliseconds; for
        /// example 30 seconds gives 30000. PreLaunch calls this only for a positive limit, because
        /// the timer rejects an interval below 1.
        /// </summary>
        void setupLimitSecondsTimer()
        {
            this.LimitSecondsTimer = new System.Windows.Forms.Timer();
            this.LimitSecondsTimer.Tick += new EventHandler(OnTimedEventLimitSeconds);
            this.LimitSecondsTimer.Interval = 1000*LimitSeconds;
            this.LimitSecondsTimer.Enabled = true;
            LimitSecondsTimer.Start();
        }

        /// <summary>
        /// Runs once. It hides both the pause and the resume button, so collection cannot be
        /// restarted, sets the stop switch and stops the timer so it does not fire again.
        /// </summary>
        private void OnTimedEventLimitSeconds(Object source, EventArgs e)
        {
            PauseMonitoring.Visibility = Visibility.Hidden;
            ResumeMonitoring.Visibility = Visibility.Hidden;
            PleaseStopCollecting = true;
            LimitSecondsTimer.Stop();
            PleaseStopCollecting = true;
            this.Title = "Results for debugging virtual app (Monitoring has stopped due to timer)";
        }

        /// <summary>
        /// Clears the chart's sort descriptions so rows appear in collection order, which
        /// OnTimedEventVGantt rearranges by hand, then starts a new 5000 ms timer for that method.
        /// </summary>
        void setupGantDisplay()
        {
            GanttChart.Items.SortDescriptions.Clear();
            GanttChart.ItemsRefresh();

            VGanttTimer = new System.Windows.Forms.Timer();
            this.VGanttTimer.Tick += new EventHandler(OnTimedEventVGantt);
            this.VGanttTimer.Interval = 5000;
            this.VGanttTimer.Enabled = true;
            VGanttTimer.Start();
        }

        /// <summary>
        /// Every five seconds while collecting, it reconciles and reorders the Gantt rows under
        /// LockTest, redraws the chart, then redraws only the detail lists whose dirty flags are
        /// set. Nothing happens while collection is stopped, so the display stays as last drawn.
        /// </summary>
        private void OnTimedEventVGantt(Object source, EventArgs e)
        {
            if (!PleaseStopCollecting)
            {
                lock (LockTest)
                {
                    // First pass: record each positive VeId once, and for rows without a positive
                    // VeId try to match their ProcId against the main window's list of virtual
                    // processes.
                    List<int> uniqVeId = new List<int>();
                    foreach (GanttTaskItem item in _DbgResListTest_Collection)
                    {
                        if (item.VeId > 0)
                        {
                            // alreadythere starts true and is cleared when the id is found in
                            // uniqVeId, so a true value after the loop means the id is new and is
                            // added.
                            bool alreadythere = true;
                            foreach (int uniqId in uniqVeId)
                            {
                                if (uniqId == item.VeId)
                                {
                                    alreadythere = false;
                                    break;
                                }
                            }
                            if (alreadythere == true)
                            {
                                uniqVeId.Add(item.VeId);
                            }
                        }
                        else
                        {
                            // Rows without a positive VeId, such as regular processes created with
                            // -1, that match a known virtual process by pid become virtual-process
                            // rows with the package name. They get VeId 0, which is not positive,
                            // so they never join the reordering below.
                            foreach (VirtualProcessItem vp in ((MainWindow)System.Windows.Application.Current.MainWindow).VirtualProcessCollection)
                            {
                                if (vp.Pid == item.ProcId)
                                {
                                    item.VeName = vp.PackageName;
                                    item.VeId = 0;
                                    item.GanttTaskType = GanttTaskTypes.VirtualProcess;
                                    item.HasVeId = true;
                                    item.UpdateDisplayName();
                                    break;
                                }
                            }
                        }
                    }
                    // Second pass, once per distinct VE id: find the first row with a process id
                    // and the last row without one, since firstVE is overwritten on each match.
                    // When the process row comes first, the VE row is moved to the process row's
                    // index so the environment is listed above its processes. Example: rows [P(ve
                    // 5), X, VE 5] give firstVP 0 and firstVE 2, and after the move the order is
                    // [VE 5, P(ve 5), X].
                    foreach(int thisVeId in uniqVeId)
                    {
                        if (thisVeId > 0)
                        {
                            int firstVP = -1;
                            int firstVE = -1;
                            int index = 0;
                            foreach (GanttTaskItem item in _DbgResListTest_Collection)
                            {
                                if (item.VeId == thisVeId)
                                {
                                    if (item.HasProcId == true)
                                    {
                                        if (firstVP==-1)
                                        {
                                            firstVP = index;
                                        }
                                    }
                                    else
                                    {
                                        firstVE = index;
                                    }
                                }
                                index++;
                            }
                            // firstVE > 0 also excludes a VE row already at index 0, which has
                            // nothing above it to move past.
                            if ( firstVP != -1 && 
                                 firstVE > 0 && 
                                 firstVP < firstVE )
                            {
                                // Removing first keeps firstVP valid: it lies below firstVE, so
                                // the removal does not shift it.
                                GanttTaskItem moveme = DbgResListTest_Collection[firstVE];
                                DbgResListTest_Collection.RemoveAt(firstVE);
                                DbgResListTest_Collection.Insert(firstVP, moveme);
                            }
                        }
                    }
                }
                // The chart is redrawn after LockTest is released.
                this.GanttChart.ItemsRefresh();
                //---------------other display refreshes--
                if (ListProcs_NeedsUpdate == true)
                {
                    // Each flag is cleared before its redraw; a handler that sets it again
                    // meanwhile just schedules another redraw on the next tick.
                    ListProcs_NeedsUpdate = false;
                    this.DbgResListProcs_detail.Items.Refresh();
                }
                if (ImageLoads_NeedsSynch == true)
                {
                    ImageLoads_NeedsSynch = false;
                    this.DbgResListImageLoads_detail.Items.Refresh();
                }
                if (SubSys_NeedsUpdate == true)
                {
                    SubSys_NeedsUpdate = false;
                    this.DbgResListSubSysCtrlr_detail.Items.Refresh();
                }
                if (COM_NeedsUpdate == true)
                {
                    COM_NeedsUpdate = false;
                    this.DbgResListCOM_detail.Items.Refresh();
                }
                if (VSVC_NeedsUpdate == true)
                {
                    VSVC_NeedsUpdate = false;
                    this.DbgResListVSVC_detail.Items.Refresh();
                }
                if (VOBJ_NeedsUpdate == true)
                {
                    VOBJ_NeedsUpdate = false;
                    this.DbgResListVOBJ_detail.Items.Refresh();
                }
                if (Scripts_NeedsUpdate == true)
                {
                    Scripts_NeedsUpdate = false;
                    this.DbgResListSCRIPTS_detail.Items.Refresh();
                }
                if (Apps_NeedsUpdate == true)
                {
                    Apps_NeedsUpdate = false;
                    this.DbgResListAPPS_detail.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Stops the capture. The user session's source is disposed so its blocking Process call
        /// returns, then each worker is cancelled, disposed and set to null. CancelAsync only sets
        /// CancellationPending: the user and kernel DoWork methods do not read it and end through
        /// their sources, while the APPS loop checks it once per second. The null references are
        /// how Dispose and Button_Click tell later calls that a worker is gone.
        /// </summary>
        public void UpdateMeComplete(string Name, bool TraceUSER, bool TraceProcs, bool TraceAPPS)
        {
            //------------------- cleanup from full capture-------------------------
            if (myTraceEventSession_USER != null)
            {
                myTraceEventSession_USER.Source.Dispose();
                TraceBgWorker_USER.CancelAsync();
                TraceBgWorker_USER.Dispose();
                TraceBgWorker_USER = null;
            }
            if (TraceProcs == true)
            {
                // The kernel source is disposed only while the session is still active; the kernel
                // completion handler may already have disposed it and cleared the field.
                if ((myTraceEventSession_ProcsKernel != null) && (myTraceEventSession_ProcsKernel.IsActive == true))
                {
                    myTraceEventSession_ProcsKernel.Source.Dispose();
                }
                TraceBgWorker_ProcsKernel.CancelAsync();
                TraceBgWorker_ProcsKernel.Dispose();
                TraceBgWorker_ProcsKernel = null;
            }
            // The APPS worker has no session; cancelling it ends its poll loop at its next check.
            if (TraceAPPS == true)
            {
                TraceBgWorker_APPS.CancelAsync();
                TraceBgWorker_APPS.Dispose();
                TraceBgWorker_APPS = null;

            }
            this.Title = "Results for debugging virtual application " + Name + " are complete.";
        }

        /// <summary>
        /// Subtracts 70 (40 plus 30) from the frame height and floors the result at 1 through
        /// DMIN1; for example 600 gives 530 and 50 gives 1.
        /// </summary>
        private double CalcFrameInteriorHeight(double FrameHeight)
        {
            return( DMIN1( FrameHeight-40-30 ) );           
        }

        /// <summary>
        /// Subtracts 40 (20 plus 20) from the frame width, floored at 1; for example 820 gives 780.
        /// </summary>
        private double CalcFrameInteriorWidth(double FrameWidth)
        {
            return (DMIN1( FrameWidth - 20 - 20 ) );           
        }

        /// <summary>
        /// Recomputes the interior size on every window resize. The scroll viewer height is capped
        /// only when the height changed, and each section row is set to the interior width only
        /// when the width changed. Each row is null-checked, so a resize before that row exists
        /// skips it.
        /// </summary>
        private void ResizeFrame( object sender, SizeChangedEventArgs e )
        {
            this.FrameInteriorWorkingHeight = CalcFrameInteriorHeight(e.NewSize.Height);
            this.FrameInteriorWorkingWidth = CalcFrameInteriorWidth(e.NewSize.Width);
            if (e.HeightChanged == true)
            {
                this.TheScrollViewer.MaxHeight = this.FrameInteriorWorkingHeight;
            }
            if (e.WidthChanged == true)
            {
                if (this.Row_Gantt!=null)
                {
                    this.Row_Gantt.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_Procs != null)
                {
                    this.Row_Procs.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_Images != null)
                {
                    this.Row_Images.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_SubSysCtrlr != null)
                {
                    this.Row_SubSysCtrlr.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_VCOM != null)
                {
                    this.Row_VCOM.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_VOBJ != null)
                {
                    this.Row_VOBJ.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_VSVC != null)
                {
                    this.Row_VSVC.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_SCRIPTS != null)
                {
                    this.Row_SCRIPTS.Width = this.FrameInteriorWorkingWidth;
                }
                if (this.Row_Apps != null)
                {
                    this.Row_Apps.Width = this.FrameInteriorWorkingWidth;
                }
            }
        }

        /// <summary>
        /// Floors a size at 1. Zero, negative values and NaN, for which value &gt; 0 is false, all
        /// return 1, so a computed width or height is always at least 1.
        /// </summary>
        private double DMIN1(double value)
        {
            if (value > 0)
            {
                return value;
            }
            return 1;
        }

        /// <summary>
        /// Makes the chart 25 units narrower than its row (20 plus 5), floored at 1; a 780-wide row
        /// gives a 755-wide chart. Only width changes are applied.
        /// </summary>
        private void RowGantt_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double gs = e.NewSize.Width - 20 - 5;
            if (e.WidthChanged == true)
            {
                this.GanttChart.Width = DMIN1(gs);
            }
        }

        /// <summary>
        /// Same 25-unit inset for the process list; height-only changes are ignored.
        /// </summary>
        private void Procs_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double pd = e.NewSize.Width - 20 - 5;
            if (e.WidthChanged == true)
            {
                this.DbgResListProcs_detail.Width = DMIN1(pd);
            }
        }

        /// <summary>
        /// Same 25-unit inset for the image-load tree; height-only changes are ignored.
        /// </summary>
        private void Images_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double id = e.NewSize.Width - 20 - 5;
            if (e.WidthChanged == true)
            {
                this.DbgResListImageLoads_detail.Width = DMIN1(id);
            }

        }

        /// <summary>
        /// Unlike the three handlers above, this handler and the ones after it apply the new width
        /// on every size change, including height-only changes.
        /// </summary>
        private void SubSysCtrlr_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double td = e.NewSize.Width - 20 - 5;
            this.DbgResListSubSysCtrlr_detail.Width = DMIN1(td);
        }

        /// <summary>
        /// Same 25-unit inset, floored at 1, for the COM list.
        /// </summary>
        private void VCOM_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double td = e.NewSize.Width - 20 - 5;
            this.DbgResListCOM_detail.Width = DMIN1(td);
        }

        /// <summary>
        /// Same inset for the virtual object list.
        /// </summary>
        private void VOBJ_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double td = e.NewSize.Width - 20 - 5;
            this.DbgResListVOBJ_detail.Width = DMIN1(td);
        }

        /// <summary>
        /// Same inset for the virtual service list.
        /// </summary>
        private void VSVC_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double td = e.NewSize.Width - 20 - 5;
            this.DbgResListVSVC_detail.Width = DMIN1(td);
        }

        /// <summary>
        /// Same inset for the script list.
        /// </summary>
        private void SCRIPTS_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double td = e.NewSize.Width - 20 - 5;
            this.DbgResListSCRIPTS_detail.Width = DMIN1(td);
        }

        /// <summary>
        /// Same inset for the application log list.
        /// </summary>
        private void APPS_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double td = e.NewSize.Width - 20 - 5;
            this.DbgResListAPPS_detail.Width = DMIN1(td);
        }


        /// <summary>
        /// Shows or collapses a section to match its checkbox, using PartsOpen[index] so it acts
        /// only on a real change. A null IsChecked counts as unchecked. A null panel leaves both
        /// the panel and PartsOpen untouched, so the stored state still reads as it was. index must
        /// be 0 to 8, the size of PartsOpen.
        /// </summary>
        private void OpenClosePart(CheckBox thischeck, Panel thatpanel, int index)
        {
            if (thatpanel!=null)
            {
                if (thischeck.IsChecked == true)
                {
                    if (PartsOpen[index] == false)
                    {
                        PartsOpen[index] = true;
                        thatpanel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (PartsOpen[index] == true)
                    {
                        thatpanel.Visibility = Visibility.Collapsed;
                        PartsOpen[index] = false;
                    }
                }
            }
        }

        /// <summary>
        /// The indexes 0 to 8 used by these handlers pair each checkbox with its slot in PartsOpen;
        /// each handler must keep its own distinct slot.
        /// </summary>
        private void CheckGantt_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckGantt, Row_Gantt, 0);
        }

        private void CheckProcs_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckProcs, Row_Procs, 1);
        }

        private void CheckImages_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckImages, Row_Images, 2);
        }

        private void CheckSubsystems_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckSubsystems, Row_SubSysCtrlr, 3);
        }

        private void CheckVCOM_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckVCOM, Row_VCOM, 4);
        }

        private void CheckVOBJ_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckVOBJ, Row_VOBJ, 5);
        }

        private void CheckVSVC_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckVSVC, Row_VSVC, 6);
        }

        private void CheckSCRIPTS_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckSCRIPTS, Row_SCRIPTS, 7);
        }

        private void CheckApps_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            this.OpenClosePart(CheckApps, Row_Apps, 8);
        }

        /// <summary>
        /// Starts the kernel worker. A busy worker is left running and nothing new is started; an
        /// idle one is replaced by a fresh BackgroundWorker rather than reused, so each worker
        /// instance gets its handlers attached exactly once. The event name travels as the worker
        /// argument.
        /// </summary>
        private void ETWTraceInBackground_Start_ProcsKernel(string etwclass)
        {
            // No thread running, initialize BackGroundWorker
            if (TraceBgWorker_ProcsKernel == null)
            {
                TraceBgWorker_ProcsKernel = new BackgroundWorker();
            }
            else
            {
                if (TraceBgWorker_ProcsKernel.IsBusy)
                {
                    //Do not restart new thread, let previous one complete
                    return;
                }
                TraceBgWorker_ProcsKernel = new BackgroundWorker();
            }
            DbgResListProcs_detail.ItemsSource = DbgResListProcs_Collection;
            TraceBgWorker_ProcsKernel.WorkerSupportsCancellation = true;
            TraceBgWorker_ProcsKernel.WorkerReportsProgress = true;

            TraceBgWorker_ProcsKernel.DoWork += new DoWorkEventHandler(ETWTraceInBackground_DoWork_ProcsKernel);
            TraceBgWorker_ProcsKernel.ProgressChanged += new ProgressChangedEventHandler(ETWTraceInBackground_ProgressChanged_ProcsKernel);
            TraceBgWorker_ProcsKernel.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ETWTraceInBackground_RunWorkerCompleted_ProcsKernel);
            TraceBgWorker_ProcsKernel.RunWorkerAsync(etwclass);
        }

        /// <summary>
        /// Runs on the worker thread. It opens the kernel session under the kernel session name,
        /// enables the process and image-load keywords, attaches one callback that turns
        /// Process/Start, Process/Stop and Image/Load events into PROC_ITEM objects for
        /// ReportProgress, then blocks in Source.Process until the source is stopped or disposed.
        /// The using block disposes the session when Process returns, while the field keeps
        /// referring to it.
        /// </summary>
        private void ETWTraceInBackground_DoWork_ProcsKernel(object sender, DoWorkEventArgs e)
        {
            int progressChanged = 0;

            string eventName = e.Argument as string;

            BackgroundWorker worker = sender as BackgroundWorker;
            // Pool threads are reused and a thread's Name can be set only once, so the name is
            // assigned only when the thread has none.
            if ((Thread.CurrentThread.Name == null) || (Thread.CurrentThread.Name.Length == 0))
            {
                Thread.CurrentThread.Name = "ETWReaderKernelProcs";
            }

            MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_ProcsKernel: pre new trace session");
            using (myTraceEventSession_ProcsKernel = new TraceEventSession(KernelTraceEventParser.KernelSessionName))
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_ProcsKernel: pre enable");
                // result stays false when EnableKernelProvider throws, so the disable flag below
                // is set in that case too.
                bool result = false;
                try
                {
                    result = myTraceEventSession_ProcsKernel.EnableKernelProvider(
                                    KernelTraceEventParser.Keywords.Process |
                                    KernelTraceEventParser.Keywords.ImageLoad);
                    MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_ProcsKernel: post enable");
                }
                catch (Exception Except)
                {
                    MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_ProcsKernel: Enable exception=" + Except.Message);
                }
                if (result == false)
                {
                    rememberToDisableSession_ProcsKernel = true;
                }
                try
                {
                    // Runs for every kernel event on this thread. keepgoing is cleared while
                    // collection is stopped and for Thread/, Image/DC and Process/DC events, and
                    // every branch below requires it, so those events do nothing.
                    myTraceEventSession_ProcsKernel.Source.Kernel.All += delegate (TraceEvent data)
                    {
                        bool keepgoing = true;
                        if (PleaseStopCollecting == true)
                        {
                            keepgoing = false;
                        }
                        if (keepgoing == true)
                        {
                            if (data.EventName.StartsWith("Thread/"))
                            {
                                keepgoing = false; ;
                            }
                            if (data.EventName.StartsWith("Image/DC"))
                            {
                                keepgoing = false; ;
                            }
                            if (data.EventName.StartsWith("Process/DC"))
                            {
                                keepgoing = false; ;
                            }
                        }
                        try
                        {
                            //----------------------------------The Process/Start event for "KernelTraceEventParser.Path.Kernel.All".--
                            if (data.EventName.StartsWith("Process/Start") && keepgoing == true)
                            {
                                try
                                {
                                    // Payload fields are read by name and unboxed with casts; a
                                    // missing field or a value of another type throws, and the
                                    // catch drops the whole event.
                                    int _ProcessID = (int)data.PayloadByName("ProcessID");
                                    DateTime _ProcessStart = data.TimeStamp;
                                    int _ParentID = (int)data.PayloadByName("ParentID");
                                    int _SessionID = (int)data.PayloadByName("SessionID");
                                    string _ImageFileName = data.PayloadByName("ImageFileName").ToString();
                                    string _CommandLine = data.PayloadByName("CommandLine").ToString();

                                    // When the event has no package name, the command line up to
                                    // and including ".exe" plus one more character stands in.
                                    // Example: "C:\a\b.exe" in quotes gives IndexOf 7, plus 5 is
                                    // 12, which keeps the closing quote. With no ".exe", -1 plus 5
                                    // keeps the first four characters, and the value is clipped to
                                    // the command line's length.
                                    string _PackageFullName = data.PayloadByName("PackageFullName").ToString();
                                    if (_PackageFullName.Length == 0)
                                    {
                                        int i = _CommandLine.IndexOf(".exe") + 5;
                                        if (i > _CommandLine.Length) i = _CommandLine.Length;
                                        _PackageFullName = _CommandLine.Substring(0, i);
                                    }

                                    PROC_ITEM thisitem = new PROC_ITEM(
                                        _SessionID,
                                        _ProcessID,
                                        _ParentID,
                                        _ImageFileName,
                                        _PackageFullName,
                                        _CommandLine,
                                        _ProcessStart
                                        );

                                    // The parent is labelled from the two recorded ids first, then
                                    // by asking the system for the parent's name.
                                    if (_ParentID == PID_AppV_Manage)
                                    {
                                        thisitem.ParentProcID = "AppV_Manage.exe(" + _ParentID.ToString() + ")";
                                    }
                                    else if (_ParentID == PID_AppVClient)
                                    {
                                        thisitem.ParentProcID = "AppVClient.exe(" + _ParentID.ToString() + ")";
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // GetProcessById throws when the parent has already
                                            // exited, and the catch leaves ParentProcID as the
                                            // constructor set it.
                                            string parentName = Process.GetProcessById(_ParentID).ProcessName;
                                            thisitem.ParentProcID = parentName + "(" + _ParentID.ToString() + ")";
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    // Hands the item to
                                    // ETWTraceInBackground_ProgressChanged_ProcsKernel; the number
                                    // passed is only a running counter.
                                    worker.ReportProgress(progressChanged++, thisitem);
                                }
                                catch
                                {
                                }
                            }
                            else if (data.EventName.StartsWith("Process/Stop") && keepgoing == true)
                            //------------------------------The Process/Stop event for "KernelTraceEventParser.Path.Kernel.All".--
                            {
                                try
                                {
                                    // A stop item is built with the three-argument constructor;
                                    // the progress handler tells stops from starts by hasStart and
                                    // hasEnd. CommandLine is read in its own try so an event
                                    // without it still reports the stop.
                                    int _ProcessID = (int)data.PayloadByName("ProcessID");
                                    DateTime _ProcessStop = data.TimeStamp;
                                    string _ImageFileName = data.PayloadByName("ImageFileName").ToString();
                                    PROC_ITEM thisitem = new PROC_ITEM(_ProcessID, _ImageFileName, _ProcessStop);
                                    try
                                    {
                                        string _CommandLine = data.PayloadByName("CommandLine").ToString();
                                        thisitem.CommandLine = _CommandLine;
                                    }
                                    catch
                                    {
                                    }
                                    worker.ReportProgress(progressChanged++, thisitem);
                                }
                                catch
                                {
                                }

                            }
                            else if (data.EventName.StartsWith("Image/Load") && keepgoing == true)
                            //--------------------------The Image/Load event for "KernelTraceEventParser.Path.Kernel.All".--
                            {
                                try
                                {
                                    // An image-load item carries only the pid and the file name;
                                    // the progress handler takes its last branch for items with
                                    // neither hasStart nor hasEnd set.
                                    string ImageFound = data.PayloadByName("FileName").ToString();
                                    PROC_ITEM theitem = new PROC_ITEM(data.ProcessID, ImageFound);
                                    worker.ReportProgress(progressChanged++, theitem);
                                }
                                catch
                                {
                                }
                            }
                            else if (data.EventName.StartsWith("Image/Unload") && keepgoing == true)
                            {
                                // image unloads are not tracked
                            }
                            else if (data.EventName.StartsWith("FileIO") && keepgoing == true)
                            {
                                // FileIO events, apart from queries and those from processes whose
                                // names start with System, Search, AppV_Manage or explorer, serve
                                // only to show the session is delivering events: they clear the
                                // readiness flag and are not kept.
                                if (!data.ProcessName.StartsWith("System")
                                 && !data.ProcessName.StartsWith("Search")
                                 && !data.ProcessName.StartsWith("AppV_Manage")
                                 && !data.ProcessName.StartsWith("explorer")
                                 && !data.EventName.StartsWith("FileIO/Query")
                                    )
                                {
                                    WaitingForEventStart_ProcsKernel = false;
                                    return;
                                }
                            }
                            else if (data.EventName.StartsWith("EventTrace") && keepgoing == true)
                            {
                                // EventTrace and DiskIO events, and below any other event not
                                // handled above, also just clear the readiness flag.
                                WaitingForEventStart_ProcsKernel = false;
                                return;
                            }
                            else if (data.EventName.StartsWith("DiskIO") && keepgoing == true)
                            {
                                WaitingForEventStart_ProcsKernel = false;
                                return;

                            }
                            else if (keepgoing == true)
                            {
                                //all other event, just drop
                                WaitingForEventStart_ProcsKernel = false;
                                return;
                            }
                        }
                        catch
                        {
                        }
                    };
                }
                catch
                {
                    // If attaching fails the session still runs Process below, but no events are
                    // turned into items.
                    MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_ProcsKernel: Unable to attach callbacks");
                }
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_ProcsKernel: post delegate");
                // A report with no item makes the progress handler clear the readiness flag as
                // well; the flag is also cleared here directly, so the PreLaunch poll ends even if
                // the progress handler cannot run while PreLaunch waits.
                worker.ReportProgress(progressChanged++);
                WaitingForEventStart_ProcsKernel = false;
                // Blocks until the source is stopped or disposed by UpdateMeComplete, Button_Click
                // or the completion handler.
                myTraceEventSession_ProcsKernel.Source.Process();
            }
        }

        /// <summary>
        /// Applies one kernel item. A start adds a process row and either updates the Gantt row
        /// with the same pid or adds one; a stop fills in end and elapsed time on the first row
        /// with the same pid and image name; an image load is recorded against its process and in
        /// the image tree. One outer catch drops an item that fails part-way, leaving the steps
        /// already done in place.
        /// </summary>
        private void ETWTraceInBackground_ProgressChanged_ProcsKernel(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                WaitingForEventStart_ProcsKernel = false;
                if (e.UserState != null)
                {
                    PROC_ITEM item = (PROC_ITEM)e.UserState;
                    if (item.hasStart)
                    {
                        // The environment name comes first from client-reporting items whose image
                        // name occurs in the full image path, compared case-sensitively here. A
                        // subsystem item with the same pid and a positive environment then
                        // overrides it, and because that loop does not break, the last such item
                        // wins.
                        if (_DbgResListVCAL_Collection != null)
                        {
                            foreach (VCAL_ITEM vcal_item in _DbgResListVCAL_Collection)
                            {
                                if (item.FullImagePath.Contains(vcal_item.ImageName))
                                {
                                    item.sVirtualEnvironment = vcal_item.Vname;
                                    break;
                                }
                            }
                        }
                        if (_DbgResListSubSysCtrlr_Collection != null)
                        {
                            foreach (SUBS_ITEM subs_item in _DbgResListSubSysCtrlr_Collection)
                            {
                                if (subs_item.ProcID == item.ProcID && subs_item.VirtualEnvironment > 0)
                                {
                                    item.sVirtualEnvironment = subs_item.sVirtualEnvironment;
                                }
                            }
                        }
                        // The new row is added under KernelProckLock, which ProcessInboundVCAL
                        // also takes while it scans this list.
                        lock (KernelProckLock)
                        {
                            _DbgResListProcs_Collection.Add(item);
                            ListProcs_NeedsUpdate = true;
                        }
                        lock (LockTest)
                        {
                            bool found = false;
                            foreach(GanttTaskItem oneItem in _DbgResListTest_Collection)
                            {
                                if (oneItem.ProcId == item.ProcID)
                                {
                                    oneItem.TooltipDisplay = item.ImageName;
                                    oneItem.ProcessNameEquiv = item.ImageName;
                                    int parsedVeId;
                                    // sVirtualEnvironment becomes a Gantt VeId only when it parses
                                    // as an integer. Example: "7" sets VeId 7, while text such as
                                    // a package name leaves the row's VeId as it was.
                                    if (item.sVirtualEnvironment.Length > 0 && int.TryParse(item.sVirtualEnvironment, out parsedVeId))
                                    {
                                        oneItem.VeId = parsedVeId;
                                        oneItem.HasVeId = true;
                                    }
                                    oneItem.UpdateDisplayName();
                                    found = true;
                                    break;
                                }
                            }
                            if (found == false)
                            {
                                // A new Gantt row gets VeId -1 unless the environment text parses,
                                // and an open end of DateTime.MaxValue until its stop event
                                // arrives.
                                int veId = -1;
                                int parsedNewVeId;
                                if (item.sVirtualEnvironment.Length > 0 && int.TryParse(item.sVirtualEnvironment, out parsedNewVeId))
                                {
                                    veId = parsedNewVeId;
                                }
                                GanttTaskItem newTask = new GanttTaskItem(GanttTaskTypes.RegularProcess, item.starttimestamp, DateTime.MaxValue, item.ImageName, veId, item.ProcID, null, null, null, false);
                                _DbgResListTest_Collection.Add(newTask);
                            }
                        }
                        // /appvpid: in the command line marks a virtual service and /appvruninve:
                        // a script; the stop branch checks the stored command line for the same
                        // markers, so both ends are logged.
                        if (item.CommandLine.Contains("/appvpid:"))
                        {
                            VSVC_ITEM VSVC_item = new VSVC_ITEM(
                                item.LevelDisplayName,
                                0,
                                "Start of a Virtual Service Detected.",
                                "Name=" + item.ImageName,
                                "Pid=" + item.ProcID.ToString() + " Session=" + item.SessionId.ToString()
                            );
                            _DbgResListVSVC_Collection.Add(VSVC_item);
                            VSVC_NeedsUpdate = true;
                        }
                        else if (item.CommandLine.Contains("/appvruninve:"))
                        {
                            SCRIPTS_ITEM thisscript = new SCRIPTS_ITEM(0, item.starttimestamp,
                                "Script Launched=" + item.CommandLine
                            );
                            lock (Lock_Scripts)
                            {
                                _DbgResListSCRIPTS_Collection.Add(thisscript);
                                Scripts_NeedsUpdate = true;
                            }
                        }
                    }
                    else if (item.hasEnd)
                    {
                        lock (KernelProckLock)
                        {
                            foreach (PROC_ITEM findit in _DbgResListProcs_Collection)
                            {
                                // Matches on pid and image name together, since a pid can be
                                // reused by a later process; only the first match is completed.
                                // Example: start 10:00:00 and stop 10:00:05 give an ElapsedTime of
                                // five seconds.
                                if (findit.ProcID == item.ProcID && findit.ImageName.Equals( item.ImageName))
                                {
                                    findit.endtimestamp = item.endtimestamp;
                                    findit.hasEnd = true;
                                    findit.ElapsedTime = item.endtimestamp.Subtract(findit.starttimestamp);
                                    findit.hasEnd = true;
                                    //----------------------check for virtual env still set. if not, check if a virtual process already loaded VCAL-----
                                    if (findit.sVirtualEnvironment.Length == 0)
                                    {
                                        // This second attempt runs only when the row still has no
                                        // environment, and it compares upper-cased strings, unlike
                                        // the start branch.
                                        if (_DbgResListVCAL_Collection != null)
                                        {
                                            foreach (VCAL_ITEM vcal_item in _DbgResListVCAL_Collection)
                                            {
                                                if (findit.FullImagePath.ToUpper().Contains(vcal_item.ImageName.ToUpper()))
                                                {
                                                    findit.sVirtualEnvironment = vcal_item.Vname;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Set inside the match, so a stop with no matching row does
                                    // not trigger a redraw.
                                    ListProcs_NeedsUpdate = true;

                                    if (findit.CommandLine.Contains("/appvpid:"))
                                    {
                                        VSVC_ITEM VSVC_item = new VSVC_ITEM(
                                            item.LevelDisplayName,
                                            0,
                                            "Stop of a Virtual Service Detected.",
                                            "Name=" + item.ImageName,
                                            "Pid=" + item.ProcID.ToString() + " Session=" + item.SessionId.ToString()
                                        );
                                        _DbgResListVSVC_Collection.Add(VSVC_item);
                                        VSVC_NeedsUpdate = true;
                                    }
                                    else if (findit.CommandLine.Contains("/appvruninve:"))
                                    {
                                        SCRIPTS_ITEM thisscript = new SCRIPTS_ITEM(0, item.starttimestamp,
                                            "Script Terminated=" + findit.CommandLine
                                        );
                                        lock (Lock_Scripts)
                                        {
                                            _DbgResListSCRIPTS_Collection.Add(thisscript);
                                            Scripts_NeedsUpdate = true;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        // The Gantt row is closed at the first row with the same pid, without
                        // comparing the image name.
                        lock (LockTest)
                        {
                            foreach (GanttTaskItem oneItem in _DbgResListTest_Collection)
                            {
                                if (oneItem.ProcId == item.ProcID)
                                {
                                    oneItem.End = item.endtimestamp;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Image loads for a pid that has no process row, such as a process started
                        // before monitoring began, are dropped.
                        lock (KernelProckLock)
                        {
                            foreach (PROC_ITEM findit in _DbgResListProcs_Collection)
                            {
                                if (findit.ProcID == item.ProcID)
                                {
                                    // Every load is kept in ImageItems so that a collapsed tree
                                    // node can be rebuilt in full when it is expanded.
                                    findit.ImageItems.Add(item.ImageLoads);
                                    try
                                    {
                                        bool found = false;
                                        foreach (TreeViewItem item9 in DbgResListImageLoads_detail.Items)
                                        {
                                            // Top-level headers read "pid [image]", so the text
                                            // before the first space is the pid; for example "1234
                                            // [notepad.exe]" gives "1234". A header without a
                                            // space makes Substring throw, and the catch skips the
                                            // tree update.
                                            string pathFinderwithBlanks = ((TextBox)item9.Header).Text;
                                            string pathFinder = pathFinderwithBlanks.Substring(0, pathFinderwithBlanks.IndexOf(" "));
                                            if (pathFinder.Equals(item.ProcID.ToString()))
                                            {
                                                // A child is added only to an expanded node; a
                                                // collapsed node receives its full list from
                                                // imagesTVI_Expanded when it opens.
                                                if (item9.IsExpanded)
                                                {
                                                    item9.Items.Add(CreateTVI(item.ImageLoads, false));
                                                }
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (found == false)
                                        {
                                            // First load for this pid: a new top-level node, with
                                            // the expand callback, holding this load as its only
                                            // child.
                                            TreeViewItem iss = CreateTVI(item.ProcID.ToString() + " [" + item.ImageName + "]", true);
                                            iss.Items.Add(CreateTVI(item.ImageLoads, false));
                                            DbgResListImageLoads_detail.Items.Add(iss);
                                            ImageLoads_NeedsSynch = true;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a tree node whose header is a read-only TextBox with no background or border
        /// brush and no tab stop, so it reads as plain text yet can still be selected. Only
        /// top-level process nodes get the expand callback. The image-load branch and
        /// imagesTVI_Expanded both cast the header back to TextBox, so every node must be built
        /// here.
        /// </summary>
        private TreeViewItem CreateTVI(string value, bool AddCallback)
        {
            TextBox Re = new TextBox();
            Re.Text = value;
            Re.IsReadOnly = true;
            Re.Background = null;
            Re.BorderBrush = null;
            Re.BorderThickness = new Thickness(1);
            Re.IsTabStop = false;
            TreeViewItem ss = new TreeViewItem();
            ss.Header = Re;
            ss.IsExpanded = false;
            if (AddCallback) ss.Expanded += imagesTVI_Expanded;
            return ss;
        }
        
        /// <summary>
        /// When a process node opens, replaces its children with one node per entry in that
        /// process's ImageItems, so loads that arrived while the node was collapsed all appear. The
        /// pid is parsed from the header as in the progress handler, and any failure is swallowed.
        /// </summary>
        private void imagesTVI_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem source = e.OriginalSource as TreeViewItem;
                string pathFinderwithBlanks = ((TextBox)source.Header).Text;
                string pathFinder = pathFinderwithBlanks.Substring(0, pathFinderwithBlanks.IndexOf(" "));
                foreach (PROC_ITEM item in _DbgResListProcs_Collection)
                {
                    if (pathFinder.Equals(item.ProcID.ToString()))
                    {
                        source.Items.Clear();
                        foreach (string Item in item.ImageItems)
                        {
                            source.Items.Add(CreateTVI(Item, false));
                        }
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cleanup after the kernel DoWork returns: stop processing, disable the provider if
        /// enabling failed, then dispose and clear the session field. All of it is skipped when
        /// PreLaunch gave up waiting, and any exception ends the cleanup silently with the field
        /// left set.
        /// </summary>
        private void ETWTraceInBackground_RunWorkerCompleted_ProcsKernel(object sender, RunWorkerCompletedEventArgs e)
        {
            // blocks on myTraceEventSession.Source.Process() until Stop()-------
            if (myTraceEventSession_ProcsKernel != null)
            {
                if (GaveUpOnWaitingForEventStart_ProcsKernel == false)
                {
                    try
                    {
                        myTraceEventSession_ProcsKernel.Source.StopProcessing();
                        if (rememberToDisableSession_ProcsKernel == true)
                        {
                            try
                            {
                                myTraceEventSession_ProcsKernel.DisableProvider(ProviderName_ProcsKernel);
                            }
                            catch
                            {
                            }
                            rememberToDisableSession_ProcsKernel = false;
                        }
                        myTraceEventSession_ProcsKernel.Dispose();
                        myTraceEventSession_ProcsKernel = null;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Starts the Application log poller with the same rules as the kernel starter: a busy
        /// worker is left alone, an idle one is replaced, and the log name is the worker argument.
        /// </summary>
        private void ETWTraceInBackground_Start_APPS(string etwclass)
        {

            // No thread running, initialize BackGroundWorker
            if (TraceBgWorker_APPS == null)
            {
                TraceBgWorker_APPS = new BackgroundWorker();
            }
            else
            {
                if (TraceBgWorker_APPS.IsBusy)
                {
                    //Do not restart new thread, let previous one complete
                    return;
                }
                TraceBgWorker_APPS = new BackgroundWorker();
            }
            DbgResListAPPS_detail.ItemsSource = DbgResListAPPS_Collection;
            TraceBgWorker_APPS.WorkerSupportsCancellation = true;
            TraceBgWorker_APPS.WorkerReportsProgress = true;

            TraceBgWorker_APPS.DoWork += new DoWorkEventHandler(ETWTraceInBackground_DoWork_APPS);
            TraceBgWorker_APPS.ProgressChanged += new ProgressChangedEventHandler(ETWTraceInBackground_ProgressChanged_APPS);
            TraceBgWorker_APPS.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ETWTraceInBackground_RunWorkerCompleted_APPS);
            TraceBgWorker_APPS.RunWorkerAsync(etwclass);

        }

        /// <summary>
        /// Polls the Application event log once per second rather than subscribing. It first reads
        /// to the end of the log to find the newest bookmark; each pass then opens a reader from
        /// that bookmark and reports every newer event. The loop ends on cancellation or when
        /// collection stops, and any exception clears the readiness flag and ends polling.
        /// </summary>
        private void ETWTraceInBackground_DoWork_APPS(object sender, DoWorkEventArgs e)
        {
            int progressChanged = 0;

            string eventName = e.Argument as string;

            BackgroundWorker worker = sender as BackgroundWorker;
            if ((Thread.CurrentThread.Name == null) || (Thread.CurrentThread.Name.Length == 0))
            {
                Thread.CurrentThread.Name = "ETWReaderAPPS";
            }
            try
            {
                // XPath query keeping events whose System/Level is above 0, so level-0 events are
                // excluded.
                string query = "*[System/Level>0]";
                System.Diagnostics.Eventing.Reader.EventLogQuery eventsQuery = new EventLogQuery(eventName, PathType.LogName, query);
                EventBookmark theLastBookmark = null;
                System.Diagnostics.Eventing.Reader.EventLogReader logReader = new EventLogReader(eventsQuery);
                // Seeking to the end and reading whatever remains yields the bookmark of the last
                // event read, so events logged before monitoring began are skipped. If nothing is
                // read, the bookmark stays null.
                logReader.Seek(System.IO.SeekOrigin.End, 0);
                System.Diagnostics.Eventing.Reader.EventRecord eventdetail = logReader.ReadEvent();
                while (eventdetail != null)
                {
                    theLastBookmark = eventdetail.Bookmark;
                    eventdetail = logReader.ReadEvent();
                }
                logReader.Dispose();
                // Cleared on this thread before the first report, so the PreLaunch wait does not
                // depend on the progress handler.
                WaitingForEventStart_APPS = false;
                worker.ReportProgress(progressChanged++); //a message that we have started collection..;
                while (!worker.CancellationPending && PleaseStopCollecting == false)
                {
                    System.Threading.Thread.Sleep(1000);
                    {
                        // A reader opened from a bookmark starts after the bookmarked event, so
                        // each pass sees only events newer than the last one handled.
                        logReader = new EventLogReader(eventsQuery, theLastBookmark);
                        eventdetail = logReader.ReadEvent();
                        while (eventdetail != null)
                        {
                            // The bookmark advances before the item is built, so an event that
                            // fails to format is not read again on the next pass.
                            theLastBookmark = eventdetail.Bookmark;
                            try
                            {
                                APPS_ITEM _DbgResListAPPS_Item = new APPS_ITEM(
                                    eventdetail.LevelDisplayName,
                                    eventdetail.FormatDescription(),
                                    eventdetail.ProviderName,
                                    eventdetail.Id,
                                    eventdetail.ProcessId
                                );
                                worker.ReportProgress(progressChanged++, _DbgResListAPPS_Item);
                            }
                            catch
                            {
                                // Fallback when building the item throws, such as while formatting
                                // the description: the level text comes from the numeric level (1
                                // Critical, 2 Error, 3 Warning, 4 Information, any other value
                                // empty), the description joins every property value with two
                                // spaces, and the pid is -1 when the event has none.
                                string aa = "";
                                string bb = "Formatter not available. Details:";
                                int pid = -1;
                                if (eventdetail.Level == 1)
                                {
                                    aa = "Critical";
                                }
                                else if (eventdetail.Level == 2)
                                {
                                    aa = "Error";
                                }
                                else if (eventdetail.Level == 3)
                                {
                                    aa = "Warning";
                                }
                                else if (eventdetail.Level == 4)
                                {
                                    aa = "Information";
                                }
                                foreach (EventProperty pro in eventdetail.Properties)
                                {
                                    bb = bb + pro.Value.ToString() + "  ";
                                }
                                if (eventdetail.ProcessId != null)
                                {
                                    pid = (int)eventdetail.ProcessId;
                                }
                                APPS_ITEM _DbgResListAPPS_Item = new APPS_ITEM(
                                    aa,
                                    bb,
                                    eventdetail.ProviderName,
                                    eventdetail.Id,
                                    pid
                                );
                                worker.ReportProgress(progressChanged++, _DbgResListAPPS_Item);
                            }
                            eventdetail = logReader.ReadEvent();
                        }
                        logReader.Dispose();
                    }
                }
            }
            catch
            {
                WaitingForEventStart_APPS = false;
            }
        }
        
        /// <summary>
        /// Appends each reported entry and marks the list for redraw; a report without an entry,
        /// the start signal, only clears the readiness flag.
        /// </summary>
        private void ETWTraceInBackground_ProgressChanged_APPS(object sender, ProgressChangedEventArgs e)
        {
            WaitingForEventStart_APPS = false;
            if (e.UserState != null)
            {
                APPS_ITEM temp = e.UserState as APPS_ITEM;
                _DbgResListAPPS_Collection.Add(temp);
                Apps_NeedsUpdate = true;
            }
        }

        private void ETWTraceInBackground_RunWorkerCompleted_APPS(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Starts the user-mode ETW worker with the same busy and replace rules as the other
        /// starters; no argument is passed.
        /// </summary>
        private void ETWTraceInBackground_Start_USER()
        {

            // No thread running, initialize BackGroundWorker
            if (TraceBgWorker_USER == null)
            {
                TraceBgWorker_USER = new BackgroundWorker();
            }
            else
            {
                if (TraceBgWorker_USER.IsBusy)
                {
                    //Do not restart new thread, let previous one complete
                    return;
                }
                TraceBgWorker_USER = new BackgroundWorker();
            }
            TraceBgWorker_USER.WorkerSupportsCancellation = true;
            TraceBgWorker_USER.WorkerReportsProgress = true;

            TraceBgWorker_USER.DoWork += new DoWorkEventHandler(ETWTraceInBackground_DoWork_USER);
            TraceBgWorker_USER.ProgressChanged += new ProgressChangedEventHandler(ETWTraceInBackground_ProgressChanged_USER);
            TraceBgWorker_USER.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ETWTraceInBackground_RunWorkerCompleted_USER);
            TraceBgWorker_USER.RunWorkerAsync();

        }

        /// <summary>
        /// Creates the user-mode session, then has six helpers, in order, each attach a handler to
        /// Source.Dynamic.All and enable their providers, before clearing the readiness flag and
        /// blocking in Process. Each helper's handler captures and increments its own copy of
        /// count, so the value passed from helper to helper changes only through the final report
        /// in the service-log helper.
        /// </summary>
        private void ETWTraceInBackground_DoWork_USER(object sender, DoWorkEventArgs e)
        {
            int count = 0;

            BackgroundWorker worker = sender as BackgroundWorker;
            if ((Thread.CurrentThread.Name == null) || (Thread.CurrentThread.Name.Length == 0))
            {
                Thread.CurrentThread.Name = "ETWReaderUser";
            }
            try
            {
                myTraceEventSession_USER = new Microsoft.Diagnostics.Tracing.Session.TraceEventSession("AppV_Manage_TraceUser");
            }
            catch
            {
                // PreLaunch is waiting on this flag, so it must be cleared even when the session
                // cannot be created.
                WaitingForEventStart_USER = false;
                // Rethrowing ends DoWork; BackgroundWorker passes the exception to the completion
                // handler, which finds myTraceEventSession_USER still null and has nothing to
                // clean up.
                throw;
            }
            //----------------------------The Microsoft-AppV-Client-Reporting event for "AppV_Manage_TraceUser".--
            count = ETWTraceInBackground_DoWork_USER_AppvClientReporting(worker, count);
            //-----------------------------The Microsoft-AppV-Client event for "AppV_Manage_TraceUser".--
            count = ETWTraceInBackground_DoWork_USER_AppvClientVirtualServices(worker, count);
            //----------------------------The Microsoft-AppV-Subsystems-VCOM event for "AppV_Manage_TraceUser".--
            count = ETWTraceInBackground_DoWork_USER_AppvClientVirtualCOM(worker, count);
            //-----------------------------The Microsoft-AppV-Client-SubsystemController event for "AppV_Manage_TraceUser".--
            count = ETWTraceInBackground_DoWork_USER_AppvClientSubsystemController(worker, count);
            //-----------------------------The Microsoft-AppV-Client-SharedPerformance event for "AppV_Manage_TraceUser".--
            count = ETWTraceInBackground_DoWork_USER_AppvClientSharedPerformance(worker, count);
            //---------------------------The Microsoft-AppV-ServiceLog event for "AppV_Manage_TraceUser".--
            count = ETWTraceInBackground_DoWork_USER_AppVClientServiceLog(worker, count);
            // All handlers are attached and providers enabled before this point, so PreLaunch
            // proceeds only once the session is fully set up; Process then blocks until the source
            // is stopped or disposed.
            WaitingForEventStart_USER = false;
            myTraceEventSession_USER.Source.Process();
        }

        /// <summary>
        /// Attaches a handler that keeps only event 200 of the client-reporting provider while
        /// collecting and reports it as a VCAL_ITEM, then enables that provider with default
        /// settings. A failure while attaching or enabling is logged, and the remaining helpers
        /// still run.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_AppvClientReporting(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if ( PleaseStopCollecting == false &&
                         data.ProviderName == ProviderName_VCAL && data.ID == (TraceEventID)200 )
                    {
                        try
                        {
                            string vcal_executablePath = data.PayloadByName("executablePath").ToString();
                            string vcal_packageId = data.PayloadByName("packageId").ToString();
                            string vcal_versionId = data.PayloadByName("versionId").ToString();
                            string vcal_veId = data.PayloadByName("veId").ToString();
                            string vcal_veVersionId = data.PayloadByName("veVersionId").ToString();
                            // Provisional name joining the two ids with an underscore, so "A" and
                            // "B" give "A_B"; ProcessInboundVCAL replaces it with a package or
                            // connection-group name when one matches.
                            string vcal_vename = vcal_veId + "_" + vcal_veVersionId;
                            VCAL_ITEM vcal_item = new VCAL_ITEM(vcal_executablePath, vcal_packageId, vcal_versionId, vcal_veId, vcal_veVersionId, vcal_vename );
                            worker.ReportProgress(count++, vcal_item);
                        }
                        catch (Exception outer) { string msg = outer.Message; }
                    }
                };
                // A false return sets the flag that makes the completion handler disable this
                // provider at shutdown.
                if (myTraceEventSession_USER.EnableProvider(ProviderName_VCAL) == false)
                {
                    rememberToDisableSession_USER_ClientReporting = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_VCAL + " callbacks.");
            }
            return(count);
        }

        /// <summary>
        /// Handles the client provider, which carries several event families routed by ID: 6001,
        /// 6002 and 6006 to 6016 become VSVC_ITEMs with a fixed level and the message written here;
        /// 4001 to 4010 and 22001 become SCRIPTS_ITEMs; 10001, 10002, 13003, 18005, 21001 and 21002
        /// become SUBS_ITEMs. Each branch has its own try, so a payload that cannot be read drops
        /// only that event.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_AppvClientVirtualServices(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if ( PleaseStopCollecting == false &&
                         data.ProviderName.Equals(ProviderName_VSVC) )
                    {
                        if (data.ID == (TraceEventID)6001)
                        {
                            try
                            {
                                // Payload values are read by position here, not by field name, so
                                // each detail depends on the field order of that event.
                                string data_0 = data.PayloadValue(0).ToString();
                                string data_1 = data.PayloadValue(1).ToString();
                                string data_2 = data.PayloadValue(2).ToString();
                                string data_3 = data.PayloadValue(3).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Get Virtual Services from Manifest failed",
                                    data_0 + " " + data_1,
                                    "ErrorCode=" + data_2 + " " + data_3
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6002)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Unsupported virtual service startup type",
                                    data_0,
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6006)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                string data_1 = data.PayloadValue(1).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Failed to start Service",
                                    data_0,
                                    "ErrorCode=" + data_1
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6007)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                string data_1 = data.PayloadValue(1).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Failed to start Dependent Service",
                                    data_0,
                                    "ErrorCode=" + data_1
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6008)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                string data_1 = data.PayloadValue(1).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Virtual Service Control Message Failure ",
                                    data_0,
                                    "ErrorCode=" + data_1
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6009)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Virtual Service Failed to acquire stack.",
                                    data_0,
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6010)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Information", (int)data.ID,
                                    "Virtual Service Starting Automatic start-type.",
                                    data_0,
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6011)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Virtual Service failed to Stop.",
                                    data_0,
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6012)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Virtual Service failed to autostart.",
                                    data_0,
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6013)
                        {
                            try
                            {
                                // This event and 6014 and 6016 read no payload, so their item's
                                // detail fields are empty strings.
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Virtual Service change config failed.",
                                    "",
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6014)
                        {
                            try
                            {
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Virtual Service delete service failed.",
                                    "",
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6015)
                        {
                            try
                            {
                                string data_0 = data.PayloadValue(0).ToString();
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Warning", (int)data.ID,
                                    "Virtual Service created service is not virtual.",
                                    data_0,
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)6016)
                        {
                            try
                            {
                                VSVC_ITEM VSVC_item = new VSVC_ITEM("Error", (int)data.ID,
                                    "Virtual Service set virtual service security failed.",
                                    "",
                                    ""
                                    );
                                worker.ReportProgress(count++, VSVC_item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4001)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                // Convert.ToUInt32 accepts any integral boxed type, where an
                                // unboxing cast would need the exact type; a negative or
                                // non-numeric value throws and drops the event.
                                UInt32 inputType = System.Convert.ToUInt32(data.PayloadByName("ScriptScope")); // whether the input data is from a script, command line, etc.
                                string msgType = data.PayloadByName("EventType").ToString(); //Initialization, Start, Completion, Failure, etc. 
                                string cmdLine = data.PayloadByName("CommandLine").ToString(); //full command line
                                string retCode = data.PayloadByName("Error").ToString(); // 0 if success, 0xc000000d if bad command line
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, inputType, msgType, retCode, cmdLine);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4002)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                UInt32 inputType = System.Convert.ToUInt32(data.PayloadByName("ScriptScope")); // whether the input data is from a script, command line, etc.
                                string msgType = data.PayloadByName("EventType").ToString(); //Initialization, Start, Completion, Failure, etc. 
                                string cmdLine = data.PayloadByName("CommandLine").ToString(); //full command line
                                // 4002 and 4008 convert Error to UInt64 and use the numeric
                                // SCRIPTS_ITEM overload, while 4001, 4009 and 4010 pass it as
                                // text.
                                UInt64 retCode = System.Convert.ToUInt64(data.PayloadByName("Error")); // 0 if success, 0xc000000d if bad command line
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, inputType, msgType, retCode, cmdLine);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4004)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                UInt32 inputType = System.Convert.ToUInt32(data.PayloadByName("ScriptScope")); // whether the input data is from a script, command line, etc.
                                string packageInstance = data.PayloadByName("Package").ToString();
                                string msgType = data.PayloadByName("EventType").ToString(); //Initialization, Start, Completion, Failure, etc. 
                                string userSid = data.PayloadByName("UserSid").ToString();
                                string cmdLine = data.PayloadByName("CommandLine").ToString(); //full command line
                                int veId = 0;
                                if (packageInstance.Length>0)
                                {
                                    // Resolves the environment from the subsystem list, taking
                                    // Lock_SubSysCtrlr on this worker thread. 0 means no match
                                    // yet; ProcessInboundStartVE or ProcessInbound_AddProcToVE may
                                    // fill it in later.
                                    veId = locateVeIdbyPackageIdOnly(packageInstance);
                                }
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, veId, packageInstance, inputType, msgType, userSid, cmdLine);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4005)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                UInt32 inputType = System.Convert.ToUInt32(data.PayloadByName("ScriptScope")); // whether the input data is from a script, command line, etc.
                                string packageInstance = data.PayloadByName("Package").ToString();
                                string msgType = data.PayloadByName("EventType").ToString(); //Initialization, Start, Completion, Failure, etc. 
                                int veId = 0;
                                if (packageInstance.Length > 0)
                                {
                                    veId = locateVeIdbyPackageIdOnly(packageInstance);
                                }
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, veId, packageInstance, inputType, msgType);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4006)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                // 4006 names its package and script through the tGuid and tString
                                // fields instead of Package and CommandLine.
                                string packageInstance = data.PayloadByName("tGuid").ToString();
                                string scriptName = data.PayloadByName("tString").ToString(); 
                                UInt32 retErrorHigh = System.Convert.ToUInt32(data.PayloadByName("ErrorHigh")); //0x00000000; 0 if success, 0xc000000d if bad command line
                                UInt32 retErrorLow = System.Convert.ToUInt32(data.PayloadByName("ErrorLow")); // 0x80004005; 0 if success, 0xc000000d if bad command line
                                // Both halves are printed as lowercase hex without padding; for
                                // example high 0 and low 0x80004005 give "0x0 - 80004005".
                                string retCode = "0x" + retErrorHigh.ToString("x") + " - " + retErrorLow.ToString("x");
                                int veId = 0;
                                if (packageInstance.Length > 0)
                                {
                                    veId = locateVeIdbyPackageIdOnly(packageInstance);
                                }
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, veId, packageInstance, scriptName, retCode);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4007)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                UInt32 retErrorHigh = System.Convert.ToUInt32(data.PayloadByName("ErrorHigh")); //0x00000000; 0 if success, 0xc000000d if bad command line
                                UInt32 retErrorLow = System.Convert.ToUInt32(data.PayloadByName("ErrorLow")); // 0x80004005; 0 if success, 0xc000000d if bad command line
                                string retCode = "0x" + retErrorHigh.ToString("x") + " - " + retErrorLow.ToString("x");
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(cmdHead, data.TimeStamp, retCode);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4008)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                UInt32 inputType = System.Convert.ToUInt32(data.PayloadByName("ScriptScope")); // whether the input data is from a script, command line, etc.
                                string msgType = data.PayloadByName("EventType").ToString(); //Initialization, Start, Completion, Failure, etc. 
                                string cmdLine = data.PayloadByName("CommandLine").ToString(); //full command line
                                UInt64 retCode = System.Convert.ToUInt64(data.PayloadByName("Error")); // 0 if success, 0xc000000d if bad command line
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, inputType, msgType, retCode, cmdLine);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4009)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                UInt32 inputType = System.Convert.ToUInt32(data.PayloadByName("ScriptScope")); // whether the input data is from a script, command line, etc.
                                string msgType = data.PayloadByName("EventType").ToString(); //Initialization, Start, Completion, Failure, etc. 
                                string cmdLine = data.PayloadByName("CommandLine").ToString(); //full command line
                                string retCode = data.PayloadByName("Error").ToString(); // 0 if success, 0xc000000d if bad command line
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, inputType, msgType, retCode, cmdLine);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4010)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                UInt32 inputType = System.Convert.ToUInt32(data.PayloadByName("ScriptScope")); // whether the input data is from a script, command line, etc.
                                string msgType = data.PayloadByName("EventType").ToString(); //Initialization, Start, Completion, Failure, etc. 
                                string cmdLine = data.PayloadByName("CommandLine").ToString(); //full command line
                                string retCode = data.PayloadByName("Error").ToString(); // 0 if success, 0xc000000d if bad command line
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, inputType, msgType, retCode, cmdLine);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)4011)
                        {
                            // Nothing to do here
                        }
                        else if (data.ID == (TraceEventID)10001)
                        {
                            try
                            {
                                int RegHead = (int)data.ID;
                                string DataName = data.PayloadByName("Package").ToString();
                                string DataVer = data.PayloadByName("Version").ToString();
                                string DataName2 = data.PayloadByName("SubsystemName").ToString();
                                UInt32 ret = System.Convert.ToUInt32(data.PayloadByName("ErrorHigh")); //0x00000000;
                                UInt32 ret2 = System.Convert.ToUInt32(data.PayloadByName("ErrorLow")); // 0x80004005
                                string result2 = "0x" + ret.ToString("x") + " - " + ret2.ToString("x");
                                // data.ProcessID is the id of the process that logged the event,
                                // taken from the event header rather than the payload.
                                int dProc = data.ProcessID;
                                SUBS_ITEM thisitem = new SUBS_ITEM(RegHead, data.TimeStamp, dProc, DataName, DataVer, DataName2, result2);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)10002)
                        {
                            try
                            {
                                int RegHead = (int)data.ID;
                                int dProc = data.ProcessID;
                                // 10002 and 21002 carry only the event ID, time and logging
                                // process.
                                SUBS_ITEM thisitem = new SUBS_ITEM(RegHead, data.TimeStamp, dProc);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)13003)
                        {
                            try
                            {
                                int RegHead = (int)data.ID;
                                string DataItem = data.PayloadByName("ProcessName").ToString();
                                string DataVer = data.PayloadByName("Package").ToString();
                                UInt32 ret = System.Convert.ToUInt32(data.PayloadByName("ErrorHigh")); //0x00000000;
                                UInt32 ret2 = System.Convert.ToUInt32(data.PayloadByName("ErrorLow")); // 0x80004005
                                string result2 = "0x" + ret.ToString("x") + " - " + ret2.ToString("x");
                                int dProc = data.ProcessID;
                                SUBS_ITEM thisitem = new SUBS_ITEM(RegHead, data.TimeStamp, DataItem, dProc, DataVer, result2);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)18005)
                        {
                            try
                            {
                                int RegHead = (int)data.ID;
                                string DataName = data.PayloadByName("StringParam1").ToString();
                                string DataItem = data.PayloadByName("StringParam2").ToString();
                                UInt32 ret = System.Convert.ToUInt32(data.PayloadByName("ErrorHigh")); //0x00000000;
                                UInt32 ret2 = System.Convert.ToUInt32(data.PayloadByName("ErrorLow")); // 0x80004005
                                string result2 = "0x" + ret.ToString("x") + " - " + ret2.ToString("x");
                                int dProc = data.ProcessID;
                                SUBS_ITEM thisitem = new SUBS_ITEM(RegHead, data.TimeStamp, dProc, DataName, DataItem, result2);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)21001)
                        {
                            try
                            {
                                int RegHead = (int)data.ID;
                                UInt32 ret = System.Convert.ToUInt32(data.PayloadByName("ErrorHigh")); //0x00000000;
                                UInt32 ret2 = System.Convert.ToUInt32(data.PayloadByName("ErrorLow")); // 0x80004005
                                string result2 = "0x" + ret.ToString("x") + " - " + ret2.ToString("x");
                                int dProc = data.ProcessID;
                                SUBS_ITEM thisitem = new SUBS_ITEM(RegHead, data.TimeStamp, dProc, result2);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)21002)
                        {
                            try
                            {
                                int RegHead = (int)data.ID;
                                int dProc = data.ProcessID;
                                SUBS_ITEM thisitem = new SUBS_ITEM(RegHead, data.TimeStamp, dProc);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)22001)
                        {
                            try
                            {
                                int cmdHead = (int)data.ID;
                                string packageInstance = data.PayloadByName("String1").ToString();
                                string scriptName = data.PayloadByName("String2").ToString();
                                UInt32 retErrorHigh = System.Convert.ToUInt32(data.PayloadByName("ErrorHigh")); //0x00000000; 0 if success, 0xc000000d if bad command line
                                UInt32 retErrorLow = System.Convert.ToUInt32(data.PayloadByName("ErrorLow")); // 0x80004005; 0 if success, 0xc000000d if bad command line
                                string retCode = "0x" + retErrorHigh.ToString("x") + " - " + retErrorLow.ToString("x");
                                // 22001 does no environment lookup and is stored with VeId 0,
                                // which lets ProcessInboundScripts and the VE handlers assign one.
                                SCRIPTS_ITEM _DbgResListSCRIPTS_Item = new SCRIPTS_ITEM(data.Level, cmdHead, data.TimeStamp, 0, packageInstance, scriptName, retCode);
                                worker.ReportProgress(count++, _DbgResListSCRIPTS_Item);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                    }
                };
                // Enabled at Verbose, which admits events of every level from this provider.
                if (myTraceEventSession_USER.EnableProvider(ProviderName_VSVC, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_ClientVirtualServices = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_VSVC + " callbacks.");
            }
            return(count);
        }

        /// <summary>
        /// Handles VCOM provider events. 98, 99, 313 and 314 are reported as plain items; 111, 112
        /// and 113 record CLSID redirection per GUID, reporting a new item only when the GUID is
        /// not yet listed and otherwise updating the listed item in place; 114 and 115 report
        /// setting ids and versions; 116 and 117 are accepted and ignored.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_AppvClientVirtualCOM(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false && data.ProviderName.Equals(ProviderName_VCOM))
                    {

                        if (data.ID == (TraceEventID)98)
                        {
                            try
                            {
                                string arg = data.PayloadByName("wstr").ToString();
                                VCOM_ITEM thisitem = new VCOM_ITEM((int)data.ID, arg);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)99)
                        {
                            try
                            {
                                string arg = data.PayloadByName("wstr").ToString();
                                // THResult is optional for this event; when it cannot be read the
                                // item is built with 0.
                                int THResult = 0; // 0x80070002; 0 if success, 
                                try
                                {
                                    THResult = System.Convert.ToInt32(data.PayloadByName("THResult"));
                                }
                                catch
                                {
                                };
                                VCOM_ITEM thisitem = new VCOM_ITEM((int)data.ID, arg, THResult);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)111)
                        {
                            try
                            {
                                string _ActualGuid = data.PayloadValue(0).ToString();
                                bool _HasBeenSpoofed = (bool)data.PayloadValue(1);
                                bool blend = false;
                                // The check for a GUID already listed reads the shared list from
                                // this worker thread under the same lock ProcessItemVCOM uses when
                                // adding.
                                lock (Lock_DbgResListCOM_Collection)
                                {
                                    foreach (VCOM_ITEM item in _DbgResListCOM_Collection)
                                    {
                                        if (item.NormalGUID.Equals(_ActualGuid))
                                        {
                                            blend = true;
                                            break;
                                        }
                                    }
                                }
                                if (blend == false)
                                {
                                    VCOM_ITEM theitem = new VCOM_ITEM(_ActualGuid, _HasBeenSpoofed, "");
                                    worker.ReportProgress(count++, theitem);
                                }
                            }
                            catch (Exception ex) { string msg = ex.Message; }
                        }
                        else if (data.ID == (TraceEventID)112)
                        {
                            try
                            {
                                string _ActualGuid = data.PayloadValue(0).ToString();
                                string _SpoofedGuid = data.PayloadValue(1).ToString();
                                bool blend = false;
                                lock (Lock_DbgResListCOM_Collection)
                                {
                                    foreach (VCOM_ITEM item in _DbgResListCOM_Collection)
                                    {
                                        if (item.NormalGUID.Equals(_ActualGuid))
                                        {
                                            blend = true;
                                            // An already listed GUID is updated here on the worker
                                            // thread. The report that follows carries no item, so
                                            // the progress handler adds nothing and sets no dirty
                                            // flag.
                                            item.Renamed = true;
                                            item.SpoofGUID = _SpoofedGuid;
                                            worker.ReportProgress(count++);
                                            break;
                                        }
                                    }
                                }
                                if (blend == false)
                                {
                                    VCOM_ITEM theitem = new VCOM_ITEM(_ActualGuid, true, _SpoofedGuid);
                                    worker.ReportProgress(count++, theitem);
                                }
                            }
                            catch (Exception ex) { string msg = ex.Message; }
                        }
                        else if (data.ID == (TraceEventID)113)
                        {
                            try
                            {
                                string _ActualGuid = data.PayloadValue(0).ToString();
                                bool blend = false;
                                lock (Lock_DbgResListCOM_Collection)
                                {
                                    foreach (VCOM_ITEM item in _DbgResListCOM_Collection)
                                    {
                                        if (item.NormalGUID.Equals(_ActualGuid))
                                        {
                                            blend = true;
                                            item.Renamed = true;
                                            // For event 113 the text "Disabled" takes the place of
                                            // a redirected GUID.
                                            item.SpoofGUID = "Disabled";
                                            worker.ReportProgress(count++);
                                            break;
                                        }
                                    }
                                }
                                if (blend == false)
                                {
                                    VCOM_ITEM theitem = new VCOM_ITEM(_ActualGuid, true, "Disabled");
                                    worker.ReportProgress(count++, theitem);
                                }
                            }
                            catch (Exception ex) { string msg = ex.Message; }
                        }
                        else if (data.ID == (TraceEventID)114)
                        {
                            try
                            {
                                string _Actual_ExcludeCLSID_Settings_Id = data.PayloadByName("ID").ToString();
                                string _Actual_ExcludeCLSID_Settings_Version = data.PayloadByName("Version").ToString();
                                VCOM_ITEM thisitem = new VCOM_ITEM((int)data.ID, _Actual_ExcludeCLSID_Settings_Id, _Actual_ExcludeCLSID_Settings_Version);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)115)
                        {
                            try
                            {
                                string _Actual_CategoryId = data.PayloadByName("ID").ToString();
                                string _Actual_Version = data.PayloadByName("Version").ToString();
                                VCOM_ITEM thisitem = new VCOM_ITEM((int)data.ID, _Actual_CategoryId, _Actual_Version);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)116)
                        {
                        }
                        else if (data.ID == (TraceEventID)117)
                        {
                        }
                        else if (data.ID == (TraceEventID)313)
                        {
                            try
                            {
                                string arg = data.PayloadByName("CLSID").ToString();
                                VCOM_ITEM thisitem = new VCOM_ITEM((int)data.ID, arg);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)314)
                        {
                            try
                            {
                                int arg1 = System.Convert.ToInt32(data.PayloadByName("THResult")); // 0x80070002; 0 if success, 
                                VCOM_ITEM thisitem = new VCOM_ITEM((int)data.ID, arg1);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }

                    }
                };
                if (myTraceEventSession_USER.EnableProvider(ProviderName_VCOM, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_ClientVirtualCOM = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_VCOM + " callbacks.");
            }
            return (count);
        }

        /// <summary>
        /// Reports subsystem-controller events as SUBS_ITEMs: 106 and 107 with subsystem, package,
        /// version, user and pid; 111 and 113 with a result; 130 and 131 with the environment id,
        /// which ProcessInboundSubs turns into the start and end of an environment row; 126 with
        /// pid and environment id, which marks a process as virtual. 114 is ignored, and one try
        /// covers all branches.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_AppvClientSubsystemController(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false && data.ProviderName.Equals(ProviderName_SubSysCtrlr))
                    {
                        try
                        {
                            if (data.ID == (TraceEventID)106)
                            {
                                int DataHead = (int)data.ID;
                                string DataName = data.PayloadByName("subsystem").ToString();
                                string DataName2 = data.PayloadByName("PackageID").ToString();
                                string DataVer = data.PayloadByName("VersionID").ToString();
                                string DataName3 = data.PayloadByName("userSid").ToString();
                                UInt32 _ProcessID = System.Convert.ToUInt32(data.PayloadByName("pid"));
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, DataName, DataName2, DataVer, DataName3, _ProcessID);
                                worker.ReportProgress(count++, thisitem);
                            }
                            else if (data.ID == (TraceEventID)107)
                            {
                                int DataHead = (int)data.ID;
                                string DataName = data.PayloadByName("subsystem").ToString();
                                string DataName2 = data.PayloadByName("PackageID").ToString();
                                string DataVer = data.PayloadByName("VersionID").ToString();
                                string DataName3 = data.PayloadByName("userSid").ToString();
                                UInt32 _ProcessID = System.Convert.ToUInt32(data.PayloadByName("pid"));
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, DataName, DataName2, DataVer, DataName3, _ProcessID);
                                worker.ReportProgress(count++, thisitem);
                            }
                            else if (data.ID == (TraceEventID)111)
                            {
                                int DataHead = (int)data.ID;
                                string DataName2 = data.PayloadByName("PackageID").ToString();
                                string DataVer = data.PayloadByName("VersionID").ToString();
                                string DataName3 = data.PayloadByName("userSid").ToString();
                                string result = data.PayloadByName("result").ToString();
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, DataName2, DataVer, DataName3, result);
                                worker.ReportProgress(count++, thisitem);
                            }
                            else if (data.ID == (TraceEventID)113)
                            {
                                int DataHead = (int)data.ID;
                                string DataName2 = data.PayloadByName("PackageID").ToString();
                                string DataVer = data.PayloadByName("VersionID").ToString();
                                string DataName3 = data.PayloadByName("userSid").ToString();
                                string result = data.PayloadByName("result").ToString();
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, DataName2, DataVer, DataName3, result);
                                worker.ReportProgress(count++, thisitem);
                            }
                            else if (data.ID == (TraceEventID)130)
                            {
                                int DataHead = (int)data.ID;
                                string DataName2 = data.PayloadByName("PackageID").ToString();
                                string DataVer = data.PayloadByName("VersionID").ToString();
                                string DataName3 = data.PayloadByName("userSid").ToString();
                                // 130 converts VEid with Convert.ToInt32, while 131 and 126 unbox
                                // it with an int cast, which throws unless the boxed value is
                                // exactly an int.
                                int DataNum4 = System.Convert.ToInt32(data.PayloadByName("VEid"));
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, DataName2, DataVer, DataName3, DataNum4);
                                worker.ReportProgress(count++, thisitem);
                            }
                            else if (data.ID == (TraceEventID)131)
                            {
                                int DataHead = (int)data.ID;
                                string DataName2 = data.PayloadByName("PackageID").ToString();
                                string DataVer = data.PayloadByName("VersionID").ToString();
                                string DataName3 = data.PayloadByName("userSid").ToString();
                                int DataNum4 = (int)data.PayloadByName("VEid");
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, DataName2, DataVer, DataName3, DataNum4);
                                worker.ReportProgress(count++, thisitem);
                            }
                            else if (data.ID == (TraceEventID)114)
                            {
                            }
                            else if (data.ID == (TraceEventID)126)
                            {
                                int DataHead = (int)data.ID;
                                int _ProcessID = (int)data.PayloadByName("pid");
                                string DataName2 = data.PayloadByName("PackageID").ToString();
                                string DataVer = data.PayloadByName("VersionID").ToString();
                                int DataNum4 = (int)data.PayloadByName("VEid");
                                string DataName3 = data.PayloadByName("userSid").ToString();
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, _ProcessID, DataName2, DataVer, DataName3, DataNum4);
                                worker.ReportProgress(count++, thisitem);
                            }
                        }
                        catch (Exception outer) { string msg = outer.Message; }
                    }
                };
                if (myTraceEventSession_USER.EnableProvider(ProviderName_SubSysCtrlr, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_ClientSubsystemController = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_SubSysCtrlr + " callbacks.");
            }
            return (count);
        }

        /// <summary>
        /// Reports events 1202 and 1205 of the shared-performance provider as SUBS_ITEMs with the
        /// payload pid, passing true for 1202 and false for 1205.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_AppvClientSharedPerformance(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false && data.ProviderName.Equals(ProviderName_SubSysSharedPerformance))
                    {
                        if (data.ID == (TraceEventID)1202)
                        {
                            try
                            {
                                int DataHead = (int)data.ID;
                                UInt32 _ProcessID = System.Convert.ToUInt32(data.PayloadByName("pid"));
                                SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, (int)_ProcessID, true);
                                worker.ReportProgress(count++, thisitem);
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)1203)
                        {
                            try
                            {
                                int DataHead = (int)data.ID;
                                UInt32 _ProcessID = System.Convert.ToUInt32(data.PayloadByName("pid"));
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                        else if (data.ID == (TraceEventID)1204)
                        {
                        }
                        else if (data.ID == (TraceEventID)1205)
                        {
                            int DataHead = (int)data.ID;
                            UInt32 _ProcessID = System.Convert.ToUInt32(data.PayloadByName("pid"));
                            SUBS_ITEM thisitem = new SUBS_ITEM(DataHead, data.TimeStamp, (int)_ProcessID, false);
                            worker.ReportProgress(count++, thisitem);
                        }
                    }
                };

                if (myTraceEventSession_USER.EnableProvider(ProviderName_SubSysSharedPerformance, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_ClientSharedPerformance = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_SubSysSharedPerformance + " callbacks.");
            }
            return (count);
        }

        /// <summary>
        /// Attaches a handler for the .NET runtime provider that tests keyword bit 0x4, and enables
        /// the provider at Verbose, setting its disable flag when enabling returns false.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_DotNETRuntime(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false && data.ProviderName.Equals(ProviderName_DotNETRuntime))
                    {
                        if (((ulong)data.Keywords & 0x4) != 0)
                        {
                            string who = data.ID.ToString();
                        }
                    }
                };
                if (myTraceEventSession_USER.EnableProvider(ProviderName_DotNETRuntime, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_DotNETRuntime = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_DotNETRuntime + " callbacks.");
            }
            return (count);
        }

        /// <summary>
        /// Same pattern for the .NET runtime rundown provider, with its own disable flag.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_DotNETRuntimeRundown(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false && data.ProviderName.Equals(ProviderName_DotNETRuntimeRundown))
                    {
                        if (((ulong)data.Keywords & 0x4) != 0)
                        {
                            string who = data.ID.ToString();
                        }
                    }
                };
                if (myTraceEventSession_USER.EnableProvider(ProviderName_DotNETRuntimeRundown, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_DotNETRuntimeRundown = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_DotNETRuntimeRundown + " callbacks.");
            }
            return (count);
        }


        /// <summary>
        /// Same pattern for the provider known only by ProviderGUID_DotNetRuntimePrivate; a Guid is
        /// parsed from that string for each event compared and for enabling.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_DotNETRuntimePrivate(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false)
                    {
                        if (data.ProviderGuid.Equals(new Guid(ProviderGUID_DotNetRuntimePrivate)))
                        {
                            if (((ulong)data.Keywords & 0x4) != 0)
                            {
                                string who = data.ID.ToString();
                            }
                        }
                    }
                };
                if (myTraceEventSession_USER.EnableProvider(new Guid(ProviderGUID_DotNetRuntimePrivate), TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_DotNETRuntimePrivate = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderGUID_DotNetRuntimePrivate + " callbacks.");
            }
            return (count);
        }

        /// <summary>
        /// Same pattern for the user consent verifier provider, with its own disable flag.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_UserConsentVerifier(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false && data.ProviderName.Equals(ProviderName_UserConsentVerifier))
                    {
                        if (((ulong)data.Keywords & 0x4) != 0)
                        {
                            string who = data.ID.ToString();
                        }
                    }
                };
                if (myTraceEventSession_USER.EnableProvider(ProviderName_UserConsentVerifier, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_UserConsentVerifier = true;
                }
            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_UserConsentVerifier + " callbacks.");
            }
            return (count);
        }

        /// <summary>
        /// Interprets event 3 of the service-log providers, under either name, by searching its
        /// Message text, and the first matching phrase decides. VE map additions and removals and
        /// process additions become MSG_ objects; SubsystemController lines become SUBS_ITEMs
        /// labelled by subsystem and phase; Virtualization Manager, VCom and VObjects lines become
        /// their own items. Both provider names are enabled, each with its own disable flag.
        /// </summary>
        private int ETWTraceInBackground_DoWork_USER_AppVClientServiceLog(BackgroundWorker worker, int count)
        {
            try
            {
                myTraceEventSession_USER.Source.Dynamic.All += delegate (TraceEvent data)
                {
                    if (PleaseStopCollecting == false && (data.ProviderName.Equals(ProviderName_ServiceLog) || data.ProviderName.Equals(ProviderName_ServiceLog_OLD)))
                    {
                        if (data.ID == (TraceEventID)3)
                        {
                            // Sensitive to content in .Contains() below.
                            try
                            {
                                string temp1b = data.PayloadByName("Message").ToString();
                                // "Removing VE from map." is tested before "Adding VE to map.",
                                // and process removals are recognised only to be skipped; a
                                // message containing several phrases is handled by the first one
                                // tested.
                                if (temp1b.Contains("Adding process to primary VE."))
                                {
                                    try
                                    {
                                        MSG_AddProcToVE thisitem = new MSG_AddProcToVE((int)data.ID, data.TimeStamp, temp1b);
                                        worker.ReportProgress(count++, thisitem);
                                    }
                                    catch (Exception outer) { string msg = outer.Message; }
                                }
                                else if (temp1b.Contains("Removing VE from map."))
                                {
                                    MSG_RemoveVE thisitem = new MSG_RemoveVE((int)data.ID, data.TimeStamp, temp1b);
                                    worker.ReportProgress(count++, thisitem);
                                }
                                else if (temp1b.Contains("Adding VE to map."))
                                {
                                    try
                                    {
                                        MSG_StartVE thisitem = new MSG_StartVE((int)data.ID, data.TimeStamp, temp1b);
                                        worker.ReportProgress(count++, thisitem);
                                    }
                                    catch (Exception outer) { string msg = outer.Message; }

                                }
                                else if (temp1b.Contains("Removing process from primary VE."))
                                {
                                    ;
                                }
                                else if (temp1b.Contains("SubsystemController"))
                                {
                                    // The subsystem is chosen by its INFO: prefix and the phase by
                                    // the function name: start_runtime() is starting,
                                    // notify_process_launch() is initialized and
                                    // notify_process_termination() is termination. Registry
                                    // Staging reports only termination, and Virtual Environment
                                    // lines are labelled Virtual EnvVars.
                                    if (temp1b.Contains("INFO: Virtual Filesystem"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Filesystem", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Filesystem", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Filesystem", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Virtual COM"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual COM", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual COM", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual COM", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Virtual Fonts"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Fonts", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Fonts", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Fonts", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Virtual Registry"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Registry", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Registry", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Registry", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Registry Staging"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Registry Staging", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Virtual Services"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Services", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Services", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Services", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Virtual Shell"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Shell", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Shell", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Shell", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Virtual Environment"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual EnvVars", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual EnvVars", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual EnvVars", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Virtual Objects"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Objects", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                            // Virtual Objects phases are reported twice, as a
                                            // subsystem item and as a VOBJ_ITEM, so they appear in
                                            // both lists.
                                            VOBJ_ITEM vobj = new VOBJ_ITEM(data.Level, (int)data.ID, data.TimeStamp, temp1b);
                                            worker.ReportProgress(count++, vobj);

                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Objects", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                            VOBJ_ITEM vobj = new VOBJ_ITEM(data.Level, (int)data.ID, data.TimeStamp, temp1b);
                                            worker.ReportProgress(count++, vobj);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "Virtual Objects", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                            VOBJ_ITEM vobj = new VOBJ_ITEM(data.Level, (int)data.ID, data.TimeStamp, temp1b);
                                            worker.ReportProgress(count++, vobj);
                                        }
                                    }
                                    else if (temp1b.Contains("INFO: Just-in-Time Virtualization"))
                                    {
                                        if (temp1b.Contains("start_runtime()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "JitV", "starting", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_launch()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "JitV", "initialized", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                        else if (temp1b.Contains("notify_process_termination()"))
                                        {
                                            SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "JitV", "termination", temp1b);
                                            worker.ReportProgress(count++, thisitem);
                                        }
                                    }
                                }
                                else if (temp1b.Contains("Virtualization Manager:"))
                                {
                                    SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "VirtMgr", "event", temp1b);
                                    worker.ReportProgress(count++, thisitem);
                                }
                                else if (temp1b.Contains("- VCom: ["))
                                {
                                    // VCom lines that state VCOM is enabled or disabled go to the
                                    // subsystem list as COM settings; every other VCom line
                                    // becomes a VCOM_ITEM, with text appended to the
                                    // remapping-exclusion read error.
                                    if (temp1b.Contains("INFO: VCOM is enabled for "))
                                    {
                                        SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "COM", "settings", temp1b);
                                        worker.ReportProgress(count++, thisitem);
                                    }
                                    else if (temp1b.Contains("INFO: VCOM is disabled for "))
                                    {
                                        SUBS_ITEM thisitem = new SUBS_ITEM(data.Level, (int)data.ID, data.TimeStamp, "COM", "settings", temp1b);
                                        worker.ReportProgress(count++, thisitem);
                                    }
                                    else if (temp1b.Contains("ERROR: failed to read the registry list of VCOM CLSID remapping exclusions; error = 2"))
                                    {
                                        temp1b = temp1b + "[INTERPRETATION from AppV_Manage: This message appears to be a benign but in the client code and should be ignored.]";
                                        VCOM_ITEM thisitem = new VCOM_ITEM(data.Level, (int)data.ID, data.TimeStamp, temp1b);
                                        worker.ReportProgress(count++, thisitem);
                                    }
                                    else
                                    {
                                        VCOM_ITEM thisitem = new VCOM_ITEM(data.Level, (int)data.ID, data.TimeStamp, temp1b);
                                        worker.ReportProgress(count++, thisitem);
                                    }
                                }
                                else if (temp1b.Contains("- VObjects: [") && (!temp1b.Contains(" exclusion" )))
                                {
                                    {
                                        // VObjects lines that mention " exclusion" are skipped.
                                        VOBJ_ITEM thisitem = new VOBJ_ITEM(data.Level, (int)data.ID, data.TimeStamp, temp1b);
                                        worker.ReportProgress(count++, thisitem);
                                    }
                                }
                            }
                            catch (Exception outer) { string msg = outer.Message; }
                        }
                    }
                };
                // Each of the two service-log names is enabled separately, with its own disable
                // flag.
                if (myTraceEventSession_USER.EnableProvider(ProviderName_ServiceLog, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_ClientServiceLog = true;
                }
                if (myTraceEventSession_USER.EnableProvider(ProviderName_ServiceLog_OLD, TraceEventLevel.Verbose) == false)
                {
                    rememberToDisableSession_USER_ClientServiceLog_OLD = true;
                }

            }
            catch
            {
                MainWindow.DumpToTextLog(29, "ETWTraceInBackground_DoWork_USER: Unable to attach " + ProviderName_ServiceLog + " callbacks.");
            }
            // This final report, sent from the worker thread with no item, makes the progress
            // handler clear WaitingForEventStart_USER as well.
            worker.ReportProgress(count++);
            return (count);
        }

        /// <summary>
        /// Dispatches each reported item by its exact runtime type to the matching Process method;
        /// a report with no item only clears the readiness flag. Because GetType is compared with
        /// typeof, an instance of a subclass of any of these types matches no branch and is
        /// dropped.
        /// </summary>
        private void ETWTraceInBackground_ProgressChanged_USER(object sender, ProgressChangedEventArgs e)
        {
            WaitingForEventStart_USER = false;
            if (e.UserState != null)
            {
                //----------------------------The Microsoft-AppV-Client-Reporting event.--
                if (e.UserState.GetType() == typeof(VCAL_ITEM))
                {
                    ProcessInboundVCAL( e.UserState as VCAL_ITEM );
                }
                //-----------------------------The Microsoft-AppV-Client event.--
                else if (e.UserState.GetType() == typeof(VSVC_ITEM))
                {
                    ProcessInboundVSVC( e.UserState as VSVC_ITEM );
                }
                //----------------------------The Microsoft-AppV-Subsystems-VCOM event.--
                else if (e.UserState.GetType() == typeof(VCOM_ITEM))
                {
                    ProcessItemVCOM( e.UserState as VCOM_ITEM );
                }
                else if (e.UserState.GetType() == typeof(VOBJ_ITEM))
                {
                    ProcessItemVOBJ( e.UserState as VOBJ_ITEM );
                }
                //------------------------The Microsoft-AppV-Client-SubsystemController event.--
                else if (e.UserState.GetType() == typeof(SUBS_ITEM))
                {
                    ProcessInboundSubs( e.UserState as SUBS_ITEM);
                }
                else if (e.UserState.GetType() == typeof(SCRIPTS_ITEM))
                {
                    ProcessInboundScripts(e.UserState as SCRIPTS_ITEM);
                }
                else if (e.UserState.GetType() == typeof(MSG_StartVE))
                {
                    ProcessInboundStartVE(e.UserState as MSG_StartVE);
                }
                else if (e.UserState.GetType() == typeof(MSG_RemoveVE))
                {
                    ProcessInboundRemoveVE(e.UserState as MSG_RemoveVE);
                }
                else if (e.UserState.GetType() == typeof(MSG_AddProcToVE))
                {
                    ProcessInbound_AddProcToVE(e.UserState as MSG_AddProcToVE);
                }
            }
        }

        /// <summary>
        /// Names the environment by looking up its ids first among packages, then among connection
        /// groups, through the main window; when neither matches, the provisional veId_version name
        /// stays. The item is stored, then the first process row whose image path contains its
        /// image name, compared upper-cased, takes that name as its environment, replacing any
        /// earlier value.
        /// </summary>
        private void ProcessInboundVCAL( VCAL_ITEM thisitem)
        {
            try
            {
                if (thisitem != null)
                {
                    string diag = null;
                    try
                    {
                        diag = ((MainWindow)System.Windows.Application.Current.MainWindow).GetPackageNameFromGuids(thisitem.VEid, thisitem.VEVerid);
                    }
                    catch (Exception outer)
                    {
                        string msg = outer.Message;
                    }
                    if (diag == null)
                    {
                        try
                        {
                            diag = ((MainWindow)System.Windows.Application.Current.MainWindow).GetConnGroupNameFromGuids(thisitem.VEid, thisitem.VEVerid);
                        }
                        catch (Exception outer)
                        {
                            string msg = outer.Message;
                        }
                    }
                    if (diag != null)
                    {
                        thisitem.Vname = diag;
                    }
                    _DbgResListVCAL_Collection.Add(thisitem);
                }
                if (_DbgResListProcs_Collection != null)
                {
                    lock (KernelProckLock)
                    {
                        foreach (PROC_ITEM findit in _DbgResListProcs_Collection)
                        {
                            if (findit.FullImagePath != null)
                            {
                                if (findit.FullImagePath.ToUpper().Contains(thisitem.ImageName.ToUpper()))
                                {
                                    findit.sVirtualEnvironment = thisitem.Vname;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void ProcessInboundVSVC( VSVC_ITEM theitem)
        {
            try
            {
                _DbgResListVSVC_Collection.Add(theitem);
                VSVC_NeedsUpdate = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a COM item unless one with the same non-null NormalGUID is already listed; items
        /// without a NormalGUID are always added. The check repeats the worker-thread check because
        /// two events for one GUID can both pass it before the first reaches this list.
        /// </summary>
        private void ProcessItemVCOM(VCOM_ITEM item)
        {
            try
            {
                bool found = false;
                lock (Lock_DbgResListCOM_Collection)
                {
                    if (_DbgResListCOM_Collection != null)
                    {
                        if (item.NormalGUID != null)
                        {
                            foreach (VCOM_ITEM findit in _DbgResListCOM_Collection)
                            {
                                if (findit.NormalGUID != null)
                                {
                                    if (findit.NormalGUID.Equals(item.NormalGUID))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                if (found == false)
                {
                    lock (Lock_DbgResListCOM_Collection)
                    {
                        _DbgResListCOM_Collection.Add(item);
                        COM_NeedsUpdate = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills VeId from the subsystem list when both package and version ids are known, leaving
        /// 0 when no subsystem item matches, then appends the item.
        /// </summary>
        private void ProcessItemVOBJ(VOBJ_ITEM item)
        {
            try
            {
                if (item.PackageId != null)
                {
                    if (item.VersionId != null)
                    {
                        item.VeId = locateVeIdbyPackageIdVersionId(item.PackageId, item.VersionId);
                    }
                }
                lock (Lock_DbgResListObj_Collection)
                {
                    _DbgResListObj_Collection.Add(item);
                    VOBJ_NeedsUpdate = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses selected subsystem items to update the Gantt rows, then appends every item to the
        /// subsystem list whatever its ID. 130 opens an environment row with an open end and 131
        /// closes the first row for that environment; 126 and 12012 turn the regular-process row
        /// with the same pid into a virtual-process row, or add an unknown-name row when none
        /// exists. Case 3 shares its number with the service-log event ID.
        /// </summary>
        private void ProcessInboundSubs( SUBS_ITEM thisitem)
        {
            try
            {
                int ID = thisitem.EventID;
                bool Found;
                switch (ID)
                {
                    //---------------------------The subsystem event for "AppV_Manage_TraceUser".--
                    case 3:
                        lock (LockTest)
                        {
                            foreach (GanttTaskItem _DbgResListTest_Item in _DbgResListTest_Collection)
                            {
                                if ((_DbgResListTest_Item.GanttTaskType != GanttTaskTypes.RegularProcess) &&
                                    (_DbgResListTest_Item.IsPkgVerIdPresent(thisitem.PackageId, thisitem.VersionId)))
                                {
                                    // The environment id comes from the first non-regular row
                                    // holding the same package and version ids; a negative id is
                                    // kept as a number but not written as text.
                                    thisitem.VirtualEnvironment = _DbgResListTest_Item.VeId;
                                    if (thisitem.VirtualEnvironment >= 0)
                                    {
                                        thisitem.sVirtualEnvironment = thisitem.VirtualEnvironment.ToString();
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    //---------------------------The subsystem event for "AppV_Manage_TraceUser".--
                    case 130:
                        lock (LockTest)
                        {
                            _DbgResListTest_Collection.Add(new GanttTaskItem(GanttTaskTypes.VirtualEnvironment, thisitem.EventTime, DateTime.MaxValue, "Virtual Environment", thisitem.VirtualEnvironment, -1));
                        }
                        break;
                    //---------------------------The subsystem event for "AppV_Manage_TraceUser".--
                    case 131:
                        lock (LockTest)
                        {
                            foreach (GanttTaskItem _DbgResListTest_Item in _DbgResListTest_Collection)
                            {
                                if ((_DbgResListTest_Item.GanttTaskType == GanttTaskTypes.VirtualEnvironment) &&
                                    (_DbgResListTest_Item.VeId == thisitem.VirtualEnvironment))
                                {
                                    _DbgResListTest_Item.End = thisitem.EventTime;
                                    break;
                                }
                            }
                        }
                        break;
                    //---------------------------The subsystem event for "AppV_Manage_TraceUser".--
                    case 126:
                        Found = false;
                        lock (LockTest)
                        {
                            foreach (GanttTaskItem _DbgResListTest_Item in _DbgResListTest_Collection)
                            {
                                if ((_DbgResListTest_Item.GanttTaskType == GanttTaskTypes.RegularProcess) &&
                                    (_DbgResListTest_Item.ProcId == thisitem.ProcID))
                                {
                                    _DbgResListTest_Item.GanttTaskType = GanttTaskTypes.VirtualProcess;
                                    _DbgResListTest_Item.VeId = thisitem.VirtualEnvironment;
                                    _DbgResListTest_Item.HasVeId = true;
                                    _DbgResListTest_Item.UpdateDisplayName();
                                    Found = true;
                                    break;
                                }
                            }
                            if (Found == false)
                            {
                                _DbgResListTest_Collection.Add(new GanttTaskItem(GanttTaskTypes.VirtualProcess, thisitem.EventTime, DateTime.MaxValue, "unkprocessname", thisitem.VirtualEnvironment, thisitem.ProcID));
                            }
                            // 126 also gives the process row with this pid the item's environment
                            // text when that row has none yet.
                            foreach (PROC_ITEM item in _DbgResListProcs_Collection)
                            {
                                if (item.ProcID == thisitem.ProcID)
                                {
                                    if (item.sVirtualEnvironment.Length == 0)
                                    {
                                        item.sVirtualEnvironment = thisitem.sVirtualEnvironment;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    //---------------------The subsystem event for "AppV_Manage_TraceUser".--
                    case 12012:
                        Found = false;
                        lock (LockTest)
                        {
                            foreach (GanttTaskItem _DbgResListTest_Item in _DbgResListTest_Collection)
                            {
                                if ((_DbgResListTest_Item.GanttTaskType == GanttTaskTypes.RegularProcess) &&
                                    (_DbgResListTest_Item.ProcId == thisitem.ProcID))
                                {
                                    _DbgResListTest_Item.GanttTaskType = GanttTaskTypes.VirtualProcess;
                                    _DbgResListTest_Item.VeId = thisitem.VirtualEnvironment;
                                    _DbgResListTest_Item.HasVeId = true;
                                    _DbgResListTest_Item.UpdateDisplayName();
                                    Found = true;
                                    break;
                                }
                            }
                            if (Found == false)
                            {
                                _DbgResListTest_Collection.Add(new GanttTaskItem(GanttTaskTypes.VirtualProcess, thisitem.EventTime, DateTime.MaxValue, "unkprocessname", thisitem.VirtualEnvironment, thisitem.ProcID));
                            }
                        }
                        break;
                }
                lock (Lock_SubSysCtrlr)
                {
                    _DbgResListSubSysCtrlr_Collection.Add(thisitem);
                    SubSys_NeedsUpdate = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A script with VeId 0 takes the environment id of a VirtualEnvironment row in the Gantt
        /// list. Every match overwrites, so the last such row wins; with environment rows 4 then 9
        /// it gets 9, and with none it stays 0.
        /// </summary>
        private void ProcessInboundScripts(SCRIPTS_ITEM thisitem)
        {
            try
            {
                lock (LockTest)
                {
                    if (thisitem.VeId == 0)
                    {
                        foreach (GanttTaskItem item in _DbgResListTest_Collection)
                        {
                            if (item.GanttTaskType == GanttTaskTypes.VirtualEnvironment)
                            {
                                thisitem.VeId = item.VeId;
                            }
                        }
                    }
                }
                lock (Lock_Scripts)
                {
                    _DbgResListSCRIPTS_Collection.Add(thisitem);
                    Scripts_NeedsUpdate = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles a VE added to the map: resolves a display name from the stored packages, then
        /// from the connection groups (marking venameisgroup), adds an open-ended environment row,
        /// stamps the environment id on every regular-process row whose package id matches, and
        /// gives it to scripts without a positive environment. A script takes this environment
        /// unconditionally when its own package id or the incoming one is null.
        /// </summary>
        private void ProcessInboundStartVE( MSG_StartVE thisitem)
        {
            //-----------Start VE-----------------------------------------------
            try
            {
                if (thisitem.PackageId != null)
                {
                    if (thisitem.VersionId != null)
                    {
                        try
                        {
                            thisitem.vename = GetPackageNameFromGuids(thisitem.PackageId, thisitem.VersionId);
                        }
                        catch (Exception outer)
                        {
                            string msg = outer.Message;
                        }
                        if (thisitem.vename == null)
                        {
                            try
                            {
                                thisitem.vename = GetConnGroupNameFromGuids(thisitem.PackageId, thisitem.VersionId);
                                if (thisitem.vename != null)
                                {
                                    thisitem.venameisgroup = true;
                                }
                            }
                            catch (Exception outer)
                            {
                                string msg = outer.Message;
                            }
                        }
                    }
                }
                // The row starts with VeId from the message, no process (-1) and an end of
                // DateTime.MaxValue until ProcessInboundRemoveVE or event 131 closes it.
                GanttTaskItem newTask = new GanttTaskItem(GanttTaskTypes.VirtualEnvironment, thisitem.EventTime, DateTime.MaxValue, "Virtual Environment", thisitem.VeId, -1, thisitem.PackageId, thisitem.VersionId, thisitem.vename, thisitem.venameisgroup);
                lock (LockTest)
                {
                    _DbgResListTest_Collection.Add(newTask);
                }
                lock (LockTest)
                {
                    foreach (GanttTaskItem item in _DbgResListTest_Collection)
                    {
                        if ((item.GanttTaskType == GanttTaskTypes.RegularProcess) && (item.IsPkgVerIdPresent(thisitem.PackageId, null)))
                        {
                            item.VeId = thisitem.VeId;
                            item.HasVeId = true;
                            item.UpdateDisplayName();
                        }
                    }
                }
                lock (Lock_Scripts)
                {
                    foreach (SCRIPTS_ITEM item in _DbgResListSCRIPTS_Collection)
                    {
                        if (item.VeId <= 0)
                        {
                            if (item.PackageId != null && thisitem.PackageId != null)
                            {
                                if (item.PackageId.Equals(thisitem.PackageId))
                                {
                                    item.VeId = thisitem.VeId;
                                }
                            }
                            else
                            {
                                item.VeId = thisitem.VeId;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the first environment row with the same VeId at the event time; when there is
        /// none, nothing changes.
        /// </summary>
        private void ProcessInboundRemoveVE(MSG_RemoveVE thisitem)
        {
            try
            {
                lock (LockTest)
                {
                    foreach (GanttTaskItem _DbgResListTest_Item in _DbgResListTest_Collection)
                    {
                        if ((_DbgResListTest_Item.GanttTaskType == GanttTaskTypes.VirtualEnvironment) &&
                            (_DbgResListTest_Item.VeId == thisitem.VeId))
                        {
                            _DbgResListTest_Item.End = thisitem.EventTime;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles a process joining a VE. It resolves the name as ProcessInboundStartVE does, adds
        /// an environment row when none has this VeId yet, turns the regular-process row with this
        /// pid into a virtual-process row or adds an unknown-name one, and sets the process row's
        /// environment text when empty. Scripts with VeId exactly 0 then take the environment, by
        /// the same package rule as in ProcessInboundStartVE.
        /// </summary>
        private void ProcessInbound_AddProcToVE(MSG_AddProcToVE thisitem)
        {
            try
            {
                bool Found = false;
                bool VeFound = false;
                lock (LockTest)
                {
                    if (thisitem.PackageId != null)
                    {
                        if (thisitem.VersionId != null)
                        {
                            try
                            {
                                thisitem.vename = GetPackageNameFromGuids(thisitem.PackageId, thisitem.VersionId);
                            }
                            catch (Exception outer)
                            {
                                string msg = outer.Message;
                            }
                            if (thisitem.vename == null)
                            {
                                try
                                {
                                    thisitem.vename = GetConnGroupNameFromGuids(thisitem.PackageId, thisitem.VersionId);
                                    if (thisitem.vename != null)
                                    {
                                        thisitem.venameisgroup = true;
                                    }
                                }
                                catch (Exception outer)
                                {
                                    string msg = outer.Message;
                                }
                            }
                        }
                    }
                    if (_DbgResListTest_Collection != null)
                    {
                        foreach (GanttTaskItem item in _DbgResListTest_Collection)
                        {
                            if ((item.GanttTaskType == GanttTaskTypes.VirtualEnvironment) && (item.VeId == thisitem.VeId))
                            {
                                VeFound = true;
                                break;
                            }
                        }
                        if (VeFound == false)
                        {
                            _DbgResListTest_Collection.Add(new GanttTaskItem(GanttTaskTypes.VirtualEnvironment, thisitem.EventTime, DateTime.MaxValue, "Virtual Environment", thisitem.VeId, -1, thisitem.PackageId, thisitem.VersionId, thisitem.vename, thisitem.venameisgroup));
                        }
                        foreach (GanttTaskItem _DbgResListTest_Item in _DbgResListTest_Collection)
                        {
                            if ((_DbgResListTest_Item.GanttTaskType == GanttTaskTypes.RegularProcess) &&
                                (_DbgResListTest_Item.ProcId == thisitem.ProcID))
                            {
                                _DbgResListTest_Item.GanttTaskType = GanttTaskTypes.VirtualProcess;
                                _DbgResListTest_Item.VeId = thisitem.VeId;
                                _DbgResListTest_Item.HasVeId = true;
                                _DbgResListTest_Item.UpdateDisplayName();
                                Found = true;
                                break;
                            }
                        }
                        if (Found == false)
                        {
                            _DbgResListTest_Collection.Add(new GanttTaskItem(GanttTaskTypes.VirtualProcess, thisitem.EventTime, DateTime.MaxValue, "unkprocessname", thisitem.VeId, thisitem.ProcID));
                        }
                    }
                    if (_DbgResListProcs_Collection != null)
                    {
                        foreach (PROC_ITEM item in _DbgResListProcs_Collection)
                        {
                            if (item.ProcID == thisitem.ProcID)
                            {
                                if (item.sVirtualEnvironment.Length == 0)
                                {
                                    item.sVirtualEnvironment = thisitem.VeId.ToString();
                                }
                                break;
                            }
                        }
                    }
                }

                lock (Lock_Scripts)
                {
                    foreach (SCRIPTS_ITEM item in _DbgResListSCRIPTS_Collection)
                    {
                        if (item.VeId == 0)
                        {
                            if (item.PackageId != null && thisitem.PackageId != null)
                            {
                                if (item.PackageId.Equals(thisitem.PackageId))
                                {
                                    item.VeId = thisitem.VeId;
                                }
                            }
                            else
                            {
                                item.VeId = thisitem.VeId;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when DoWork_USER returns, after Process ends or after session creation failed. It
        /// stops processing, disables each provider whose enable call returned false and clears
        /// that flag, each attempt in its own empty catch, then disposes the session and clears the
        /// field, which lets UpdateMeComplete and Button_Click skip it afterwards.
        /// </summary>
        private void ETWTraceInBackground_RunWorkerCompleted_USER(object sender, RunWorkerCompletedEventArgs e)
        {
            //------------------- cleanup from full capture-------------------------
            if (myTraceEventSession_USER != null)
            {
                myTraceEventSession_USER.Source.StopProcessing();
                if (rememberToDisableSession_USER_ClientReporting == true ||
                     rememberToDisableSession_USER_ClientVirtualServices == true ||
                     rememberToDisableSession_USER_ClientVirtualCOM == true ||
                     rememberToDisableSession_USER_ClientSubsystemController == true ||
                     rememberToDisableSession_USER_ClientSharedPerformance == true ||
                     rememberToDisableSession_USER_DotNETRuntime == true ||
                     rememberToDisableSession_USER_DotNETRuntimeRundown == true ||
                     rememberToDisableSession_USER_DotNETRuntimePrivate == true ||
                     rememberToDisableSession_USER_ClientServiceLog == true )
                {
                    if (rememberToDisableSession_USER_ClientReporting == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_VCAL);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_ClientReporting = false;
                    }
                    if (rememberToDisableSession_USER_ClientVirtualServices == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_VSVC);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_ClientVirtualServices = false;
                    }
                    if (rememberToDisableSession_USER_ClientVirtualCOM == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_VCOM);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_ClientVirtualCOM = false;
                    }

                    if (rememberToDisableSession_USER_ClientSubsystemController == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_SubSysCtrlr);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_ClientSubsystemController = false;
                    }
                    if (rememberToDisableSession_USER_ClientSharedPerformance == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_SubSysSharedPerformance);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_ClientSharedPerformance = false;
                    }
                    if (rememberToDisableSession_USER_DotNETRuntime == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_DotNETRuntime);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_DotNETRuntime = false;

                    }
                    if (rememberToDisableSession_USER_DotNETRuntimeRundown == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_DotNETRuntimeRundown);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_DotNETRuntimeRundown = false;

                    }
                    if (rememberToDisableSession_USER_DotNETRuntimePrivate == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(new Guid(ProviderGUID_DotNetRuntimePrivate));
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_DotNETRuntimePrivate = false;

                    }
                    if (rememberToDisableSession_USER_UserConsentVerifier == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_UserConsentVerifier);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_UserConsentVerifier = false;

                    }
                    if (rememberToDisableSession_USER_ClientServiceLog == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_ServiceLog);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_ClientServiceLog = false;

                    }
                    if (rememberToDisableSession_USER_ClientServiceLog_OLD == true)
                    {
                        try
                        {
                            myTraceEventSession_USER.DisableProvider(ProviderName_ServiceLog_OLD);
                        }
                        catch
                        {
                        }
                        rememberToDisableSession_USER_ClientServiceLog_OLD = false;

                    }
                }
                myTraceEventSession_USER.Dispose();
                myTraceEventSession_USER = null;
            }
        }

        /// <summary>
        /// Returns the environment id of the first subsystem item whose package and version ids are
        /// equal to the arguments, compared case-sensitively, and whose environment is positive. It
        /// returns 0 when none matches, when the list is empty, or when the scan throws, for
        /// instance on a matching item whose VersionId is null.
        /// </summary>
        public int locateVeIdbyPackageIdVersionId(string packageId, string versionId)
        {
            try
            {
                if (_DbgResListSubSysCtrlr_Collection != null)
                {
                    lock (Lock_SubSysCtrlr)
                    {
                        foreach (SUBS_ITEM item in _DbgResListSubSysCtrlr_Collection)
                        {
                            if (item.PackageId != null)
                            {
                                if (item.PackageId.Equals(packageId) && item.VersionId.Equals(versionId))
                                {
                                    if (item.VirtualEnvironment > 0)
                                    {
                                        return item.VirtualEnvironment;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Like locateVeIdbyPackageIdVersionId but compares only the package id, so the first item
        /// of any version of that package with a positive environment decides.
        /// </summary>
        public int locateVeIdbyPackageIdOnly(string packageId)
        {
            try
            {
                if (_DbgResListSubSysCtrlr_Collection != null)
                {
                    lock (Lock_SubSysCtrlr)
                    {
                        foreach (SUBS_ITEM item in _DbgResListSubSysCtrlr_Collection)
                        {
                            if (item.PackageId != null)
                            {
                                if (item.PackageId.Equals(packageId))
                                {
                                    if (item.VirtualEnvironment > 0)
                                    {
                                        return item.VirtualEnvironment;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Returns the Name of the first package whose package and version ids equal the arguments
        /// ignoring case, since both sides are upper-cased, or null when none does. A null
        /// collection or argument throws, which every caller here catches and treats as no name.
        /// </summary>
        public string GetPackageNameFromGuids(string PackageId, string PackageVersionId)
        {
            string response = null;
            foreach (PkgItem item in uncpackagecollectionCopy)
            {
                if (item.PackageId.ToUpper().Equals(PackageId.ToUpper()) && item.VersionId.ToUpper().Equals(PackageVersionId.ToUpper()))
                {
                    return item.Name;
                }
            }
            return (response);
        }

        /// <summary>
        /// Same lookup over the connection groups by group id and version id, returning null when
        /// no group matches.
        /// </summary>
        public string GetConnGroupNameFromGuids(string GroupId, string GroupVersionId)
        {
            string response = null;
            foreach (ConnectionGroupItem item in connectiongroupcollectionCopy)
            {
                if (item.GroupId.ToUpper().Equals(GroupId.ToUpper()) && item.VersionId.ToUpper().Equals(GroupVersionId.ToUpper()))
                {
                    return item.Name;
                }
            }
            return (response);
        }
    }
}
