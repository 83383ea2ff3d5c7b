/*
 * Reads the App-V client event logs, and the enabled logs listed in List_EventDebugLogName, into
 * newest-first collections of MyEventRecord for the window's grids. It also clears and resizes
 * those logs through wevtutil, locates and starts an external editor, runs commands inside App-V
 * virtual environments and scans top-level window titles for error dialogs. The log readers are
 * driven by a BackgroundWorker and keep one bookmark per log, so each read resumes after the last
 * event collected; clearing a log sets its bookmark back to null so the next read starts over. The
 * wevtutil and App-V launch paths record their command text and outcome through AddPsResultInfo.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using AppV_Manage;

using System.Collections.ObjectModel;
using Gat.Controls;
using System.Management.Automation;



namespace AppV_Manage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################  EVENT_VWR_BEGIN
        //#########################################################################
        //#########################################################################


        #region Event Viewers

        #region Event Viewer Debug


        #region TAB - DebugApp
        // ######################################################################################
        // #######################################    Logic  TAB - DebugApp
        // #######################################################################################

        private void EvtDbg_ReadAll_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Runs on a double click: it retitles the label, hides the detail grid and starts the
            // background read; any exception from these UI steps is swallowed so the handler never
            // throws back into WPF.
            try
            {
                // name to top
                EventDebugLogDefaul_label.Content = "Log Details for All Debug+Analytic Logs";

                // bottom grid
                DG_EvEbg_Detail.Visibility = Visibility.Hidden;
                // A null filter makes EvtDbg_ReadAll_GetCollection take every enabled log in
                // List_EventDebugLogName rather than only names containing a substring.
                GetDebugEventLogReadAllInBackground(null);

            }
            catch
            {   // hmm
            }
        }


        /// <summary>
        /// Builds one newest-first collection from every enabled log whose name contains filter
        /// (all enabled logs when filter is null), reading each from its stored bookmark onward.
        /// Positions come from DG_EvDbg_List.Items but index List_EventDebugLogName.pList, so both
        /// must list the same logs in the same order. worker must have WorkerReportsProgress set,
        /// since ReportProgress is called once per row.
        /// </summary>
        private void EvtDbg_ReadAll_GetCollection(string filter, BackgroundWorker worker)
        {
            try
            {
                // Bookmarks survive from earlier calls while this collection starts empty, so a
                // repeated call shows only events written after the previous read, not the whole
                // log again.
                _TEvDebugDetailCollection = new ObservableCollection<MyEventRecord>(); // this helps force refresh

                // Progress step per grid row: with 4 rows inc is 25, so the reports are 0, 25, 50
                // and 75. With no rows inc becomes positive infinity, but the loop below never
                // runs, so no progress is reported.
                double inc = 100d / DG_EvDbg_List.Items.Count;

                for (int i = 0; i < DG_EvDbg_List.Items.Count; i++)
                {


                    // Disabled rows and rows whose name lacks the filter text are skipped, but
                    // progress is still reported for them below, so the bar advances by the same
                    // step for every row.
                    if (filter == null || List_EventDebugLogName.pList[i].Name.Contains(filter) == true)
                    {

                        if (List_EventDebugLogName.pList[i].Enabled == true )
                        {
                        // This XPath matches any event that has a System element, so the query
                        // itself filters nothing out.
                        string r_query_XPath = "*[System/*]";
                        try
                        {
                            EventLogQuery query = new EventLogQuery(List_EventDebugLogName.pList[i].Name, PathType.LogName, r_query_XPath);
                            EventLogReader reader;
                            // With a bookmark the reader starts just after that event; without one
                            // it starts at the oldest event in the log.
                            if (List_EventDebugLogName.pList[i].Bookmark != null)
                            {
                                reader = new EventLogReader(query, List_EventDebugLogName.pList[i].Bookmark);
                            }
                            else
                            {
                                reader = new EventLogReader(query);
                            }

                            // ReadEvent returns null at the end of the log, which ends the loop.
                            EventRecord relatedEvent = reader.ReadEvent();
                            while (relatedEvent != null)
                            {


                                // insert in the correct spot in time sequences
                                bool fNotDone = true;
                                // Finds the first record older than the new event and inserts
                                // before it, keeping the merged collection newest-first across
                                // logs. Example: existing times 10:05 and 10:03, new event 10:04;
                                // at ii=0 the compare is positive and the loop goes on, at ii=1 it
                                // is negative, so the event lands at index 1, giving 10:05, 10:04,
                                // 10:03.
                                for (int ii = 0; ii < _TEvDebugDetailCollection.Count && fNotDone == true; ii++)
                                {
                                    int compareit = _TEvDebugDetailCollection[ii].DateTimeCreated.CompareTo(relatedEvent.TimeCreated);
                                    if (compareit < 0)
                                    {
                                        // new one - greater than this one, so insert here
                                        _TEvDebugDetailCollection.Insert(ii, new MyEventRecord(relatedEvent));
                                        // The log's bookmark moves with every inserted event, so
                                        // the next call resumes after the latest event taken from
                                        // this log.
                                        List_EventDebugLogName.pList[i].Bookmark = relatedEvent.Bookmark;
                                        fNotDone = false;
                                        break;
                                    }
                                    else if (compareit == 0)
                                    {
                                        // check the Tick count
                                        // StopWatchTick1buckets time precision is typically 0.1ms.. so millisecond is probably the limit, latest 1/21/20
                                        try
                                        {
                                            // A tie on the timestamp compare falls to this
                                            // millisecond check; a new event whose millisecond is
                                            // not lower goes ahead of the existing one, so among
                                            // equal times the most recently read sits first. A
                                            // failure here is ignored and the scan moves on to the
                                            // next record.
                                            if (_TEvDebugDetailCollection[ii].DateTimeCreated.Millisecond <= relatedEvent.TimeCreated.Value.Millisecond)
                                            {
                                                // new one - greater than this one, so insert here
                                                _TEvDebugDetailCollection.Insert(ii, new MyEventRecord(relatedEvent));
                                                List_EventDebugLogName.pList[i].Bookmark = relatedEvent.Bookmark;

                                                fNotDone = false;
                                                break;
                                            }
                                        }
                                        catch { }
                                    }
                                }

                                // No older record was found, which includes the empty collection,
                                // so the event goes at the end as the oldest so far.
                                if (fNotDone == true)   // it has already ben inserted at an earlier position, don't add again
                                    {
                                        _TEvDebugDetailCollection.Add(new MyEventRecord(relatedEvent));
                                        List_EventDebugLogName.pList[i].Bookmark = relatedEvent.Bookmark;
                                    }

                                relatedEvent = reader.ReadEvent();
                            }

                            // 8/7/31 seems to cause some kind of deadlock/cpu spike for .... bad log dumps?
                            reader.Dispose();



                        }
                        catch (Exception ex)
                        {
                            // This runs on the reader's worker thread; the label belongs to the window's.
                            Dispatcher.BeginInvoke(new Action(() => EventDebugLogDefaul_label.Content = ex.Message));
                        }
                    }
                    }

                    // Reported after each row whether or not it was read; i starts at 0, so the
                    // last row reports 100 minus one step, never 100 itself.
                    worker.ReportProgress( (int) (inc * (i)));
                }
                // An empty result gets one default MyEventRecord, so the collection is never empty
                // after the loop completes.
                if (_TEvDebugDetailCollection.Count == 0)
                {
                    MyEventRecord et = new MyEventRecord();
                    _TEvDebugDetailCollection.Insert(0, et);
                }
            }
            catch (Exception ex)
            {
                // An outer failure is captured but not shown; the collection keeps whatever was
                // inserted before it, and the placeholder step is skipped.
                string urmsg = ex.Message;
            }

        }

        #endregion






        #endregion Event Viewer Debug


        #region Event Viewer     ------- MC/EUE
        // ########################################################################
        // Client Events


        // https://stackoverflow.com/questions/4383013/bind-stringlist-to-datagrid

        // https://www.codeproject.com/Articles/556784/Very-simple-formatting-for-WPF-DataGrid
        // https://www.codeproject.com/Articles/100175/WPF-DataGrid-Formatting-Different-Ways-to-Cater-f

        public ObservableCollection<MyEventRecord> EventViewer_Admin_Collection
        {
            // The grids' ItemsSource is set to these instances in the InitTabEventViewer methods,
            // which is why ClearTabEventViewer empties the backing collections in place instead of
            // replacing them.
            get { return _EventViewer_Admin_Collection; }
        }
        public ObservableCollection<MyEventRecord> EventViewer_Operational_Collection
        {
            get { return _EventViewer_Operational_Collection; }
        }

        public ObservableCollection<MyEventRecord> EventViewer_VApp_Collection
        {
            get { return _EventViewer_VApp_Collection; }
        }


        #region TAB - Debug
        // ######################################################################################
        // #######################################    Logic  TAB - EVENT_VIEWER
        // #######################################################################################


        private void InitTabEventViewer()
        {
            // Binds each of the three grids to its collection, then sets the clear and limit
            // buttons from the user's role.
            InitTabEventViewerAdmin();
            InitTabEventViewerOperational();
            InitTabEventViewerVApp();
            Ev_ButtonEnablement();
        }

        private void InitTabEventViewerAdmin()
        {
            // Items.Refresh makes the grid re-read the bound collection so it shows its current
            // content at once.
            DG_Ev_Admin.ItemsSource = EventViewer_Admin_Collection;
            DG_Ev_Admin.Items.Refresh();
        }

        private void InitTabEventViewerOperational()
        {
            DG_Ev_Operational.ItemsSource = EventViewer_Operational_Collection;
            DG_Ev_Operational.Items.Refresh();
        }

        private void InitTabEventViewerVApp()
        {
            DG_Ev_VApp.ItemsSource = EventViewer_VApp_Collection;
            DG_Ev_VApp.Items.Refresh();
        }


        /// <summary>
        /// Empties all three backing collections in place, keeping the grids bound to the same
        /// instances. With refresh true the grids are redrawn through UpdateTabEventViewer; with
        /// false only the button state is reapplied and the grids follow the collections' change
        /// notices.
        /// </summary>
        private void ClearTabEventViewer( bool refresh)
        {
            _EventViewer_Admin_Collection.Clear();
            _EventViewer_Operational_Collection.Clear();
            _EventViewer_VApp_Collection.Clear();
            if (refresh == true)
            {
                UpdateTabEventViewer();
            }
            else
            {
                Ev_ButtonEnablement();
            }
        }

        /// <summary>
        /// Only redraws the three grids and reapplies button state; nothing is read from the logs
        /// here.
        /// </summary>
        private void UpdateTabEventViewer()
        {
            // using the Tab moving refresh call earlier
            DG_Ev_Admin.Items.Refresh();
            DG_Ev_Operational.Items.Refresh();
            DG_Ev_VApp.Items.Refresh();
            Ev_ButtonEnablement();
        }

        private void Ev_ButtonEnablement()
        {
            // Users limited to viewing events cannot clear or resize the logs: both buttons are
            // enabled only when ViewOnlyEvents is false.
            if (R_RoleTabFeatures.ViewOnlyEvents == false)
            {
                EV_ClearAll_Button.IsEnabled = true;
                EV_Limit_Button.IsEnabled = true;
            }
            else
            {
                EV_ClearAll_Button.IsEnabled = false;
                EV_Limit_Button.IsEnabled = false;
            }
        }

        // Microsoft-AppV-Client/Admin,Microsoft-AppV-Client/Operational,Microsoft-AppV-Client/Virtual Applications

        private void EV_ReadTheAdminLog( BackgroundWorker worker, int start, int end, double inc)
        {
            // Reads the Admin log from Ev_AdminBookmark onward into _TClientEventLists[0], newest
            // first, and reports progress within the band start..end of a shared bar, adding inc
            // per event. Example: start 0, end 33, inc 1 with 5 events reports 1 to 5 and then 33;
            // with 40 events it stops rising at 32 and then reports 33. worker must allow progress
            // reports.
            string EventPath = "Microsoft-AppV-Client/Admin";

            double progress = start;
            // Only events whose provider is named Microsoft-AppV-Client are returned.
            string r_query_XPath = "*[System/Provider[@Name='Microsoft-AppV-Client']]";


            try
            {
                EventLogQuery query = new EventLogQuery(EventPath, PathType.LogName, r_query_XPath);
                EventLogReader reader;
                
                // A null bookmark means nothing has been read yet or the log was cleared, so
                // reading starts at the oldest event.
                if (Ev_AdminBookmark == null)
                {
                    reader = new EventLogReader(query);
                }
                else
                {
                    reader = new EventLogReader(query, Ev_AdminBookmark);
                }
                EventRecord relatedEvent= reader.ReadEvent();
                while (relatedEvent != null)
                {
                    // The reader goes forward from oldest to newest, so inserting each event at
                    // index 0 leaves the newest on top.
                    _TClientEventLists[0].Insert(0, new MyEventRecord(relatedEvent));


                    // Moved on every event, so an interrupted or repeated read continues after the
                    // last event taken.
                    Ev_AdminBookmark = relatedEvent.Bookmark;

                    if (progress < (end - 1))  // leave a little left over for last piece
                    {
                        // Once progress reaches end - 1, further events stop moving the bar; the
                        // final report after the loop fills the rest of the band.
                        progress += inc;
                        worker.ReportProgress((int)progress);
                    }
                    relatedEvent = reader.ReadEvent();
                }

                reader.Dispose();
            }
            catch (Exception ex)
            {
                // A failure such as a missing log or denied access ends the read quietly; events
                // read before it stay in the list and the bookmark still points at the last of
                // them.
                string EventLogExMessage = ex.Message + "  foo";
            }

            // Set to end even after a failure, so this log's band of the bar is always completed.
            progress = end;
            worker.ReportProgress((int)progress);

        }

        // Microsoft-AppV-Client/Operational

        private void EV_ReadTheOperationalLog( BackgroundWorker worker, int start, int end, double inc)
        {
            // FROM MS Support Ticket (new MS tech for support got this)
            string EventPath = "Microsoft-AppV-Client/Operational"; 

            // Same read as the Admin log, into _TClientEventLists[1] with Ev_OperationalBookmark,
            // except that event IDs 101 and 102 and any event whose formatted description contains
            // GetAllVirtualProcesses are dropped.
            double progress = start;
            string r_query_XPath = "*[System/Provider[@Name='Microsoft-AppV-Client']]";
            /* GetAllVirtualProcesses is created by the system - when you hit the refresh ... (if any running?) */


            try
            {
                EventLogQuery query = new EventLogQuery(EventPath, PathType.LogName, r_query_XPath);
                EventLogReader reader = null;
                if (Ev_OperationalBookmark == null)
                {
                    reader = new EventLogReader(query);
                }
                else
                {
                    reader = new EventLogReader(query, Ev_OperationalBookmark);
                }
                EventRecord relatedEvent = reader.ReadEvent();
                while (relatedEvent != null)
                {
                    // FROM MS New Tech:  Basically, filter out/do not collect any entry with EventID’s 101 and 102
                    // In addition to that, Specifically, filter entries which have the string “GetAllVirtualProcesses” in Message string part of event description
                    if (relatedEvent.Id != 101 && relatedEvent.Id != 102)
                    {
                        bool skit = false;
                        try
                        {
                            // FormatDescription can throw or return null when no message can be
                            // rendered; either way the catch leaves skit false and the event is
                            // kept.
                            if (relatedEvent.FormatDescription().Contains("GetAllVirtualProcesses"))
                                skit = true;
                        }
                        catch
                        {
                        }

                        if (skit == false)
                            _TClientEventLists[1].Insert(0, new MyEventRecord(relatedEvent));



                    }

                    // Advanced for skipped events too, so filtered entries are not read again on
                    // the next refresh.
                    Ev_OperationalBookmark = relatedEvent.Bookmark;

                    if (progress < (end - 1))  // leave a little left over for last piece
                    {
                        progress += inc;
                        worker.ReportProgress((int)progress);
                    }

                    relatedEvent = reader.ReadEvent();
                }
                
                reader.Dispose();
            }
            catch (Exception ex)
            {
                string EventLogExMessage = ex.Message + "  foo";
            }

            progress = end;
            worker.ReportProgress((int)progress);

        }


        private void EV_ReadTheVAppLog( BackgroundWorker worker, int start, int end, double inc)
        {
            // FROM MS Support Ticket (new MS tech for support got this)
            string EventPath = "Microsoft-AppV-Client/Virtual Applications"; 

            // Same read as the Admin log for the Virtual Applications log, into
            // _TClientEventLists[2] with Ev_VAppBookmark and no extra filtering.
            double progress = start;
            string r_query_XPath = "*[System/Provider[@Name='Microsoft-AppV-Client']]";


            try
            {
                EventLogQuery query = new EventLogQuery(EventPath, PathType.LogName, r_query_XPath);
                EventLogReader reader = null;
                if (Ev_VAppBookmark == null)
                {
                    reader = new EventLogReader(query);
                }
                else
                {
                    reader = new EventLogReader(query, Ev_VAppBookmark);
                }
                EventRecord relatedEvent = reader.ReadEvent();
                while (relatedEvent != null)
                {
                    _TClientEventLists[2].Insert(0, new MyEventRecord(relatedEvent));

                    Ev_VAppBookmark = relatedEvent.Bookmark;

                    if (progress < (end - 1))  // leave a little left over for last piece
                    {
                        progress += inc;
                        worker.ReportProgress((int)progress);
                    }
                    relatedEvent = reader.ReadEvent();
                }
                
                reader.Dispose();
            }
            catch (Exception ex)
            {
                string EventLogExMessage = ex.Message + "  foo";
            }

            progress = end;
            worker.ReportProgress((int)progress);

        }


        private void EV_Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the read is started, so another click cannot trigger a second
            // background read from this button meanwhile.
            EV_Refresh_Button.IsEnabled = false;   //for hit 9/18/19

            GetEventsInBackground();
        }


        #endregion TAB - Debug


        private void EV_ClearAll_Button_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only requests a stop, which takes effect only where the worker checks
            // for cancellation, so a read may still be running while the logs are cleared below.
            try
            {
                if (BGEventRdr_BackgroundWorker.IsBusy == true)
                    BGEventRdr_BackgroundWorker.CancelAsync();
            }
            catch { }

            // Each call runs wevtutil separately, so a non-admin user can see one elevation prompt
            // per log.
            ClearEventLog("Microsoft-AppV-Client/Admin");
            ClearEventLog("Microsoft-AppV-Client/Operational");
            ClearEventLog("Microsoft-AppV-Client/Virtual Applications");

            ClearTabEventViewer(true);

            // Bookmarks from the cleared logs are dropped so the next read starts at the beginning
            // of the now empty logs.
            Ev_AdminBookmark = null;
            Ev_OperationalBookmark = null;
            Ev_VAppBookmark = null;

        }

        public void ClearEventLog(string name)
        {
            // Clears one event log with wevtutil cl and records the command and its outcome in the
            // results list. Example: name Microsoft-AppV-Client/Admin gives the arguments cl
            // "Microsoft-AppV-Client/Admin"; the quotes keep names with spaces, such as Virtual
            // Applications, as one argument.
            string r_clearcmd = "";
            string st_outpt = "";
            ProcessStartInfo pi = new ProcessStartInfo();
            pi.FileName = @"wevtutil.exe";
            pi.Arguments = "cl \"" + name + "\"";
            pi.RedirectStandardOutput = true;
            pi.RedirectStandardError = true;
            pi.UseShellExecute = false;
            pi.LoadUserProfile = true;
            pi.WindowStyle = ProcessWindowStyle.Hidden;
            pi.CreateNoWindow = true;

            //https://sensepost.com/blog/2010/process-creation-insights-and-runas-t/

            // The runas verb only works through the shell, which cannot redirect the output, so
            // an elevated run reports its exit code instead.
            if (IsUserAnAdmin == false)
            {
                pi.Verb = "runas";
                pi.UseShellExecute = true;
                pi.RedirectStandardOutput = false;
                pi.RedirectStandardError = false;
            }

            Process p = new Process();
            p.StartInfo = pi;
            r_clearcmd = pi.FileName + " " + pi.Arguments;

            try
            {
                // When the user declines the elevation prompt, Start throws a Win32Exception and
                // the catch below records its message as the outcome.
                p.Start();

                if (pi.UseShellExecute)
                {
                    // Elevated case: only the exit code is known; zero leaves the output empty,
                    // which becomes OK below.
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        st_outpt = "Exit code " + p.ExitCode.ToString();
                }
                else
                {
                    StreamReader error_reader = p.StandardOutput;
                    StreamReader stderr_reader = p.StandardError;

                    p.WaitForExit();

                    // Non-elevated case: stderr text is placed ahead of stdout text, and both
                    // empty means success.
                    st_outpt = stderr_reader.ReadToEnd();
                    st_outpt += error_reader.ReadToEnd();
                }
                if (st_outpt.Length == 0)
                    st_outpt = "OK";

                p.Dispose();
            }
            catch (Exception ex)
            {
                st_outpt = "ERROR in ClearLogList: " + ex.Message;
            }


            // The command text and outcome go to the results grid, which is refreshed so the new
            // entry shows at once.
            PSError psError = CreatePsResultInfo(r_clearcmd, st_outpt);

            AddPsResultInfo(psError);

            DG_PSErrors.Items.Refresh();
        }




        private void EV_Limit_Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancels any running read, empties the grids, clears the three logs, caps each at
            // 1048576 bytes (1024 × 1024, that is 1 MiB), resets the bookmarks and finally starts
            // a fresh read through the refresh handler.
            try
            {
                if (BGEventRdr_BackgroundWorker.IsBusy == true)
                    BGEventRdr_BackgroundWorker.CancelAsync();
            }
            catch { }

            // Here the grids are emptied before any wevtutil run, whereas EV_ClearAll_Button_Click
            // clears the logs first and the grids after.
            ClearTabEventViewer(true);

            ClearEventLog("Microsoft-AppV-Client/Admin");
            ClearEventLog("Microsoft-AppV-Client/Operational");
            ClearEventLog("Microsoft-AppV-Client/Virtual Applications");

            LimitEventLog("Microsoft-AppV-Client/Admin", 1048576);
            LimitEventLog("Microsoft-AppV-Client/Operational", 1048576);
            LimitEventLog("Microsoft-AppV-Client/Virtual Applications", 1048576);


            // Reset before the refresh below, so that read starts at the beginning of the cleared,
            // resized logs.
            Ev_AdminBookmark = null;
            Ev_OperationalBookmark = null;
            Ev_VAppBookmark = null;

            // 3/20/20  AND REFRESH EVENTS
            EV_Refresh_Button_Click(sender, e);


        }


        public void LimitEventLog(string name, int maxbytes)
        {
            // Sets the maximum size of one event log with wevtutil sl and records the outcome the
            // same way as ClearEventLog. Example: name Microsoft-AppV-Client/Admin and maxbytes
            // 1048576 give sl "Microsoft-AppV-Client/Admin" /ms:1048576 /q.
            string r_limitcmd = "";
            string st_errout = "";
            ProcessStartInfo pi = new ProcessStartInfo();
            pi.FileName = @"wevtutil.exe";
            pi.Arguments = "sl \"" + name + "\" /ms:" + maxbytes.ToString() + " /q";
            pi.RedirectStandardOutput = true;
            pi.RedirectStandardError = true;
            pi.UseShellExecute = false;
            pi.LoadUserProfile = true;
            pi.WindowStyle = ProcessWindowStyle.Hidden;
            pi.CreateNoWindow = true;

            //https://sensepost.com/blog/2010/process-creation-insights-and-runas-t/

            // The runas verb only works through the shell, which cannot redirect the output, so
            // an elevated run reports its exit code instead.
            if (IsUserAnAdmin == false)
            {
                pi.Verb = "runas";
                pi.UseShellExecute = true;
                pi.RedirectStandardOutput = false;
                pi.RedirectStandardError = false;
            }

            Process p = new Process();
            p.StartInfo = pi;
            r_limitcmd = pi.FileName + " " + pi.Arguments;

            try
            {
                // A declined elevation prompt makes Start throw, and the message is recorded by
                // the catch below.
                p.Start();

                if (pi.UseShellExecute)
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        st_errout = "Exit code " + p.ExitCode.ToString();
                }
                else
                {
                    StreamReader error_reader = p.StandardOutput;
                    StreamReader stderr_reader = p.StandardError;

                    p.WaitForExit();


                    // As in ClearEventLog, stderr is placed before stdout and empty output becomes
                    // OK.
                    st_errout = stderr_reader.ReadToEnd();
                    st_errout += error_reader.ReadToEnd();
                }
                if (st_errout.Length == 0)
                    st_errout = "OK";

                p.Dispose();
            }
            catch (Exception ex)
            {
                st_errout = "ERROR in LimitEventLog: " + ex.Message;
            }

            // Uses the two-argument AddPsResultInfo, unlike ClearEventLog, which builds the
            // PSError with CreatePsResultInfo first.
            AddPsResultInfo(r_limitcmd, st_errout);


            DG_PSErrors.Items.Refresh();
        }



        #endregion Event Viewers     ------------ EUE/MC

        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################   EVENT_VWR_END
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################
        //#########################################################################






        #endregion Event Viewers




        #region TMEDIT Integration


        private bool LocateTMEdit()
        {
            // if packaged, it should be the Tool, otherwise .. do the following


            bool foundit = false;


            // Returns true when the editor is found and sets R_TMEdit_Exe and R_TMEdit_Version as
            // side effects; a packaged install is tried first, and the machine registry only when
            // no package is found.
            foundit = LocatePackagedTMEdit();

            if (foundit == false)
            {
                /* Note, @ 64bit registry lives here for both though, same values
                  HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\LorroTia  /Version   /Flavor  /Release  /Path
                */

                string _RegKey_;

                _RegKey_ = "SOFTWARE\\LorroTia\\TMEdit";
                try
                {
                    Microsoft.Win32.RegistryKey OurKey;
                    // The key is opened read-only; a missing key yields null rather than an
                    // exception.
                    OurKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_RegKey_, false);


                    try
                    {
                        string proc_arch;
                        // When the variable contains 64, as in AMD64, the Wow6432Node key replaces
                        // the first one, so on such machines only that key is consulted. A missing
                        // variable makes Contains throw, which the empty catch turns into keeping
                        // the first key.
                        proc_arch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                        if (proc_arch.Contains("64"))
                        {
                            _RegKey_ = "SOFTWARE\\Wow6432Node\\LorroTia\\TMEdit";

                            OurKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_RegKey_, false);
                        }
                    }
                    catch
                    {
                    }



                    if (OurKey != null)
                    {
                        try
                        {
                            // Path holds a folder; the executable name is appended with exactly
                            // one separator. Example: C:\Tools gives C:\Tools\TMEdit.exe, and
                            // C:\Tools\ gives the same path.
                            R_TMEdit_Exe = Convert.ToString(OurKey.GetValue("Path"));
                            // 8/24/21   was messing things, let's try trimming end always - hopefully that doesn't break some valid case?
                            if (R_TMEdit_Exe.EndsWith(@"\"))
                            {
                                R_TMEdit_Exe = R_TMEdit_Exe + "TMEdit.exe";
                            }
                            else
                            {
                                R_TMEdit_Exe = R_TMEdit_Exe + @"\TMEdit.exe";
                            }

                            //Version
                            R_TMEdit_Version =  Convert.ToString(OurKey.GetValue("Version"));

                            // foundit becomes true only when the built path exists on disk;
                            // R_TMEdit_Exe keeps the built path either way.
                            if (File.Exists(R_TMEdit_Exe))
                                foundit = true;
                        }
                        catch
                        {
                            // A failure while reading the values leaves the path empty and foundit
                            // false.
                            R_TMEdit_Exe = "";
                        }

                    }
                }
                catch
                {
                }

            }

            return foundit;
        }




        private bool LocatePackagedTMEdit()
        {
            // Asks PowerShell for an installed Appx package matching the name pattern; any result
            // counts as found and sets R_TMEdit_Exe to the bare TMEdit.exe name, so a later launch
            // relies on that name being resolvable without a folder.
            bool foundit = false;

            // am I a process in a Package - are we a desktop bridge .. .


            try
            {
                // Each query uses its own runspace and pipeline, since a pipeline can be invoked
                // only once.
                Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                runspace.Open();

                Pipeline pipeline = runspace.CreatePipeline();

                //Add commands to the pipeline and specify additional argument to command + value pair
                Command cmd = new Command("Get-AppxPackage");
                cmd.Parameters.Add("Name", "LorroTia.TMedit*");
                pipeline.Commands.Add(cmd);



                Command cmd2 = new Command("Select-Object");
                // Select-Object -ExpandProperty makes each output item the bare InstallLocation
                // value instead of the whole package object.
                cmd2.Parameters.Add("ExpandProperty", "InstallLocation");
                pipeline.Commands.Add(cmd2);


                string r_cmd_pack_avail = cmd.CommandText;
                var outputCollection = pipeline.Invoke();

                if (pipeline.HadErrors == false)
                {
                    string rStr = "OK: ";
                    foreach (var outputItem in outputCollection)
                    {
                        rStr = rStr + outputItem.ToString() + " ";
                        R_TMEdit_Exe = "TMEdit.exe";
                        // Any output item counts as found; the location text itself is not used
                        // afterwards.
                        foundit = true;
                    }

                    

                }

                // The version is fetched only after a package was found, with the same name
                // pattern, in a second runspace.
                if (foundit == true)
                {
                    Runspace runspace2 = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    runspace2.Open();

                    Pipeline pipeline2 = runspace2.CreatePipeline();

                    //Add commands to the pipeline and specify additional argument to command + value pair
                    Command cmd3 = new Command("Get-AppxPackage");
                    cmd3.Parameters.Add("Name", "LorroTia.TMedit*");
                    pipeline2.Commands.Add(cmd3);



                    Command cmd4 = new Command("Select-Object");
                    cmd4.Parameters.Add("ExpandProperty", "Version");
                    pipeline2.Commands.Add(cmd4);


                    string r_cmd_pack_version = cmd3.CommandText;
                    var outputCollection2 = pipeline2.Invoke();

                    if (pipeline2.HadErrors == false)
                    {
                        string rStr = "OK: ";
                        foreach (var outputItem in outputCollection2)
                        {
                            rStr = rStr + outputItem.ToString() + " ";
                            // With several matching packages, the version of the last one written
                            // out wins.
                            R_TMEdit_Version = outputItem.ToString();
                        }
                    }
                }


            }
            catch (Exception ex)
            { }

            
                      // Any exception gives false, though R_TMEdit_Exe may already have been set
                      // by the first query.
                      return foundit;
        }



        private void LaunchTMEditEditor(string filename)
        {
            // Starts the editor on filename using the path found by LocateTMEdit. filename goes
            // into Arguments unquoted, so a path containing spaces must arrive already quoted to
            // reach the editor as one argument. A start failure, such as an empty or missing
            // R_TMEdit_Exe, is swallowed.
            try
            {
                // doo-wop
                Process rProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = R_TMEdit_Exe,
                        Arguments = filename
                    }
                };    
                rProcess.Start();
            }
            catch (Exception ex)
            { }

        }





        private void LaunchTMEditAutofix(string filename)
        {
            // Same launch as LaunchTMEditEditor with /AutoFix /AutoSave appended after the file
            // name; the method returns once the process has started, without waiting for it to
            // finish.
            try
            {
                // doo-wop
                Process rProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = R_TMEdit_Exe,
                        Arguments = filename + " /AutoFix /AutoSave"
                    }
                };
				rProcess.Start();
            }
            catch (Exception ex)
            { }
        }


        #endregion







        #region Exe Launchers - Internal cmd


        // Native  processes but with arguments to pass
        //    https://social.technet.microsoft.com/forums/windows/en-US/928c110b-da89-4cd9-9d61-89d1aa240143/opening-a-virtualized-notepadexe-with-a-given-argument


        private bool LaunchInternalCmd(bool requireselevation, string Name, string PackageId, string VersionId, string Cmd, string Args, DebugAppResultsState RequestResultsState = null, int DoLimitSec = 0, string WorkingDirectory = "")
        {
            // Starts Cmd with Args through Process.Start, not through App-V PowerShell, by handing
            // a bglaunch to BGLauncher_DoWork on a new BackgroundWorker. Returns false only when a
            // previous launch is still busy or an outer exception occurs; true means the launch
            // was queued, not that it succeeded. Name, PackageId and VersionId serve only the text
            // log and the results popup.
            bool irc = true;
            string pscmdstr = "";
            string pscmdresult = "";

            try
            {

                DumpToTextLog(db_EventLevel.LOGOUT_PSCMDSTR, "Begin an internal cmd in VE: " + Name + " PackageId: " + PackageId + " VersionId: " + VersionId  + " Cmd/Args: " + Cmd + " " + Args);

                // The popup is created and shown only when at least one result kind is requested,
                // and its PreLaunch runs before the worker starts the process.
                if (RequestResultsState != null && RequestResultsState.AreAnyEnabled() == true)
                {
                    DebugApp_Results_Popup = new DebugApp_Results();
                    DebugApp_Results_Popup.InitializeMe(Name, UncPkgCollection, ConnectionGroupCollection, DoLimitSec); // indicate results of 
                    DebugApp_Results_Popup.Show();
                    DebugApp_Results_Popup.PreLaunch(RequestResultsState);

                    DumpToTextLog(db_EventLevel.APPV_FILE_TRACKING, "After prelaunch");
                }

                // The title is set whenever a popup exists, which can be one left from an earlier
                // launch when none was requested this time.
                if (DebugApp_Results_Popup != null)
                    DebugApp_Results_Popup.Title = "Results for debugging internal virtual app (virtualization in progress...)";

                try
                {

                    // 6/17/19 BGLauncher

                    // so code about launching the cmd could be run in the background, but a normal background thread cannot be given
                    // elevation - hence handing everything off to the BGLauncher background worker thread

                    bglaunch relaunch = new bglaunch(Cmd, Args, WorkingDirectory, requireselevation);

                    if (BGLauncher_BackgroundWorker == null)
                    {
                        BGLauncher_BackgroundWorker = new BackgroundWorker();
                    }
                    else
                    {
                        // Only one launch at a time: a busy worker makes the method return false
                        // at once, skipping the result record below.
                        if (BGLauncher_BackgroundWorker.IsBusy == true)
                            return false;
                        else
                            BGLauncher_BackgroundWorker = new BackgroundWorker();
                    }


                    // Each launch gets a new worker, so the DoWork handler is attached exactly
                    // once and BGLauncher_DoWork runs once per launch.
                    BGLauncher_BackgroundWorker = new BackgroundWorker();
                    BGLauncher_BackgroundWorker.WorkerSupportsCancellation = false;
                    BGLauncher_BackgroundWorker.WorkerReportsProgress = true;


                    BGLauncher_BackgroundWorker.DoWork += new DoWorkEventHandler(BGLauncher_DoWork);

                    // relaunch travels as the DoWork argument; the method does not wait, so launch
                    // errors appear only in the text log written by BGLauncher_DoWork.
                    BGLauncher_BackgroundWorker.RunWorkerAsync(relaunch);


                    // OK. here records that the work was queued, not that the program started.
                    pscmdresult = "OK.";

                }
                catch (Exception ex3)
                {
                    pscmdresult = "ERROR in LaunchInternalCmd using RunAs: " + ex3.Message;
                    DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, pscmdresult);
                }


            }
            catch (Exception ex)
            {
                DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, "iERROR = " + ex.Message);
                pscmdresult = ex.Message;
                irc = false;
            }

            AddPsResultInfo(pscmdstr, pscmdresult);

            return irc;
        }



        /// <summary>
        /// Starts the bglaunch handed over by LaunchInternalCmd through the shell, in its working
        /// folder when one is given, and elevated when that is asked for and the user is not an
        /// admin.
        /// </summary>
        private void BGLauncher_DoWork(object sender, DoWorkEventArgs e)
        {
            bglaunch relaunch = e.Argument as bglaunch;
            if (relaunch == null)
            {
                // A missing argument, or one of another type, ends the work without starting
                // anything.
                return;
            }
            try
            {
                // The target comes quoted for Start-AppvVirtualProcess; the shell wants the bare
                // path.
                ProcessStartInfo info = new ProcessStartInfo(relaunch.Cmd.Trim('"'), relaunch.Args);
                // Example: a Cmd of "C:\Program Files\App\app.exe" with its quotes becomes
                // C:\Program Files\App\app.exe, while Args pass unchanged. Shell execute is
                // required for the runas verb below.
                info.UseShellExecute = true;
                // A null or empty working directory leaves the default in place.
                if (relaunch.WorkingDirectory != null && relaunch.WorkingDirectory.Length > 0)
                {
                    info.WorkingDirectory = relaunch.WorkingDirectory;
                }
                // When IsUserAnAdmin is true, no runas verb is set even if elevation was
                // requested.
                if (relaunch.RequiresElevation && IsUserAnAdmin == false)
                {
                    info.Verb = "runas";
                }
                DumpToTextLog(db_EventLevel.LOGOUT_PSCMDSTR, "Launching " + info.FileName + " " + info.Arguments);
                // Process.Start can return null when the shell hands the file to an existing
                // process; otherwise the handle is disposed at once, which does not stop the
                // started program.
                Process p = Process.Start(info);
                if (p != null)
                {
                    p.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures, including a declined elevation prompt, reach only the text log, since
                // this runs on the worker thread with no result returned.
                DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, "ERROR in BGLauncher: " + ex.Message);
            }
        }



        // this comes in form of Start-AppvVirtualProcess -FilePath "\"C:\Program Files\7-Zip\7zFM.exe\"", and can have args
        // as well as this one shot version Start-AppvVirtualProcess

        private bool LaunchExternalCmd(bool requireselevation, string Name, string PackageId, string VersionId, string Cmd, string Args, DebugAppResultsState RequestResultsState = null, int DoLimitSec = 0, string WorkingDirectory = "")
        {
            // stdout:   create task in runspace make async.
            // stderr:   start process in windowshow, w/ .StartInfo.RedirectStandardOutput = true; and .StartInfo.RedirectStandardError
            // https://stackoverflow.com/questions/31612423/why-does-invoking-a-powershell-command-asynchronously-cause-it-to-fail
            //
            bool irc = true;
            // Builds a PowerShell script that looks up the App-V package by PackageId and
            // VersionId and runs Cmd inside its virtual environment with Start-AppvVirtualProcess.
            // The script runs in-process when the user is an admin or no elevation is needed, and
            // otherwise in an elevated, hidden powershell.exe. Returns false only for an outer
            // exception; the script and its outcome are recorded through AddPsResultInfo either
            // way.
            string pscmdstr = "";
            string pscmdresult = "";
            try
            {
                DumpToTextLog(db_EventLevel.LOGOUT_PSCMDSTR, "Begin an external cmd in VE: " + Name + " PackageId: " + PackageId + " VersionId: " + VersionId + " Cmd/Args: " + Cmd + " " + Args);

                // As in LaunchInternalCmd, the results popup is opened and prepared before the
                // launch, only when some result kind is requested.
                if (RequestResultsState != null && RequestResultsState.AreAnyEnabled() == true)
                {
                    DebugApp_Results_Popup = new DebugApp_Results();
                    DebugApp_Results_Popup.InitializeMe(Name, UncPkgCollection, ConnectionGroupCollection, DoLimitSec);
                    DebugApp_Results_Popup.Show();

                    DebugApp_Results_Popup.PreLaunch(RequestResultsState);
                    DebugApp_Results_Popup.Title = "Results for debugging virtual app (virtualization in progress...)";

                    DumpToTextLog(db_EventLevel.APPV_FILE_TRACKING, "After prelaunch");
                }


                // PackageId and VersionId are inserted unquoted, so each must be a single token
                // without spaces.
                string pspreso = "$p = Get-AppvClientPackage -PackageId " + PackageId + " -VersionId " + VersionId + " \r\n";

                // Example: Args file.txt gives $args = "file.txt", while Args that already start
                // with a quote, such as "a b.txt" c, are used exactly as written.
                if (Args != null && Args.Length > 0)
                {
                    // the read in of the db does a trim on both ends, and actually can't replace embedded quotes, so gotta stick with this
                    // only solution for if specified file name has embedded space and no existing quotes, needs them... to do this
                    if (Args.StartsWith(@"""") == true)
                        pspreso += "$args = " + Args + "\r\n";
                    else
                        pspreso += "$args = \"" + Args + "\"" + "\r\n";
                }


                // Cmd is inserted as is, so a path with spaces must already carry its quotes.
                // Example: PackageId P, VersionId V, Cmd "C:\Program Files\7-Zip\7zFM.exe" and no
                // Args give $p = Get-AppvClientPackage -PackageId P -VersionId V, then
                // Start-AppvVirtualProcess -FilePath "C:\Program Files\7-Zip\7zFM.exe"
                // -AppvClientObject $p.
                pspreso += "Start-AppvVirtualProcess -FilePath " + Cmd;

                if (Args != null && Args.Length > 0)
                    pspreso += " -ArgumentList $args ";

                if (WorkingDirectory != null && WorkingDirectory.Length > 0)
                {
                    // The working directory is always wrapped in double quotes, unlike Cmd and
                    // Args.
                    pspreso += " -WorkingDirectory " + "\""+ WorkingDirectory + "\"";
                }

                // -AppvClientObject $p ties the new process to the package looked up on the
                // script's first line.
                pspreso += " -AppvClientObject $p\r\n";


                // and this way is the only solution to allow multiple arguments... or those with spaces...!

                pscmdstr = pspreso;

                // In-process run: no elevation prompt, and errors and output come back through the
                // pipeline.
                if (IsUserAnAdmin == true || requireselevation == false)
                {

                    Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    runspace.Open();

                    Pipeline pipeline;
                    System.Collections.ObjectModel.Collection<PSObject> outputCollection;

                    // When required, the execution policy text from PSRemoteSignedString and an
                    // Import-Module line are run first in the same runspace, so the module is
                    // loaded before the script; the import line is left out when PSImportString
                    // returns an empty string.
                    if (R_RequirePSImport == true)
                    {
                        RunspaceInvoke invoke2 = new RunspaceInvoke(runspace);
                        string cmdstr = "";
                        cmdstr = PSRemoteSignedString();

                        string chk = PSImportString();
                        if (chk.Length > 0)
                            cmdstr += "\r\nImport-Module " + chk;
                        Collection<PSObject> results2 = invoke2.Invoke(cmdstr);
                    }

                    pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(pspreso);

                    outputCollection = pipeline.Invoke();

                    // Each error record is shown in its own message box and written to the text
                    // log; pscmdresult ends up holding the last one read.
                    if (pipeline.HadErrors == true)
                    {
                        while (pipeline.Error.EndOfPipeline != true)
                        {
                            string s = "";
                            if (pipeline.Error.Read() is PSObject psObject)
                            {
                                if (s.Length > 0)
                                    s = s + "\n";
                                s = s + psObject.ToString();

                                DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, "ExternalCmdErrorResult=" + psObject.ToString());
                            }


                            MessageBox.Show(s, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            pscmdresult = s;
                        }
                    }
                    else
                    {
                        pscmdresult = "OK";
                        try
                        {
                            foreach (var outputItem in outputCollection)
                            {
                                string dbgit = outputItem.GetType().ToString();
                                pscmdresult = pscmdresult + " " + outputItem.GetType().ToString();
                            }

                        }
                        catch { }
                    }
                }
                else
                {
                    // Elevated run: powershell.exe starts through runas without a profile, in a
                    // hidden window, with the execution policy bypassed for that process only.
                    string psremoteargs =
                        "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden ";
                    // The script has quotes and line breaks, so it goes to powershell.exe encoded
                    // (UTF-16LE, base64), with the module import, when needed, ahead of it.
                    string psremotescript = pscmdstr;
                    if (R_RequirePSImport == true)
                    {
                        string chk = PSImportString();
                        if (chk.Length > 0)
                            psremotescript = "Import-Module " + chk + "\r\n" + psremotescript;
                    }
                    // -EncodedCommand takes base64 of the script's UTF-16LE bytes, which
                    // Encoding.Unicode produces, so quotes and line breaks reach PowerShell
                    // unchanged.
                    psremoteargs = psremoteargs + " -EncodedCommand " + Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(psremotescript));


                    try
                    {
                        //https://sensepost.com/blog/2010/process-creation-insights-and-runas-t/

                        
                        ProcessStartInfo info = new ProcessStartInfo("powershell.exe", psremoteargs);
                        info.Verb = "runas";
                        info.CreateNoWindow = true;
                        info.WindowStyle = ProcessWindowStyle.Hidden;

                        info.RedirectStandardOutput = false;
                        info.RedirectStandardError = false;

                        info.UseShellExecute = true;

                        //https://stackoverflow.com/questions/21372764/how-to-run-powershell-commands-as-administrator-from-c-sharp


                        info.LoadUserProfile = true;
                        Process p = new Process { StartInfo = info };

                        p.Start();

                        // Waits up to 30000 ms (30 s) for the elevated shell; its output is not
                        // captured, so OK. below only means the process started, not what the
                        // script did.
                        p.WaitForExit(30000);
                        p.Dispose();
 
                        pscmdresult = "OK.";


                    }
                    catch (Exception ex3)
                    {
                        // A declined elevation prompt lands here as a failed start.
                        pscmdresult = "ERROR in LaunchExternalCmd using RunAs: " + ex3.Message;
                        DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, pscmdresult);
                    }
                }
            }
            catch (Exception ex)
            {
                DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, "ERROR = " + ex.Message);
                pscmdresult = ex.Message;
                irc = false;
            }

            AddPsResultInfo(pscmdstr, pscmdresult);

            return irc;
        }












        // NOT VIRTUALIZED in an APP
        private bool LaunchNonPackageExternalCmd(bool requireselevation, string Name, string Cmd, string Args)
        {
            // stdout:   create task in runspace make async.
            // stderr:   start process in windowshow, w/ .StartInfo.RedirectStandardOutput = true; and .StartInfo.RedirectStandardError
            // https://stackoverflow.com/questions/31612423/why-does-invoking-a-powershell-command-asynchronously-cause-it-to-fail
            //
            bool irc = true;
            // Same flow as LaunchExternalCmd, but the package is found by Name, Args follow
            // -ArgumentList directly instead of through a $args variable, and there is no working
            // directory or results popup.
            string pscmdstr = "";
            string pscmdresult = "";
            try
            {
                // Name is wrapped in double quotes so a package name with spaces stays one
                // argument. Example: Name My App, Cmd app.exe and Args /x give $p =
                // Get-AppvClientPackage -Name "My App", then Start-AppvVirtualProcess -FilePath
                // app.exe -ArgumentList /x -AppvClientObject $p.
                string pspreso = "$p = Get-AppvClientPackage -Name \"" + Name + "\"" + "\r\n";
                pspreso += "Start-AppvVirtualProcess -FilePath " + Cmd;

                // Args are appended unchanged, so several arguments or ones with spaces must
                // already be quoted or comma-separated the way PowerShell expects.
                if (Args != null && Args.Length > 0)
                    pspreso += " -ArgumentList " + Args;


                pspreso += " -AppvClientObject $p\r\n";


                // and this way is the only solution to allow multiple arguments... or those with spaces...!

                pscmdstr = pspreso;

                if (IsUserAnAdmin == true || requireselevation == false)
                {

                    Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                    runspace.Open();

                    Pipeline pipeline;
                    System.Collections.ObjectModel.Collection<PSObject> outputCollection;

                    if (R_RequirePSImport == true)
                    {
                        RunspaceInvoke invoke2 = new RunspaceInvoke(runspace);
                        string cmdstr = "";
                        cmdstr = PSRemoteSignedString();

                        string chk = PSImportString();
                        if (chk.Length > 0)
                            cmdstr += "\r\nImport-Module " + chk;
                        Collection<PSObject> results2 = invoke2.Invoke(cmdstr);
                    }
                    pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(pspreso);

                    outputCollection = pipeline.Invoke();

                    // The count of output objects is logged before errors are checked.
                    DumpToTextLog(db_EventLevel.LOGOUT_PS_RESULTS, "DetermineIfPkgDeployed_ViaPS:  num results=" + outputCollection.Count.ToString());

                    if (pipeline.HadErrors == true)
                    {
                        while (pipeline.Error.EndOfPipeline != true)
                        {
                            string s = "";
                            if (pipeline.Error.Read() is PSObject psObject)
                            {
                                if (s.Length > 0)
                                    s = s + "\n";
                                s = s + psObject.ToString();

                                DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, "ExternalCmdErrorResult=" + psObject.ToString());
                            }


                            MessageBox.Show(s, "Error from Client PowerShell API", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            pscmdresult = s;
                        }
                    }
                    else
                    {
                        pscmdresult = "OK";
                        try
                        {
                            foreach (var outputItem in outputCollection)
                            {
                                string dbgit = outputItem.GetType().ToString();
                                pscmdresult = pscmdresult + " " + outputItem.GetType().ToString();
                            }

                        }
                        catch { }
                    }
                }
                else
                {
                    // Elevated run: unlike LaunchExternalCmd, the script goes in as plain text
                    // inside -Command { }, not encoded, and a non-empty PSImportString is passed
                    // with -File ahead of it.
                    string psremoteargs =
                        "-ExecutionPolicy Bypass -NoLogo -NonInteractive -NoProfile -WindowStyle Hidden ";
                    if (R_RequirePSImport == true)
                    {
                        string chk = PSImportString();
                        if (chk.Length > 0)
                            psremoteargs = psremoteargs + " -File " + chk + " ";
                    }
                    psremoteargs = psremoteargs + " -Command { " + pscmdstr + " }";


                    try
                    {
                        //https://sensepost.com/blog/2010/process-creation-insights-and-runas-t/


                        ProcessStartInfo info = new ProcessStartInfo("powershell.exe", psremoteargs);
                        info.Verb = "runas";
                        info.CreateNoWindow = true;
                        info.WindowStyle = ProcessWindowStyle.Hidden;

                        info.RedirectStandardOutput = false;
                        info.RedirectStandardError = false;

                        info.UseShellExecute = true;

                        //https://stackoverflow.com/questions/21372764/how-to-run-powershell-commands-as-administrator-from-c-sharp


                        info.LoadUserProfile = true;
                        Process p = new Process { StartInfo = info };

                        p.Start();

                        // Same 30-second wait as LaunchExternalCmd; the script's own outcome is
                        // not seen here.
                        p.WaitForExit(30000);
                        p.Dispose();

                        pscmdresult = "OK.";


                    }
                    catch (Exception ex3)
                    {
                        pscmdresult = "ERROR in LaunchExternalCmd using RunAs: " + ex3.Message;
                        DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, pscmdresult);
                    }
                }
            }
            catch (Exception ex)
            {
                DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, "ERROR = " + ex.Message);
                pscmdresult = ex.Message;
                irc = false;
            }

            AddPsResultInfo(pscmdstr, pscmdresult);

            return irc;
        }









        /// <summary>
        /// Reports whether any top-level window's title marks it as an error window; zero for both
        /// handles makes ProcessWindow start at the first child of the desktop, and any exception
        /// yields false.
        /// </summary>
        bool DetectErrorWindows()
        {
            var rValue = false;

            try
            {
                // From UIA Client Spy tool
                IntPtr root = IntPtr.Zero;
                IntPtr current = IntPtr.Zero;

                rValue = ProcessWindow(root, current);
            }
            catch
            {
                // can't detect windows presence
            }

            return rValue;
        }





        /// <summary>
        /// Walks the windows under root (the desktop when root is zero), starting after current,
        /// and reports true for the first whose title holds one of the error strings and none of
        /// the exclusion strings. Both lists are kept upper-cased, so the title is upper-cased too.
        /// </summary>
        private bool ProcessWindow(IntPtr root, IntPtr current)
        {
            // Null class and title match every window; passing the previous handle as the second
            // argument steps to the next sibling, so only direct children of root are visited,
            // never their own children.
            IntPtr hWnd = FindWindowEx(root, current, null, null);
            while (hWnd != IntPtr.Zero)
            {
                // WM_GETTEXTLENGTH gives the length without the terminating null, so the buffer
                // gets one extra character. Example: a title Application Error has length 17 and a
                // capacity of 18.
                int titleLength = (int)SendMessage(hWnd, WM_GETTEXTLENGTH, IntPtr.Zero, null);
                if (titleLength > 0)
                {
                    System.Text.StringBuilder title = new System.Text.StringBuilder(titleLength + 1);
                    SendMessage(hWnd, WM_GETTEXT, (IntPtr)title.Capacity, title);
                    // Example: with ERROR in the error list and no exclusion matching, a window
                    // titled Application Error becomes APPLICATION ERROR here and makes the method
                    // return true.
                    string upperTitle = title.ToString().ToUpper();

                    bool isErrorWindow = false;
                    foreach (string errorString in R_WindowParse_ErrorStrings)
                    {
                        if (upperTitle.Contains(errorString))
                        {
                            isErrorWindow = true;
                            break;
                        }
                    }
                    if (isErrorWindow)
                    {
                        // Exclusions are checked only after an error string matched, and any one
                        // of them cancels the match.
                        foreach (string exclusionString in R_WindowParse_ExclusionStrings)
                        {
                            if (upperTitle.Contains(exclusionString))
                            {
                                isErrorWindow = false;
                                break;
                            }
                        }
                    }
                    if (isErrorWindow)
                    {
                        DumpToTextLog(db_EventLevel.ERROR_IN_HANDLER, "Error window found: " + title.ToString());
                        // Stops at the first matching window; later windows are not inspected.
                        return true;
                    }
                }
                hWnd = FindWindowEx(root, hWnd, null, null);
            }
            // Reached when no window under root matched, including when root has no child windows
            // at all.
            return false;
        }

        #endregion Exe Launchers - Native Apps - Exe launch settings and DebugApp settings





    }
}
