using System;
using System.Collections.ObjectModel;
using AppV_Manage;
using Xunit;

namespace AppV_Manage.Tests
{
    public class DebugTests
    {
        // The blank row stands in for an empty log.
        [Fact]
        public void MyEventRecord_BlankRowIsEmpty()
        {
            var r = new MyEventRecord();
            Assert.Equal(DateTime.MinValue, r.DateTimeCreated);
            Assert.Equal("", r.Message);
            Assert.Equal("", r.LevelDisplayName);
            Assert.Equal(-1, r.ProcessId);
        }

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

        // A key that cannot be opened (other hive, bare hive, missing key) gives an empty list.
        [Theory]
        [InlineData("HKEY_CLASSES_ROOT\\AppV_Manage_None")]
        [InlineData("HKEY_CURRENT_USER")]
        [InlineData("HKEY_CURRENT_USER\\Software\\AppV_Manage_Tests_NoSuchKey")]
        public void PackageRegistryList_UnopenableKeyIsEmpty(string path)
        {
            var list = new PackageRegistryList(path);
            list.ProcessPersonizationToList(path);
            Assert.Empty(list.LVVRKoNs);
            Assert.Equal(0, list.BaseKeyCount + list.BaseNameCount);
        }

        [Fact]
        public void PackageRegistryList_ValueText()
        {
            Assert.Equal("01 AB", PackageRegistryList.ValueToString(new byte[] { 1, 0xAB }));
            Assert.Equal("a; b", PackageRegistryList.ValueToString(new[] { "a", "b" }));
            Assert.Equal("", PackageRegistryList.ValueToString(null));
        }
    }
}
