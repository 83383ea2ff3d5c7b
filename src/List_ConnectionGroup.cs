/*
 * Builds the App-V connection group list. It runs Get-AppvClientConnectionGroup -All in a
 * PowerShell runspace and maps each result to a ConnectionGroupItem. It then fills that item's
 * member packages from the group's PackageGroupDescriptorTemplate.xml in the client catalog.
 * Member names missing from the template are filled in from a second PowerShell query for the
 * group's packages. TheCommand and TheResult gather the text of each command run and its outcome,
 * and are reset on every GetCollection call. Failures reading optional properties or members are
 * logged and skipped, while a failed runspace, group query or required field ends the run with
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management.Automation;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;

namespace AppV_Manage
{
    /// <summary>
    /// One member package of a connection group as read from the descriptor template. Order is its
    /// zero-based position in file order, and AllowAnyVersion marks a VersionId of "*".
    /// </summary>
    public class ConnItem
    {
        public string PackageId { get; set; }

        public string VersionId { get; set; }

        public string DisplayVersionId { get; set; }

        public string Name { get; set; }

        public bool IsOptionalItem { get; set; }

        public bool AllowAnyVersion { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Both flags start false, so a template entry missing IsOptional or with a concrete
        /// version keeps these values.
        /// </summary>
        public ConnItem ()
        {
            IsOptionalItem = false;
            AllowAnyVersion = false;
        }
    }

    /// <summary>
    /// Group state returned by PowerShell plus its member packages. Any optional property that
    /// can't be read keeps its default value.
    /// </summary>
    public class ConnectionGroupItem
    {
        /// <summary>
        /// The constructor makes this non-null. GetCollection replaces it with the list read from
        /// the template, which can be empty.
        /// </summary>
        public List<ConnItem> ConnItemList;
        public string Name { get; set; }

        public string GroupId { get; set; }

        public string VersionId { get; set; }

        // User rights to use
        public bool IsEnabledToUser { get; set; }

        // Global rights to use
        public bool IsEnabledGlobally { get; set; }

        public bool InUse { get; set; }

        public bool UserPending { get; set; }

        // Update at the group level; will it be available for global users?
        public bool GlobalPending { get; set; }

        /// <summary>
        /// Two-character code built by updatePendingStateField, which must run after UserPending
        /// and GlobalPending are set or the code will be stale.
        /// </summary>
        public string PendingState { get; set; }

        // Percent of files that are currently loaded for this group
        public uint PercentLoaded { get; set; }

        public uint Priority { get; set; }

        public ConnectionGroupItem()
        {
            ConnItemList = new List<ConnItem>();
        }

        /// <summary>
        /// The first character is "U" or a space and the second is "G" or a space. UserPending only
        /// gives "U ", both flags give "UG" and neither gives two spaces, so the field is always
        /// two characters wide.
        /// </summary>
        public void updatePendingStateField()
        {
            string s;
            if (UserPending)
            {
                s = "U";
            }
            else
            {
                s = " ";
            }

            if (GlobalPending)
            {
                s = s + "G";
            }
            else
            {
                s = s + " ";
            }

            PendingState = s;
        }
    }    

    // -------------------------------------------------------
    // The collection class responsible for building the Connection Group list
    class List_ConnectionGroup
    {
        // ----- LIST data
        public List<ConnectionGroupItem> pList = new List<ConnectionGroupItem>();

        /// <summary>
        /// Each PowerShell command run during a collection is appended, including one entry per
        /// group member query. The text added on failure may repeat an earlier entry.
        /// </summary>
        public List<string> TheCommand = new List<string>();
        public List<string> TheResult = new List<string>();

        public List_ConnectionGroup()
        {
        }

        // ===============================================
        // GetCollection -- set the currently stored MAV - Group Item
        public bool GetCollection(ObservableCollection<ConnectionGroupItem> coll, string invokestring, BackgroundWorker worker, int curr, int max)
        {
            bool retval = true;
            string cString = "";

            // New lists are made for each run so entries from a previous collection don't carry
            // over.
            TheCommand = new List<string>();
            TheResult = new List<string>();
            Runspace rs = null;

            try
            {
                coll.Clear();

                MainWindow.DumpToTextLog(8, "Begin ConnectionGroup Collection");

                // Create a set of commands to execute.
                rs = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                rs.Open();

                if (invokestring != null)
                {
                    // add commands to the shell
                    RunspaceInvoke invoker = new RunspaceInvoke(rs);
 
                    invoker.Invoke(invokestring);
                }

                Pipeline pipeline = rs.CreatePipeline();
                Command getcmd = new Command("Get-AppvClientConnectionGroup");
                // Adding a parameter by name with no value passes -All as a switch. cString is a
                // readable copy built by hand for the log.
                getcmd.Parameters.Add("All");
                pipeline.Commands.Add(getcmd);
                cString = getcmd.CommandText + " -All";

                // Execute the commands
                Collection<PSObject> results = pipeline.Invoke();
                MainWindow.DumpToTextLog(9, "DetermineConnGroups_ViaPS:  num results=" + results.Count);
                // Recorded only after the query succeeds; the catch block records the same text
                // with the error instead.
                TheCommand.Add(cString);
                TheResult.Add(results.Count + " groups returned");

                //----- Advance Progress
                if (curr < max)
                {
                    curr++;
                }
                worker.ReportProgress(curr);

                // Same progress scheme as the publishing server list. With curr 5, max 25 and 4
                // groups, step is 5 and the reports are 10, 15, 20 and 25.
                double i = (double)curr;
                double step = 1;
                if (results.Count > 0)
                {
                    step = ((double)max - i) / results.Count;
                }

                foreach (var r in results)
                {
                    MainWindow.DumpToTextLog(9, "CG Item read");

                    ConnectionGroupItem ci = new ConnectionGroupItem();
                    // Name, GroupId and VersionId are required. A missing property or null value
                    // throws and ends the whole collection through the outer catch.
                    ci.Name = r.Members["Name"].Value.ToString();
                    ci.GroupId = r.Members["GroupId"].Value.ToString();
                    ci.VersionId = r.Members["VersionId"].Value.ToString();

                    try
                    {
                        // The empty catch leaves the default false; Convert.ToBoolean also returns
                        // false for a null value.
                        ci.IsEnabledToUser = Convert.ToBoolean(r.Members["IsEnabledToUser"].Value);
                    }
                    catch { }

                    try
                    {
                        ci.IsEnabledGlobally = Convert.ToBoolean(r.Members["IsEnabledGlobally"].Value);
                    }
                    catch { }

                    try
                    {
                        ci.InUse = Convert.ToBoolean(r.Members["InUse"].Value);
                    }
                    catch { }

                    try
                    {
                        // Set explicitly in the catch so that updatePendingStateField below sees a
                        // defined value.
                        ci.UserPending = Convert.ToBoolean(r.Members["UserPending"].Value);
                    }
                    catch
                    {
                        // PS may not return a value to us; leave as default
                        ci.UserPending = false;
                    }

                    try
                    {
                        ci.GlobalPending = Convert.ToBoolean(r.Members["GlobalPending"].Value);
                    }
                    catch
                    {
                        // PS may not return a value to us; leave as default
                        ci.GlobalPending = false;
                    }

                    try
                    {
                        // A null value converts to 0; a value that doesn't fit an unsigned 32-bit
                        // number throws and leaves the default 0.
                        ci.PercentLoaded = Convert.ToUInt32(r.Members["PercentLoaded"].Value);
                    }
                    catch { }

                    try
                    {
                        ci.Priority = Convert.ToUInt32(r.Members["Priority"].Value);
                    }
                    catch { }

                    // Runs after both pending flags have been read, so PendingState matches them.
                    ci.updatePendingStateField();

                    try
                    {
                        // this one may not be found in the system registry
                        // wait until the PackageGroupDescriptor.xml file is 
                        // found before reporting the error
                        try
                        {
                            // Always returns a list, which is empty if neither template path
                            // yields a package element.
                            List<ConnItem> ilist = GetThisGroups_PackagesFromXMLTemplate(ci.GroupId, ci.VersionId);


                            // The package Name DisplayName field is not available via the
                            // XML Tempate File, but we need it to intelligently display to
                            // the user which package is chosen from the list.
                            //
                            // We will retrieve the packages of this group and query them to get the
                            // proper Name string to use as the PackageName, and update our ConnectionGroupItem
                            // with this detail.
                            Collection<PSObject> pkglist = GetThisGroups_Packages(r, invokestring);
                            // GetThisGroups_Packages returns an empty collection rather than null
                            // when its query fails, so the Count check is what skips the name
                            // fill-in in that case.
                            if (pkglist != null)
                            {
                                if (pkglist.Count > 0)
                                {
                                    foreach (ConnItem cnt in ilist)
                                    {
                                        // Only members whose template had no DisplayName are
                                        // looked up. GetAttribute returns null when the attribute
                                        // is absent.
                                        if ((cnt.Name == null) || (cnt.Name.Length == 0))
                                        {
                                            // Search for this PkgId within our pkglist
                                            foreach (var q in pkglist)
                                            {
                                                // String.Equals is an ordinal, case-sensitive
                                                // comparison of the two IDs' text. The loop doesn't
                                                // stop at a match, so if several packages match, the
                                                // last one sets the name.
                                                if (q.Members["PackageId"].Value.ToString().Equals(cnt.PackageId))
                                                {
                                                    // If a returned package lacks PackageId or Name, the
                                                    // exception skips the assignment of ilist. The group
                                                    // is then added with the empty member list from its
                                                    // constructor.
                                                    cnt.Name = q.Members["Name"].Value.ToString();
                                                }
                                            }
                                        }
                                    }

                                }
                            }


                            // Repopulate the list to dump back into our object.
                            ci.ConnItemList = ilist;

                        }
                        catch (Exception e1)
                        {
                            // We need to know why the failure occurs.  File not found?  IO Exception?
                            MainWindow.DumpToTextLog(1, "Debug GetPackages test failed. " + e1.Message);
                        }

                    }
                    catch (Exception ex)
                    {
                        // just dump it and continue
                        MainWindow.DumpToTextLog(2, "WARNING Registry mismatch for MAV Group: " + ci.GroupId + "_" + ci.VersionId + " : " + ex.Message);
                    }

                    // Every group that gets past the required fields is added, even when its
                    // member lookup failed.
                    coll.Add(ci);
                    MainWindow.DumpToTextLog(5, "CG Item added " + ci.Name);

                    i += step;
                    worker.ReportProgress((int)i);
                }
            }
            catch (Exception er)
            {
                MainWindow.DumpToTextLog(1, "ConnectionGroup ERROR = " + er.Message);
                TheCommand.Add(cString);
                TheResult.Add(er.Message);

                retval = false;
            }
            finally
            {
                if (rs != null)
                {
                    rs.Dispose();
                }
            }

            worker.ReportProgress(max);

            return retval;
        }

        /// <summary>
        /// Tries the default ProgramData catalog path first and then the install root reported by
        /// MainWindow.Get_ClientConfigPackageInstallRoot. In both paths, GroupId and VersionId are
        /// each wrapped in braces as folder names, as in
        /// PackageGroups\{g}\{v}\PackageGroupDescriptorTemplate.xml.
        /// </summary>
        private List<ConnItem> GetThisGroups_PackagesFromXMLTemplate(string GroupId, string VersionId)
        {
            List<ConnItem> pIL = new List<ConnItem>();

            string cFile = @"C:\ProgramData\Microsoft\AppV\Client\Catalog\PackageGroups\{" + GroupId + @"}\{" + VersionId + @"}\PackageGroupDescriptorTemplate.xml";

            // Test for override of pathway to AppV install - it may not be installed on System Drive.
            string inpath = MainWindow.Get_ClientConfigPackageInstallRoot();
            string Try2 = inpath + @"\Client\Catalog\PackageGroups\{" + GroupId + @"}\{" + VersionId + @"}\PackageGroupDescriptorTemplate.xml";

            // The second path is read only when the first yields no package element. A false
            // result means nothing was added, so pIL is still empty at that point.
            if (!ProcessConfigFile(cFile, pIL))
            {
                ProcessConfigFile(Try2, pIL);
            }

            return pIL;
        }

        /// <summary>
        /// Appends each package element of one template file to cis, and returns true once at least
        /// one was added. Any exception, from a missing file to malformed XML, is swallowed. A file
        /// that fails partway therefore still returns true with the packages read before the error.
        /// </summary>
        private bool ProcessConfigFile(string file, List<ConnItem> cis)
        {
            bool retval = false;

            try
            {
                StreamReader re = new StreamReader(file);
                XmlReader r = XmlReader.Create(re);


                while (r.Read())
                {
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The name is compared case-insensitively, and XmlReader.Name includes
                            // the prefix, so both Package and appv:Package are matched.
                            if (r.Name.ToUpper().Equals("PACKAGE") || (r.Name.ToUpper().Equals("APPV:PACKAGE")))
                            {
                                // we found it
                                ConnItem thisitem = new ConnItem();
                                thisitem.PackageId = r.GetAttribute("PackageId");
                                thisitem.VersionId = r.GetAttribute("VersionId");
                                // The raw VersionId, including "*", is kept for display.
                                thisitem.DisplayVersionId = thisitem.VersionId;

                                try
                                {
                                    thisitem.Name = r.GetAttribute("DisplayName");
                                }
                                catch
                                {
                                    thisitem.Name = "";
                                }

                                try
                                {
                                    thisitem.IsOptionalItem = Convert.ToBoolean(r.GetAttribute("IsOptional"));
                                }
                                catch
                                {
                                    thisitem.IsOptionalItem = false;
                                }

                                // A Package element without a VersionId attribute throws here,
                                // which stops reading the rest of the file through the outer
                                // catch.
                                if (thisitem.VersionId.Equals("*"))
                                {
                                    thisitem.AllowAnyVersion = true;
                                }
                                else
                                {
                                    thisitem.AllowAnyVersion = false;
                                }

                                // The count before adding gives a zero-based order: the first
                                // package is 0, the next 1, and so on.
                                thisitem.Order = cis.Count;

                                cis.Add(thisitem);

                                retval = true;
                            }
                            break;

                        // Every node other than a matching element is passed over.
                        case XmlNodeType.Attribute:
                            break;

                        case XmlNodeType.Whitespace:
                            break;

                        case XmlNodeType.EndElement:
                            break;
                    }
                }

                r.Close();
                re.Close();

            }
            catch { }

            return retval;
        }

        /// <summary>
        /// Opens a separate runspace per group, runs the optional setup string, then asks
        /// PowerShell for that group's packages. It appends the command text and the count or error
        /// to TheCommand and TheResult. On failure it returns the empty collection created at the
        /// start.
        /// </summary>
        private Collection<PSObject> GetThisGroups_Packages(PSObject groupObject, string invokestring )
        {
            string cString = "";
            Collection<PSObject> results = new Collection<PSObject>();
            Runspace rs = null;

            try
            {

                // Create a runspace to execute the commands
                // and add PowerShell Script ot the pipeline.
                rs = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                rs.Open();

                if (invokestring != null)
                {
                    // add commands to the shell
                    RunspaceInvoke invoker = new RunspaceInvoke(rs);

                    invoker.Invoke(invokestring);
                }

                Pipeline pipeline = rs.CreatePipeline();
                // Text built only for the command log; the command actually run below takes the
                // IDs as parameters.
                cString = "(Get-AppvClientConnectionGroup -GroupId " + groupObject.Members["GroupId"].Value.ToString() + " -VersionId " + groupObject.Members["VersionId"].Value.ToString() + " -All).GetPackages()";
                // The second argument marks the text as a script. GroupId and VersionId are bound
                // to its param block instead of being spliced into the script text.
                Command pkgcmd = new Command("param($GroupId, $VersionId) (Get-AppvClientConnectionGroup -GroupId $GroupId -VersionId $VersionId -All).GetPackages()", true);
                pkgcmd.Parameters.Add("GroupId", groupObject.Members["GroupId"].Value);
                pkgcmd.Parameters.Add("VersionId", groupObject.Members["VersionId"].Value);
                pipeline.Commands.Add(pkgcmd);

                // Execute the commands
                results = pipeline.Invoke();

                MainWindow.DumpToTextLog(9, "DetermineConnGroupMembers_ViaPS:  num results=" + results.Count);
                TheCommand.Add(cString);
                TheResult.Add(results.Count + " packages returned");


            }
            catch (Exception er)
            {
                MainWindow.DumpToTextLog(1, "ConnectionGroup Member ERROR = " + er.Message);
                TheCommand.Add(cString);
                TheResult.Add(er.Message);
            }
            finally
            {
                if (rs != null)
                {
                    // The runspace is disposed whether the package query succeeded or failed.
                    rs.Dispose();
                }
            }

            return results;
        }

    }
}
