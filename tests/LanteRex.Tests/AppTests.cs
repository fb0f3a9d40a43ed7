using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>The app as Android starts it (its main activity), on the stand-in device's text screen.</summary>
    public class AppTests
    {
        [Fact]
        public void TheAppOpensOnTheConnectScreenAndGetStartedOpensTheScanPage()
        {
            using var device = new AndroidDevice();

            device.WaitFor("[Get Started]");
            device.Send("tap Get Started");
            device.WaitFor("[camera]");
        }

        [Fact]
        public async Task ASecondStartSignsInWithTheSettingsTheFirstSaved()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var deviceFolder = AndroidDevice.NewFolder();
            using (var device = await AndroidDevice.PairedAsync(service, deviceFolder))
                device.WaitFor("files viewed");

            using (var device = new AndroidDevice(service.BaseUrl, deviceFolder))
                device.WaitFor("files viewed");
        }
    }
}
