/*
 * Turns the output of the App-V cmdlet Get-AppvVirtualProcess into VirtualProcessItem rows for
 * display. GetCollection opens a fresh PowerShell runspace and may first run a caller-supplied
 * script in it. It then lists the virtual processes, and for each one reads the process fields and
 * runs a second query for its package and user. It also computes a CPU percentage against the
 * matching item from the previous snapshot, which FindByPid finds. Each command issued and a
 * one-line result are appended to TheCommand and TheResult in step. The caller passes the previous
 * collection back in on the next call, so CPU can be measured as a delta.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Security.Principal;

namespace AppV_Manage
{
    /// <summary>
    /// One row per virtual process; any field that could not be read keeps its default (null, zero
    /// or DateTime.MinValue).
    /// </summary>
    public class VirtualProcessItem
    {
        public String Name { get; set; }
        public String Path { get; set; }
        public int Pid { get; set; }
        public int SessionId { get; set; }
        public DateTime StartTime { get; set; }
        public TimeSpan TotalProcessorTime { get; set; }
        public String MainWindowTitle { get; set; }
        /// <summary>
        /// Formatted percentage, or "???" when it could not be computed.
        /// </summary>
        public String Cpu { get; set; }
        public int PriorityClass { get; set; }
        public int Handles { get; set; }
        public int Threads { get; set; }
        public long WorkingSet64 { get; set; }
        public long NonpagedSystemMemorySize64 { get; set; }
        public long PagedSystemMemorySize64 { get; set; }
        public long PagedMemorySize64 { get; set; }
        public long PrivateMemorySize64 { get; set; }
        /// <summary>
        /// Time this item was built; on the next snapshot it marks the start of the interval over
        /// which the CPU delta is measured.
        /// </summary>
        public DateTime Saved_LastTime;
        public String PackageName { get; set; }
        public String UserSid { get; set; }
    }
    /// <summary>
    /// Builds one snapshot of the virtual processes per call. Each call opens a new runspace, and
    /// disposes it before returning.
    /// </summary>
    public class List_VirtualProcesses
    {
        /// <summary>
        /// Appends one item per returned process to coll; oldcol is the previous snapshot (may be
        /// null) and is used only for CPU deltas. Returns false if opening the runspace or running
        /// the main query throws; items added before the failure stay in coll.
        /// </summary>
        public bool GetCollection(ObservableCollection<VirtualProcessItem> oldcol, ObservableCollection<VirtualProcessItem> coll, string invokestring, BackgroundWorker worker)
        {
            bool retstat = true;
            String ourcommand = "";
            Runspace runspace = null;
            try
            {
                runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                runspace.Open();
                // The optional script runs first in the same runspace, so anything it sets up
                // stays in effect for the pipelines below.
                if (invokestring != null)
                {
                    RunspaceInvoke invokeRS = new RunspaceInvoke(runspace);
                    invokeRS.Invoke(invokestring);
                }

                Pipeline pipline = runspace.CreatePipeline();
                Command myCommand = new Command("Get-AppvVirtualProcess");
                pipline.Commands.Add(myCommand);
                ourcommand = myCommand.CommandText;
                Collection<System.Management.Automation.PSObject> psobjs = pipline.Invoke();
                // Command and result are added together so the two lists stay index-aligned.
                TheCommand.Add(ourcommand);
                TheResult.Add(psobjs.Count.ToString() + " virtual processes returned");

                foreach (System.Management.Automation.PSObject psobj in psobjs)
                {
                    MainWindow.DumpToTextLog(DumpType.RowContents, "vProc Item read");

                    VirtualProcessItem procitem = new VirtualProcessItem();
                    // Stamped before the fields are read, so the next snapshot's delta uses this
                    // moment as its base.
                    procitem.Saved_LastTime = DateTime.Now;
                    // Each field is read in its own try, so a missing member or a value of the
                    // wrong type only loses that field and logs it; the item is still added.
                    try
                    {
                        procitem.Name = psobj.Members["Name"].Value.ToString();
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- Name");
                    }
                    try
                    {
                        procitem.Pid = Convert.ToInt32(psobj.Members["Id"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- Pid");
                    }
                    try
                    {
                        procitem.SessionId = Convert.ToInt32(psobj.Members["SessionId"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- SessionId");
                    }
                    try
                    {
                        procitem.StartTime = Convert.ToDateTime(psobj.Members["StartTime"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- StartTime");
                    }
                    try
                    {
                        procitem.TotalProcessorTime = (TimeSpan)psobj.Members["TotalProcessorTime"].Value;
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- TotalProcessTime");
                    }

                    try
                    {
                        double ptime;
                        // Matching needs both Pid and Name, so a reused Pid under a different name
                        // counts as a new process.
                        VirtualProcessItem oldprocitem = FindByPid(oldcol, procitem.Pid, procitem.Name);

                        // Without a previous sample the figure is the lifetime average: CPU time
                        // over wall time since start. With one, it is the CPU time used since the
                        // previous snapshot over the wall time since then. For example, 2000 ms
                        // before, 2500 ms now and 1000 ms apart gives 100*500/1000 = 50. If
                        // StartTime could not be read, it stays DateTime.MinValue and the lifetime
                        // figure comes out near zero.
                        if (oldprocitem == null)
                            ptime = ((100 * procitem.TotalProcessorTime.TotalMilliseconds) / (DateTime.Now - procitem.StartTime).TotalMilliseconds);
                        else
                            ptime = ((100 * (procitem.TotalProcessorTime.TotalMilliseconds - oldprocitem.TotalProcessorTime.TotalMilliseconds)) / (DateTime.Now - oldprocitem.Saved_LastTime).TotalMilliseconds);
                        // "00.000" pads to at least two integer digits, so 5.5 becomes "05.500%"
                        // and 50 becomes "50.000%".
                        procitem.Cpu = ptime.ToString("00.000") + "%";
                    }
                    catch
                    {
                        procitem.Cpu = "???";
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- Cpu");
                    }

                    try
                    {
                        procitem.MainWindowTitle = Convert.ToString(psobj.Members["MainWindowTitle"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- WindowTitle");
                    }
                    try
                    {
                        procitem.Handles = Convert.ToInt32(psobj.Members["HandleCount"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- handleCount");
                    }
                    try
                    {
                        // The cast throws unless the member holds a ProcessThreadCollection,
                        // leaving Threads at 0.
                        ProcessThreadCollection Threads = (ProcessThreadCollection)psobj.Members["Threads"].Value;
                        procitem.Threads = Threads.Count;
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- ThreadCount");
                    }
                    try
                    {
                        procitem.WorkingSet64 = Convert.ToInt64(psobj.Members["WorkingSet64"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- WorkingSet64");
                    }
                    try
                    {
                        procitem.NonpagedSystemMemorySize64 = Convert.ToInt64(psobj.Members["NonpagedSystemMemorySize64"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- NPSysMemSize64");
                    }
                    try
                    {
                        procitem.PagedSystemMemorySize64 = Convert.ToInt64(psobj.Members["PagedSystemMemorySize64"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- PSysMemSize64");
                    }
                    try
                    {
                        procitem.PagedMemorySize64 = Convert.ToInt64(psobj.Members["PagedMemorySize64"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- PMemSize64");
                    }
                    try
                    {
                        procitem.PrivateMemorySize64 = Convert.ToInt64(psobj.Members["PrivateMemorySize64"].Value);
                    }
                    catch
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- PvtMemSize64");
                    }


                    try
                    {
                        // A second pipeline in the same runspace fetches package data for this one
                        // Pid; it must run while the runspace is still open.
                        Pipeline p2line = runspace.CreatePipeline();
                        string pkgcommand = "(Get-AppvVirtualProcess -Id " + procitem.Pid.ToString() + ").AppvPackageData";
                        p2line.Commands.AddScript(pkgcommand);
                        Collection<System.Management.Automation.PSObject> psobjs2 = p2line.Invoke();

                        TheCommand.Add(pkgcommand);
                        TheResult.Add(psobjs2.Count.ToString() + " packages returned");

                        // If several package objects come back, each overwrites the previous one,
                        // so the last one's values remain.
                        foreach (System.Management.Automation.PSObject psobj2 in psobjs2)
                        {

                            try
                            {
                                procitem.PackageName = Convert.ToString(psobj2.Members["PackageName"].Value);
                            }
                            catch
                            {
                                MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- PkgName");
                            }
                            try
                            {
                                // The raw SID is stored first, so if parsing or translation to an
                                // NT account throws, UserSid keeps the SID string.
                                procitem.UserSid = Convert.ToString(psobj2.Members["UserSid"].Value);
                                SecurityIdentifier sid = new SecurityIdentifier(procitem.UserSid);
                                string DOM_User = sid.Translate(typeof(NTAccount)).ToString();

                                procitem.UserSid = DOM_User;

                            }
                            catch
                            {
                                MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage -- Sid");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "DetermineVirtualProcesesPackage Error: " + e.Message);
                    }

                    // Added whether or not any field failed.
                    coll.Add(procitem);
                }
            }
            catch (Exception e)
            {
                MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "GetAppvVirtualProcess ERROR = " + e.Message);
                // ourcommand is still empty if the failure happened before the main command was
                // built.
                TheCommand.Add(ourcommand);
                TheResult.Add(e.Message);
                retstat = false;
            }
            finally
            {
                // Runs on both success and failure, so the runspace is disposed before the method
                // returns.
                if (runspace != null)
                    runspace.Dispose();
            }

            return retstat;
        }

        /// <summary>
        /// Linear search that returns the first item with equal Pid and Name, or null when coll is
        /// null or nothing matches. An item with a null Name throws inside the loop; the empty
        /// catch then returns null without checking later items.
        /// </summary>
        public VirtualProcessItem FindByPid(ObservableCollection<VirtualProcessItem> coll, int Pid, String Name)
        {
            VirtualProcessItem Ventry = null;

            if (coll != null)
            {
                try
                {
                    foreach (VirtualProcessItem item in coll)
                    {
                        if (item.Pid == Pid && item.Name.Equals(Name))
                        { return item; }
                    }
                }
                catch { }
            }
            return Ventry;
        }
        /// <summary>
        /// Parallel log of commands run and their outcomes. Nothing here clears them, so they grow
        /// across calls on one instance.
        /// </summary>
        public List<String> TheCommand = new List<string>();
        public List<String> TheResult = new List<string>();
    }
}
