/*
 * Reads every App-V client package with Get-AppvClientPackage -All in a new PowerShell runspace
 * and adds one PkgItem per result to the caller's collection, reporting progress on the
 * BackgroundWorker as it goes. An optional script runs first in the same runspace, so anything it
 * sets up is there when the cmdlet runs. Progress starts at curr, moves one step once the query
 * returns, then shares the rest up to max evenly across the packages, and is set to max at the end
 * whether or not the read worked.
 */
using System;
using System.ComponentModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;

namespace AppV_Manage
{
    // -------------------------------------------------------
    // The collection class responsible for building the Client Package list
    public class List_ClientPkg
    {
        /// <summary>
        /// Filled on each call for the caller to show: TheCommand gets the command as typed and
        /// TheResult gets the package count or the error message.
        /// </summary>
        public string TheCommand = "";
        public string TheResult = "";

        // ===============================================
        // GetCollection -- build the client package collection from Get-AppvClientPackage -All
        public bool GetCollection(ObservableCollection<PkgItem> coll, string invokestring, BackgroundWorker worker, int curr, int max)
        {
            bool retval = true;
            Runspace rs = null;

            try
            {
                // The collection is emptied before anything can fail, so after an error it holds
                // only the packages added before it.
                coll.Clear();

                MainWindow.DumpToTextLog(8, "Begin Client Package Collection");

                // Create a set of commands to execute.
                rs = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                rs.Open();

                // When invokestring is null, no setup script runs and the cmdlet runs in a bare
                // runspace.
                if (invokestring != null)
                {
                    // add commands to the shell
                    RunspaceInvoke invoker = new RunspaceInvoke(rs);

                    invoker.Invoke(invokestring);
                }

                Pipeline pipeline = rs.CreatePipeline();
                Command getcmd = new Command("Get-AppvClientPackage");
                getcmd.Parameters.Add("All");
                pipeline.Commands.Add(getcmd);
                // CommandText holds only the cmdlet name, so the switch is added to the shown text
                // by hand.
                TheCommand = getcmd.CommandText + " -All";

                // Execute the commands
                Collection<PSObject> results = pipeline.Invoke();
                MainWindow.DumpToTextLog(9, "DetermineClientPkgs_ViaPS:  num results=" + results.Count);
                TheResult = results.Count + " packages returned";

                //----- Advance Progress
                if (curr < max)
                {
                    // The finished query counts as one step, but curr never goes past max.
                    curr++;
                }
                worker.ReportProgress(curr);

                double i = (double)curr;
                double step = 1;
                if (results.Count > 0)
                {
                    // The remaining range is split over the packages. With curr 10, max 100 and 30
                    // results, step is 3 and progress goes 13, 16 and so on up to 100. With no
                    // results, step stays 1 and the loop never runs.
                    step = ((double)max - i) / results.Count;
                }

                foreach (var r in results)
                {
                    MainWindow.DumpToTextLog(9, "Client Pkg Item read");

                    PkgItem pi = new PkgItem();
                    // Name, PackageId and VersionId are required. A missing member stops the whole
                    // collection through the outer catch.
                    pi.Name = r.Members["Name"].Value.ToString();
                    pi.PackageId = r.Members["PackageId"].Value.ToString();
                    pi.VersionId = r.Members["VersionId"].Value.ToString();
                    pi.IsAtClient = true;

                    try
                    {
                        // A missing member makes Members return null, so .Value throws and the
                        // catch stores an empty string instead.
                        pi.Version = Convert.ToString(r.Members["Version"].Value);
                    }
                    catch
                    {
                        pi.Version = "";
                    }

                    try
                    {
                        // The source path the package was added from; it is matched against the
                        // UNC list's FilePathName.
                        pi.UNCPath = Convert.ToString(r.Members["Path"].Value);
                    }
                    catch
                    {
                        pi.UNCPath = "";
                    }

                    try
                    {
                        // For these flags and sizes, a missing or unconvertible value leaves the
                        // PkgItem field as it was.
                        pi.IsPublishedGlobally = Convert.ToBoolean(r.Members["IsPublishedGlobally"].Value);
                    }
                    catch { }

                    try
                    {
                        pi.IsPublishedToUser = Convert.ToBoolean(r.Members["IsPublishedToUser"].Value);
                    }
                    catch { }

                    try
                    {
                        pi.InUse = Convert.ToBoolean(r.Members["InUse"].Value);
                    }
                    catch { }

                    try
                    {
                        pi.IsLoading = Convert.ToBoolean(r.Members["IsLoading"].Value);
                    }
                    catch { }

                    try
                    {
                        pi.HasAssetIntelligence = Convert.ToBoolean(r.Members["HasAssetIntelligence"].Value);
                    }
                    catch { }

                    try
                    {
                        pi.PackageSize = Convert.ToUInt64(r.Members["PackageSize"].Value);
                    }
                    catch { }

                    try
                    {
                        pi.PercentLoaded = Convert.ToUInt32(r.Members["PercentLoaded"].Value);
                    }
                    catch { }

                    try
                    {
                        pi.UserPending = Convert.ToBoolean(r.Members["UserPending"].Value);
                    }
                    catch
                    {
                        // PS may not return a value to us; leave as default
                        pi.UserPending = false;
                    }

                    try
                    {
                        pi.GlobalPending = Convert.ToBoolean(r.Members["GlobalPending"].Value);
                    }
                    catch
                    {
                        // PS may not return a value to us; leave as default
                        pi.GlobalPending = false;
                    }
                    // This runs only after both pending flags are set, so it sees their final
                    // values.
                    pi.updatePendingStateField();

                    // Same two-character flag as the repair list: "U" or a space, then "G" or a
                    // space.
                    pi.PubState = (pi.IsPublishedToUser ? "U" : " ") + (pi.IsPublishedGlobally ? "G" : " ");

                    coll.Add(pi);
                    MainWindow.DumpToTextLog(5, "Client Pkg Item added " + pi.Name);

                    // i is a double so that fractional steps add up. For example, with a step of
                    // 0.5, reported progress goes 10, 11, 11, 12, because the cast truncates.
                    i += step;
                    worker.ReportProgress((int)i);
                }
            }
            catch (Exception er)
            {
                MainWindow.DumpToTextLog(1, "ClientPkgs ERROR = " + er.Message);
                TheResult = er.Message;
                retval = false;
            }
            finally
            {
                // The runspace is disposed on success and on failure.
                if (rs != null)
                {
                    rs.Dispose();
                }
            }

            // Progress is set to max even after an error, so the bar always ends full.
            worker.ReportProgress(max);

            // The result is false only when an exception reached the outer catch. In that case
            // TheResult holds its message.
            return retval;
        }
    }
}
