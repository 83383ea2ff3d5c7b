/*
 * Gathers App-V client settings and RunVirtual registrations into two caller-owned observable
 * collections while reporting progress through a BackgroundWorker. GetCollection first runs
 * Get-AppvClientConfiguration in a private PowerShell runspace and turns each returned object into
 * a ClientConfigItem. It then reads the RunVirtual subkeys from the machine and current-user
 * hives. TheCommand and TheResult record the command that was run and a short outcome message for
 * the caller to show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;

namespace AppV_Manage
    {
    class List_ClientConfig
        {
        public List<ClientConfigItem> pList = new List<ClientConfigItem>();

        public string TheCommand = "";
        public string TheResult = "";

        public List_ClientConfig() { }


        /// <summary>
        /// Returns false only when the PowerShell part fails; registry read errors are swallowed
        /// and leave retVal true. The registry part runs even after a PowerShell failure, and
        /// progress always finishes at max.
        /// </summary>
        public bool GetCollection(ObservableCollection<ClientConfigItem> coll, ObservableCollection<RunVirtualEntry> rvcoll, string invokestring, BackgroundWorker worker, int curr, int max)
            {
            bool retVal = true;
            string runpath, runpath2;
            Microsoft.Win32.RegistryKey pthKey;
            Runspace myrunSpace = null;

            try
                {
                // coll is cleared here and rvcoll just before the registry step, so calling this
                // again replaces their contents instead of appending to them.
                coll.Clear();

                MainWindow.DumpToTextLog(8, "Begin Client Config Collection");


                myrunSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                myrunSpace.Open();

                // When given, the caller's script runs in the same runspace before the query, so
                // anything it sets up there is in effect for Get-AppvClientConfiguration; its
                // output is discarded.
                if(invokestring != null)
                    {
                    _ = new RunspaceInvoke(myrunSpace).Invoke(invokestring);
                    }


                Pipeline pipeline = myrunSpace.CreatePipeline();
                Command commandGetJobs = new Command("Get-AppvClientConfiguration");
                pipeline.Commands.Add(commandGetJobs);
                TheCommand = commandGetJobs.CommandText;
                Collection<PSObject> tempList = pipeline.Invoke();

                MainWindow.DumpToTextLog(9, "DetermineClientConfig_ViaPS:  num results=" + tempList.Count);
                TheResult = tempList.Count.ToString() + " Settings returned.";

                // Progress budget: curr steps once for the query, then the remaining span max -
                // curr is shared evenly across the results. With curr 2, max 12 and 4 results,
                // curr becomes 3 and tt2 is 2.25, and after truncation the loop reports 5, 7, 9
                // and 12.
                if (curr < max)
                    curr++;

                worker.ReportProgress(curr);
                double temp = curr;
                double tt2 = 1;
                if (tempList.Count > 0)
                    tt2 = (max - temp) / tempList.Count;


                foreach (PSObject o in tempList)
                    {
                    ClientConfigItem cn = new ClientConfigItem();

                    try
                        {
                        // Each member is read in its own try, so a missing or odd member leaves
                        // only that field as the new item had it, and the item is still added.
                        cn.setting = o.Members["Name"].Value.ToString();
                        }
                    catch { }
                    try
                        {
                        // A null setting makes this Equals call throw, which skips the value for
                        // that item.
                        if(cn.setting.Equals("ProcessesUsingVirtualComponents"))
                            {
                            string[] pArr = (string[])o.Members["Value"].Value;
                            if (pArr == null || pArr.Count() == 0)
                                cn.value = "";
                            else
                                {
                                // The array is joined as "{", then the items separated by ", ",
                                // then " }"; the length check puts a separator before every item
                                // except the first, so ["a","b"] becomes "{a, b }".
                                cn.value = "{";
                                foreach(string s in pArr)
                                    {
                                    if (cn.value.Length != 1)
                                        cn.value += ", ";
                                    cn.value += s;
                                    }
                                cn.value += " }";
                                }
                            }
                        else
                            if(o.Members["Value"] != null && o.Members["Value"].Value != null)
                                cn.value = o.Members["Value"].Value.ToString();
                            else
                                cn.value = "";
                        }
                    catch { }
                    try
                        {
                        // Convert.ToBoolean turns a null value into false.
                        cn.SetByGroupPolicy = Convert.ToBoolean(o.Members["SetByGroupPolicy"].Value);
                        }
                    catch { }

                    coll.Add(cn);
                    MainWindow.DumpToTextLog(5, "Item added " + cn.setting + " : " + cn.value);

                    temp += tt2;
                    worker.ReportProgress((int)temp);
                    }
                }
            catch (Exception e1)
                {
                // Any failure opening the runspace or running the query lands here; items added
                // before the failure stay in coll.
                MainWindow.DumpToTextLog(1, "ClientConfig ERROR = " + e1.Message);
                TheResult = e1.Message;
                retVal = false;
                }
            finally
                {
                if (myrunSpace != null)
                    myrunSpace.Dispose();
                }


            // Both paths are the same relative key; the first is read under HKEY_LOCAL_MACHINE and
            // marked PerUser false, the second under HKEY_CURRENT_USER and marked PerUser true.
            runpath = @"SOFTWARE\Microsoft\AppV\Client\RunVirtual";
            runpath2 = @"SOFTWARE\Microsoft\AppV\Client\RunVirtual";

            rvcoll.Clear();
            try
                {
                pthKey = Registry.LocalMachine.OpenSubKey(runpath, false);
                if (pthKey != null)
                    {
                    try
                        {
                        foreach (string n in pthKey.GetSubKeyNames())
                            {
                            // Every subkey yields an entry named after it, and the add sits
                            // outside the inner try, so it still happens when the default value
                            // cannot be read; PkgIsActive is never set true here.
                            RunVirtualEntry a = new RunVirtualEntry();
                            a.name = n;
                            a.PkgId = "";
                            a.PkgVerId = "";
                            a.PerUser = false;
                            a.PkgIsActive = false;

                            try
                                {
                                RegistryKey k2 = pthKey.OpenSubKey(n, false);
                                if(k2 != null)
                                    {
                                    // The default value is split as packageId_versionId. If it is
                                    // missing, ToString throws and both ids stay empty; the same
                                    // happens with any value that does not split into exactly two
                                    // parts, such as "a_b_c".
                                    string s = k2.GetValue("").ToString();
                                    if(s != null && s.Length > 0) 
                                        {
                                        string[] pts = s.Split('_');
                                        if(pts.Count() == 2)
                                            {
                                            a.PkgId = pts[0];
                                            a.PkgVerId = pts[1];
                                            }
                                        }

                                    }
                                }
                            catch { }
                            rvcoll.Add(a);
                            }
                        }
                    catch { }
                    }
                }
            catch { }

            try
                {
                pthKey = Registry.CurrentUser.OpenSubKey(runpath2, false);
                if (pthKey != null)
                    {
                    try
                        {
                        foreach (string n in pthKey.GetSubKeyNames())
                            {
                            RunVirtualEntry a = new RunVirtualEntry();
                            a.name = n;
                            a.PkgId = "";
                            a.PkgVerId = "";
                            a.PerUser = true;
                            a.PkgIsActive = false;

                            try
                                {
                                RegistryKey k2 = pthKey.OpenSubKey(n, false);
                                if (k2 != null)
                                    {
                                    string s = k2.GetValue("").ToString();
                                    if (s != null && s.Length > 0)
                                        {
                                        string[] pts = s.Split('_');
                                        if (pts.Count() == 2)
                                            {
                                            a.PkgId = pts[0];
                                            a.PkgVerId = pts[1];
                                            }
                                        }

                                    }
                                }
                            catch { }
                            rvcoll.Add(a);

                            }
                        }
                    catch { }
                    }
                }
            catch { }


            // Reported unconditionally so the bar reaches max even with zero results or after an
            // error.
            worker.ReportProgress(max);
            return retVal;
            }
        }
    }
