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
    }
}
