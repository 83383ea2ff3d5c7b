using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

namespace AppV_Manage
{
    /// <summary>
    /// One App-V debug or analytic event log (channel), such as "Microsoft-AppV-Client/Debug".
    /// Bookmark is the position of the last event read from it.
    /// </summary>
    public class EventDebugLogName
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public EventBookmark Bookmark;
    }

    /// <summary>
    /// Lists the App-V debug and analytic logs and reads or sets whether each is enabled, through
    /// wevtutil (as ClearEventLog does) and the event-log API. The UI indexes pList, the grid and
    /// its collection with the same index, so the list is kept in name order.
    /// </summary>
    public class List_EventDebugLogName
    {
        public List<EventDebugLogName> pList = new List<EventDebugLogName>();

        /// <summary>
        /// TheCommand and TheResult are filled as pairs, one per command run, and each call that
        /// runs commands starts them empty, because the callers log every entry after each call.
        /// </summary>
        public List<String> TheCommand = new List<string>();
        public List<String> TheResult = new List<string>();

        /// <summary>Set by the main window from its own check; a log is changed through runas when false.</summary>
        public bool IsUserAnAdmin = false;

        public List_EventDebugLogName() { }

        /// <summary>
        /// Rebuilds pList from "wevtutil el": every log whose name starts with "Microsoft-AppV" and
        /// ends in "/Debug" or "/Analytic". The enabled state is read later, per log, by
        /// GetEventDebugLogEnablement. Returns false when wevtutil cannot be run.
        /// </summary>
        public bool GetCollection(BackgroundWorker worker, int startpct, int endpct)
        {
            bool retstat = true;
            TheCommand.Clear();
            TheResult.Clear();
            if (worker != null) worker.ReportProgress(startpct);
            List<EventDebugLogName> newlist = new List<EventDebugLogName>();
            try
            {
                string output;
                string errors = RunWevtutil("el", out output);
                foreach (string line in output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = line.Trim();
                    if (name.StartsWith("Microsoft-AppV", StringComparison.OrdinalIgnoreCase) &&
                        (name.EndsWith("/Debug", StringComparison.OrdinalIgnoreCase) || name.EndsWith("/Analytic", StringComparison.OrdinalIgnoreCase)))
                    {
                        newlist.Add(new EventDebugLogName() { Name = name });
                    }
                }
                newlist.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                TheResult.Add(errors.Length > 0 ? errors : newlist.Count.ToString() + " App-V debug and analytic logs returned");
            }
            catch (Exception e)
            {
                MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "GetEventDebugLogNames ERROR = " + e.Message);
                TheResult.Add(e.Message);
                retstat = false;
            }
            pList = newlist;
            if (worker != null) worker.ReportProgress(endpct);
            return retstat;
        }

        /// <summary>
        /// Sets pList[i].Enabled from the log's configuration; a log whose configuration cannot be
        /// read counts as disabled.
        /// </summary>
        public void GetEventDebugLogEnablement(int i)
        {
            try
            {
                using (EventLogConfiguration config = new EventLogConfiguration(pList[i].Name))
                {
                    pList[i].Enabled = config.IsEnabled;
                }
            }
            catch
            {
                pList[i].Enabled = false;
            }
        }

        /// <summary>
        /// Enables or disables pList[i] with "wevtutil sl /e". /q answers the prompt that
        /// enabling a debug or analytic log clears it. Changing a log needs an administrator, so
        /// for any other user it runs through runas, as ClearEventLog does.
        /// </summary>
        public bool SetEventDebugLogEnablement(int i, bool enable)
        {
            TheCommand.Clear();
            TheResult.Clear();
            try
            {
                string output;
                string errors = RunWevtutil("sl \"" + pList[i].Name + "\" /e:" + (enable ? "true" : "false") + " /q", out output, IsUserAnAdmin == false);
                string result = errors + output;
                TheResult.Add(result.Length > 0 ? result : "OK");
                return errors.Length == 0;
            }
            catch (Exception e)
            {
                MainWindow.DumpToTextLog(DumpType.ErrorsOnly, "SetEventDebugLogEnablement ERROR = " + e.Message);
                if (TheResult.Count < TheCommand.Count) TheResult.Add(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs wevtutil hidden, records the command line in TheCommand, and returns what it wrote
        /// to standard error (empty on success), with standard output in output. With runas it
        /// runs elevated through the shell, which cannot redirect the output, so a non-zero exit
        /// code is the error and output is empty.
        /// </summary>
        private string RunWevtutil(string arguments, out string output, bool runas = false)
        {
            ProcessStartInfo pi = new ProcessStartInfo("wevtutil.exe", arguments);
            pi.WindowStyle = ProcessWindowStyle.Hidden;
            TheCommand.Add(pi.FileName + " " + pi.Arguments);
            if (runas)
            {
                pi.Verb = "runas";
                pi.UseShellExecute = true;
                using (Process p = Process.Start(pi))
                {
                    p.WaitForExit();
                    output = "";
                    return p.ExitCode != 0 ? "Exit code " + p.ExitCode.ToString() : "";
                }
            }
            pi.RedirectStandardOutput = true;
            pi.RedirectStandardError = true;
            pi.UseShellExecute = false;
            pi.CreateNoWindow = true;
            using (Process p = Process.Start(pi))
            {
                output = p.StandardOutput.ReadToEnd();
                string errors = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return errors.Trim();
            }
        }
    }
}
