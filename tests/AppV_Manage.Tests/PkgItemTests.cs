using Xunit;

namespace AppV_Manage.Tests
{
    public class PkgItemTests
    {
        [Fact]
        public void PendingState_ShowsUserAndGlobalFlags()
        {
            var p = new PkgItem();
            p.GlobalPending = true;
            p.updatePendingStateField();
            Assert.Equal(" G", p.PendingState);

            p.UserPending = true;
            p.updatePendingStateField();
            Assert.Equal("UG", p.PendingState);
        }
    }
}
