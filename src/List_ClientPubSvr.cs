/*
 * Runs Get-AppvPublishingServer in a fresh PowerShell runspace and turns each returned object into
 * a PubSvrItem added to the caller's observable collection. An optional invokestring is run first
 * in the same runspace, so anything it loads or defines is available to the query. TheCommand and
 * TheResult keep the command text and either a count summary or the error message for display.
 * Progress advances from curr to max in equal steps per server, and the runspace is disposed on
 * every path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management.Automation;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;

namespace AppV_Manage
{
    /// <summary>
    /// Flat holder for one publishing server's global and per-user refresh settings, filled by
    /// List_ClientPubSvr.GetCollection. Flags fall back to false, intervals to 0 and units to an
    /// empty string when the property can't be read.
    /// </summary>
    public class PubSvrItem
    {
        // GUID of Publishing Server; non-calculated field
        public string Id { get; set; }

        public string Name { get; set; }

        // URL of Publishing Server
        public string Url { get; set; }

        // Parameter to indicate if this is an automatic refresh item
        public bool GlobalEnabled { get; set; }

        // Global Logon Refresh setting
        public bool GlobalLogonRefresh { get; set; }

        // Global Automatic Refresh Interval
        public uint GlobalPerodicRefreshInterval { get; set; }

        // Global Publish server refresh units
        public string GlobalPerodicRefreshIntervalUnit { get; set; }

        /// <summary>
        /// User-scope counterpart of GlobalEnabled, read from the UserRefreshEnabled property.
        /// </summary>
        public bool UserEnabled { get; set; }

        public bool UserLogonRefresh { get; set; }

        /// <summary>
        /// Read from UserRefreshInterval; set to 0 when missing or not convertible to an unsigned
        /// number.
        /// </summary>
        public uint UserPerodicRefreshInterval { get; set; }

        /// <summary>
        /// Text of UserRefreshIntervalUnit, or an empty string when reading it fails.
        /// </summary>
        public string UserPerodicRefreshIntervalUnit { get; set; }
    }

    // -------------------------------------------------------
    // The collection class responsible for building the Client PubSvrss list
    public class List_ClientPubSvr
    {
        // ----- LIST data
        public List<PubSvrItem> pubsvrList = new List<PubSvrItem>();

        /// <summary>
        /// Command text of the last query, set before the pipeline runs, so it is filled even when
        /// the query then fails.
        /// </summary>
        public string TheCommand = "";
        /// <summary>
        /// A count sentence on success, or the exception message on failure.
        /// </summary>
        public string TheResult = "";


        // ===============================================
        // GetCollection -- build the Publishing Server collection
        public bool GetCollection(ObservableCollection<PubSvrItem> coll, string invokestring, BackgroundWorker worker, int curr, int max)
        {
            // Only the outer catch turns this false; failures on individual optional properties
            // are absorbed per field.
            bool retval = true;
            Runspace rs = null;

            try
            {
                // Cleared before anything else, so a failed run leaves the collection empty or
                // holding only the servers added before the error.
                coll.Clear();

                MainWindow.DumpToTextLog(8, "Begin Client PubSvr Collection");

                // Create a set of commands to execute.
                rs = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                rs.Open();

                if (invokestring != null)
                {
                    // add commands to the shell
                    RunspaceInvoke invoker = new RunspaceInvoke(rs);

                    // Output of the setup string is discarded; it only prepares the runspace for
                    // the pipeline below.
                    invoker.Invoke(invokestring);
                }

                Pipeline pipeline = rs.CreatePipeline();
                Command getcmd = new Command("Get-AppvPublishingServer");
                pipeline.Commands.Add(getcmd);
                TheCommand = getcmd.CommandText;

                // Execute the commands
                Collection<PSObject> results = pipeline.Invoke();

                // The "{0,-1}" format has a minimum width of 1, so it prints the bare count, as in
                // "3 Publishing Servers returned.".
                TheResult = String.Format("{0,-1}", results.Count) + " Publishing Servers returned.";
  
                //----- Advance Progress
                if (curr < max)
                {
                    // One step is spent on the query itself, but curr is never pushed past max.
                    curr++;
                }
                worker.ReportProgress(curr);

                // The remaining range is split evenly across results. With curr 10 after the bump,
                // max 50 and 4 servers, step is 10 and the reports are 20, 30, 40 and 50. With no
                // results the loop doesn't run and step is unused.
                double i = (double)curr;
                double step = 1;
                if (results.Count > 0)
                {
                    step = ((double)max - i) / results.Count;
                }

                foreach (var r in results)
                {
                    MainWindow.DumpToTextLog(9, "Client PubSvr Item read");

                    PubSvrItem pi = new PubSvrItem();
                    // Name, Id and URL are read without a guard. A missing property or null value
                    // throws here, which ends the whole run through the outer catch with false and
                    // keeps only the earlier servers in coll.
                    pi.Name = r.Members["Name"].Value.ToString();
                    pi.Id = r.Members["Id"].Value.ToString();
                    pi.Url = r.Members["URL"].Value.ToString();
                    try
                    {
                        // Comparing the upper-cased text to "TRUE" accepts both a Boolean True and
                        // the string "true". A null value converts to an empty string and gives
                        // false, while a missing member throws and also lands on false.
                        if (Convert.ToString(r.Members["GlobalRefreshEnabled"].Value).ToUpper().Equals("TRUE"))
                        {
                            pi.GlobalEnabled = true;
                        } else
                        {
                            pi.GlobalEnabled = false;
                        }
                    }
                    catch
                    {
                        pi.GlobalEnabled = false;
                    }

                    try
                    {
                        if (Convert.ToString(r.Members["UserRefreshEnabled"].Value).ToUpper().Equals("TRUE"))
                        {
                            pi.UserEnabled = true;
                        }
                        else
                        {
                            pi.UserEnabled = false;
                        }
                    }
                    catch
                    {
                        pi.UserEnabled = false;
                    }

                    try
                    {
                        if (Convert.ToString(r.Members["GlobalRefreshOnLogon"].Value).ToUpper().Equals("TRUE"))
                        {
                            pi.GlobalLogonRefresh = true;
                        }
                        else
                        {
                            pi.GlobalLogonRefresh = false;
                        }
                    }
                    catch
                    {
                        pi.GlobalLogonRefresh = false;
                    }

                    try
                    {
                        if (Convert.ToString(r.Members["UserRefreshOnLogon"].Value).ToUpper().Equals("TRUE"))
                        {
                            pi.UserLogonRefresh = true;
                        }
                        else
                        {
                            pi.UserLogonRefresh = false;
                        }
                    }
                    catch
                    {
                        pi.UserLogonRefresh = false;
                    }

                    try
                    {
                        // A null value converts to 0; a negative or non-numeric value throws and
                        // falls back to 0.
                        pi.GlobalPerodicRefreshInterval = Convert.ToUInt32(r.Members["GlobalRefreshInterval"].Value);
                    }
                    catch
                    {
                        pi.GlobalPerodicRefreshInterval = 0;
                    }

                    try
                    {
                        pi.UserPerodicRefreshInterval = Convert.ToUInt32(r.Members["UserRefreshInterval"].Value);
                    }
                    catch
                    {
                        pi.UserPerodicRefreshInterval = 0;
                    }


                    try
                    {
                        // A null value gives an empty string; only a missing member reaches the
                        // catch.
                        pi.GlobalPerodicRefreshIntervalUnit = Convert.ToString(r.Members["GlobalRefreshIntervalUnit"].Value);
                    }
                    catch
                    {
                        pi.GlobalPerodicRefreshIntervalUnit = "";
                    }


                    try
                    {
                        pi.UserPerodicRefreshIntervalUnit = Convert.ToString(r.Members["UserRefreshIntervalUnit"].Value);
                    }
                    catch
                    {
                        pi.UserPerodicRefreshIntervalUnit = "";
                    }


                    // Items are added one at a time, so bound views grow while the loop runs.
                    coll.Add(pi);
                    MainWindow.DumpToTextLog(5, "Client  PubSvr Item added " + pi.Name);

                    i += step;
                    // The running total is a double and the cast truncates, so fractional steps
                    // accumulate instead of being lost each time.
                    worker.ReportProgress((int)i);
                }
            }
            catch (Exception er)
            {
                MainWindow.DumpToTextLog(1, "ClientPubSvrs ERROR = " + er.Message);
                TheResult = er.Message;
                retval = false;
            }
            finally
            {
                if (rs != null)
                {
                    // Disposing closes the runspace on both the success and the error path.
                    rs.Dispose();
                }
            }

            // Progress always ends at max, whether the run succeeded or not.
            worker.ReportProgress(max);

            return retval;
        }
    }
}
