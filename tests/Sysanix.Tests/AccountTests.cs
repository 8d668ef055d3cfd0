using Sysanix.Views;
using Xunit;

namespace Sysanix.Tests
{
    public class AccountTests
    {
        // job 1: no saved login shows the login page; a second start with the saved token goes straight into the app
        [Fact]
        public void LaunchShowsLoginThenSavedLoginGoesStraightIn()
        {
            AppRun first = AppRun.LoggedIn("launch@example.com");

            AppRun second = new AppRun(first.devicedir);
            second.Shows<StatusPage>();
            second.Shows<ScanPage>();
            Assert.Empty(second.alerts);
        }
    }
}
