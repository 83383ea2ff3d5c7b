/*
 * Checks the package readers against synthetic input: a hive from TestHive.Build inside an
 * in-memory .appv zip, a block of zeros, filesystem metadata XML, and the test assembly's own file
 * read as a managed PE.
 */
using System.IO;
using System.Linq;
using System.Text;
using AppV_Manage.Analyzer;
using Xunit;

namespace AppV_Manage.Tests
{
    public class PackageReaderTests
    {
        [Fact]
        public void RegDatFile_ReadsKeysStringsDwordsAndMultiStrings()
        {
            // The last entry has a null name, so it only creates the user key; that is why
            // Count_OfValues expects 3.
            byte[] hive = TestHive.Build(
                ("REGISTRY\\MACHINE\\SOFTWARE\\Vendor\\App", "Path", "C:\\App"),
                ("REGISTRY\\MACHINE\\SOFTWARE\\Vendor\\App", "Level", 7),
                ("REGISTRY\\MACHINE\\SOFTWARE\\Vendor\\App", "Depends", new[] { "RpcSs", "Tcpip" }),
                ("REGISTRY\\USER\\[{AppVCurrentUserSID}]\\Software", null, null));
            using (var zf = TestHive.Appv(("Registry.dat", hive)))
            {
                var reg = new RegDatFile(zf, zf.GetEntry("Registry.dat"));
                // Keys are built in upper case but opened in mixed case, and the value is looked
                // up as "path", so matching is expected to ignore case while Name keeps the stored
                // spelling.
                RKey app = reg.OpenKey("Registry\\Machine\\Software\\Vendor\\App");
                Assert.Equal("App", app.Name);
                Assert.Equal("C:\\App", app.FindValueName("path").GetAsString());
                Assert.Equal(7u, app.FindValueName("Level").GetAsUInt32());
                Assert.Equal(new[] { "RpcSs", "Tcpip" }, app.FindValueName("Depends").GetAsMultiString());
                Assert.Null(reg.OpenKey("Registry\\Machine\\Software\\Missing"));
                Assert.NotNull(reg.OpenKey("Registry\\User\\[{AppVCurrentUserSID}]\\Software"));
                Assert.Equal(3, reg.Count_OfValues);
            }
        }

        [Fact]
        public void RegDatFile_RejectsAFileThatIsNotAHive()
        {
            // Eight kilobytes of zeros carry neither the regf nor the hbin signature that Build
            // writes, and the constructor must throw NotSupportedException.
            using (var zf = TestHive.Appv(("Registry.dat", new byte[8192])))
                Assert.Throws<System.NotSupportedException>(() => new RegDatFile(zf, zf.GetEntry("Registry.dat")));
        }

        [Fact]
        public void FileSystemMetadata_KeepsThePvadAndCountsEmptyAndOpaqueDirectories()
        {
            string xml = "<?xml version=\"1.0\"?><Metadata><Filesystem Root=\"C:\\Program Files\\Tool\" Short=\"C:\\PROGRA~1\\Tool\"/>"
                + "<EmptyDirectories><Entry Long=\"a\"/><Entry Long=\"b\"/></EmptyDirectories>"
                + "<OpaqueDirectories><Entry Long=\"c\"/></OpaqueDirectories></Metadata>";
            // PVAD_Long is expected from the Root attribute, and each count from the Entry
            // children of its list.
            var fs = new FileSystemMetadata(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            Assert.Equal("C:\\Program Files\\Tool", fs.PVAD_Long);
            Assert.Equal(2, fs.Empty_Count);
            Assert.Equal(1, fs.Opaque_Count);
        }

        [Fact]
        public void PEAnalyzer_ReadsTheHeadersOfAManagedPE()
        {
            byte[] pe = File.ReadAllBytes(typeof(PackageReaderTests).Assembly.Location);
            using (var zf = TestHive.Appv(("Root/Tests.dll", pe), ("Root/readme.txt", Encoding.ASCII.GetBytes("not a program"))))
            {
                var dll = new PEAnalyzer(zf, zf.GetEntry("Root/Tests.dll"));
                Assert.True(dll.PESignatureVerified);
                // 0x14c is the i386 machine value, so the test build must produce a PE of that
                // type; a non-null Cor20 shows the CLR header was read.
                Assert.Equal(0x14c, dll.pecoff_header.machine);
                Assert.NotNull(dll.pecoff_header.Cor20);
                // A text file gives a false signature check, not an exception.
                Assert.False(new PEAnalyzer(zf, zf.GetEntry("Root/readme.txt")).PESignatureVerified);
            }
        }
    }
}
