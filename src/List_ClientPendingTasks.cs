/*
 * Reads App-V client pending task entries from the machine-wide and the current-user registry
 * keys. Each value becomes a ClientPendingTask paired with its value name, and a multi-string
 * value becomes one task per string. GetCollection fills two local lists and assigns them to the
 * public fields only at the end. It reports progress once after the machine key and again at max
 * when both keys are done.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Management.Automation;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace AppV_Manage
{
    public class List_ClientPendingTasks
    {
        /// <summary>
        /// Entries read from HKEY_LOCAL_MACHINE; each GetCollection call replaces the whole list.
        /// </summary>
        public List<ClientPendingTask> CurrentGlobalList = new List<ClientPendingTask>();
        public List<ClientPendingTask> CurrentUserList = new List<ClientPendingTask>();

        /// <summary>
        /// start is the caller's progress position and max the final value. The midpoint report is
        /// start + max/2, so start 10 and max 40 gives 30. Returns true only if both keys were read
        /// without an exception.
        /// </summary>
        public bool GetCollection(BackgroundWorker worker, int start, int max)
        {
            bool retval = false;

            MainWindow.DumpToTextLog(8, "Begin Pending Task Collection");

            List<ClientPendingTask> ipl = new List<ClientPendingTask>();
            List<ClientPendingTask> upl = new List<ClientPendingTask>();

            CurrentUserList.Clear();

            try
            {
                // The key is opened read-only. A missing key gives null, which leaves the list
                // empty and is not treated as a failure.
                RegistryKey Pending = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\AppV\Client\PendingTasks", false);
                if (Pending != null)
                {
                    string[] names = Pending.GetValueNames();
                    if (names != null)
                    {
                        foreach (string name in names)
                        {
                            // A REG_MULTI_SZ value comes back as string[], and each element
                            // becomes its own task under the same value name. Any other value type
                            // falls through to ToString below.
                            string[] vals = Pending.GetValue(name) as string[];
                            if (vals != null)
                            {
                                foreach (string e in vals)
                                {
                                    ClientPendingTask k = new ClientPendingTask(name, e);
                                    ipl.Add(k);
                                }
                            }
                            else
                            {
                                // A non-string value is stored as its text form; for example, a
                                // DWORD 5 becomes "5".
                                string val = Pending.GetValue(name).ToString();
                                if (val != null)
                                {
                                    ClientPendingTask k = new ClientPendingTask(name, val);
                                    ipl.Add(k);
                                }

                            }
                        }
                    }
                }
                // Integer division: an odd max such as 7 adds 3.
                worker.ReportProgress(start + (max / 2));

                RegistryKey uPending = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\AppV\Client\PendingTasks", false);
                if (uPending != null)
                {
                    string[] names = uPending.GetValueNames();
                    if (names != null)
                    {
                        foreach (string name in names)
                        {
                            string[] vals = uPending.GetValue(name) as string[];
                            if (vals != null)
                            {
                                foreach (string e in vals)
                                {
                                    ClientPendingTask k = new ClientPendingTask(name, e);
                                    upl.Add(k);
                                }
                            }
                            else
                            {
                                string val = uPending.GetValue(name).ToString();
                                if (val != null)
                                {
                                    ClientPendingTask k = new ClientPendingTask(name, val);
                                    upl.Add(k);
                                }

                            }
                        }
                    }
                }
                retval = true;
            }
            catch
            {
                // Tasks read before the exception are still published, because the local lists are
                // assigned after this block whatever the outcome.
                retval = false;
            }

            // Both lists are replaced even on failure, so callers see partial data together with a
            // false result.
            CurrentGlobalList = ipl;
            CurrentUserList = upl;

            worker.ReportProgress(max);

            MainWindow.DumpToTextLog(8, "End Pending Task Collection");

            return retval;
        }
    }
}
