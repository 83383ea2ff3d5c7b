/*
 * Checks that the virtual environment trace messages yield VE id, package, version, user SID and
 * process id, and that text of another shape leaves these fields at their defaults.
 */
using System;
using Xunit;

namespace AppV_Manage.Tests
{
    public class TraceMessageTests
    {
        const string Pkg = "package: {f0bb7e89-c2be-44cf-8f1c-5dd6981ace28} - {0.0.0.0}, user SID: S-1-5-21-1-2-3, ";

        [Fact]
        public void VirtualEnvironmentMessages_YieldTheVeIdPackageAndProcess()
        {
            var start = new MSG_StartVE(1, DateTime.Now, "Starting Virtual Environment - VE id: 28. - Adding VE to map. -  VE id: 28, " + Pkg + "virtualization offline. User VE Manager started.");
            Assert.Equal(28, start.VeId);
            // The braces around the package and version in Pkg are expected to be stripped.
            Assert.Equal("f0bb7e89-c2be-44cf-8f1c-5dd6981ace28", start.PackageId);
            Assert.Equal("0.0.0.0", start.VersionId);
            // The expected SID keeps the space after the colon.
            Assert.Equal(" S-1-5-21-1-2-3", start.UserSID);

            var add = new MSG_AddProcToVE(2, DateTime.Now, "Adding process to primary VE.  -  PID: 7024, " + Pkg + "VE id: 28.");
            Assert.Equal(7024, add.ProcID);
            Assert.Equal(28, add.VeId);

            var rem = new MSG_RemProcFromVE(3, DateTime.Now, "Removing process from primary VE.  -  PID: 764, " + Pkg + "VE id: 28.");
            Assert.Equal(764, rem.ProcID);
            Assert.Equal(28, rem.VeId);

            // There is no separator before "VE id", yet 29 is still expected.
            var stop = new MSG_RemoveVE(4, DateTime.Now, "Removing VE from map. - User VE ManagerVE id: 29, " + Pkg + "virtualization offline.");
            Assert.Equal(29, stop.VeId);
            Assert.Equal("f0bb7e89-c2be-44cf-8f1c-5dd6981ace28", stop.PackageId);
        }

        [Fact]
        public void OtherMessages_LeaveTheFieldsAtTheirDefaults()
        {
            // Though this text holds "VE id: 28.", VeId is expected to be 0, since the rest of the
            // start message is missing.
            var other = new MSG_StartVE(1, DateTime.Now, "Starting Virtual Environment - VE id: 28.");
            Assert.Equal(0, other.VeId);
            Assert.Null(other.PackageId);
            // A removal text given to the add-process type is expected to leave ProcID at 0.
            Assert.Equal(0, new MSG_AddProcToVE(2, DateTime.Now, "Removing process from primary VE.  -  PID: 7024,").ProcID);
        }
    }
}
