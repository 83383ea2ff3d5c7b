/*
 * Counts and classifies the services in a virtual application package and adds issues for the
 * kinds it finds. The constructor first tallies start types and dependent-service entries from the
 * manifest service list. It then walks the Services key of the native hive and after that the Wow
 * hive. Each subkey goes to ReadVDriverRegService when its ImagePath ends in .sys and to
 * ReadVRegService otherwise; an EventLog key with at most one value goes to ProcessEventLogNode.
 * Both walks add to the same public lists and counters, so a service present in both hives is
 * counted twice. Once both walks finish, each non-zero counter adds one issue to the tracker.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;

namespace AppV_Manage.Analyzer
{
    public class AnalyzeServices
    {
        /// <summary>
        /// The public counters are filled only during the registry walks, not from the manifest.
        /// The end of the constructor reads them to decide which issues to add.
        /// </summary>
        public int Count_ServicesNotLocalMachine;
        public int Count_DriverServices;
        public int Count_BootSystemType;
        public int Count_TriggerStart;
        public int Count_EventLogs;
        /// <summary>
        /// The manifest start-type tallies match the exact, case-sensitive strings Automatic,
        /// Manual and Disabled. Any other value, including null, counts toward none of them.
        /// </summary>
        private int _autostart;
        private int _manual;
        private int _disabled;
        /// <summary>
        /// Total number of dependent-service entries across all manifest services, not the number
        /// of services that have dependents. For example, two services with 3 and 0 dependents give
        /// 3.
        /// </summary>
        private int _depcount;

        public int autostart 
        { get { return _autostart; } }
        public int manual
        { get { return _manual; } }
        public int disabled
        { get { return _disabled; } }
        public int depcount
        { get { return _depcount; } }

        /// <summary>
        /// Gets one entry per registry subkey processed, in walk order, so native-hive entries come
        /// before Wow-hive entries.
        /// </summary>
        public List<VRegistryService> VRegistryServiceList = new List<VRegistryService>();
        public List<VDriverService> VRegistryDriverServiceList = new List<VDriverService>();
        public List<VEventLog> VEventLogs = new List<VEventLog>();

        /// <summary>
        /// vServices is enumerated outside any try, so it must not be null. Either RegDatFile may
        /// be null, which skips that hive. IssueTrack is used outside any try as soon as a counter
        /// is non-zero.
        /// </summary>
        public AnalyzeServices(List<AppVManifest.Service> vServices, RegDatFile RegdFile_SeqNative, RegDatFile RegdFile_SeqWow,
            Analyze_IssueTracking IssueTrack)
        {
            //fill in output component values
            foreach (AppVManifest.Service svc in vServices)
            {
                switch (svc.starttype)
                {
                    case "Automatic":
                        _autostart++;
                        break;
                    case "Manual":
                        _manual++;
                        break;
                    case "Disabled":
                        _disabled++;
                        break;
                }
                // A null dependent list counts as zero. The loop only counts entries and never
                // reads them.
                if (svc.dependentServiceList != null)
                {
                    foreach (AppVManifest.DependentService ag in svc.dependentServiceList)
                    {
                        _depcount++;
                    }
                }
            }

            //log issues
            try
            {
                if (RegdFile_SeqNative != null)
                {
                    // The path is the same for both hives. The check on the next line skips a hive
                    // that yields no Services key or no children.
                    RKey svcK = RegdFile_SeqNative.OpenKey(@"Registry\MACHINE\SYSTEM\CurrentControlSet\Services");
                    if (svcK != null && svcK.ChildNodes != null)
                    {
                        foreach (RKey k in svcK.ChildNodes)
                        {
                            // Each subkey has its own try, so a subkey that throws is skipped and
                            // the walk continues with the next one.
                            try
                            {
                                // A key with more than one value is treated as a service. A key
                                // with zero or one value only gets the EventLog name test. A key
                                // with several values but no ImagePath is ignored.
                                if (k.ChildValues.Count > 1)
                                {
                                    RValue imgP = k.FindValueName("ImagePath");
                                    if (imgP != null)
                                    {
                                        // EndsWith here is case-sensitive, so an ImagePath ending
                                        // in .SYS takes the normal-service branch.
                                        if (imgP.GetAsString().EndsWith(".sys"))            // DRIVER
                                        {
                                            VDriverService thispkg = ReadVDriverRegService(k);
                                            Count_DriverServices++;
                                            VRegistryDriverServiceList.Add(thispkg);
                                        }
                                        else                                                // NORMAL SERVICE
                                        {
                                            VRegistryService thispkg = ReadVRegService(k, vServices);
                                            // A missing ObjectName counts the same as any account
                                            // other than exactly LocalSystem, compared
                                            // case-sensitively.
                                            if (thispkg.ObjectName == null || !thispkg.ObjectName.Equals("LocalSystem"))
                                                Count_ServicesNotLocalMachine++;
                                            // Start values 0 (boot) and 1 (system) are what this
                                            // counter tallies.
                                            if (thispkg.Start == 0u || thispkg.Start == 1u)
                                                Count_BootSystemType++;
                                            // CountTriggers is non-zero only when ReadVRegService
                                            // found a TriggerInfo subkey that has child keys.
                                            if (thispkg.CountTriggers > 0)
                                                Count_TriggerStart++;
                                            VRegistryServiceList.Add(thispkg);
                                        }
                                    }
                                }
                                else if (k.Name.ToUpper().Equals("EVENTLOG"))           // EVENT LOG SERVICES
                                {
                                    // The walk starts with an empty prefix, so log names
                                    // start with the EventLog key's own name.
                                    ProcessEventLogNode(k, "");
                                }
                            }
                            catch { }
                        }
                    } // services registry key
                } // regd file != null
                // Repeats the native walk step for step, adding to the same counters and lists.
                if (RegdFile_SeqWow != null)
                {
                    RKey svcW = RegdFile_SeqWow.OpenKey(@"Registry\MACHINE\SYSTEM\CurrentControlSet\Services");
                    if (svcW != null && svcW.ChildNodes != null)
                    {
                        foreach(RKey k in svcW.ChildNodes)
                        {
                            try
                            {
                                if (k.ChildValues.Count > 1)
                                {
                                    RValue imgP = k.FindValueName("ImagePath");
                                    if (imgP != null)
                                    {
                                        if (imgP.GetAsString().EndsWith(".sys"))            // DRIVER
                                        {
                                            VDriverService thispkg = ReadVDriverRegService(k);
                                            Count_DriverServices++;
                                            VRegistryDriverServiceList.Add(thispkg);
                                        }
                                        else                                                // NORMAL SERVICE
                                        {
                                            VRegistryService thispkg = ReadVRegService(k, vServices);
                                            if (thispkg.ObjectName == null || !thispkg.ObjectName.Equals("LocalSystem"))
                                                Count_ServicesNotLocalMachine++;
                                            if (thispkg.Start == 0u || thispkg.Start == 1u)
                                                Count_BootSystemType++;
                                            if (thispkg.CountTriggers > 0)
                                                Count_TriggerStart++;
                                            VRegistryServiceList.Add(thispkg);
                                        }
                                    }
                                }
                                else if (k.Name.ToUpper().Equals("EVENTLOG"))       // EVENT LOG SERVICES
                                {
                                    ProcessEventLogNode(k, "");
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }


        
            // Each condition adds its issue at most once per construction, however large its
            // counter is.
            if (Count_ServicesNotLocalMachine > 0)
                IssueTrack.AddIssue(23);
            if (Count_DriverServices > 0)
                IssueTrack.AddIssue(24);
            if (Count_BootSystemType > 0)
                IssueTrack.AddIssue(25);
            if (Count_TriggerStart > 0)
                IssueTrack.AddIssue(26);
            if (Count_EventLogs > 0)
                IssueTrack.AddIssue(27);   
        }


        /// <summary>
        /// Walks an EventLog subtree depth-first and visits children before the key itself, so
        /// nested sources are added ahead of their parent. A key becomes a VEventLog only when it
        /// has more than one value and one of them is EventMessageFile. Keys that do not qualify
        /// add nothing, but their children are still visited.
        /// </summary>
        private void ProcessEventLogNode(RKey Key, string PathSoFar)
        {
            if (Key.ChildNodes != null)
            {
                foreach (RKey k in Key.ChildNodes)
                {
                    // The prefix passed down is this key's path, and the child appends its own
                    // name when building its entry, e.g. "EventLog\Application\MySource".
                    ProcessEventLogNode(k, PathSoFar + Key.Name + "\\");
                }
            }
            // A key with zero or one value is treated as a plain container and produces no entry.
            if (Key.ChildValues.Count > 1)
            {
                VEventLog thissrv = new VEventLog();
                thissrv.name = PathSoFar + Key.Name;
                RValue val2 = Key.FindValueName("EventMessageFile");
                RValue val3 = Key.FindValueName("TypesSupported");
                if (val2 != null)
                {
                    thissrv.EventMessageFile = val2.GetAsString();
                    // A missing TypesSupported is stored as 0 rather than left unset.
                    if (val3 != null)
                        thissrv.TypesSupported = val3.GetAsUInt32();
                    else
                        thissrv.TypesSupported = 0;
                    VEventLogs.Add(thissrv);
                    // The count and the list grow together in this method, one step for each entry
                    // added.
                    Count_EventLogs++;
                }            
            }
        }


        /// <summary>
        /// Parses a registry service with a Name, Type, Description, Start, etc.
        /// </summary>       
        public VRegistryService ReadVRegService(RKey svcK, List<AppVManifest.Service> vServices)
        {
            // vrs starts as null, so null is returned if construction throws. An exception after
            // construction returns a partly filled object holding whatever fields were read before
            // the failure.
            VRegistryService vrs = null;
            try
            {
                vrs = new VRegistryService();
                //set containing virtual registry file bool
                vrs.FoundInVirtualRegistry = true;
                // FoundInManifest is set true only by the manifest scan, which runs last. A
                // failure while reading values therefore leaves it false even when the manifest
                // lists the service.
                vrs.FoundInManifest = false;
                //set the registry path
                vrs.RegKey = svcK.Name;
                RValue val = svcK.FindValueName("DisplayName");
                if (val != null)
                {
                    vrs.DisplayName = val.GetAsString();
                }
                RValue val2 = svcK.FindValueName("DependOnService");
                if (val2 != null)
                {
                    vrs.DependsOnService = val2.GetAsMultiString();
                }
                RValue val3 = svcK.FindValueName("Description");
                if (val3 != null)
                {
                    vrs.Description = val3.GetAsString();
                }
                RValue val4 = svcK.FindValueName("ImagePath");
                if (val4 != null)
                {
                    vrs.ImagePath = val4.GetAsString();
                }
                RValue val5 = svcK.FindValueName("ObjectName");
                if (val5 != null)
                {
                    vrs.ObjectName = val5.GetAsString();
                }
                RValue val6 = svcK.FindValueName("Start");
                if (val6 != null)
                {
                    vrs.Start = val6.GetAsUInt32();
                }
                RValue val7 = svcK.FindValueName("Type");
                if (val7 != null)
                {
                    vrs.Type = val7.GetAsUInt32();
                }
                if (svcK.FindValueName("WOW64") != null)
                {
                    vrs.Wow64 = svcK.FindValueName("WOW64").GetAsUInt32();
                }
                RValue val8 = svcK.FindValueName("DelayedAutoStart");
                if (val8 != null)
                {
                    vrs.DelayedAutoStart = val8.GetAsUInt32();
                }

                //look for triggers
                if (svcK.ChildNodes != null)
                {
                    // CountTriggers is the number of direct child keys under TriggerInfo, not the
                    // number of its values.
                    RKey TInfo = svcK.FindSubkey("TriggerInfo");
                    if (TInfo != null)
                    {
                        vrs.CountTriggers = (uint)TInfo.ChildNodes.Count;
                    }
                }

                // check to see if this service item is registered in the manifest
                foreach (AppVManifest.Service thissrv in vServices)
                {
                    // The comparison is exact and case-sensitive against the manifest service
                    // name, and the first match ends the scan.
                    if (thissrv.name.Equals(svcK.Name))
                    {
                        vrs.FoundInManifest = true;
                        break;
                    }
                }
            }
            catch
            {}
            return vrs;
        }



        /// <summary>
        /// Parses a registry service with a Name, Type, Description, Start, etc.
        /// </summary>
        /// <param name="svcK"></param>
        public VDriverService ReadVDriverRegService(RKey svcK)
        {
            // Reads the same values as ReadVRegService but does no manifest matching,
            // DelayedAutoStart read or trigger counting. It returns null if construction fails, or
            // a partly filled object if a later read throws.
            VDriverService vrs = null;
            try
            {
                vrs = new VDriverService();
                //set containing virtual registry file bool
                vrs.FoundInVirtualRegistry = true;
                //set the registry path
                vrs.RegKey = svcK.Name;
                RValue val = svcK.FindValueName("DisplayName");
                if (val != null)
                {
                    vrs.DisplayName = val.GetAsString();
                }
                RValue val2 = svcK.FindValueName("DependOnService");
                if (val2 != null)
                {
                    vrs.DependsOnService = val2.GetAsMultiString();
                }
                RValue val3 = svcK.FindValueName("Description");
                if (val3 != null)
                {
                    vrs.Description = val3.GetAsString();
                }
                RValue val4 = svcK.FindValueName("ImagePath");
                if (val4 != null)
                {
                    vrs.ImagePath = val4.GetAsString();
                }
                RValue val5 = svcK.FindValueName("ObjectName");
                if (val5 != null)
                {
                    vrs.ObjectName = val5.GetAsString();
                }
                RValue val6 = svcK.FindValueName("Start");
                if (val6 != null)
                {
                    vrs.Start = val6.GetAsUInt32();
                }
                RValue val7 = svcK.FindValueName("Type");
                if (val7 != null)
                {
                    vrs.Type = val7.GetAsUInt32();
                }
                if (svcK.FindValueName("WOW64") != null)
                {
                    vrs.Wow64 = svcK.FindValueName("WOW64").GetAsUInt32();
                }

            }
            catch { }
            return vrs;
        }





       
    }
}
