using Xunit;

namespace Daldevik.Tests.Core
{
    /// <summary>
    /// Msg reads its keys from Daldevik.dll.config, which ships none. The gates that call it (ViewModel.CheckLicense
    /// before import, open and save; IssueModelView's Automation and Exchange checks) sit in classes that cannot load
    /// under Mono.
    /// </summary>
    public class LicenceGateTests
    {
        [Fact]
        public void WithoutAKeyEveryModuleIsRefused()
        {
            Assert.False(Msg.HasExchange());
            Assert.False(Msg.HasAutomation());
            Assert.False(Msg.License);
            // The update check of the About view, with the licence service down.
            Assert.EndsWith("Latest version: not available", Msg.GetLatestVersion());
        }
    }
}
