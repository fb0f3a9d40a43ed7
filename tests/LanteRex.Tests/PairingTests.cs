/*
 * Tests pairing and what follows it: pairing by scanned or typed code, refused codes, sign-in on a
 * later start, sign-out, and offline behaviour. Tests build unpaired devices on the service's
 * BaseUrl. They check the screen, the device's saved settings read through AndroidDevice.Settings,
 * and the service's device records. PairAndRestartAsync pairs once, then starts a second service
 * on the same port and data folder, so a new device in the same folder starts as a paired phone.
 * Refused runs one rejected code through the scan page and returns there for the next.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LanteRex.Core.Helpers;
using LanteRex.Core.Models;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>Pairing, automatic sign-in, sign-out and offline, on the stand-in device's screen.</summary>
    public class PairingTests
    {
        /// <summary>
        /// Runs once typing the code on the Enter Code page and once scanning it from the camera
        /// page.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task APastedOrScannedCodePairsThePhone(bool scanned)
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using var device = new AndroidDevice(service.BaseUrl, folder);
            device.WaitFor("[Get Started]");
            device.Send("tap Get Started");
            device.WaitFor("[camera]");
            if (scanned)
                device.Send("scan " + service.PairingCode);
            else
            {
                device.Send("tap Enter Code");
                device.WaitFor("[Connect]");
                device.Send("type " + service.PairingCode);
                device.Send("tap Connect");
            }

            device.WaitFor("Generating Secure Connection");
            device.WaitFor("> Acme Ltd - Invoice INV-1001");
            device.WaitFor("tabs: [*Recents*] [Tasks] [Files] [Settings]");
            // The saved password matches the service's sign-in password only after FromEncrypted,
            // so it is stored encrypted; the user name is saved encrypted too.
            var password = (string)AndroidDevice.Settings(folder)["Password"];
            Assert.Equal(service.SignIn.Find(service.MobileUserName).Password, password.FromEncrypted());
            Assert.NotEqual(password, password.FromEncrypted());
            Assert.Equal(service.MobileUserName, ((string)AndroidDevice.Settings(folder)["MobileUserName"]).FromEncrypted());
            lock (service.Data)
                Assert.True(service.Data.Devices.ContainsKey(service.MobileUserName));
        }

        [Fact]
        public async Task RefusedCodesShowWhyOnTheConnectPage()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            string Code(DateTime generated, string password) => QrCode.Create(generated, service.MobileUserName, password,
                SignIn.UserPoolId, SignIn.ClientId, SignIn.IdentityPoolId, service.BaseUrl);
            using var device = new AndroidDevice(service.BaseUrl);
            device.WaitFor("[Get Started]");
            device.Send("tap Get Started");

            Refused(device, "not a code", "That code is not valid");
            // The expired code carries the right password, so its age alone refuses it. The next
            // code is current but has a wrong password.
            Refused(device, Code(DateTime.UtcNow.AddHours(-25), service.SignIn.Find(service.MobileUserName).Password), "That code has expired.");
            Refused(device, Code(DateTime.UtcNow, "Tmp-wrong"), "That code is not valid");
            // Network off comes last, so the valid pairing code is refused only for lack of a
            // connection.
            device.Send("network off");
            Refused(device, service.PairingCode, "No Internet Connection.");
        }

        [Fact]
        public async Task AStartAfterPairingSignsInStraightToTheTabs()
        {
            var folder = AndroidDevice.NewFolder();
            await using var service = await PairAndRestartAsync(folder);

            using var device = new AndroidDevice(service.BaseUrl, folder);
            // There is no Get Started step: the saved pairing signs in and lands on Recents.
            device.WaitFor("== Recents ==");
            device.WaitFor("> Acme Ltd - Invoice INV-1001");
        }

        [Fact]
        public async Task AStartWhoseSignInTheServiceRefusesSaysTheUserIsSignedOut()
        {
            var folder = AndroidDevice.NewFolder();
            await using var service = await PairAndRestartAsync(folder, forgetSignIns: true);

            using var device = new AndroidDevice(service.BaseUrl, folder);
            // The start's own alert comes first, and gives the reason.
            device.WaitFor("tabs: [*Recents*] [Tasks] [Files] [Settings]\n! LanteRex: " + PredefinedResults.AuthenticationFailure.ErrorMessage);
        }

        [Fact]
        public async Task SigningOutForgetsThePairingAndARestartStaysOnConnect()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using (var device = await AndroidDevice.PairedAsync(service, folder))
            {
                // Opening a document first caches it, so the files folder exists and its removal
                // at sign-out can be checked.
                device.Send("tap Acme Ltd - Invoice INV-1001");
                device.WaitFor("100%");
                device.Send("back");
                device.WaitFor("files viewed");
                device.Send("tap Settings");
                device.WaitFor("[Sign out]");
                device.Send("tap Sign out");
                device.WaitFor("[Get Started]");
            }

            lock (service.Data)
                Assert.False(service.Data.Devices.ContainsKey(service.MobileUserName));
            // Sign-out leaves no saved settings and no files folder, and the service drops the
            // device record.
            Assert.Empty(AndroidDevice.Settings(folder));
            Assert.False(Directory.Exists(Path.Combine(folder, "files")));
            using (var device = new AndroidDevice(service.BaseUrl, folder))
                device.WaitFor("[Get Started]");
        }

        [Fact]
        public async Task OfflinePagesSayNoInternetAndTheNetworkBackReloadsTheList()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            device.Send("network off");
            device.WaitFor("No Internet Connection");
            device.Send("tap Files");
            device.WaitFor("[My Intray]");
            device.Send("tap My Intray");
            // While offline the intray shows its empty message; turning the network on reloads the
            // list without another tap.
            device.WaitFor("No Files to display");
            device.Send("network on");
            device.WaitFor("> Scanned invoice");
        }

        /// <summary>Pairs the app in the device folder, then starts the service again on its address, as ./start does.</summary>
        private static async Task<CabinetService> PairAndRestartAsync(string deviceFolder, bool forgetSignIns = false)
        {
            var data = AndroidDevice.NewFolder();
            var service = await CabinetService.StartAsync(0, data);
            (await AndroidDevice.PairedAsync(service, deviceFolder)).Dispose();
            await service.DisposeAsync();
            // With signin.json deleted from the data folder, the restarted service answers the
            // saved sign-in with an authentication failure, as the calling test expects.
            if (forgetSignIns)
                File.Delete(Path.Combine(data, "signin.json"));
            // Reuses the port from the first start, the address carried in the pairing code.
            return await CabinetService.StartAsync(new Uri(service.BaseUrl).Port, data);
        }

        /// <summary>The scan page reads the code; the Connect page says why it is refused and its button goes back.</summary>
        private static void Refused(AndroidDevice device, string code, string message)
        {
            device.WaitFor("[camera]");
            device.Send("scan " + code);
            device.WaitFor(message);
            // The Scan Code button on the Connect page returns to the camera page, where the next
            // call starts waiting.
            device.WaitFor("[Scan Code]");
            device.Send("tap Scan Code");
        }
    }
}
