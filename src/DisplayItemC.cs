/*
 * Holds row objects built from App-V trace event fields and from registry lookups, one class per
 * event area: COM, services, CAL, processes, subsystems, virtual objects, apps, VE timing, scripts
 * and test timing. Each constructor takes already-decoded event values and turns them into display
 * strings, often choosing the text by event ID. SUBS_ITEM and VOBJ_ITEM can also pull package,
 * version, user SID, VE and pid values out of free-text messages by searching for fixed markers.
 * VCOM_ITEM's GUID constructor reads HKCR\CLSID, HKCR\AppID and the HKLM ComExclusions key to
 * classify a COM class. The classes share no state, and no call order is required beyond
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gat.Controls;
using System.Windows.Forms;
using AppV_Manage.Properties;
using System.Management;
using System.Windows.Media.TextFormatting;
using Microsoft.Diagnostics.Tracing;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

namespace AppV_Manage
{
    /// <summary>
    /// One virtual COM row. The GUID constructor fills it from the registry. The event-ID
    /// constructors put label text into the NormalGUID, ComName and ComType columns instead of
    /// GUIDs. The trace constructor sets only the level and the message.
    /// </summary>
    public class VCOM_ITEM
    {
        public string LevelDisplayName { get; set; }
        /// <summary>
        /// Holds a CLSID only in the registry constructor, where it is also the subkey name that is
        /// looked up. The event constructors store a caption here, such as "COM Debug Message".
        /// </summary>
        public string NormalGUID { get; set; }
        public string ComType { get; set; }
        public string ComName { get; set; }
        /// <summary>
        /// Only the registry constructor assigns this. It is stored as given and is not used in the
        /// lookup.
        /// </summary>
        public Boolean Renamed { get; set; }
        /// <summary>
        /// Stored as given and never used to query the registry. The event constructors set it to
        /// "" (except the three-argument error constructor, which leaves it null).
        /// </summary>
        public string SpoofGUID { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Classifies the CLSID named by normalguid by probing HKCR\CLSID\{guid}, its AppID key and
        /// the App-V ComExclusions list. Every read is read-only and wrapped in try/catch, so a
        /// failed read only leaves that flag at its default. The GUID is used directly as a subkey
        /// name, so it must match the stored key name, for example with braces.
        /// </summary>
        public VCOM_ITEM(string normalguid, Boolean renamed, string spoofguid)
        {
            LevelDisplayName = "Information";
            NormalGUID = normalguid;
            Renamed = renamed;
            SpoofGUID = spoofguid;
            try
            {
                // These are set before any registry access so that an early exception or a missing
                // CLSID root leaves both as "" rather than null.
                ComType = "";
                ComName = "";
                // OpenSubKey returns null for an absent key, so each level is checked before the
                // code descends to the next.
                Microsoft.Win32.RegistryKey classRoot_CLSID = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID", false);
                if (classRoot_CLSID != null)
                {
                    Microsoft.Win32.RegistryKey classRoot_CLSID_GUID = classRoot_CLSID.OpenSubKey(NormalGUID, false);
                    if (classRoot_CLSID_GUID != null)
                    {
                        // get the name of the COM object
                        string useName = null;
                        try
                        {
                            // An empty name reads the key's default value. If that value is not a
                            // string, the cast throws and useName stays null, which leaves ComName
                            // as "".
                            useName = (string)classRoot_CLSID_GUID.GetValue("");
                        }
                        catch (Exception e)
                        {
                            // The message is copied into a local and dropped, so the catch only
                            // suppresses the failure.
                            String emsg = e.Message;
                        }

                        // If HKCR\CLSID\{guid} has an AppID value, this indicates a DCOM Connection, 
                        // eithher as a Server, Handler, or simple connection... 
                        string useAppId = null;
                        string useRunAs = null;
                        String useSurrogate = null;
                        // These flags feed the ComType decision table further down. usefound means
                        // a LocalServer32 subkey exists.
                        Boolean useRemote = false;
                        Boolean usefound = false;
                        Boolean useInProcServer32 = false;
                        Boolean useInProcHandler32 = false;
                        Boolean useLocalService = false;
                        Boolean useexclusion = false;
                        try
                        {
                            // The AppId value names a key under HKCR\AppID. RemoteServerName,
                            // RunAs and DllSurrogate are read from it, each in its own try, so one
                            // bad value does not skip the others.
                            useAppId = (string)classRoot_CLSID_GUID.GetValue("AppId");
                            if (useAppId != null)
                            {
                                Microsoft.Win32.RegistryKey classRoot_AppID = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("AppID\\" + useAppId, false);
                                if (classRoot_AppID != null)
                                {
                                    try
                                    {
                                        string sdompt = (string)classRoot_AppID.GetValue("RemoteServerName");
                                        // Counts as remote only for a non-empty name other than
                                        // localhost, compared case-insensitively via ToUpper. For
                                        // example, "LocalHost" is not remote, while "server1" is.
                                        if (sdompt != null)
                                            if (!sdompt.Equals("") && !sdompt.ToUpper().Equals("LOCALHOST"))
                                                useRemote = true;
                                    }
                                    catch (Exception e)
                                    {
                                        String emsg = e.Message;
                                    }

                                    try
                                    {
                                        string sdompt = (string)classRoot_AppID.GetValue("RunAs");
                                        if (sdompt != null)
                                            useRunAs = sdompt;
                                    }
                                    catch (Exception e)
                                    {
                                        String emsg = e.Message;
                                    }

                                    try
                                    {
                                        // A DllSurrogate value that is present but empty is still
                                        // kept as "", and it is reported below as the default
                                        // surrogate.
                                        string sdompt = (string)classRoot_AppID.GetValue("DllSurrogate");
                                        if (sdompt != null)
                                            useSurrogate = sdompt;
                                    }
                                    catch (Exception e)
                                    {
                                        String emsg = e.Message;
                                    }
                                }

                            }
                            // check if COM exclusion was explicitly declared
                            try
                            {
                                // The exclusion check only tests whether a value named exactly
                                // NormalGUID exists; its data is ignored. It runs whether or not
                                // an AppId was found, but it is skipped if reading AppId threw,
                                // because both share the outer try.
                                Microsoft.Win32.RegistryKey pkgreg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\AppV\\Subsystem\\ComExclusions", false);
                                if (pkgreg != null)
                                {
                                    if (pkgreg.GetValue(NormalGUID) != null)
                                    {
                                        useexclusion = true;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                String emsg = e.Message;
                            }

                        }
                        catch (Exception e)
                        {
                            String emsg = e.Message;
                        }

                        // look for things LocalService and provide special message
                        try
                        {
                            // Only the presence of the LocalService value matters. A non-string
                            // value throws on the cast and leaves the flag false.
                            string useLocalServiceRun = (string)classRoot_CLSID_GUID.GetValue("LocalService");
                            if (useLocalServiceRun != null)
                            {
                                useLocalService = true;
                            }

                        }
                        catch (Exception e)
                        {
                            String emsg = e.Message;
                        }

                        // look at the InProcServer32 sub-key
                        try
                        {
                            // Here and in the next two blocks, only the existence of the subkey is
                            // tested; the opened keys are never read.
                            Microsoft.Win32.RegistryKey classRoot_InProcServer32 = classRoot_CLSID_GUID.OpenSubKey("InProcServer32", false);
                            if (classRoot_InProcServer32 != null)
                            {
                                useInProcServer32 = true;
                            }

                        }
                        catch (Exception e)
                        {
                            String emsg = e.Message;
                        }
                        try
                        {
                            Microsoft.Win32.RegistryKey classRoot_InProcHandler32 = classRoot_CLSID_GUID.OpenSubKey("InProcHandler32", false);
                            if (classRoot_InProcHandler32 != null)
                            {
                                useInProcHandler32 = true;
                            }
                        }
                        catch (Exception e)
                        {
                            String emsg = e.Message;
                        }
                        try
                        {
                            Microsoft.Win32.RegistryKey classRoot_LocalServer32 = classRoot_CLSID_GUID.OpenSubKey("LocalServer32", false);
                            if (classRoot_LocalServer32 != null)
                            {
                                usefound = true;
                            }
                        }
                        catch (Exception e)
                        {
                            String emsg = e.Message;
                        }
                        // construct ComName
                        if (useName != null)
                        {
                            ComName = useName;
                        }

                        // construct ComType based on findings
                        // if local service, then say that
                        if (useLocalService == true)
                        {
                            ComType = "Windows Service";
                        }
                        else
                        {
                            if (useAppId != null)
                            {
                                if (useRemote == true)
                                {
                                    ComType = "DCOM";
                                }
                                else if (useInProcHandler32 == true)
                                {
                                    ComType = "In-Process Handler";
                                }
                                else if (useInProcServer32 == true)
                                {
                                    ComType = "In-Process Server";
                                }
                                else if (usefound == true)
                                {
                                    ComType = "Out-Of-Process Server";
                                }
                                else
                                    ComType = "Undetermined";

                                // Each extra detail goes on its own line, separated by \r\n inside
                                // the single ComType string.
                                if (useRunAs != null)
                                    ComType += "\r\nRunAs=" + useRunAs;
                                if (useSurrogate != null)
                                {
                                    // A non-empty DllSurrogate names a specific host; an empty one
                                    // means the default surrogate.
                                    if (useSurrogate.Length > 0)
                                        ComType += "\r\nUses Surrogate Process" + useSurrogate;
                                    else
                                        ComType += "\r\nUses Default Surrogate Process";
                                }
                            }
                            else
                            {
                                if (useInProcHandler32 == true)
                                {
                                    ComType = "In-Process Handler";
                                }
                                else if (useInProcServer32 == true)
                                {
                                    ComType = "In-Process Server";
                                }
                                else if (usefound == true)
                                {
                                    ComType = "Out-Of-Process Server";
                                }
                                else
                                    ComType = "Undetermined";
                            }
                        }
                        // The exclusion note is appended after whichever type was chosen,
                        // including "Windows Service".
                        if (useexclusion == true)
                            ComType += "\r\nIS LISTED AS EXCLUSION IN APP-V REGISTRY ComExclusions!";
                    }
                    else
                    {
                        // This is reached only when the CLSID root opened but the GUID subkey is
                        // missing. If the root itself is missing, ComType stays "".
                        ComType = "Not Present on System";
                    }

                }
            }
            catch (Exception e)
            {
                String emsg = e.Message;
            }

        }

        /// <summary>
        /// Package COM setting row. 114 maps to Enabled and 115 to Disabled; any other ID leaves
        /// ComType null. ComName joins the package and version with a single space.
        /// </summary>
        public VCOM_ITEM(int eventid, string packageid, string versionid)
        {
            LevelDisplayName = "Information";
            NormalGUID = "The COM Setting for Package";
            ComName = packageid + " " + versionid;
            if (eventid == 114)
                ComType = "Enabled";
            else if (eventid == 115)
                ComType = "Disabled";
            SpoofGUID = "";
        }
        /// <summary>
        /// Same as the package form but for the current package: 116 is Enabled, 117 is Disabled,
        /// and other IDs leave ComType null.
        /// </summary>
        public VCOM_ITEM(int eventid)
        {
            LevelDisplayName = "Information";
            NormalGUID = "The COM Setting for";
            ComName = "Current Package";
            if (eventid == 116)
                ComType = "Enabled";
            else if (eventid == 117)
                ComType = "Disabled";
            SpoofGUID = "";
        }

        /// <summary>
        /// 98 gives a Verbose debug row with wstr in ComName. 99 sets nothing except SpoofGUID, so
        /// LevelDisplayName stays null. Any other ID gives a surrogate row, and ComType is
        /// "Started" only for 313.
        /// </summary>
        public VCOM_ITEM(int eventid, string wstr)
        {
            // just these events only....
            if (eventid == 98)
            {
                NormalGUID = "COM Debug Message";
                ComName = wstr;
                LevelDisplayName = "Verbose";
            }
            else if (eventid == 99)
            {

            }
            else
            {
                LevelDisplayName = "Information";
                NormalGUID = "A COM Surrogate for CLSID";
                ComName = wstr;
                if (eventid == 313)
                    ComType = "Started";
            }
            SpoofGUID = "";
        }
        /// <summary>
        /// For 314, the exit code is shown as lowercase hex of the int's bits. For example, hr
        /// -2147467259 becomes "Exited with 0x80004005". Other IDs leave ComType null.
        /// </summary>
        public VCOM_ITEM(int eventid, int hr)
        {
            LevelDisplayName = "Information";
            NormalGUID = "A COM Surrogate";
            ComName = "";
            if (eventid == 314)
                ComType = "Exited with 0x" + hr.ToString("x");
            SpoofGUID = "";
        }
        /// <summary>
        /// Only event 99 fills fields, and ComType gets the hex text without a 0x prefix, for
        /// example "80004005". For any other ID, every property stays null.
        /// </summary>
        public VCOM_ITEM(int eventid, string wstr, int hr)
        {
            if (eventid == 99)
            {
                NormalGUID = "COM Error Message";
                ComName = wstr;
                LevelDisplayName = "Error";
                ComType = hr.ToString("x");
            }
        }
        /// <summary>
        /// eventid and eventtime are accepted but not stored. TrimEnd removes every trailing '\n'
        /// but not '\r', so "abc\n\n" becomes "abc". A null message throws on EndsWith.
        /// </summary>
        public VCOM_ITEM(TraceEventLevel level, int eventid, DateTime eventtime, string message)
        {
            LevelDisplayName = level.ToString();
            if (message.EndsWith("\n"))
                Message = message.TrimEnd('\n');
            else
                Message = message;
        }
    }
    /// <summary>
    /// Service event row. The error level string is stored in both ErrorLevel and LevelDisplayName,
    /// and Other defaults to "".
    /// </summary>
    public class VSVC_ITEM
    {
        public string LevelDisplayName { get; set; }
        public string ErrorLevel { get; set; }
        public int EventID { get; set; }
        public string Message { get; set; }
        public string Identifiers { get; set; }
        public string Other { get; set; }
        public VSVC_ITEM(string errorlevel, int eventid, string message, string identifiers, string other = "")
        {
            ErrorLevel = errorlevel;
            EventID = eventid;
            LevelDisplayName = errorlevel;
            Message = message;
            Identifiers = identifiers;
            Other = other;
        }
    }
    /// <summary>
    /// A plain holder of image, package, version, VE id, VE version and name strings, copied as
    /// given.
    /// </summary>
    public class VCAL_ITEM
    {
        public string ImageName { get; set; }
        public string PackageId { get; set; }
        public string VersionId { get; set; }
        public string VEid { get; set; }
        public string VEVerid { get; set; }
        public string Vname { get; set; }

        public VCAL_ITEM(string imagename, string packageid, string versionid, string veid, string veverid, string vname)
        {
            ImageName = imagename;
            PackageId = packageid;
            VersionId = versionid;
            VEid = veid;
            VEVerid = veverid;
            Vname = vname;
        }
    }
    /// <summary>
    /// One process row. The three constructors correspond to a start, an end or an image load.
    /// DateTime fields default to DateTime.MinValue, so hasStart and hasEnd record which timestamp
    /// was actually supplied.
    /// </summary>
    public class PROC_ITEM
    {
        public string LevelDisplayName { get; set; }
        public int SessionId { get; set; }
        public int ProcID { get; set; }
        /// <summary>
        /// Kept as a string, converted from the int parent pid by the start constructor; the other
        /// constructors leave it null.
        /// </summary>
        public string ParentProcID { get; set; }
        public string ImageName { get; set; }
        public string FullImagePath { get; set; }
        public string CommandLine { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public List<string> ImageItems { get; set; }
        /// <summary>
        /// Meaningful only when hasStart is true; likewise, endtimestamp is meaningful only when
        /// hasEnd is true.
        /// </summary>
        public DateTime starttimestamp;
        public Boolean hasStart;
        public DateTime endtimestamp;
        public Boolean hasEnd;
        public string ImageLoads { get; set; }
        public string sVirtualEnvironment { get; set; }

        /// <summary>
        /// This constructor represents a process start. ElapsedTime starts at zero and the load
        /// list starts empty; no end time is known yet.
        /// </summary>
        public PROC_ITEM(int sessionid, int procid, int parentpid,
            string imagename, string fillimagepath,
            string commandline, DateTime timestamp)
        {
            LevelDisplayName = "Information";
            SessionId = sessionid;
            ProcID = procid;
            ParentProcID = parentpid.ToString();
            ImageName = imagename;
            FullImagePath = fillimagepath;
            CommandLine = commandline;
            starttimestamp = timestamp;
            hasStart = true;
            ElapsedTime = new TimeSpan(0L);
            ImageItems = new List<string>();
            ImageLoads = "";
            sVirtualEnvironment = "";
        }
        /// <summary>
        /// This constructor represents a process end. SessionId stays 0 and ParentProcID,
        /// FullImagePath and CommandLine stay null, because the end event supplies none of them.
        /// </summary>
        public PROC_ITEM(int procid, string imagename, DateTime endtime)
        {
            LevelDisplayName = "Information";
            ProcID = procid;
            ImageName = imagename;
            endtimestamp = endtime;
            hasEnd = true;
            ImageItems = new List<string>();
            ImageLoads = "";
            sVirtualEnvironment = "";
        }
        /// <summary>
        /// This constructor represents an image load. ImageName is set only for paths ending in
        /// lowercase ".exe", and it takes the last backslash segment. For example,
        /// "C:\App\tool.exe" gives "tool.exe", while "TOOL.EXE" or a .dll leaves ImageName null.
        /// </summary>
        public PROC_ITEM(int procid, string loadedimagename)
        {
            LevelDisplayName = "Information";
            ProcID = procid;
            ImageLoads = loadedimagename;
            if (loadedimagename.EndsWith(".exe"))
            {
                string[] fpieces = loadedimagename.Split('\\');
                ImageName = fpieces[fpieces.Count() - 1];
            }
            ImageItems = new List<string>();
            sVirtualEnvironment = "";
        }
    }
    // Subsystem Items
    public class SUBS_ITEM
    {
        public string LevelDisplayName { get; set; }
        public int EventID { get; set; }
        public DateTime EventTime { get; set; }
        public string sVirtualEnvironment { get; set; }
        public string Message { get; set; }
        public string Identifiers { get; set; }
        public string Other { get; set; }
        public int ProcID { get; set; }
        /// <summary>
        /// Returns blank for 0 or negative values, so rows whose constructor stored ProcID 0 show
        /// an empty pid.
        /// </summary>
        public string sProcId
        {
            get
            {
                if (ProcID > 0)
                    return ProcID.ToString();
                else
                    return "";
            }
        }
        public string PackageId { get; set; }
        public string VersionId { get; set; }
        public string UserSid { get; set; }
        public int VirtualEnvironment { get; set; }
        public string ResultCode { get; set; }
        public string FullMessage { get; set; }

        // ADDPROCESSTOVIRTUALENVIRONMENT   102
        public SUBS_ITEM(int eventid, DateTime eventtime, int procid, string packageid, string versionid, string usersid, int virtualenvironment)
        {
            LevelDisplayName = "Information";
            EventID = eventid;
            EventTime = eventtime;
            Message = "Adding Process " + procid.ToString() + " to VE identified as "
                + virtualenvironment.ToString() + ".";
            Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
            Other = "UserSid=" + usersid;
            ProcID = procid;
            PackageId = packageid;
            VersionId = versionid;
            UserSid = usersid;
            VirtualEnvironment = virtualenvironment;
            sVirtualEnvironment = virtualenvironment.ToString();
        }
        // VIRTUALIZEDSESSIONSTART 111 and VIRTUALIZEDSESSIONEND 113
        public SUBS_ITEM(int eventid, DateTime eventtime, string packageid, string versionid, string usersid, string resultcode)
        {
            LevelDisplayName = "Information";
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 111)
            {
                Message = "VE Started.";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid + " ResultCode=" + resultcode;
            }
            else if (eventid == 113)
            {
                Message = "VE Endied.";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid + " ResultCode=" + resultcode;
            }
            ProcID = 0;
            PackageId = packageid;
            VersionId = versionid;
            UserSid = usersid;
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = resultcode;
        }
        // VIRTUALIZEDSESSIONSTART 2111 and VIRTUALIZEDSESSIONEND 113 USES DIFFERENT VARIABLES
        public SUBS_ITEM(int eventid, DateTime eventtime, int veid, string packageid, string versionid, string usersid, Boolean isStart)
        {
            LevelDisplayName = "Information";
            EventID = eventid;
            EventTime = eventtime;
            if (isStart == true)
            {
                Message = "VE Started.";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid;
            }
            else
            {
                Message = "VE Endied.";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid;
            }
            ProcID = 0;
            PackageId = packageid;
            VersionId = versionid;
            UserSid = usersid;
            VirtualEnvironment = veid;
            sVirtualEnvironment = veid.ToString();
            ResultCode = "0";
        }
        // PAckage Subsystem 2001, 2002 - track package rundown/timing
        public SUBS_ITEM(int eventid, DateTime eventtime, int pid, Boolean isStart)
        {
            LevelDisplayName = "Performance";
            EventID = eventid;
            EventTime = eventtime;
            if (isStart == true)
            {
                Message = "VE Started.";
                Identifiers = "ProcessId=" + pid.ToString();
            }
            else
            {
                Message = "VE Endied.";
                Identifiers = "ProcessId=" + pid.ToString();
            }
            ProcID = pid;
            PackageId = "";
            VersionId = "";
            UserSid = "";
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = "0";
        }
        // VIRTUALIZEDSESSIONCREATE 130 and VIRTUALIZEDSESSIONTEARDOWN 131
        public SUBS_ITEM(int eventid, DateTime eventtime, string packageid, string versionid, string usersid, int virtualenvironment)
        {
            LevelDisplayName = "Information";
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 130)
            {
                Message = "VE Creation Starting for VeID=" + virtualenvironment.ToString() + ".";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid;
            }
            if (eventid == 131)
            {
                Message = "VE Ending for VeID=" + virtualenvironment.ToString() + ".";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid;
            }
            ProcID = 0;
            PackageId = packageid;
            VersionId = versionid;
            UserSid = usersid;
            VirtualEnvironment = virtualenvironment;
            sVirtualEnvironment = virtualenvironment.ToString();
            ResultCode = "";
        }
        // Virtual Application / Virtual Process Errors
        public SUBS_ITEM(int eventid, DateTime eventtime, int procid, string applicationname, string subsystemname, string resultcode)
        {
            LevelDisplayName = "Error";
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 18005)
            {
                Message = "Virtual Application '" + applicationname + "' failed to Launch.";
                Identifiers = "Subsystem reporting failure='" + subsystemname + "'";
                Other = "ResultCode=" + resultcode;
                ProcID = procid;
            }
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
        }
        /// <summary>
        /// For 13003, the result code goes into Other while ResultCode is set to "". ProcID is
        /// stored for every ID.
        /// </summary>
        public SUBS_ITEM(int eventid, DateTime eventtime, string processname, int procid, string packageid, string resultcode)
        {
            LevelDisplayName = "Error";
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 13003)
            {
                Message = "Virtual Application '" + processname + "' launch failed.";
                Identifiers = "PackageId='" + packageid + "'";
                Other = "ResultCode=" + resultcode;
            }
            PackageId = packageid;
            ProcID = procid;
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = "";
        }
        // Subsystem failure
        public SUBS_ITEM(int eventid, DateTime eventtime, int pid, string packageid, string versionid, string subsystem, string resultcode)
        {
            LevelDisplayName = "ERROR";
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 10001)
            {
                Message = "Process " + pid.ToString() + " failed to start due to a failure in starting subsystem '" + subsystem + "'.";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "ResultCode=" + resultcode;
            }

            ProcID = 0;
            PackageId = packageid;
            VersionId = versionid;
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = resultcode;
        }
        // JITv configuration problem
        public SUBS_ITEM(int eventid, DateTime eventtime, int pid, string resultcode)
        {
            LevelDisplayName = "ERROR";
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 21001)
            {
                Message = "(JitV) An error occurred while trying to read the configuration for Dynamix Virtualization.";
                Identifiers = "";
                Other = "ResultCode=" + resultcode;
            }
            ProcID = 0;
            PackageId = "";
            VersionId = "";
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = resultcode;
        }
        // JITv process injection failure
        public SUBS_ITEM(int eventid, DateTime eventtime, int pid)
        {
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 10002)
            {
                LevelDisplayName = "ERROR";
                Message = "(JitV) Unable to inject non-virtual process " + pid.ToString() + " into a virtual environment.";
                Identifiers = "";
                Other = "";
            }
            else if (eventid == 21002)
            {
                LevelDisplayName = "Information";
                Message = "(JitV) Dynamic Virtualization is disabled via configuration, preventing injection to a non-virtual process " + pid.ToString() + ".";
                Identifiers = "";
                Other = "";
            }
            ProcID = 0;
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = "";
        }
        // MESSAGE_APPV_DYNAMIC_LOADING_STARTED, MESSAGE_APPV_SERVICE_STARTED, MESSAGE_APPV_VFS_STARTED, MESSAGE_APPV_VCOM_STARTED, MESSAGE_APPV_VREG_STARTED, MESSAGE_APPV_VOBJ_STARTED
        // MESSAGE_APPV_DYNAMIC_LOADING_STOPPED, MESSAGE_APPV_SERVICE_STOPPED, MESSAGE_APPV_VFS_STOPPED, MESSAGE_APPV_VCOM_STOPPED, MESSAGE_APPV_VREG_STOPPED, MESSAGE_APPV_VOBJ_STOPPED
        public SUBS_ITEM(int eventid, DateTime eventtime, string subsystem, string packageid, string versionid, string usersid, uint pid)
        {
            LevelDisplayName = "Information";
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 106)
            {
                Message = subsystem + " Started.";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid;
            }
            if (eventid == 107)
            {
                Message = subsystem + " Stopped.";
                Identifiers = "PackageID=" + packageid + " VersionId=" + versionid;
                Other = "UserSid=" + usersid;
            }
            ProcID = 0;
            PackageId = packageid;
            VersionId = versionid;
            UserSid = usersid;
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = "";
        }
        // various
        public SUBS_ITEM(TraceEventLevel level, int eventid, DateTime eventtime, string subsystem, string eventtype, string fullmessage)
        {
            // capture the full message
            LevelDisplayName = level.ToString();
            EventID = eventid;
            EventTime = eventtime;
            ProcID = 0;
            PackageId = "";
            VersionId = "";
            UserSid = "";
            VirtualEnvironment = -1;
            sVirtualEnvironment = "";
            ResultCode = "";
            FullMessage = fullmessage;
            // construct a modified message based on what type of event
            Message = subsystem + " " + eventtype;
            // For settings events, the message is shown from the first "VCOM" onward. For example,
            // "Loaded VCOM x" gives "<subsystem> settings:  VCOM x". A match at index 0 falls to
            // the else branch, which appends the same text.
            if (eventtype.Equals("settings"))
            { 
                // always put out the vcomsettings and then the spoof/normal
                int ncst = fullmessage.IndexOf("VCOM");
                if (ncst > 0)
                {
                    Message += ":  " + fullmessage.Substring(ncst);
                }
                else
                {
                    Message += ":  " + fullmessage;
                }
            }
            int loc1;
            int loc2;
            // Multiple events... capture the proicess id if provided
            try
            {
                // The offset 5 skips " pid ", and the digits run up to the next newline. For
                // example, "... pid 1234\n" gives 1234. With no newline, IndexOf returns -1,
                // Substring throws, and ProcID stays 0; non-numeric text throws FormatException
                // and is also swallowed.
                loc1 = fullmessage.IndexOf(" pid ");
                if (loc1 >= 0)
                {
                    loc2 = fullmessage.Substring(loc1 + 5).IndexOf("\n");
                    ProcID = Convert.ToInt32(fullmessage.Substring(loc1 + 5, loc2));
                }
            } catch { }
            // Has Virtual Application message
            try
            {
                // "Package {" is 9 characters long, and everything up to the next "}" becomes
                // PackageId. The fallback marker " for virtual environment {" is 26 characters
                // long and must not be at index 0.
                loc1 = fullmessage.IndexOf("Package {");
                if (loc1 >= 0)
                {
                    loc2 = fullmessage.Substring(loc1 + 9).IndexOf("}");
                    PackageId = fullmessage.Substring(loc1 + 9, loc2);
                }
                else
                {
                    // try alternative message
                    loc1 = fullmessage.IndexOf(" for virtual environment {");
                    if (loc1 > 0)
                    {
                        loc2 = fullmessage.Substring(loc1 + 26).IndexOf("}");
                        PackageId = fullmessage.Substring(loc1 + 26, loc2);
                    }
                }
            }
            catch { }
            // has Version Id
            try
            {
                // "} - {" is 5 characters long and selects the second brace group. For example,
                // "Package {A} - {B}" gives PackageId A and VersionId B.
                loc1 = fullmessage.IndexOf("} - {");
                if (loc1 >= 0)
                {
                    loc2 = fullmessage.Substring(loc1 + 5).IndexOf("}");
                    VersionId = fullmessage.Substring(loc1 + 5, loc2);
                }
            }
            catch { }
            // has UserSid
            try
            {
                // The offset is 5, not the marker's 7, so the captured text begins at "S-" and
                // keeps the SID prefix. For example, "user S-1-5-18, x" gives "S-1-5-18". If there
                // is no comma (or the comma is at offset 0), the next newline ends it; if neither
                // exists, UserSid stays "".
                loc1 = fullmessage.IndexOf("user S-");
                if (loc1 >= 0)
                {
                    loc2 = fullmessage.Substring(loc1 + 5).IndexOf(",");
                    if (loc2 <= 0)
                    {
                        loc2 = fullmessage.Substring(loc1 + 5).IndexOf("\n");
                    }
                    UserSid = fullmessage.Substring(loc1 + 5, loc2);
                }
            }
            catch { }
            // has VE  "VE id:"
            try
            {
                // "VE id:" is 6 characters long, and the number runs to the next period. For
                // example, "VE id: 3." gives " 3", which Convert.ToInt32 accepts because
                // surrounding whitespace is allowed. The result is 3, and sVirtualEnvironment
                // becomes "3".
                loc1 = fullmessage.IndexOf("VE id:");
                if (loc1 >= 0)
                {
                    loc2 = fullmessage.Substring(loc1 + 6).IndexOf(".");
                    VirtualEnvironment = Convert.ToInt32(fullmessage.Substring(loc1 + 6, loc2));
                    sVirtualEnvironment = VirtualEnvironment.ToString();
                }
            }
            catch(Exception e)
            {
                String emsg = e.Message;
            }
            // build identifiers
            if (fullmessage.Contains("() success."))
                ResultCode = "Success";
            // PackageId, VersionId and UserSid start as "" and are only ever replaced by Substring
            // results, so these checks always pass. Identifiers and Other are therefore always
            // built, possibly as "PackageID= VersionId=".
            if (PackageId != null)
            {
                if (VersionId != null)
                {
                    Identifiers = "PackageID=" + PackageId + " VersionId=" + VersionId;
                }
            }
            if (UserSid != null)
            {
                Other = "UserSid=" + UserSid;
            }
        }
    }
    // VFSOBJECT
    public class VOBJ_ITEM
    {
        public string LevelDisplayName { get; set; }
        public TraceEventLevel ErrorLevel { get; set; }
        public int EventID { get; set; }
        public DateTime TimeStamp { get; set; }
       /// <summary>
       /// A value of 0 means no pid was found, and sProcId then shows blank; sVeId treats VeId the
       /// same way.
       /// </summary>
       public int ProcId { get; set; }
        public string sProcId
        {
            get
            {
                if (ProcId > 0)
                    return ProcId.ToString();
                else
                    return "";
            }
        }
        public string PackageId { get; set; }
        public string VersionId { get; set; }
        public string UserSID { get; set; }
        public int VeId { get; set; }
        public string sVeId
        {
            get
            {
                if (VeId > 0)
                    return VeId.ToString();
                else
                    return "";
            }
        }
        public string Mapped { get; set; }
        public string Message { get; set; }
        public string Interpretation { get; set; }
        /// <summary>
        /// One trailing newline is removed from Message. parseMessage then receives the untrimmed
        /// original, and it may replace Message with the text before "Package {". A null message
        /// throws.
        /// </summary>
        public VOBJ_ITEM(TraceEventLevel errorlevel, int eventid, DateTime timestamp, string message)
        {
            ErrorLevel = errorlevel;
            EventID = eventid;
            LevelDisplayName = errorlevel.ToString();
            TimeStamp = timestamp;
            Message = message;
            if (Message.EndsWith("\n"))
                Message = message.Substring(0, Message.Length - 1);
            parseMessage(message);
        }
        /// <summary>
        /// Each marker must appear at an index greater than 0; a match at the very start is
        /// ignored. Each field is parsed in its own try, so a bad field leaves the previous value
        /// or default.
        /// </summary>
        private void parseMessage(string message)
        {
            int locs = 0;
            int loc;
            try
            {
                locs = message.IndexOf("Package {");
                if (locs > 0)
                {
                    // Message is cut to the prefix before the package block. For example, "Obj x
                    // Package {P} - {V}" gives Message "Obj x ", PackageId P and VersionId V, with
                    // VersionId taken from the first "} - {" in the message.
                    Message = message.Substring(0, locs);
                    loc = message.Substring(locs + 9).IndexOf("}");
                    PackageId = message.Substring(locs + 9, loc);
                    locs = message.IndexOf("} - {");
                    loc = message.Substring(locs + 5).IndexOf("}");
                    VersionId = message.Substring(locs + 5, loc);
                }
            }
            catch { }
            try
            {
                // "user SID:" is 9 characters long, and the SID runs to the next space. The SID
                // must therefore follow the colon directly: "user SID:S-1-5 x" gives "S-1-5".
                locs = message.IndexOf("user SID:");
                if (locs > 0)
                {
                    loc = message.Substring(locs + 9).IndexOf(" ");
                    UserSID = message.Substring(locs + 9, loc);
                }
            }
            catch { }
            try
            {
                locs = message.IndexOf("VE id:");
                if (locs > 0)
                {
                    // Takes everything after "VE id:" except the final character, which is
                    // expected to be a single terminator. For example, "VE id: 5\n" gives " 5",
                    // which parses to 5. Any extra trailing text makes the conversion throw,
                    // leaving VeId at 0.
                    loc = message.Substring(locs + 6).Length - 1;
                    VeId = Convert.ToInt32(message.Substring(locs + 6, loc));
                }
                else
                    VeId = 0;
            }
            catch { }
            try
            {
                locs = message.IndexOf(" pid ");
                if (locs > 0)
                {
                    // Same pid rule as in SUBS_ITEM: digits after " pid " up to the next newline;
                    // otherwise ProcId stays 0.
                    loc = message.Substring(locs + 5).IndexOf("\n");
                    ProcId = Convert.ToInt32(message.Substring(locs + 5, loc));
                }
                else
                    ProcId = 0;
            }
            catch { }

            // This note is overwritten if the message also contains " remapped", because the remap
            // check runs afterwards.
            if (message.Contains("No objects node in manifest"))
                Interpretation = "This just means that the standard object rename exclusions "
                            + "set in the client registry will be used.";
            // "NOT remapped" is tested first because it also contains " remapped". Mapped stays
            // null when neither phrase appears.
            if (message.Contains("NOT remapped"))
            {
                Mapped = "false";
            }
            else if (message.Contains(" remapped"))
            {
                Mapped = "true";
                Interpretation = "Virtual object renaming for multi-user/tenant/app.";
            }
 
        }
    }
    // APPS
    public class APPS_ITEM
    {
        public string LevelDisplayName { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public int EventId { get; set; }
        public int ProcessId { get; set; }
        /// <summary>
        /// A null process id is stored as -1, so the int property can still mark "no pid".
        /// </summary>
        public APPS_ITEM(string leveldisplayname, string message, string source, int eventid, int? processid)
        {
            LevelDisplayName = leveldisplayname;
            Message = message;
            Source = source;
            EventId = eventid;
            if (processid == null)
                ProcessId = -1;
            else
                ProcessId = (int)processid;
        }
    }
    // VE keep track
    public class VE_ITEM
    {
        public int VirtualEnvironment { get; set; }
        public string sVirtualEnvironment { get; set; }
        public DateTime StartTime { get; set; }
        public Boolean hasStart;
        public DateTime EndTime { get; set; }
        public Boolean hasend;
        public TimeSpan ElapsedTime { get; set; }
        public VE_ITEM() { }
    }
    // SCRIPT
    public class SCRIPTS_ITEM
    {
        public string LevelDisplayName { get; set; }
        public int EventID { get; set; }
        /// <summary>
        /// A public field rather than a property, set only by the constructors that receive a VE
        /// id; otherwise it is 0 and sVeId shows blank.
        /// </summary>
        public int VeId;      
        public DateTime EventTime { get; set; }
        public string Message { get; set; }
        public string CommandLine { get; set; }
        public string sVeId
        {
            get
            {
                if (VeId > 0)
                    return VeId.ToString();
                else
                    return "";
            }
        }
        public string Error { get; set; }
        public string EventType { get; set; }
        /// <summary>
        /// Returns blank for 9999; any other value, including 0, is shown as a number.
        /// </summary>
        public string sScriptScope
        {
            get
            {
                if(ScriptScope != 9999)
                    return ScriptScope.ToString();
                else
                    return "";
            }
        }
        public string sInVE { get; set; }
        public int ProcID { get; set; }
        public string PackageId { get; set; }
        public string VersionId { get; set; }
        public string UserSid { get; set; }
        private uint ScriptScope { get; set; }

        // SCRIPT_CREATEPROCESS_FAILED 4001 Error
        public SCRIPTS_ITEM(TraceEventLevel level, int eventid, DateTime eventtime, uint scriptscope, string eventtype, string error, string commandline)
        {
            EventID = eventid;
            EventTime = eventtime;
            if (eventid == 4001)
            {
                LevelDisplayName = level.ToString();
                Message = "Error Executing Script; Create Process failed.";
            }
            else if (eventid == 4009)
            {
                LevelDisplayName = level.ToString();
                Message = "A Script returned an error code when exiting, causing a rollback.";
            }
            else if (eventid == 4010)
            {
                LevelDisplayName = level.ToString();
                Message = "A Script returned an error code when exiting, but will be ignored.";
            }
            ScriptScope = scriptscope;
            EventType = eventtype;
            CommandLine = commandline;
            Error = error;
            ProcID = 0;
        }
        // SCRIPT_TIMEOUT 4002 Error
        public SCRIPTS_ITEM(TraceEventLevel level, int eventid, DateTime eventtime, uint scriptscope, string eventtype, ulong timeout, string commandline)
        {
            EventID = eventid;
            EventTime = eventtime;
            LevelDisplayName = level.ToString();
            if (eventid == 4002)
            {
                Message = "Package Script Timeout occurred, causing a rollback.";
                Error = "Timeout=" + timeout.ToString();
            }
            else if (eventid == 4008)
            {
                Message = "Package Script Timeout occurred, but is ignored.";
                Error = "Timeout=" + timeout.ToString();
            }
            ScriptScope = scriptscope;
            EventType = eventtype;
            CommandLine = commandline;
            ProcID = 0;
        }
        // SCRIPT_READY_TO_EXECUTE 4004 Information
        public SCRIPTS_ITEM(TraceEventLevel level, int eventid, DateTime eventtime, int veid, string packageid, uint scriptscope, string eventtype, string usersid, string commandline)
        {
            EventID = eventid;
            EventTime = eventtime;
            LevelDisplayName = level.ToString();
            if (eventid == 4004)
            {
                Message = "Ready to Execute a Package Script.";
            }
            VeId = veid;
            PackageId = packageid;
            ScriptScope = scriptscope;
            EventType = eventtype;
            UserSid = usersid;
            CommandLine = commandline;
            if (commandline.Contains("/appvrunningve:"))
                sInVE = "true";
            else
                sInVE = "false";
            ProcID = 0;
        }
        // Scripting disabled 4005 Information
        public SCRIPTS_ITEM(TraceEventLevel level, int eventid, DateTime eventtime, int veid, string packageid, uint scriptscope, string eventtype)
        {
            EventID = eventid;
            EventTime = eventtime;
            LevelDisplayName = level.ToString();
            if (eventid == 4005)
            {
                Message = "A script is assigned to run, but scripting is DISABLED in the client configuration.";
            }
            VeId = veid;
            PackageId = packageid;
            ScriptScope = scriptscope;
            EventType = eventtype;
            ProcID = 0;
        }

        // SCRIPT_PARSE_FAILED 4006
        // SxS Registration 22001
        public SCRIPTS_ITEM(TraceEventLevel level, int eventid, DateTime eventtime, int veid, string tguid, string tstring, string result)
        {
            EventID = eventid;
            EventTime = eventtime;
            LevelDisplayName = level.ToString();
            ScriptScope = 9999;
            if (eventid == 4006)
            {
                Message = "Manifest script parsing failed.";
                PackageId = tguid;
                VersionId = tstring;
                Error = "Result=" + result;
            }
            else if (eventid == 22001) {
                Message = "(SxS) Unable to register assembly."
                    +"Assembly '" + tguid + "' could not be installed because it's payload file '" + tstring + "'"
                        +"is not part of the package.";
                Error = "Result=" + result;
            }
            VeId = veid;
            ProcID = 0;   
        }
        // SCRIPT_SCRIPTENABLED_READ_ERROR 4006
        public SCRIPTS_ITEM(int eventid, DateTime eventtime, string result)
        {
            EventID = eventid;
            EventTime = eventtime;
            ScriptScope = 9999;
            if (eventid == 4006){
                LevelDisplayName = "Error";
                Message = "Script Enabled Read Error.";
                Error = "Result=" + result;
            }
            ProcID = 0;
            Error = "Result=" + result;
        }
    }
    // test
    public class Test_ITEM
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Name { get; set; }
        public double dValue { get; set; }
        public long vLow { get; set; }
        public long vHigh { get; set; }
        public Test_ITEM(DateTime sdate, DateTime edate, string name, double value)
        {
            Start = sdate;
            End = edate;
            Name = name;
            dValue = value;
            vLow = sdate.TimeOfDay.Ticks;
            vHigh = edate.TimeOfDay.Ticks;
        }
    }
}
