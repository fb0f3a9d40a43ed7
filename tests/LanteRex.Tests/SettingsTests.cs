using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanteRex.MobileService;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Sdk;

namespace LanteRex.Tests
{
    /// <summary>The Settings tab and its preferences, on the stand-in device's screen.</summary>
    public class SettingsTests
    {
        [Fact]
        public async Task TheSettingsPageShowsTheUserTheVersionsAndThePreferences()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            device.Send("tap Settings");
            device.WaitFor("Jane Smith");
            device.WaitFor("Server version " + CabinetData.ServerVersion);
            // versionName and versionCode of 002's manifest.
            device.WaitFor("App version 1.0.1");
            device.WaitFor("[File Name]");
            device.WaitFor("[Group Search By]");
            device.WaitFor("[Key Indexes]");
        }

        [Fact]
        public async Task AFileNamePreferenceNamesTheCabinetsDocuments()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using var device = await AndroidDevice.PairedAsync(service, folder);

            Choose(device, folder, "File Name", "Clients", "Client Name");
            device.Send("tap Recents");
            device.Send("refresh");
            device.WaitFor("> Acme Ltd | ");
            device.WaitFor("> Bob Jones - Contract | ");
        }

        [Fact]
        public async Task AGroupSearchByPreferenceGroupsTheCabinetsSearchResults()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using var device = await AndroidDevice.PairedAsync(service, folder);

            Choose(device, folder, "Group Search By", "Clients", "Document Type");
            SearchClients(device);
            device.Send("type Acme");
            device.Send("submit");
            device.WaitFor("## EMAIL");
            device.WaitFor("## INVOICE");
            device.WaitFor("## STATEMENT");
        }

        [Fact]
        public async Task KeyIndexesPreferencesAreOfferedOnTheCabinetsSearchPage()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using var device = await AndroidDevice.PairedAsync(service, folder);

            Choose(device, folder, "Key Indexes", "Clients", "Reference", "Year");
            SearchClients(device);
            device.WaitFor("KEY INDEXES");
            device.WaitFor("> Reference");
            device.WaitFor("> Year");
        }

        [Fact]
        public async Task PreferencesSurviveARestart()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using (var device = await AndroidDevice.PairedAsync(service, folder))
                Choose(device, folder, "File Name", "Clients", "Client Name");

            using (var device = new AndroidDevice(service.BaseUrl, folder))
            {
                device.WaitFor("> Acme Ltd | ");
                device.Send("tap Settings");
                device.WaitFor("[File Name]");
                device.Send("tap File Name");
                device.WaitFor("> Clients | Client Name");
            }
        }

        /// <summary>Settings, the preference, the cabinet, its indexes (once saved), and back to Settings.</summary>
        private static void Choose(AndroidDevice device, string folder, string preference, string cabinet, params string[] indexes)
        {
            device.Send("tap Settings");
            device.WaitFor($"[{preference}]");
            device.Send("tap " + preference);
            device.WaitFor($"== {preference} ==");
            device.Send("tap " + cabinet);
            device.WaitFor("SELECT INDEX");
            foreach (var index in indexes)
                device.Send("tap " + index);
            var key = preference.Replace(" ", string.Empty) + "Preferences";
            Until(() => indexes.All(index => JArray.Parse((string)PairingTests.Settings(folder)[key] ?? "[]")
                .Any(p => (string)p["cabinetName"] == cabinet && (string)p["indexLabel"] == index)));
            device.Send("back");
            device.WaitFor($"== {preference} ==");
            device.Send("back");
            device.WaitFor("[Sign out]");
        }

        private static void SearchClients(AndroidDevice device)
        {
            device.Send("tap Files");
            device.WaitFor("[Search]");
            device.Send("tap Search");
            device.WaitFor("> HR");
            device.Send("tap Clients");
            device.WaitFor("<search");
        }

        /// <summary>Waits (generously) for what the app saves off the UI thread.</summary>
        private static void Until(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddMinutes(2);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new XunitException("The settings were not saved.");
                Thread.Sleep(100);
            }
        }
    }
}
