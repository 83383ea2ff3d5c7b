/*
 * Part of the main WPF window class that keeps shared window state and detects installed tools. It
 * holds detection flags, background workers, list holders, remembered inputs and error lists that
 * other parts of the window share, plus Win32 declarations for window text, logon tokens and
 * privileges. LocateACE reads a registry key to find a configuration editor's executable and fills
 * R_Ace_Exe, which LaunchAceEditor then starts, so the locate call must succeed first.
 * LocateAntiVirus runs its per-product locators in a fixed priority order and stops at the first
 * one that finds something.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Data;
using System.ComponentModel;
using System.Security;
using System.Windows.Threading;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Net.NetworkInformation;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Diagnostics.Tracing.Session;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Symbols;

namespace AppV_Manage
{
  public partial class MainWindow : Window
  {
     

    #region  private variables

    /// <summary>
    /// Set by LocateAntiVirus to true once any locator succeeds; it is never set back to false in
    /// this class.
    /// </summary>
    bool R_HaveAntiVirus = false;
    bool R_HaveFEP = false;
    bool R_HaveMcAfeeAV_NonEnterprise = false;
    bool R_HaveMcAfeeAV_Enterprise = false;
    bool R_HaveSymantecAV_Enterprise = false;
    bool R_HaveAvastAV_Free = false;
    bool R_HaveAvastAV_Professional = false;
    bool R_HaveKasperskyAV_Internet = false;
    bool R_HaveKasperskyAV_Pure = false;
    bool R_HaveKasperskyAV_Kes = false;
    bool R_HaveTrendAV_WFB = false;
    bool R_HaveTrendAV_OfficeScan = false;
    bool R_HaveDefender = false;
    /// <summary>
    /// Not set by LocateAntiVirus; unlike the flags above it has no initializer, so it starts as
    /// the default false.
    /// </summary>
    bool R_DefenderDoesFolder;
    public bool R_SimpleUI_Add_UseCfg = true;
    public bool R_SimpleUI_Pub_Global = false;
    public bool R_SimpleUI_Pub_UserCfg = true;

      /// <summary>
      /// The three bookmarks are held as fields so that each event-log read can carry on from a
      /// stored position.
      /// </summary>
      EventBookmark Ev_AdminBookmark = null;
      EventBookmark Ev_OperationalBookmark = null;
      EventBookmark Ev_VAppBookmark = null;


      #region PInvoke signatures

      [DllImport("User32.dll", SetLastError = true)]
    private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChileAfter, string lpszclass, string lpszwindow);

    [DllImport("User32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wparam, [Out] StringBuilder lparam);
      /// <summary>
      /// Win32 message ids sent through SendMessage to read a window's text length and then the
      /// text itself into the StringBuilder.
      /// </summary>
      const int WM_GETTEXT = 0x000D;
      const int WM_GETTEXTLENGTH = 0x000E;

    [DllImport("advapi32.dll", SetLastError = true)]
      static extern bool LogonUser(string username, string domainname,
      string password, int logontype,
      int logonprovider, ref IntPtr token);
    [DllImport("advapi32.dll", SetLastError = true)]
    static extern int OpenProcessToken(IntPtr ProcessHandle,
      int DesiredAccess, ref IntPtr TokenHandle);
    [DllImport("kernel32", SetLastError = true)]
    static extern bool CloseHandle(IntPtr handle);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool DuplicateToken(
      IntPtr ExistingTokenHandle, int SECURITY_IMPERSONATION_LEVEL,
      ref IntPtr DuplicateTokenHandle);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int LookupPrivilegeValue(string lpsystemname, string lpname, [MarshalAs(UnmanagedType.Struct)] ref LUID lpLuid);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int AdjustTokenPrivileges(int tokenhandle, int disableprivs, [MarshalAs(UnmanagedType.Struct)] ref TOKEN_PRIVILEGES Newstate, int bufferlength, int PreviousState, int Returnlength);

    /// <summary>
    /// Win32 values used with OpenProcessToken and AdjustTokenPrivileges when the process turns on
    /// the named debug privilege in its own token.
    /// </summary>
    internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
    internal const int TOKEN_QUERY = 0x00000008;
    internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
    internal const string SE_DEBUG_NAME = "SeDebugPrivilege";

    [DllImport("kernel32.dll", ExactSpelling = true)]
      internal static extern IntPtr GetCurrentProcess();
      #endregion

      public DebugApp_Results DebugApp_Results_Popup;

       

    private bool LocateACE()
    {
      // comes from registry item "SOFTWARE\Virtual Engine\App-V 5 Configuration Editor
      // Version is like   5.1.3339.0 

      bool result = false;

      // The plain path is opened first; on a 64-bit processor it is replaced by the Wow6432Node
      // path even if that key is missing.
      string RegPath32 = "SOFTWARE\\Virtual Engine\\App-V 5 Configuration Editor";
      string RegPath64 = "SOFTWARE\\Wow6432Node\\Virtual Engine\\App-V 5 Configuration Editor";

      try
      {
        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegPath32, false);

        try
        {
          // If PROCESSOR_ARCHITECTURE is unset, Contains throws on null and the inner catch keeps
          // the 32-bit key.
          if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64"))
          {
            regKey = Registry.LocalMachine.OpenSubKey(RegPath64, false);
          }
        }
        catch { }

        if (regKey != null)
        {
          try
          {
            // A missing Path value converts to "", so the result becomes "\Ace.exe" and the
            // existence check decides.
            R_Ace_Exe = Convert.ToString(regKey.GetValue("Path"));
            // Avoids a doubled separator: "C:\Tools\" gives "C:\Tools\Ace.exe", and "C:\Tools"
            // gives the same.
            if (R_Ace_Exe.EndsWith("\\"))
            {
              R_Ace_Exe += "Ace.exe";
            }
            else
            {
              R_Ace_Exe += "\\Ace.exe";
            }
            R_Ace_Version = Convert.ToString(regKey.GetValue("Version"));
             
            // Version is stored even when the file is missing; only the result reports whether the
            // executable exists.
            if (System.IO.File.Exists(R_Ace_Exe))
            {
              result = true;
            }

          }
          catch
          {
            R_Ace_Exe = "";
          }
        }
      }
      catch
      { }

      return result;
    }

    /// <summary>
    /// Expects LocateACE to have returned true so that R_Ace_Exe names an existing file.
    /// </summary>
    private void LaunchAceEditor(string filename)
    {
      // we MUST put em in quotes because there's a space in the name  
      if (filename.Contains(" "))
      {
        Process.Start(R_Ace_Exe, "\"" + filename + "\"");
      }
      else
      {
        Process.Start(R_Ace_Exe, filename);
      }
    }

    /// <summary>
    /// The order sets priority: LocateFEP is tried first and LocateDefender last, and each later
    /// locator runs only if all earlier ones failed. Flags of locators not reached keep their
    /// earlier values.
    /// </summary>
    private bool LocateAntiVirus()
    {
      bool result = false;

      R_HaveFEP = LocateFEP();
      if (R_HaveFEP)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveMcAfeeAV_NonEnterprise = LocateMcAfeeAV_NonEnterprise();
      if (R_HaveMcAfeeAV_NonEnterprise)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveMcAfeeAV_Enterprise = LocateMcAfeeAV_Enterprise();
      if (R_HaveMcAfeeAV_Enterprise)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveSymantecAV_Enterprise = LocateSymantecAV_Enterprise();
      if (R_HaveSymantecAV_Enterprise)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      // The professional check runs before the free one, so a machine matching both is flagged
      // only as professional.
      R_HaveAvastAV_Professional = LocateAvastAV_Professional();
      if (R_HaveAvastAV_Professional)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }
      R_HaveAvastAV_Free = LocateAvastAV_Free();
      if (R_HaveAvastAV_Free)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveKasperskyAV_Internet = LocateKasperskyAV_Internet();
      if (R_HaveKasperskyAV_Internet)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveKasperskyAV_Pure = LocateKasperskyAV_Pure();
      if (R_HaveKasperskyAV_Pure)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveKasperskyAV_Kes = LocateKasperskyAV_Kes();
      if (R_HaveKasperskyAV_Kes)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }


      R_HaveTrendAV_WFB = LocateTrendAV_WFB();
      if (R_HaveTrendAV_WFB)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveTrendAV_OfficeScan = LocateTrendAV_OfficeScan();
      if (R_HaveTrendAV_OfficeScan)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      R_HaveDefender = LocateDefender();
      if (R_HaveDefender)
      {
        R_HaveAntiVirus = true;
        return R_HaveAntiVirus;
      }

      // Returns false when no locator matched, and R_HaveAntiVirus stays as it was.
      return result;
    }

    private bool LocateFEP()
    {
      // comes from registry item "SOFTWARE\(Wow6432Node\)\Microsoft\Microsoft Antimalware"
      // path is like  C:\ProgramData\Microsoft\Microsoft Antimalware\Definition Updates\{8BCE8FB6-2B12-4683-AF59-260559CF38F8}\  
      // or like       C:\Program Files\Windows Defender 

      bool result = false;

      // Same registry pattern as LocateACE, except that the executable is taken from the
      // InstallLocation value.
      string RegPath32 = "SOFTWARE\\Microsoft\\Microsoft Antimalware";
      string RegPath64 = "SOFTWARE\\Wow6432Node\\Microsoft\\Microsoft Antimalware";

      try
      {
        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegPath32, false);

        try
        {
          if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64"))
          {
            regKey = Registry.LocalMachine.OpenSubKey(RegPath64, false);
          }
        }
        catch { }

        if (regKey != null)
        {
          try
          {
            // "C:\Program Files\Windows Defender" becomes "C:\Program Files\Windows
            // Defender\MpCmdRun.exe". A missing value yields "\MpCmdRun.exe", which normally fails
            // the existence check.
            R_FEP_Exe = Convert.ToString(regKey.GetValue("InstallLocation"));

            if (R_FEP_Exe.EndsWith("\\"))
            {
              R_FEP_Exe += "MpCmdRun.exe";
            }
            else
            {
              R_FEP_Exe += "\\MpCmdRun.exe";
            }

            if (System.IO.File.Exists(R_FEP_Exe))
            {
              result = true;
            }

          }
          catch
          {
            R_FEP_Exe = "";
          }
        }
      }
      catch
      { }

      return result;
    }

    private bool LocateMcAfeeAV_NonEnterprise()
    {
      // comes from registry item "SOFTWARE\(Wow6432Node\)\McAfee\VirusScan"
      // hive is LOCAL_MACHINE  

      bool result = false;

      string RegPath32 = "SOFTWARE\\McAfee\\VirusScan";
      string RegPath64 = "SOFTWARE\\Wow6432Node\\McAfee\\VirusScan";

      try
      {
        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegPath32, false);

        try
        {
          if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64"))
          {
            regKey = Registry.LocalMachine.OpenSubKey(RegPath64, false);
          }
        }
        catch { }

        // The key existing is enough here; no executable path is read or checked.
        if (regKey != null)
        {
          try
          {
            result = true;
          }
          catch { }
        }
      }
      catch
      { }

      return result;
    }

    private bool LocateMcAfeeAV_Enterprise()
    {
      bool result = false;

      return result;
    }

    private bool LocateSymantecAV_Enterprise()
    {
      /* looks for the DoScan.exe file of Symantec Endpoint Protection
        path is       C:\Program Files\Symantec\Symantec Endpoint Protection\  */
      bool result = false;
      try
      {
        // Uses a fixed path on drive C rather than the registry, so an install under another
        // folder is not detected.
        if (System.IO.File.Exists("C:\\Program Files\\Symantec\\Symantec Endpoint Protection\\DoScan.exe"))
        {
          result = true;
          // Set only on a match; when the file is absent and nothing throws, the field keeps its
          // earlier value.
          R_Symantec_Enterprise_Exe = "C:\\Program Files\\Symantec\\Symantec Endpoint Protection\\DoScan.exe";
        }
      }
      catch
      {
        R_Symantec_Enterprise_Exe = "";
      }
 
       
      return result;
    }

    /// <summary>
    /// Public so that code outside this class can read or set it.
    /// </summary>
    public bool IsUserAnAdmin = false;


    BackgroundWorker BGLauncher_BackgroundWorker = null;

    string AppVClientVersion = "";
    string ClientOSType = "";
    string ClientOSVersion = "";
    string ClientOSRelease = "";
    string ClientArch = "";
    string ClientInstallPath = "";
    string ClientEnabled = "";
    string ClientNeedsReboot = "";

    /// <summary>
    /// Stores the last group id and publishing UNC entered, so the user can be offered them again.
    /// </summary>
    string ConnectionGroups_RememberedGID = "";

    string Publishing_RememberedUNC = "";

    /// <summary>
    /// Public flags and a result code for running a package action right away.
    /// </summary>
    public bool DeployPackageImmediate = false;
    public bool LoadScanPackgeImmediate = false;
    public bool RunPackageImmediate = false;
    public int PackageImmediateResult = 0;

    BackgroundWorker BGPkgRdr_BackgroundWorker = null;
    BackgroundWorker BGCCfgRdr_BackgroundWorker = null;
    BackgroundWorker BGEventRdr_BackgroundWorker = null;
    BackgroundWorker BGEventDebugLogNameGet_BackgroundWorker = null;
    BackgroundWorker BGEventDebugLogReadAll_BackgroundWorker = null;
    BackgroundWorker BGVProcsRdr_BackgroundWorker = null;
    BackgroundWorker BGCPending_BackgroundWorker = null;
    BackgroundWorker BGAVMAvailVersions_BackgroundWorker = null;

    /// <summary>
    /// Each list field shares its name with its type, and all start as null.
    /// </summary>
    List_UncPkg List_UncPkg = null;
    List_ClientPkg List_ClientPkg = null;
    List_DebugPkg List_DebugPkg = null;
    List_ClientConfig List_ClientConfig = null;
    List_ConnectionGroup List_ConnectionGroup = null;
    List_ClientPubSvr List_ClientPubSvr = null;
    List_EventDebugLogName List_EventDebugLogName = null;
    List_VirtualProcesses List_VirtualProcesses = null;
    List_ClientPendingTasks List_ClientPendingTasks = null;

    /// <summary>
    /// Paired with the two AVM version strings, which hold the production and pre-production
    /// versions reported as available.
    /// </summary>
    public bool NewerVersionAvailable = false;
    string AVM_ProductionAvailVersion = "";
    string AVM_PreProductionAvailVersion = "";
  
    #endregion

    /// <summary>
    /// Error lists for the client configuration, event-log name and package reads.
    /// </summary>
    public List<PSError> _TPSError_ClientConfig;
    public List<PSError> _TPSError_EventDebugLogNames;
    public List<PSError> _TPSError_PkgRdr;

    /// <summary>
    /// Earlier event counts for the admin, operational and virtual application logs, so a later
    /// read can be compared against them.
    /// </summary>
    public int Ev_Old_AdminCount      = 0;
    public int Ev_Old_OperationalCount = 0;
    public int Ev_Old_VAppCount = 0;

  }

 
}
