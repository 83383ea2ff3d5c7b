/*
 * Parses manifests through AppXManifest and checks the resulting object tree: identity,
 * prerequisites, applications, shortcuts, file type associations, each extension category, COM
 * class details and scripts. Load reads the shared AppxManifest.xml copied under Data; the last
 * two tests parse inline XML with no whitespace between sibling elements, so reading one element
 * must not consume the next.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace AppV_Manage.Tests
{
    public class ManifestTests
    {
        static AppXManifest Load()
        {
            // The stream is disposed as soon as the constructor returns, so AppXManifest must
            // finish reading during construction.
            using (FileStream fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AppxManifest.xml")))
            {
                return new AppXManifest(fs);
            }
        }

        [Fact]
        public void Parse_ReadsIdentityApplicationsShortcutsAndFtas()
        {
            var m = Load().manifest;

            Assert.Equal("Contoso-Notes", m.identity.Name);
            Assert.Equal("1.2.0.3", m.identity.Version);
            Assert.Equal("11111111-2222-3333-4444-555555555555", m.identity.PackageId);
            Assert.Equal("66666666-7777-8888-9999-000000000000", m.identity.VersionId);
            // The sample was sequenced on x64 and targets Windows 7 x64.
            Assert.True(m.prerequisites.SequencedOnX64);
            Assert.True(m.prerequisites.targetOsList.targetsX64.Windows7);

            Assert.Equal(2, m.Applications.Count);
            // Targets keep the [{AppVPackageRoot}] token unexpanded.
            Assert.Equal(@"[{AppVPackageRoot}]\NotesSync.exe", m.Applications[1].target);
            Assert.Equal("Contoso Notes", m.Applications[0].visualelements.name);

            Assert.Equal(2, m.extensions.ShortcutList.Count);
            Assert.Equal(@"[{Common Programs}]\Contoso\Notes.lnk", m.extensions.ShortcutList[0].file);
            // The shortcut target is kept exactly as written in the manifest.
            Assert.Equal(@"[{AppVPackageRoot}]\Missing.exe", m.extensions.ShortcutList[1].target);

            var fta = Assert.Single(m.extensions.FileTypeAssociationList);
            Assert.Equal(".cnote", fta.fileextension.name);
            // Attribute values such as mimeassociation stay strings, not bools.
            Assert.Equal("true", fta.fileextension.mimeassociation);
            Assert.Equal("Contoso.Note.1", fta.progid.name);
            Assert.Equal("open", fta.progid.shellcommandsHolder.DefaultCommand);
            Assert.Equal("open", Assert.Single(fta.progid.shellcommandsHolder.shellcommands).name);
        }

        [Fact]
        public void Parse_ReadsOneExtensionOfEachKind()
        {
            var m = Load().manifest;
            var x = m.extensions;

            var url = Assert.Single(x.UrlProtocolList);
            Assert.Equal("cnote", url.name);
            // The icon string keeps its trailing index, so it is not split apart.
            Assert.Equal(@"[{AppVPackageRoot}]\Notes.exe,0", url.applicationurlprotocol.defaulticon);
            Assert.Equal("Contoso Note Link", url.applicationurlprotocol.friendlytypename);
            var ap = Assert.Single(x.ManifestAppPathList._AppPathList);
            Assert.Equal("Notes.exe", ap.Name);
            Assert.Equal(@"[{AppVPackageRoot}]\bin", ap.Paths);
            // Source marks this app path as read from the App-V manifest.
            Assert.Equal(AppPathSource.AppVManifest, ap.Source);
            Assert.Equal("ContosoSync", Assert.Single(x.ServiceList).name);
            Assert.True(Assert.Single(x.FontList).delayload);
            Assert.Equal(3, x.EnvironmentVarChanges.Count);
            // The third environment change is expected to be one that is not an include.
            Assert.False(x.EnvironmentVarChanges[2].isInclude);
            Assert.Equal(@"Global\ContosoSyncMutex", Assert.Single(x.ObjectsExtension.NoIsolate.names));
            Assert.Equal("ContextMenuHandler", Assert.Single(x.ShellExtensions).subcategory);
            Assert.Equal("{AAAAAAAA-0000-0000-0000-000000000003}", Assert.Single(x.BrowserPlugins).registration.BrowserHelperObject.id);
            Assert.Equal("Contoso.Runtime", Assert.Single(x.SxSAssemblies).Name);
            Assert.Equal(".cnote", Assert.Single(x.ApplicationCapabilitiesList).capabilitygroup.capabilitieslist[0].FileAssociationList[0].extension);

            // An X64 ActiveX registration lands in x64, and a browser's DefaultIcon in defaulticon.
            var ax = Assert.Single(x.ActiveXs).registration;
            // Only an X64 registration is present, so x86 stays null.
            Assert.Null(ax.x86);
            Assert.Equal("true", ax.x64.preapproved);
            var compat = ax.x64.internetexplorer.activexcompatibility.cclass;
            Assert.Equal("{AAAAAAAA-0000-0000-0000-000000000004}", compat.classid);
            Assert.Equal("{AAAAAAAA-0000-0000-0000-000000000005}", compat.alternateclassid);
            var browser = Assert.Single(x.SoftwareClientList).Browser;
            Assert.Equal(@"[{AppVPackageRoot}]\Notes.exe,0", browser.defaulticon);
            Assert.Equal("Contoso Browser", browser.description);

            // Script timeouts and paths are kept as strings.
            Assert.Equal("30", m.UserScripts.startprocess.scriptdetails.wait.timeout);
            Assert.Equal("cmd.exe", m.MachineScripts.add.scriptdetails.path);
        }

        [Fact]
        public void Parse_ReadsComClassAndProgIdDetails()
        {
            var com = Assert.Single(Load().manifest.extensions.ComObjectlist);
            var cls = Assert.Single(com.typex64.comclasslist);

            Assert.Equal("Contoso Note", cls.DataFormat.Default);
            Assert.Equal("Rich Text Format,1,1,3", Assert.Single(cls.DataFormat.FormatsList).value);
            // OleMisc is compared as the literal string from the manifest.
            Assert.Equal("131473", Assert.Single(cls.MiscStatus.AspectList).olemisc);
            Assert.Equal("&Edit,0,2", Assert.Single(cls.VerbList).Value);
            Assert.Equal("{40FC6ED4-2438-11CF-A3DB-080036F12502}", Assert.Single(cls.implementedcategies).id);

            var sfep = Assert.Single(com.ProgIdList).StdFileEditingProtocol;
            Assert.Equal(@"[{AppVPackageRoot}]\Notes.exe", sfep.server);
            // Verb indexes are strings too, so "0" is not parsed to a number.
            Assert.Equal("0", Assert.Single(sfep.verblist).Index);

            var ver = Assert.Single(Assert.Single(com.TypeLibraries).versions);
            Assert.Equal("1.0", ver.versionnumber);
            Assert.Equal("Contoso Notes Type Library", ver.name);
            // The type library's 64-bit library path is read into win64.
            Assert.Equal(@"[{AppVPackageRoot}]\NotesCom.dll", Assert.Single(ver.libraries).win64);
        }

        [Fact]
        public void Parse_TargetOsesWithoutWhitespaceBetweenThem()
        {
            // Adjacent TargetOS elements are all read, and the server 10.0 x64 entry is a known OS.
            string xml = "<Package xmlns=\"http://schemas.microsoft.com/appx/2010/manifest\"><Prerequisites><TargetOSes>" +
                "<TargetOS>WindowsClient_6.1_x64</TargetOS><TargetOS>WindowsServer_6.3_x64</TargetOS><TargetOS>WindowsServer_10.0_x64</TargetOS>" +
                "</TargetOSes></Prerequisites></Package>";
            // Only the prerequisites section is present in this small manifest.
            var p = new AppXManifest(new MemoryStream(Encoding.UTF8.GetBytes(xml))).manifest.prerequisites;

            // With an explicit target OS list, AllOsAreOK is expected to be false.
            Assert.False(p.AllOsAreOK);
            Assert.True(p.targetOsList.targetsX64.Windows7);
            Assert.True(p.targetOsList.targetsX64.Server2012R2);
            Assert.True(p.targetOsList.targetsX64.Windows10Server2016);
        }

        [Fact]
        public void Parse_ComDetailsWithoutWhitespaceBetweenSiblings()
        {
            // Text elements followed at once by a sibling must not swallow that sibling.
            string xml = "<Package xmlns=\"http://schemas.microsoft.com/appx/2010/manifest\"><Extensions>" +
                "<Extension Category=\"AppV.COM\"><COM><X86><Class><ClassId>{B}</ClassId>" +
                "<DataFormat><Default>D</Default><Format Index=\"0\" Value=\"F0\"/><Format Index=\"1\" Value=\"F1\"/></DataFormat>" +
                "<MiscStatus><Default>0</Default><Aspect Value=\"1\" OleMisc=\"2\"/></MiscStatus>" +
                "<Verbs><Verb Index=\"0\" Value=\"V0\"/><Verb Index=\"1\" Value=\"V1\"/></Verbs>" +
                "</Class></X86></COM></Extension></Extensions></Package>";
            // A single class carries text elements followed directly by sibling elements.
            var m = new AppXManifest(new MemoryStream(Encoding.UTF8.GetBytes(xml))).manifest;

            var cls = Assert.Single(Assert.Single(m.extensions.ComObjectlist).typex86.comclasslist);
            Assert.Equal("{B}", cls.classid);
            Assert.Equal("D", cls.DataFormat.Default);
            // Both adjacent Format elements must be read, so two are expected, and likewise two
            // Verb entries.
            Assert.Equal(2, cls.DataFormat.FormatsList.Count);
            Assert.Equal("2", Assert.Single(cls.MiscStatus.AspectList).olemisc);
            Assert.Equal(2, cls.VerbList.Count);
        }
    }
}
