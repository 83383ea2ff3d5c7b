/*
 * Finds installed antivirus scanners by reading machine registry keys, a PowerShell status query
 * and fixed executable paths, then scans a package folder with the first scanner available; it
 * also resizes each tab's grids when the window size changes. The Locate methods fill R_
 * executable and command fields, and the Launch methods put those fields (plus others filled
 * outside this code) into command lines. Launch_Any_AV picks one scanner by a fixed priority. When
 * no folder scanner matches, ProcessDiAV walks the folder and passes single files to per-file
 * scanners or simply reads them. Window_SizeChanged sends each resize to one handler per tab.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using Gat.Controls;


namespace AppV_Manage
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Antivirus
		/// <summary>
		/// Returns true only when the vendor registry key exists and ashcmd.exe is found in its
		/// ProgramFolder. As a side effect, R_Avast_Professional_Exe holds the built path, which
		/// Launch_AvastProfessional_FolderScan later runs. Every failure is swallowed, so the
		/// result is false rather than an exception.
		/// </summary>
		private bool LocateAvastAV_Professional()
		{
			bool avastProfessionalV5 = false;

			string pathx86 = "SOFTWARE\\AVAST Software\\Avast"; //avast Antivirus Dir
			string path64 = "SOFTWARE\\Wow6432Node\\AVAST Software\\Avast"; //avast Antivirus Dir

			try
			{
				// The 32-bit key is opened first. On a 64-bit processor the Wow6432Node key
				// replaces it, even when that key is absent and the result is null. If
				// PROCESSOR_ARCHITECTURE is unset, Contains throws, the empty catch keeps the
				// first key, and the check goes on.
				RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(pathx86, false);
				try
				{
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { baseKey = Registry.LocalMachine.OpenSubKey(path64, false); }
				}
				catch { }
				if (baseKey != null)
				{
					try
					{
						// Convert.ToString turns a missing value into an empty string, so the path
						// becomes "\ashcmd.exe" and File.Exists rejects it. The field is cleared
						// only when something throws. When the key is missing, the field keeps
						// whatever it held before.
						R_Avast_Professional_Exe = Convert.ToString(baseKey.GetValue("ProgramFolder"));
						// Exactly one separator is added either way: "C:\Av" and "C:\Av\" both
						// yield "C:\Av\ashcmd.exe".
						if (R_Avast_Professional_Exe.EndsWith("\\")) { R_Avast_Professional_Exe = R_Avast_Professional_Exe + "ashcmd.exe"; }
						else { R_Avast_Professional_Exe = R_Avast_Professional_Exe + "\\ashcmd.exe"; }
						if (System.IO.File.Exists(R_Avast_Professional_Exe)) { avastProfessionalV5 = true; }
					}
					catch { R_Avast_Professional_Exe = ""; }
				}
			}
			catch { }

			return avastProfessionalV5;
		}
		/// <summary>
		/// Uses the same key and ProgramFolder lookup as LocateAvastAV_Professional, but returns
		/// true when the key exists and ashcmd.exe is not found there. It stores no path.
		/// </summary>
		private bool LocateAvastAV_Free()
		{
			bool avastFree = false;

			string pathx86 = "SOFTWARE\\AVAST Software\\Avast"; //avast Antivirus Dir
			string path64 = "SOFTWARE\\Wow6432Node\\AVAST Software\\Avast"; //avast Antivirus Dir

			try
			{
				RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(pathx86, false);
				try
				{
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { baseKey = Registry.LocalMachine.OpenSubKey(path64, false); }
				}
				catch { }
				if (baseKey != null)
				{
					try
					{
						string exefile = Convert.ToString(baseKey.GetValue("ProgramFolder"));
						if (exefile.EndsWith("\\")) { exefile = exefile + "ashcmd.exe"; }
						else { exefile = exefile + "\\ashcmd.exe"; }
						if (!System.IO.File.Exists(exefile)) { avastFree = true; }
					}
					catch { }
				}
			}
			catch { }

			return avastFree;
		}
		/// <summary>
		/// The key under "protected" only shows the product is present. The install folder is read
		/// from the separate SetupFolders key, under the value KAVKIS14. True only when avp.exe
		/// exists in that folder, and R_Kaspersky_Internet_Exe keeps the path for the launch
		/// method.
		/// </summary>
		private bool LocateKasperskyAV_Internet()
		{
			bool internetAV = false;

			string pathx86 = "SOFTWARE\\KasperskyLab\\protected\\AVP14.0.0"; //Kaspersky Antivirus Installed
			string path64 = "SOFTWARE\\Wow6432Node\\KasperskyLab\\protected\\AVP14.0.0"; //Kaspersky Antivirus Installed for 64bit
			string pathx86fld = "SOFTWARE\\KasperskyLab\\SetupFolders"; //Kaspersky Antivirus Folders
			string path64fld = "SOFTWARE\\Wow6432Node\\KasperskyLab\\SetupFolders"; //Kaspersky Antivirus Folders for 64bit OS
			try
			{
				RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(pathx86, false);
				try
				{
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { baseKey = Registry.LocalMachine.OpenSubKey(path64, false); }
				}
				catch { }
				if (baseKey != null)
				{
					try
					{
						// If the SetupFolders key is absent, folderKey is null and GetValue
						// throws. The catch below then clears the exe field and the method returns
						// false.
						RegistryKey folderKey = Registry.LocalMachine.OpenSubKey(pathx86fld, false);
						try
						{
							if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { folderKey = Registry.LocalMachine.OpenSubKey(path64fld, false); }
						}
						catch { }
						R_Kaspersky_Internet_Exe = Convert.ToString(folderKey.GetValue("KAVKIS14"));
						if (R_Kaspersky_Internet_Exe.EndsWith("\\")) { R_Kaspersky_Internet_Exe = R_Kaspersky_Internet_Exe + "avp.exe"; }
						else { R_Kaspersky_Internet_Exe = R_Kaspersky_Internet_Exe + "\\avp.exe"; }
						if (System.IO.File.Exists(R_Kaspersky_Internet_Exe)) { internetAV = true; }
					}
					catch { R_Kaspersky_Internet_Exe = ""; }
				}
			}
			catch { }

			return internetAV;
		}
		/// <summary>
		/// Follows the same steps as LocateKasperskyAV_Internet, with a different presence key and
		/// the SetupFolders value PURE2013. The result goes into R_Kaspersky_Pure_Exe.
		/// </summary>
		private bool LocateKasperskyAV_Pure()
		{
			bool pureAV = false;

			string pathx86 = "SOFTWARE\\KasperskyLab\\protected\\Pure13"; //Kaspersky Antivirus Installed
			string path64 = "SOFTWARE\\Wow6432Node\\KasperskyLab\\protected\\Pure13"; //Kaspersky Antivirus Installed for 64bit
			string pathx86fld = "SOFTWARE\\KasperskyLab\\SetupFolders"; //Kaspersky Antivirus Folders
			string path64fld = "SOFTWARE\\Wow6432Node\\KasperskyLab\\SetupFolders"; //Kaspersky Antivirus Folders for 64bit OS
			try
			{
				RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(pathx86, false);
				try
				{
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { baseKey = Registry.LocalMachine.OpenSubKey(path64, false); }
				}
				catch { }
				if (baseKey != null)
				{
					try
					{
						RegistryKey folderKey = Registry.LocalMachine.OpenSubKey(pathx86fld, false);
						try
						{
							if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { folderKey = Registry.LocalMachine.OpenSubKey(path64fld, false); }
						}
						catch { }
						R_Kaspersky_Pure_Exe = Convert.ToString(folderKey.GetValue("PURE2013"));
						if (R_Kaspersky_Pure_Exe.EndsWith("\\")) { R_Kaspersky_Pure_Exe = R_Kaspersky_Pure_Exe + "avp.exe"; }
						else { R_Kaspersky_Pure_Exe = R_Kaspersky_Pure_Exe + "\\avp.exe"; }
						if (System.IO.File.Exists(R_Kaspersky_Pure_Exe)) { pureAV = true; }
					}
					catch { R_Kaspersky_Pure_Exe = ""; }
				}
			}
			catch { }

			return pureAV;
		}
		/// <summary>
		/// Unlike the other Kaspersky checks, the executable path is a fixed location, picked by
		/// which presence key was found. It is not read from the registry.
		/// </summary>
		private bool LocateKasperskyAV_Kes()
		{
			bool kesAV = false;

			string pathx86 = "SOFTWARE\\KasperskyLab\\protected\\AVP14.0.0"; //Kaspersky Antivirus Installed
			string path64 = "SOFTWARE\\Wow6432Node\\KasperskyLab\\protected\\KES10SP1"; //Kaspersky Antivirus Installed for 64bit
			string pathx86fld = "C:\\Program Files\\Kaspersky Lab\\Kaspersky Endpoint Security 10 for Windows SP1\\avp.exe"; //Kaspersky Antivirus Folders
			string path64fld = "C:\\Program Files (x86)\\Kaspersky Lab\\Kaspersky Endpoint Security 10 for Windows SP1\\avp.exe"; //Kaspersky Antivirus Folders for 64bit OS
			try
			{
				RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(pathx86, false);
				if (baseKey != null)
				{
					// The fixed path is set as soon as the 32-bit key is seen. On a 64-bit
					// processor it is replaced only when the Wow6432Node key also exists. If that
					// key is missing, baseKey becomes null and the method returns false, even
					// though the field keeps the first path.
					R_Kaspersky_Kes_Exe = pathx86fld;
				}
				try
				{
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { baseKey = Registry.LocalMachine.OpenSubKey(path64, false); if (baseKey != null) { R_Kaspersky_Kes_Exe = path64fld; } }
				}
				catch { }
				if (baseKey != null)
				{
					try
					{
						if (System.IO.File.Exists(R_Kaspersky_Kes_Exe)) { kesAV = true; }
					}
					catch { R_Kaspersky_Kes_Exe = ""; }
				}
			}
			catch { }

			return kesAV;
		}
		/// <summary>
		/// Reports the product only by its ApplicationName string, which must match exactly. No
		/// executable path is recorded, and Launch_Any_AV has no branch for this result.
		/// </summary>
		private bool LocateTrendAV_WFB()
		{
			bool wfb = false;

			string pathx86 = "SOFTWARE\\TrendMicro\\PC-cillinNTCorp\\CurrentVersion"; //Trend Antivirus Dir
			string path64 = "SOFTWARE\\Wow6432Node\\TrendMicro\\PC-cillinNTCorp\\CurrentVersion"; //Trend Antivirus Dir

			try
			{
				RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(pathx86, false);
				try
				{
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { baseKey = Registry.LocalMachine.OpenSubKey(path64, false); }
				}
				catch { }
				if (baseKey != null)
				{
					try
					{
						if (Convert.ToString(baseKey.GetValue("ApplicationName")).Equals("Worry-Free Business Security"))
						{ wfb = true; }
					}
					catch { }
				}
			}
			catch { }

			return wfb;
		}
		/// <summary>
		/// Returns true as soon as ApplicationName matches. The launcher path is built from
		/// "Application Path" without checking that the file exists, so a stale registry entry
		/// still counts as found.
		/// </summary>
		private bool LocateTrendAV_OfficeScan()
		{
			bool officeScan = false;

			string pathx86 = "SOFTWARE\\TrendMicro\\PC-cillinNTCorp\\CurrentVersion"; //Trend Antivirus Dir
			string path64 = "SOFTWARE\\Wow6432Node\\TrendMicro\\PC-cillinNTCorp\\CurrentVersion"; //Trend Antivirus Dir

			try
			{
				RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(pathx86, false);
				try
				{
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").Contains("64")) { baseKey = Registry.LocalMachine.OpenSubKey(path64, false); }
				}
				catch { }
				if (baseKey != null)
				{
					try
					{
						if (Convert.ToString(baseKey.GetValue("ApplicationName")).Equals("Trend Micro OfficeScan"))
						{
							R_Trend_OfficeScan_Exe = Convert.ToString(baseKey.GetValue("Application Path"));
							if (R_Trend_OfficeScan_Exe.EndsWith("\\")) { R_Trend_OfficeScan_Exe = R_Trend_OfficeScan_Exe + "Wofielauncher.exe"; }
							else { R_Trend_OfficeScan_Exe = R_Trend_OfficeScan_Exe + "\\Wofielauncher.exe"; }
							officeScan = true;
						}
					}
					catch { }
				}
			}
			catch { }
			return officeScan;
		}
		/// <summary>
		/// Combines two independent checks. The registry plus PowerShell block can set
		/// R_Defender_PS. The fixed MpCmdRun.exe check can set R_Defender_cmd and turn the result
		/// true on its own, even when the registry keys are missing or the PowerShell query threw.
		/// </summary>
		private bool LocateDefender()
		{
			bool defender = false;

			string pathDefender = "SOFTWARE\\Microsoft\\Windows Defender";
			string pathRTMon = "SOFTWARE\\Microsoft\\Windows Defender\\Real-Time Protection";
			string psEnabled = "Get-MpComputerStatus";

			try
			{
				RegistryKey DefKey = Registry.LocalMachine.OpenSubKey(pathDefender, false);
				RegistryKey RtpKey = Registry.LocalMachine.OpenSubKey(pathRTMon, false);
				if ((DefKey != null) && (RtpKey != null))
				{
					try
					{
						// If real-time monitoring is off, the method returns false at once and
						// skips the MpCmdRun.exe check below. A missing value converts to 0 and
						// does not block.
						if (Convert.ToInt32(RtpKey.GetValue("DisableRealTimeMonitoring")) != 0) { return false; }
						Runspace psRunspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
						psRunspace.Open();
						Pipeline pl = psRunspace.CreatePipeline();
						Command scanCommand = new Command(psEnabled);
						pl.Commands.Add(scanCommand);
						Collection<PSObject> resultsm = pl.Invoke();
						bool psOk = false;
						// When several objects come back, the last one that converts decides psOk.
						// Objects without AMServiceEnabled are skipped by the inner catch.
						foreach (PSObject psObject in resultsm)
						{
							try { psOk = Convert.ToBoolean(psObject.Members["AMServiceEnabled"].Value); }
							catch { }
						}
						defender = psOk;
						// If the service is reported disabled, the method returns false without
						// looking for MpCmdRun.exe.
						if (!defender) { return defender; }
						R_Defender_PS = "Start-MpScan";
					}
					catch { R_Defender_PS = ""; }
				}
			}
			catch { }

			try
			{
				System.IO.FileInfo fiCmd = new System.IO.FileInfo("C:\\Program Files\\Windows Defender\\MpCmdRun.exe");
				if (fiCmd.Exists)
				{
					R_Defender_cmd = fiCmd.FullName;
					defender = true;
					System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(fiCmd.FullName);
					// The product major version decides whether MpCmdRun can be pointed at a
					// folder. Version 6 forces a system-wide scan and version 4 allows a folder
					// scan. Any other version leaves R_DefenderDoesFolder as it was.
					if (fvi.ProductMajorPart == 6)
						R_DefenderDoesFolder = false;
					else if (fvi.ProductMajorPart == 4)
						R_DefenderDoesFolder = true;
				}
			}
			catch { }
			return defender;
		}
		private void LaunchAntiVirus(string foldername, bool showSuccess)
		{
			Launch_Any_AV(foldername, showSuccess);
		}
		private void Launch_Any_AV(string foldername, bool showSuccess)
		{
			// The log line is written before a scanner is chosen, so it appears even when the
			// fallback file walk runs.
			DumpToTextLog((int)bitmask_logtype.operational, "Trigger AV Scan on package in " + foldername);
			// First come first serve causes the implementation order.
			if (R_HaveAvastAV_Professional) { Launch_AvastProfessional_FolderScan(foldername); }
			else if (R_HaveKasperskyAV_Internet) { Launch_KasperskyInternet_FolderScan(foldername); }
			else if (R_HaveKasperskyAV_Pure) { Launch_KasperskyPure_FolderScan(foldername); }
			else if (R_HaveKasperskyAV_Kes) { Launch_KasperskyKes_FolderScan(foldername); }
			else if (R_HaveTrendAV_OfficeScan) { Launch_TrendOfficeScan_FolderScan(foldername); }
			else if (R_HaveDefender)
			{
				// A non-empty R_Defender_PS, set only by LocateDefender's PowerShell step, routes
				// through Launch_DefenderPs_FolderScan. Otherwise the MpCmdRun command line is
				// used directly.
				if (R_Defender_PS.Length > 0) { Launch_DefenderPs_FolderScan(foldername, showSuccess); }
				else { Launch_DefenderCmd_FolderScan(foldername, showSuccess); }
			}
			else
			{
				// With no folder-capable scanner, each file is handled one at a time by
				// ProcessDiAV.
				DirectoryInfo di = new DirectoryInfo(foldername);
				ProcessDiAV(di);
			}
		}
		private void Launch_AvastProfessional_FolderScan(string foldername)
		{
			// cmd /k keeps the console open after ashcmd.exe finishes, so the WaitForExit below
			// blocks until the user closes that window. The extra quote at each end is there
			// because cmd strips the outermost pair, which leaves the exe path and folder still
			// quoted.
			string args = "/k " + @"""""" + R_Avast_Professional_Exe + @""" """ + foldername + @""" /a /c /e=100 /i /p=0 /r=*~AppVManage_Scan.log /s /t=A /x=P""";
			DumpToTextLog((int)bitmask_logtype.operational, "cmd.exe " + args);
			Process p = Process.Start("cmd.exe", args);
			p.WaitForExit();
		}
		private void Launch_KasperskyInternet_FolderScan(string foldername)
		{
			// The folder is appended in quotes, so a path with spaces reaches avp.exe as one
			// argument.
			string args = " SCAN  /i4 /fa /RA:AppVManage_LastScan.log \"" + foldername + "\"";
			// The exe path is wrapped in quotes both in the log text and in the file name passed
			// to ProcessStartInfo, so paths under Program Files keep their spaces.
			DumpToTextLog((int)bitmask_logtype.operational, @"""" + R_Kaspersky_Internet_Exe + @"""" + args);
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_Kaspersky_Internet_Exe + @"""", args);
			psi.CreateNoWindow = false;
			Process p = Process.Start(psi);
			p.WaitForExit();
			// The log name passed through /RA is relative. Neither process sets a working
			// directory, so the scanner and notepad both resolve it against this process's current
			// directory. Notepad opens only after the scan process has exited.
			Process p1 = Process.Start("notepad.exe", "AppVManage_LastScan.log");
		}
		private void Launch_KasperskyPure_FolderScan(string foldername)
		{
			// Same argument layout and log file as the Internet variant. Only the executable
			// stored in R_Kaspersky_Pure_Exe differs.
			string args = " SCAN  /i4 /fa /RA:AppVManage_LastScan.log \"" + foldername + "\"";
			DumpToTextLog((int)bitmask_logtype.operational, @"""" + R_Kaspersky_Pure_Exe + @"""" + args);
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_Kaspersky_Pure_Exe + @"""", args);
			psi.CreateNoWindow = false;
			Process p = Process.Start(psi);
			p.WaitForExit();
			Process p1 = Process.Start("notepad.exe", "AppVManage_LastScan.log");
		}
		private void Launch_KasperskyKes_FolderScan(string foldername)
		{
			// Same argument layout and log file as the other Kaspersky launches, using the fixed
			// path chosen in LocateKasperskyAV_Kes.
			string args = " SCAN  /i4 /fa /RA:AppVManage_LastScan.log \"" + foldername + "\"";
			DumpToTextLog((int)bitmask_logtype.operational, @"""" + R_Kaspersky_Kes_Exe + @"""" + args);
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_Kaspersky_Kes_Exe + @"""", args);
			psi.CreateNoWindow = false;
			Process p = Process.Start(psi);
			p.WaitForExit();
			Process p1 = Process.Start("notepad.exe", "AppVManage_LastScan.log");
		}
		private void Launch_TrendOfficeScan_FolderScan(string foldername)
		{
			// Unlike the Kaspersky launches, no log file is named and nothing is opened after the
			// scan. The method only waits for the launcher to exit.
			string args = " -manual_scan_target \"" + foldername + "\"";
			DumpToTextLog((int)bitmask_logtype.operational, @"""" + R_Trend_OfficeScan_Exe + @"""" + args);
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_Trend_OfficeScan_Exe + @"""", args);
			psi.CreateNoWindow = false;
			Process p = Process.Start(psi);
			p.WaitForExit();
		}
		/// <summary>
		/// Delegates to the MpCmdRun scan. If that throws, R_Defender_PS is cleared, so later calls
		/// through Launch_Any_AV go straight to Launch_DefenderCmd_FolderScan.
		/// </summary>
		private void Launch_DefenderPs_FolderScan(string foldername, bool showSuccess)
		{
			try
			{
				Launch_DefenderCmd_FolderScan(foldername, showSuccess);
			}
			catch
			{
				R_Defender_PS = "";
			}
		}
		private void Launch_DefenderCmd_FolderScan(string foldername, bool showSuccess)
		{
			string args;
			// When R_DefenderDoesFolder is false, no folder is passed, so the scan covers the
			// whole system and foldername appears only in the messages.
			if (R_DefenderDoesFolder)
				args = " -scan -ScanType 3 -File \"" + foldername + @""" -DisableRemediation";
			else
				args = " -Scan -ScanType 2";
			DumpToTextLog((int)bitmask_logtype.operational, @"""" + R_Defender_cmd + @"""" + args);
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_Defender_cmd + @"""", args);
			psi.CreateNoWindow = false;
			Process p = Process.Start(psi);
			p.WaitForExit();
			// Exit code 0 counts as success, and that dialog appears only when showSuccess is set.
			// Any other code always raises an error dialog, so a caller passing false still sees
			// failures.
			if (p.ExitCode == 0)
			{
				if (R_DefenderDoesFolder)
				{
					{
						if (showSuccess)
							MessageBox.Show(Application.Current.MainWindow, "Windows Defender scan on package was successful.", "AppV_Manage AV Scan", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
					}
				}
				else
				{
					if (showSuccess)
						MessageBox.Show(Application.Current.MainWindow, "Windows Defender scan on the system was successful or remediated. Check vendor logs.", "AppV_Manage AV Scan", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
				}
			}
			else
			{
				if (R_DefenderDoesFolder)
					MessageBox.Show(Application.Current.MainWindow, "Windows Defender scan on package found something or was unable to scan folder.", "AppV_Manage AV Scan", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				else
					MessageBox.Show(Application.Current.MainWindow, "Windows Defender scan on system found something or was unable to scan system.", "AppV_Manage AV Scan", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

			}
		}
		/// <summary>
		/// Visits subfolders before the files of the current folder, depth first. An exception
		/// while listing one folder is swallowed and only skips the rest of that folder. An
		/// exception on one file skips only that file.
		/// </summary>
		private void ProcessDiAV(DirectoryInfo di)
		{
			try
			{
				foreach (DirectoryInfo di2 in di.EnumerateDirectories()) { ProcessDiAV(di2); }
				foreach (FileInfo fi2 in di.EnumerateFiles())
				{
					try
					{
						// Scanner priority is FEP, then the enterprise scanner checked next, then
						// Symantec, and the first flag set wins. In each branch only archives and
						// executables go to the scanner, and every other file is read so an
						// on-access scanner sees it.
						if (R_HaveFEP)
						{
							// The extension is compared without its dot and in upper case, so
							// ".Zip" and ".zip" both match "ZIP". A file with no extension becomes
							// "" and falls to the default branch.
							switch (fi2.Extension.TrimStart('.').ToUpper())
							{
								case "ZIP":
								case "CAB":
									LaunchFileScanFEP(fi2.FullName, true);
									break;
								case "COM":
								case "EXE":
								case "DLL":
									LaunchFileScanFEP(fi2.FullName, false);
									break;
								default:
									ForcedRead(fi2);
									break;
							}
						}
						else if (R_HaveMcAfeeAV_Enterprise)
						{
							switch (fi2.Extension.TrimStart('.').ToUpper())
							{
								case "ZIP":
								case "CAB":
									LaunchFileScanMcAfeeAV_Enterprise(fi2.FullName, true);
									break;
								case "COM":
								case "EXE":
								case "DLL":
									LaunchFileScanMcAfeeAV_Enterprise(fi2.FullName, false);
									break;
								default:
									ForcedRead(fi2);
									break;
							}
						}
						else if (R_HaveSymantecAV_Enterprise)
						{
							switch (fi2.Extension.TrimStart('.').ToUpper())
							{
								case "ZIP":
								case "CAB":
									LaunchFileScanSymantec_Enterprise(fi2.FullName, true);
									break;
								case "COM":
								case "EXE":
								case "DLL":
									LaunchFileScanSymantec_Enterprise(fi2.FullName, false);
									break;
								default:
									ForcedRead(fi2);
									break;
							}
						}
						else { ForcedRead(fi2); } //so it'll get scanned by the OS
					}
					catch { }
				}
			}
			catch { }
		}
		/// <summary>
		/// Reads the whole file in 4096-byte blocks and throws the bytes away. The only purpose is
		/// to make the operating system's on-access scan look at the file. A read of 0 bytes marks
		/// end of file.
		/// </summary>
		private void ForcedRead(FileInfo fi2)
		{
			try
			{
				byte[] buf = new byte[4096];
				FileStream fs = fi2.OpenRead();
				int total = 0;
				bool eof = false;
				while (!eof)
				{
					int size = fs.Read(buf, 0, 4096);
					if (size > 0) { total = total + size; }
					else { eof = true; }
				}
				fs.Close();
			}
			catch { }
		}
		/// <summary>
		/// Runs the scanner hidden and waits for each file, so a large folder is scanned one file
		/// at a time. The exit code is logged for every file, and only code 2 raises a dialog.
		/// </summary>
		private void LaunchFileScanFEP(string filename, bool isArchive)
		{
			string args = @" -Scan -ScanType 3 """ + filename + @"""";
			if (isArchive) { args = args + " -DisableRemediation"; }
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_FEP_Exe + @"""", args);
			psi.CreateNoWindow = true;
			Process p = Process.Start(psi);
			p.WaitForExit();
			DumpToTextLog((int)bitmask_logtype.operational, "FEP Scan of " + filename + " result=" + p.ExitCode.ToString());
			if (p.ExitCode == 2) //2=at least on item likely found
			{
				MessageBox.Show("Forefront reports an issue with file\n   " + filename + "\nPlease run a full system scan.", "AppV_Manage Scan Result", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
		private void LaunchFileScanMcAfeeAV_Enterprise(string filename, bool isArchive)
		{
			string args = @" UINONE """ + filename + @"""";
			// For archives the ARCHIVE switch goes before UINONE, giving " ARCHIVE  UINONE
			// \"file\"".
			if (isArchive) { args = " ARCHIVE " + args; }
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_MCafee_Enterprise_Exe + @"""", args);
			psi.CreateNoWindow = true;
			// The process is not waited on, so ProcessDiAV starts one scanner per matching file
			// without waiting and may run several at once.
			Process p = Process.Start(psi);
		}
		private void LaunchFileScanSymantec_Enterprise(string filepath, bool isArchive)
		{
			// Builds the same command line for archives and executables. The process is started
			// without waiting, like the enterprise scanner above.
			string args = @" /ScanFile """ + filepath + "\"";
			ProcessStartInfo psi = new ProcessStartInfo(@"""" + R_Symantec_Enterprise_Exe + @"""", args);
			psi.CreateNoWindow = true;
			Process p = Process.Start(psi);
		}
		#endregion

		#region Window_size_changed
		/// <summary>
		/// Every tab handler gets the same window-level event and runs in its own try. An exception
		/// in one, such as a grid not yet created, is swallowed and the rest still run.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try { TabPublishing_Handle_SizeChanged(e); }
			catch { }
			try { TabPackages_Handle_SizeChanged(e); }
			catch { }
			try { TabConnectionGroups_Handle_SizeChanged(e); }
			catch { }
			try { TabDebug_Handle_SizeChanged(e); }
			catch { }
			try { TabConfiguration_Handle_SizeChanged(e); }
			catch { }
			try { TabClientConfig_Handle_SizeChanged(e); }
			catch { }
			try { TabPsResults_Handle_SizeChanged(e); }
			catch { }
			try { TabEvResults_Handle_SizeChanged(e); }
			catch { }
			try { TabDbgEvResults_Handle_SizeChanged(e); }
			catch { }
		}
		private void TabPublishing_Handle_SizeChanged(SizeChangedEventArgs e)
		{
			bool changedOk = false;
			if (e.WidthChanged)
			{
				// Example: a window 1000 wide gives 958 for the grid, the tree and RefreshGrid.
				DG_UncPkgs.Width = e.NewSize.Width - 42; //-30 border -12 right margin
				treeViewPubDetail.Width = e.NewSize.Width - 42; //-30 border -12 right margin
				changedOk = true;
				RefreshGrid.Width = e.NewSize.Width - 42; //-30 border -12 right margin
			}
			if (e.HeightChanged)
			{
				// The grid area is the window height minus 175, with a floor of 100, and is then
				// shared between the grid and the tree.
				double dblGridHeight = e.NewSize.Height - 175; //-110for 4rows+ (set to min 100), -48 for 3 rows+, -5 border, -12 bottom margin
				if (dblGridHeight < 100) { dblGridHeight = 100; }
				// The current share is kept across resizes. Example: grid 200 and tree 300 give a
				// ratio of 0.4, so a 600-high window (area 425) yields 170 and 255.
				double ratioSplit = DG_UncPkgs.ActualHeight / (DG_UncPkgs.ActualHeight + treeViewPubDetail.ActualHeight);
				// A collapsed grid (ratio 0) is given 5% instead, so it stays visible. Example: an
				// area of 425 gives 21.25 and 403.75.
				if (ratioSplit < 0.001) { ratioSplit = 0.05; }
				DG_UncPkgs.Height = dblGridHeight * ratioSplit;
				treeViewPubDetail.Height = dblGridHeight * (1 - ratioSplit);
				changedOk = true;
			}
			if (changedOk)
			{
				DG_UncPkgs.InvalidateVisual();
				treeViewPubDetail.InvalidateVisual();
			}
		}
		private void Unc_SubGrid1_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (e.HeightChanged)
				{
					// Heights of 30 or less are ignored, so the grid keeps its last height when
					// its row is squeezed.
					if (e.NewSize.Height > 30)
					{
						DG_UncPkgs.Height = e.NewSize.Height;
					}
				}
			}
			catch { }
		}
		private void Unc_SubGrid2_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (e.HeightChanged)
				{
					treeViewPubDetail.Height = e.NewSize.Height - 10;
				}
			}
			catch { }
		}
		/// <summary>
		/// Handles width only. Package grid heights are set by Packages_SubGrid0_SizeChanged and
		/// Packages_SubGrid2_SizeChanged instead.
		/// </summary>
		private void TabPackages_Handle_SizeChanged(SizeChangedEventArgs e)
		{
			try
			{
				bool refreshWindow = false;
				double dgPkgH = DG_ClientPkgs.ActualHeight;
				double dgDtlH = DG_ClientPkgDetail.ActualHeight;
				double dgPkgW = DG_ClientPkgs.ActualWidth;
				double dgDtlW = DG_ClientPkgDetail.ActualWidth;
				if (e.WidthChanged)
				{
					// Example: a window 800 wide gives 755 for both grids. Below 145 wide the
					// floor of 100 applies.
					double gridWidth = e.NewSize.Width - 45; //-30 border -15 right margin
					if (gridWidth < 100) { gridWidth = 100; }
					DG_ClientPkgs.Width = gridWidth;
					DG_ClientPkgDetail.Width = gridWidth;
					refreshWindow = true;
				}
				if (refreshWindow)
				{
					DG_ClientPkgs.InvalidateVisual();
					DG_ClientPkgDetail.InvalidateVisual();
				}
			}
			catch { }
		}
		private void Packages_SubGrid0_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				double dgPkgH = DG_ClientPkgs.ActualHeight;
				double dgDtlH = DG_ClientPkgDetail.ActualHeight;
				double dgPkgW = DG_ClientPkgs.ActualWidth;
				double dgDtlW = DG_ClientPkgDetail.ActualWidth;
				if (e.HeightChanged)
				{
					DG_ClientPkgs.Height = e.NewSize.Height - 30; //-5 border, -25 bottom margin
				}
			}
			catch { }
		}
		private void Packages_SubGrid2_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				double dgPkgH = DG_ClientPkgs.ActualHeight;
				double dgDtlH = DG_ClientPkgDetail.ActualHeight;
				double dgPkgW = DG_ClientPkgs.ActualWidth;
				double dgDtlW = DG_ClientPkgDetail.ActualWidth;
				if (e.HeightChanged)
				{
					DG_ClientPkgDetail.Height = e.NewSize.Height - 10;
				}
			}
			catch { }
		}
		private void TabConnectionGroups_Handle_SizeChanged(SizeChangedEventArgs e)
		{
			try
			{
				bool refreshWindow = false;
				// Fixed height left for controls other than the two grids, subtracted before the
				// split below.
				double nonGridHeight = 157; //-100 4-line min, -36 for SubTab1/2 top margin, -25 bottom, -5 border, -2 adjustment
				if (e.WidthChanged)
				{
					double gridWidth = e.NewSize.Width - 45; //-30 border -15 right margin
					if (gridWidth < 100) { gridWidth = 100; }
					DG_ConnectionGroups.Width = gridWidth;
					DG_ConnectionGroupDetail.Width = gridWidth;
					refreshWindow = true;
				}
				if (e.HeightChanged)
				{
					// The ratio is only usable once the top grid has been laid out. Until then it
					// gets a fixed 175 and the detail grid is left alone.
					if (DG_ConnectionGroups.ActualHeight != 0)
					{
						double ratioSplit = DG_ConnectionGroups.ActualHeight / (DG_ConnectionGroups.ActualHeight + DG_ConnectionGroupDetail.ActualHeight);
						// Example: a window 657 high with grids of 100 and 300 splits 500 into 125
						// and 375.
						DG_ConnectionGroups.Height = (e.NewSize.Height - nonGridHeight) * ratioSplit;
						DG_ConnectionGroupDetail.Height = (e.NewSize.Height - nonGridHeight) * (1 - ratioSplit);
					}
					else
					{
						DG_ConnectionGroups.Height = 175;
					}
					refreshWindow = true;
				}
				if (refreshWindow)
				{
					DG_ConnectionGroups.InvalidateVisual();
					DG_ConnectionGroupDetail.InvalidateVisual();
				}
			}
			catch { }
		}
		private void CG_SubGrid0_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (e.HeightChanged)
				{
					DG_ConnectionGroups.Height = e.NewSize.Height - 30; //-5 border, -25 bottom margin
				}
			}
			catch { }
		}
		private void CG_SubGrid1_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (e.HeightChanged)
				{
					DG_ConnectionGroupDetail.Height = e.NewSize.Height - 10;
				}
			}
			catch { }
		}
		private void TabDebug_Handle_SizeChanged(SizeChangedEventArgs e)
		{
			try
			{
				bool refreshWindow = false;
				if (e.WidthChanged)
				{
					double gridWidth = e.NewSize.Width - 45; //-30 border -15 right margin
					if (gridWidth < 100) { gridWidth = 100; }
					DG_DebugPkgs.Width = gridWidth;
					DG_DebugVProcs.Width = gridWidth;
					refreshWindow = true;
				}
				if (e.HeightChanged)
				{
					// The grid area is the window height minus 173, with a floor of 100. Example:
					// 573 gives 400, which is then split in the ratio of the two grids' current
					// heights.
					double gridHeight = e.NewSize.Height - 173; //-100 4-line min, -36 for SubTab1/2 top margin, -25 bottom, -5 border, -2 adjustment
					if (gridHeight < 100) { gridHeight = 100; }
					double ratioSplit = DG_DebugPkgs.ActualHeight / (DG_DebugPkgs.ActualHeight + DG_DebugVProcs.ActualHeight);
					DG_DebugPkgs.Height = gridHeight * ratioSplit;
					DG_DebugVProcs.Height = gridHeight * (1 - ratioSplit);
					refreshWindow = true;
				}
				if (refreshWindow)
				{
					DG_DebugPkgs.InvalidateVisual();
					DG_DebugVProcs.InvalidateVisual();
				}
			}
			catch { }
		}
		private void Debug_SubGrid2_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (e.HeightChanged)
				{
					DG_DebugVProcs.Height = e.NewSize.Height - 24;
				}
			}
			catch { }
		}
		private void TabConfiguration_Handle_SizeChanged(SizeChangedEventArgs e)
		{
			try
			{
				bool refreshWindow = false;
				if (e.WidthChanged)
				{
					// The text box gets the window width minus 170, with a floor of 100. Height,
					// handled separately, goes to DG_ClientConfig, and only the text box is
					// invalidated.
					double gridWidth = e.NewSize.Width - 170;
					if (gridWidth < 100) { gridWidth = 100; }
					Config_SourceTb.Width = gridWidth;
					refreshWindow = true;
				}
				if (e.HeightChanged)
				{
					double gridHeight = e.NewSize.Height - 95;
					if (gridHeight < 100) { gridHeight = 100; }
					DG_ClientConfig.Height = gridHeight;
					refreshWindow = true;
				}
				if (refreshWindow)
				{
					Config_SourceTb.InvalidateVisual();
				}
			}
			catch { }
		}
		private void TabClientConfig_Handle_SizeChanged(SizeChangedEventArgs e)
		{
			try
			{
				bool refreshWindow = false;
				// Computed before the width check because TabClientConfigAdjust uses it on every
				// resize. The floor of 100 applies when the window is under 145 wide.
				double aggregateSizing = e.NewSize.Width - 45;
				if (aggregateSizing < 100) { aggregateSizing = 100; }
				//----Handle width
				if (e.WidthChanged)
				{
					DG_ClientConfig.Width = aggregateSizing; //-30 border -15 right margin
					DG_ClientRunVirtual.Width = aggregateSizing;
					DG_ClientPubSvrs.Width = aggregateSizing;
					refreshWindow = true;
				}
				//----Handle height
				if (e.HeightChanged)
				{
					// TabClientConfigAdjust runs whether or not the height changed. The height
					// branch differs only in asking for the invalidate below.
					TabClientConfigAdjust(e.NewSize.Height, aggregateSizing);
					refreshWindow = true;
				}
				else
				{
					TabClientConfigAdjust(e.NewSize.Height, aggregateSizing);
				}
				//----Update if messaged
				if (refreshWindow)
				{
					DG_ClientConfig.InvalidateVisual();
				}
			}
			catch { }
		}
		#endregion
	}
}
