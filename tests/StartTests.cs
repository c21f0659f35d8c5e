/*
 * Starting the app through the driver must give a screen that names the storage browser, the card
 * set placeholder and the licence code.
 */
using PluginHost;
using Xunit;

namespace UnderGradFlash.Tests
{
    public class StartTests : ProgramTest
    {
        [Fact]
        public void StartShowsMainPageWithLicenceWindowOverIt()
        {
            Driver.Start(new App());
            var screen = Screen();
            Assert.Contains("StorageBrowser", screen);
            Assert.Contains("CardSetPlaceholder", screen);
            Assert.Contains("LicenseCode", screen);
        }
    }
}
