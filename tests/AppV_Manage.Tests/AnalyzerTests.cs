/*
 * Builds App-V package fixtures and runs the package analyzers over them, checking the counts,
 * flags and issue numbers each one reports. AppvFile writes a zip to a temporary file, Hive wraps
 * a registry hive from TestHive in a RegDatFile, and Package pairs a path with a fresh parse of
 * the AppxManifest.xml in the test Data folder. Each test shares one Analyze_IssueTracking across
 * several analyzers, then compares the sorted union of its lists, via Raised, against the expected
 * issue numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppV_Manage.Analyzer;
using AppV_Manage.AppVManifest;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace AppV_Manage.Tests
{
    public class AnalyzerTests
    {
        // The analyzers open the package by path, so the .appv is written to a temporary file.
        static string AppvFile(params (string name, byte[] data)[] files)
        {
            // GetTempFileName creates an empty file and File.Create truncates it, so the zip
            // replaces it. The caller owns the file and deletes it in a finally block.
            string path = Path.GetTempFileName();
            // Disposing the ZipOutputStream finishes the zip's central directory and closes the
            // file, so the path holds a readable zip only after this using ends.
            using (var zo = new ZipOutputStream(File.Create(path)))
                foreach (var f in files)
                {
                    // Entry names are stored as given, so the Root/ and VFS prefixes set each
                    // file's place in the package.
                    zo.PutNextEntry(new ZipEntry(f.name));
                    zo.Write(f.data, 0, f.data.Length);
                }
            return path;
        }

        /// <summary>
        /// Callers keep using the returned RegDatFile after the zip wrapper from TestHive.Appv has
        /// been disposed.
        /// </summary>
        static RegDatFile Hive(params (string key, string name, object value)[] entries)
        {
            using (var zf = TestHive.Appv(("Registry.dat", TestHive.Build(entries))))
                return new RegDatFile(zf, zf.GetEntry("Registry.dat"));
        }

        /// <summary>
        /// Merges issues, warnings and infos so one comparison covers every severity. A number
        /// raised under two severities would appear twice, e.g. {4} and {4} become [4, 4].
        /// </summary>
        static int[] Raised(Analyze_IssueTracking t) => t.IssuesList.Concat(t.WarningsList).Concat(t.InfosList).OrderBy(i => i).ToArray();

        /// <summary>
        /// Each call parses its own copy of the manifest, so a test can change it without affecting
        /// others. The path is only stored, so it need not exist unless something reads it.
        /// </summary>
        static PkgItem Package(string path)
        {
            using (var fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AppxManifest.xml")))
                return new PkgItem { FilePathName = path, PkgAppxManifest = new AppXManifest(fs) };
        }

        /// <summary>
        /// Prefix for service keys in the hive; the EventLog entries below also sit under it.
        /// </summary>
        const string Svc = "REGISTRY\\MACHINE\\SYSTEM\\CurrentControlSet\\Services\\";

        [Fact]
        public void Analyzers_OverTheTestPackage_CountItemsAndRaiseIssues()
        {
            // The test assembly's own bytes serve as every executable and DLL, so each entry is a
            // real PE image. The test expects the first application to be read as AnyCPU.
            byte[] pe = File.ReadAllBytes(typeof(AnalyzerTests).Assembly.Location);
            // Of these four entries the test expects two applications, one non-application
            // executable and one DLL.
            string path = AppvFile(("Root/Notes.exe", pe), ("Root/NotesSync.exe", pe), ("Root/Helper.exe", pe), ("Root/NotesCom.dll", pe));
            // ContosoSync runs as LocalSystem and Other under a local account, both with Type 16.
            // cdrv has Type 1 and an NT-style ImagePath, so the test expects it in the driver list
            // rather than among the two services.
            RegDatFile reg = Hive(
                (Svc + "ContosoSync", "ImagePath", "[{AppVPackageRoot}]\\NotesSync.exe"),
                (Svc + "ContosoSync", "ObjectName", "LocalSystem"),
                (Svc + "ContosoSync", "Type", 16),
                (Svc + "ContosoSync", "Start", 2),
                (Svc + "Other", "ImagePath", "[{AppVPackageRoot}]\\Other.exe"),
                (Svc + "Other", "ObjectName", ".\\svcuser"),
                (Svc + "Other", "Type", 16),
                (Svc + "Other", "Start", 1),
                (Svc + "cdrv", "ImagePath", "\\??\\[{AppVPackageRoot}]\\cdrv.sys"),
                (Svc + "cdrv", "Type", 1),
                (Svc + "EventLog\\Application\\ContosoSync", "EventMessageFile", "[{AppVPackageRoot}]\\msg.dll"),
                (Svc + "EventLog\\Application\\ContosoSync", "TypesSupported", 7),
                ("REGISTRY\\MACHINE\\Software\\Classes\\APPID\\Notes.exe", "RemoteServerName", "server1"),
                ("REGISTRY\\MACHINE\\Software\\Classes\\APPID\\{AAAAAAAA-0000-0000-0000-00000000000A}", "RemoteServerName", "server2"));
            // The finally block deletes the temporary package even when an assertion fails.
            try
            {
                PkgItem p = Package(path);
                var x = p.PkgAppxManifest.manifest.extensions;
                // This shortcut becomes the third in ShortcutList, after the two read from the
                // file. That is why only rows[2] is expected to be bad.
                x.ShortcutList.Add(new Shortcut { file = "[{Common Programs}]\\Contoso\\Setup .lnk", target = "[{AppVPackageRoot}]\\Scripts\\setup.cmd" });
                // These AppIds tie the manifest's single COM extension to the two APPID keys in
                // the hive.
                x.ComObjectlist[0].AppIdList.Add(new ComAppId { name = "Notes.exe" });
                x.ComObjectlist[0].AppIdList.Add(new ComAppId { name = "{AAAAAAAA-0000-0000-0000-00000000000A}" });
                // One tracker is shared by every analyzer, so the final Raised check covers all of
                // them together.
                var issues = new Analyze_IssueTracking();

                var apps = new AnalyzeApplications(p);
                Assert.Equal(2, apps.applist.Count);
                Assert.Equal(ExeBitType.AnyCPU, apps.applist[0].bitwin.exebittype);
                Assert.Single(apps.nonapplist);
                Assert.Single(apps.dlllist);
                Assert.Equal("", new Anal_DisplayApplicationRow(apps.applist[0]).mywarnings);
                // Raising the second application's run level to RequireAdministrator is enough to
                // make its row warnings non-empty, while the first row stays empty.
                apps.applist[1].AnalyzedExeManifest.ManifestHasElevation = ManifestRunLevels.RequireAdministrator;
                Assert.NotEqual("", new Anal_DisplayApplicationRow(apps.applist[1]).mywarnings);

                var shortcuts = new AnalyzeShortcuts(p, issues);
                // "Notes Helper.lnk" has a space only inside its name; "Setup .lnk" ends in one.
                Assert.True(shortcuts.HasABadShortcut_CmdBat && shortcuts.HasABadShortcut_Space);
                // No shortcut is expected to have a percent or registry problem.
                Assert.False(shortcuts.HasABadShortcut_Pct || shortcuts.HasABadShortcut_Reg);
                var rows = x.ShortcutList.Select(s => new Anal_DisplayShortcutRow(s)).ToList();
                // Rows follow ShortcutList order, so only the added Setup shortcut is flagged.
                Assert.Equal(new[] { false, false, true }, rows.Select(r => r.shortcutisbadbool));
                Assert.True(rows[2].shortcutisbad_CmdBat_bool && rows[2].shortcutisbad_Space_bool);

                // Both AppIds, by name and in brace form, have a remote server.
                var com = new AnalyzeCOM(p, reg, null, issues);
                Assert.True(com.HasRemoteDCOM && !com.HasLocalDCOM);

                // The service analyzer takes the manifest's service list and the hive together; a
                // registry service is marked FoundInManifest when the manifest names it.
                var services = new AnalyzeServices(x.ServiceList, reg, null, issues);
                Assert.Equal(2, services.VRegistryServiceList.Count);
                Assert.True(services.VRegistryServiceList.Single(s => s.RegKey == "ContosoSync").FoundInManifest);
                // Only Other, with its .\svcuser account, counts as not running as LocalSystem.
                Assert.Equal(1, services.Count_ServicesNotLocalMachine);
                Assert.Equal(1, services.Count_BootSystemType);
                // The driver's ImagePath is expected verbatim, including the \??\ prefix.
                Assert.Equal("\\??\\[{AppVPackageRoot}]\\cdrv.sys", Assert.Single(services.VRegistryDriverServiceList).ImagePath);
                VEventLog log = Assert.Single(services.VEventLogs);
                // The event log name keeps the part of the key below Services. TypesSupported is
                // read as an unsigned number, so 7 compares as 7u.
                Assert.Equal("EventLog\\Application\\ContosoSync", log.name);
                Assert.Equal(7u, log.TypesSupported);

                var fonts = new AnalyzeFonts(p, issues);
                // The manifest's one font is delay-loaded, so it counts once as installed and once
                // as delay-load.
                Assert.Equal(1, fonts.CountInstalled);
                Assert.Equal(1, fonts.CountDelayLoad);

                var env = new AnalyzeEnvVars(p, issues);
                // Of the manifest's three environment changes, only one PATH change is expected.
                // Its value is kept with its leading semicolon.
                Assert.Equal(";[{AppVPackageRoot}]\\bin", Assert.Single(env.anal_PathChange).Value);

                // Only the issues this analyzer records are checked, so the instance is discarded.
                new AnalyzeScripts(p, issues);

                // 4 name ending in a space, 23 account, 24 driver, 25 system start, 27 event log, 28 remote DCOM, 30 scripts, 48 .cmd shortcut, 59 PATH.
                Assert.Equal(new[] { 4, 23, 24, 25, 27, 28, 30, 48, 59 }, Raised(issues));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void AnalyzeScripts_TellsMachineOnlyAndUserOnlyApart()
        {
            // The path is never opened here; only the parsed scripts matter.
            PkgItem p = Package("unused.appv");
            var m = p.PkgAppxManifest.manifest;
            var t = new Analyze_IssueTracking();

            // With only machine scripts left, the expected issues are 30 and 31.
            m.UserScripts = null;
            new AnalyzeScripts(p, t);
            Assert.Equal(new[] { 30, 31 }, Raised(t));

            // A fresh tracker keeps the earlier numbers out of the next check.
            t = new Analyze_IssueTracking();
            m.MachineScripts = null;
            new AnalyzeScripts(p, t);
            Assert.Empty(Raised(t));

            // t is reused without reset because the previous check left it empty. A user script
            // alone gives 30 and 32.
            m.UserScripts = new UserScriptsElement { exitprocess = new Script_ExitProcess() };
            new AnalyzeScripts(p, t);
            Assert.Equal(new[] { 30, 32 }, Raised(t));
        }

        [Fact]
        public void RegistryAnalyzers_RaiseTheirIssuesOnlyForEntriesThatTakeEffect()
        {
            // M and U prefix machine keys and keys under the per-user SID token, so each check
            // sees one entry per hive.
            const string M = "REGISTRY\\MACHINE\\Software\\";
            const string U = "REGISTRY\\USER\\[{AppVCurrentUserSID}]\\Software\\";
            RegDatFile reg = Hive(
                (M + "Microsoft\\Windows\\CurrentVersion\\Run", "Updater", "upd.exe"),
                (U + "Microsoft\\Windows\\CurrentVersion\\Run", "Tray", "tray.exe"),
                (M + "Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\RunOnce", "Setup", "setup.exe"),
                (M + "Policies\\Contoso\\Notes", "NoUpdate", 1),
                (U + "Policies\\Contoso", "Theme", "dark"),
                (U + "Policies\\Empty", null, null),
                (M + "Microsoft\\Windows NT\\CurrentVersion\\Schedule\\TaskCache\\Tasks\\{AAAAAAAA-0000-0000-0000-00000000000T}", "Path", "\\Contoso\\Sync"),
                (M + "Microsoft\\Office\\16.0\\Word\\Addins\\Contoso.Addin", "FriendlyName", "Contoso Notes Add-in"));
            var t = new Analyze_IssueTracking();

            // Both the machine and the user Run entries count; the Wow6432Node RunOnce entry
            // counts as one RunOnce key.
            Assert.Equal(2, new AnalyzeRunKeys(reg, null, t).Count_RunKeys);
            Assert.Equal(1, new AnalyzeRunOnceKeys(reg, null, t).Count_RunOnceKeys);
            // Each RegItem drops the REGISTRY prefix and the SID segment, e.g.
            // REGISTRY\USER\[{AppVCurrentUserSID}]\Software\Policies\Contoso becomes
            // USER\Software\Policies\Contoso. Policies\Empty has no value, so it is not listed.
            Assert.Equal(new[] { "MACHINE\\Software\\Policies\\Contoso\\Notes", "USER\\Software\\Policies\\Contoso" },
                new AnalyzePolicies(reg, null, t).anal_RemovePolicies.Select(a => a.RegItem));
            var tasks = new AnalyzeScheduledTasks(reg, null, t);
            Assert.True(tasks.HasScheduledTasks);
            // Paths holds the task key's Path value, not the GUID key name.
            Assert.Equal("\\Contoso\\Sync", Assert.Single(tasks.Paths));
            Anal_OfficePlugIns office = new AnalyzeOfficePlugIns(reg, null, t).OfficePlugIns;
            Assert.Equal(1, office.CountPlugins("Word"));
            Assert.Equal(0, office.CountPlugins("Excel"));
            // The override story is compared as a fixed string for Word.
            Assert.Equal("ML -- -- --", office.GetOverrideStory("Word"));
            // The tooltip is the add-in's FriendlyName followed by its key name in parentheses.
            Assert.Equal("Contoso Notes Add-in (Contoso.Addin)", office.GetCountTooltip("Word"));
            Assert.Equal(new[] { 35, 44, 52, 57, 58 }, Raised(t));

            // Keys without values start, schedule and enforce nothing.
            RegDatFile empty = Hive((M + "Microsoft\\Windows\\CurrentVersion\\Run", null, null),
                (M + "Microsoft\\Windows NT\\CurrentVersion\\Schedule\\TaskCache\\Tasks", null, null),
                (M + "Policies\\Contoso", null, null));
            // A fresh tracker lets the empty-key hive prove that it raises nothing.
            t = new Analyze_IssueTracking();
            new AnalyzeRunKeys(empty, null, t);
            new AnalyzeRunOnceKeys(empty, null, t);
            new AnalyzePolicies(empty, null, t);
            Assert.False(new AnalyzeScheduledTasks(empty, null, t).HasScheduledTasks);
            Assert.Empty(Raised(t));
        }

        [Fact]
        public void ZipAnalyzers_FindProvidersRuntimesAndConversions()
        {
            // The same GUID appears as the provider's Clsid in the MOF and as a CLSID key in the
            // hive, linking the provider to its COM registration.
            string guid = "{AAAAAAAA-0000-0000-0000-0000000000F1}";
            // The MOF is UTF-16 little-endian with its byte-order mark, so the WMI analyzer must
            // read that encoding to find the provider.
            byte[] mof = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(
                "#pragma namespace(\"\\\\\\\\.\\\\root\\\\cimv2\")\ninstance of __Win32Provider as $P\n{\n  Name = \"ContosoProv\";\n  Clsid = \"" + guid + "\";\n};\n")).ToArray();
            byte[] pe = File.ReadAllBytes(typeof(AnalyzerTests).Assembly.Location);
            // The PackageConverter engine in the history marks a converted package; the package
            // without it uses the Sequencer engine instead.
            byte[] history = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><PackageHistory><PackageHistoryItem Time=\"1\" PackagingEngine=\"PackageConverter\"/></PackageHistory>");
            // The converted package puts a MOF under wbem, one runtime DLL in SystemX86 and one in
            // WinSxS; notes.dll is not a runtime.
            string with = AppvFile(("Root/VFS/SystemX86/wbem/contoso.mof", mof), ("Root/VFS/SystemX86/msvcr100.dll", pe),
                ("Root/VFS/Windows/winsxs/x86_microsoft.vc90.crt_1fc8b3b9a1e18e3b_9.0.30729.1_none_e163563597edeada/msvcp90.dll", pe),
                ("Root/notes.dll", pe), ("PackageHistory.xml", history));
            string without = AppvFile(("Root/notes.dll", pe),
                ("PackageHistory.xml", Encoding.UTF8.GetBytes("<PackageHistory><PackageHistoryItem PackagingEngine=\"Sequencer\"/></PackageHistory>")));
            // The provider's InprocServer32 default value names mscoree.dll, the .NET runtime
            // loader, which is why DotNetDependency is expected to be Yes.
            RegDatFile reg = Hive(("REGISTRY\\MACHINE\\Software\\Classes\\CLSID\\" + guid + "\\InprocServer32", "", "mscoree.dll"));
            try
            {
                var t = new Analyze_IssueTracking();
                var wmi = new AnalyzeWMIProviders(with, reg, null, t);
                Assert.Equal("Root/VFS/SystemX86/wbem/contoso.mof", Assert.Single(wmi.MofList));
                AnalyzeWMIProvider prov = Assert.Single(wmi.ProviderList);
                Assert.Equal(guid, prov.GUID);
                Assert.Equal("Yes", prov.DotNetDependency);
                var vc = new AnalyzeVcRuntimes(new PkgItem { FilePathName = with }, t);
                // Runtime files are expected by short name without their folders; only the WinSxS
                // copy is expected to be incompatible.
                Assert.Equal(new[] { "msvcr100.dll", "msvcp90.dll" }, vc.anal_vcRuntimeFiles.Select(f => f.ShortName));
                Assert.Equal(new[] { false, true }, vc.anal_vcRuntimeFiles.Select(f => f.Incompatible));
                Assert.True(new AnalyzePackageHistory(with).PackageWasConvertedFrom4x);
                // 34 WMI, 49 runtime in a system folder, 51 runtime in WinSxS.
                Assert.Equal(new[] { 34, 49, 51 }, Raised(t));

                // The other package holds only notes.dll and a Sequencer history, so every
                // analyzer should find nothing and raise nothing.
                t = new Analyze_IssueTracking();
                Assert.Empty(new AnalyzeWMIProviders(without, reg, null, t).ProviderList);
                Assert.Empty(new AnalyzeVcRuntimes(new PkgItem { FilePathName = without }, t).anal_vcRuntimeFiles);
                Assert.False(new AnalyzePackageHistory(without).PackageWasConvertedFrom4x);
                Assert.Empty(Raised(t));
            }
            finally { File.Delete(with); File.Delete(without); }
        }
    }
}
