using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using AppV_Manage;
using Xunit;

namespace AppV_Manage.Tests
{
    public class DebugTests
    {
        // A reused PID under another image is a new process; a same-PID row with no name ends the search.
        [Fact]
        public void FindByPid_NeedsPidAndName()
        {
            var coll = new ObservableCollection<VirtualProcessItem>
            {
                new VirtualProcessItem { Pid = 5, Name = "a.exe" },
                new VirtualProcessItem { Pid = 5, Name = "b.exe" },
            };
            var list = new List_VirtualProcesses();
            Assert.Same(coll[1], list.FindByPid(coll, 5, "b.exe"));
            Assert.Null(list.FindByPid(coll, 5, "c.exe"));
            Assert.Null(list.FindByPid(null, 5, "a.exe"));
            coll.Insert(0, new VirtualProcessItem { Pid = 5 });
            Assert.Null(list.FindByPid(coll, 5, "a.exe"));
        }

        // VRegs.GetPackageLVVs lists the user's saved registry this way; under Mono HKEY_CURRENT_USER
        // is a per-user file store that gives key names back in lower case.
        [Fact]
        public void PackageRegistryList_ListsTheUsersSavedKeysAndValues()
        {
            string key = "Software\\AppV_Manage_Tests_" + Guid.NewGuid().ToString("N");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
            using (RegistryKey sub = k.CreateSubKey("Sub"))
            {
                k.SetValue("Text", "hello");
                sub.SetValue("Count", 7, RegistryValueKind.DWord);
            }
            try
            {
                var list = new PackageRegistryList();
                list.MarkSourceRoaming();
                list.ProcessPersonizationToList("HKEY_CURRENT_USER\\" + key);
                // Values before subkeys, each key before its contents; paths below the listed key.
                Assert.Equal(new[] { "text|false||string|hello", "sub|true|||", "count|false|sub|dword|7" },
                    list.LVVRKoNs.Select(e => (e.Name + "|" + e.isAKey + "|" + e.ParentDestLocation + "|" + e.TypeOfValue + "|" + e.ValueValue).ToLowerInvariant()));
                Assert.Equal(1, list.BaseKeyCount);
                Assert.Equal(2, list.BaseNameCount);
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(key); }
        }

        // VFiles compares a user folder with the package's base folders: each user item gets one
        // entry per base folder, and each subtree is walked once.
        [Fact]
        public void UserFileFolderList_ComparesEachItemOncePerBaseFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "AppV_Manage_Tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "pkgA", "a"));
            Directory.CreateDirectory(Path.Combine(root, "pkgB"));
            Directory.CreateDirectory(Path.Combine(root, "user", "a", "b"));
            File.WriteAllText(Path.Combine(root, "user", "a", "f.txt"), "x");
            try
            {
                var pkg = new PackageFileFolderList();
                pkg.ProcessPackageToList(Path.Combine(root, "pkgA"));
                pkg.ProcessPackageToList(Path.Combine(root, "pkgB"));
                var user = new UserFileFolderList(Path.Combine(root, "user"), pkg);
                // a: known in pkgA, new in pkgB; a/f.txt and a/b: new in both.
                Assert.Equal(6, user.LVVFs.Count);
                Assert.Equal(3, user.NewFolderCount);
                Assert.Equal(2, user.NewFileCount);
            }
            finally { Directory.Delete(root, true); }
        }
    }
}
