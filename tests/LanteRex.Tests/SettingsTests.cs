/*
 * Checks the Settings tab and the effect of its three preferences on other pages, with each test
 * pairing a scripted device with its own service. Preferences set through ChoosePreference change
 * how Recents names documents, how search results are grouped and which key indexes the search
 * page offers. One test holds the service's data lock to keep a preference list loading through
 * refreshes and network changes. Another reopens a device on the same folder to show that
 * preferences persist.
 */
using System;
using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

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
            // The server version shown comes from the service's own constant.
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

            device.ChoosePreference("File Name", "Clients", "Client Name");
            device.Send("tap Recents");
            device.Send("refresh");
            // After the refresh, a Clients document is named by its Client Name value. The
            // trailing separator matches the whole name rather than the start of a longer one.
            device.WaitFor("> Acme Ltd | ");
            device.WaitFor("> Bob Jones - Contract | ");
        }

        [Fact]
        public async Task AGroupSearchByPreferenceGroupsTheCabinetsSearchResults()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using var device = await AndroidDevice.PairedAsync(service, folder);

            device.ChoosePreference("Group Search By", "Clients", "Document Type");
            SearchClients(device);
            device.Send("type Acme");
            device.Send("submit");
            // The headings are the document types in upper case.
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

            // Several index names may be chosen at once, and each one is listed under KEY INDEXES.
            device.ChoosePreference("Key Indexes", "Clients", "Reference", "Year");
            SearchClients(device);
            device.WaitFor("KEY INDEXES");
            device.WaitFor("> Reference");
            device.WaitFor("> Year");
        }

        [Fact]
        public async Task ARefreshOfAPreferenceWhileOneIsLoadingLeavesThatOneLoading()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            device.Step("tap Settings", "[File Name]");
            device.Step("tap File Name", "> HR | None");

            // The service answers no call while its data is held.
            lock (service.Data)
            {
                // With the data locked, the refresh stays at Loading, and a second refresh is sent
                // while it waits.
                device.Step("refresh", "Loading...");
                device.Send("refresh");
                // Turning the network off and on must leave the list shown and the first load
                // still pending.
                device.Step("network off", "No Internet Connection\n");
                device.WaitFor("> HR | None");
                var shown = device.Step("network on", "> HR | None");
                // Only the text before the first blank line, which is the list itself, must still
                // show Loading. With no blank line, IndexOf gives -1 and Substring throws.
                Assert.Contains("Loading...", shown.Substring(0, shown.IndexOf("\n\n", StringComparison.Ordinal)));
            }
        }

        [Fact]
        public async Task PreferencesSurviveARestart()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using (var device = await AndroidDevice.PairedAsync(service, folder))
                device.ChoosePreference("File Name", "Clients", "Client Name");

            // A device built on the same folder starts without pairing, so the credentials and the
            // preference were kept in that folder.
            using (var device = new AndroidDevice(service.BaseUrl, folder))
            {
                device.WaitFor("> Acme Ltd | ");
                device.Send("tap Settings");
                device.WaitFor("[File Name]");
                device.Send("tap File Name");
                device.WaitFor("> Clients | Client Name");
            }
        }

        /// <summary>
        /// Waiting for HR shows that the cabinet list has loaded before Clients is tapped.
        /// </summary>
        private static void SearchClients(AndroidDevice device)
        {
            device.Send("tap Files");
            device.WaitFor("[Search]");
            device.Send("tap Search");
            device.WaitFor("> HR");
            device.Send("tap Clients");
            device.WaitFor("<search");
        }
    }
}
