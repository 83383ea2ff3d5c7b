/*
 * Covers several client-side helpers: reading a connection group descriptor back into ConnItem
 * rows, the pending-state text, parsing of pending task names and values, and the mapping of a
 * stored role-tab setting to hide and view-only flags. The descriptor tests reach a private method
 * by reflection, so they depend on its name and parameters.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using AppV_Manage;
using Xunit;

namespace AppV_Manage.Tests
{
    public class ClientTests
    {
        // List_ConnectionGroup reads a group's descriptor in its private ProcessConfigFile.
        static bool ReadDescriptor(string file, List<ConnItem> items)
        {
            return (bool)typeof(List_ConnectionGroup).GetMethod("ProcessConfigFile", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new List_ConnectionGroup(), new object[] { file, items });
        }

        // The descriptor as the new-group dialog writes it (UTF-16, with or without the appv: prefix).
        [Theory]
        [InlineData("appv:")]
        [InlineData("")]
        public void ConnectionGroupDescriptor_IsReadBack(string prefix)
        {
            // The same namespace is bound as the default and, when a prefix is given, as appv, so
            // both variants name the same elements.
            string ns = "http://schemas.microsoft.com/appv/2014/virtualapplicationconnectiongroup";
            string xml = "<?xml version=\"1.0\" encoding=\"utf-16\"?>"
                + "<" + prefix + "AppConnectionGroup xmlns=\"" + ns + "\"" + (prefix.Length > 0 ? " xmlns:appv=\"" + ns + "\"" : "")
                + " AppConnectionGroupId=\"g1\" VersionId=\"v1\" Priority=\"100\" DisplayName=\"Grp\">"
                + "<" + prefix + "Packages>"
                + "<" + prefix + "Package PackageId=\"p1\" VersionId=\"*\" DisplayName=\"One\" IsOptional=\"true\" />"
                + "<" + prefix + "Package PackageId=\"p2\" VersionId=\"v2\" DisplayName=\"Two\" IsOptional=\"false\" />"
                + "</" + prefix + "Packages></" + prefix + "AppConnectionGroup>";
            string file = Path.GetTempFileName();
            // Encoding.Unicode writes UTF-16 with a byte order mark, which matches the utf-16
            // declaration.
            File.WriteAllText(file, xml, Encoding.Unicode);
            var items = new List<ConnItem>();
            // The file is deleted before the assertions on items run, so a read that throws still
            // leaves no temp file.
            try
            {
                Assert.True(ReadDescriptor(file, items));
            }
            finally { File.Delete(file); }

            Assert.Equal(2, items.Count);
            Assert.Equal("p1", items[0].PackageId);
            Assert.Equal("One", items[0].Name);
            // VersionId "*" on p1 is expected to set AllowAnyVersion, while p2's explicit version
            // does not; Order follows document position, 0 then 1.
            Assert.True(items[0].AllowAnyVersion);
            Assert.True(items[0].IsOptionalItem);
            Assert.Equal(0, items[0].Order);
            Assert.Equal("v2", items[1].DisplayVersionId);
            Assert.False(items[1].AllowAnyVersion);
            Assert.False(items[1].IsOptionalItem);
            Assert.Equal(1, items[1].Order);
        }

        [Fact]
        public void ConnectionGroupDescriptor_MissingFileGivesFalse()
        {
            var items = new List<ConnItem>();
            // A descriptor that does not exist gives false and adds no rows.
            Assert.False(ReadDescriptor(Path.Combine(Path.GetTempPath(), "no_such_descriptor.xml"), items));
            Assert.Empty(items);
        }

        /// <summary>
        /// Only the all-false and all-true cases are checked: two spaces when nothing is pending,
        /// and U before G when both are, for group and package rows alike.
        /// </summary>
        [Theory]
        [InlineData(false, false, "  ")]
        [InlineData(true, true, "UG")]
        public void PendingState_FlagsUserThenGlobal(bool user, bool global, string expected)
        {
            var cg = new ConnectionGroupItem { UserPending = user, GlobalPending = global };
            cg.updatePendingStateField();
            Assert.Equal(expected, cg.PendingState);

            var pkg = new PkgItem { UserPending = user, GlobalPending = global };
            pkg.updatePendingStateField();
            Assert.Equal(expected, pkg.PendingState);
        }

        /// <summary>
        /// Values are split on underscores: "{p}_{v}" gives Id "{p}" and VersionId "{v}" with no
        /// extra, and "g_v_x" gives "x" as extra; lower-case "removegroup" still maps to
        /// RemoveGroup.
        /// </summary>
        [Theory]
        [InlineData("UnpublishPackage", "{p}_{v}", PendingTypes.UnpublishPackage, null)]
        [InlineData("removegroup", "g_v_x", PendingTypes.RemoveGroup, "x")]
        [InlineData("SomethingElse", "a_b", PendingTypes.UnknownType, null)]
        public void ClientPendingTask_ParsesNameAndValue(string name, string value, PendingTypes type, string extra)
        {
            var t = new ClientPendingTask(name, value);
            Assert.Equal(type, t.PendingType);
            Assert.Equal(value.Split('_')[0], t.Id);
            Assert.Equal(value.Split('_')[1], t.VersionId);
            Assert.Equal(extra, t.extra);
        }

        /// <summary>
        /// Hidden is expected to set both HidePub and ViewOnlyPub, ReadOnly only ViewOnlyPub, and
        /// Edit neither.
        /// </summary>
        [Theory]
        [InlineData((int)RoleTabFeatureSetting.Edit, false, false)]
        [InlineData((int)RoleTabFeatureSetting.ReadOnly, false, true)]
        [InlineData((int)RoleTabFeatureSetting.Hidden, true, true)]
        public void RoleTabFeatures_StoredValueToHideAndViewOnly(int stored, bool hide, bool viewOnly)
        {
            var r = new RoleTabFeatures();
            r.SetPub(stored);
            Assert.Equal(hide, r.HidePub);
            Assert.Equal(viewOnly, r.ViewOnlyPub);
        }
    }
}
