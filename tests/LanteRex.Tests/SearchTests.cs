/*
 * Drives the app's cabinet search through a scripted device, which each test pairs with its own
 * service and data folder. Tests go through Files, Search and a cabinet, then check the screen
 * text for the cabinet list, grouped keyword results, date-filtered results and key index values.
 * One test calls the date-range helper directly. Preferences are set on the device first, because
 * they decide how results are grouped and which key indexes are offered.
 */
using System;
using System.Threading.Tasks;
using LanteRex.Core.Helpers;
using LanteRex.Core.Models;
using LanteRex.MobileService;
using LanteRex.MobileService.Shared.Model;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>Cabinet search on the stand-in device: Files, Search, a cabinet, then keyword, date or key index.</summary>
    public class SearchTests
    {
        [Fact]
        public async Task TheCabinetsAreListedByNameAndRefreshReloadsThem()
        {
            // Port 0 lets a free port be picked. The service is disposed after the device, since
            // using declarations are released in reverse order.
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            // Data is locked while it changes because the running service reads the same object.
            // Accounts is added after pairing and is looked for only after the refresh.
            lock (service.Data)
                service.Data.Cabinets.Add(new Cabinet { Id = 3, Name = "Accounts" });

            device.Step("tap Files", "[Search]");
            device.Step("tap Search", "> Clients");
            device.Step("refresh", "> Accounts");
            device.WaitFor("> Clients");
            device.WaitFor("> HR");
        }

        [Fact]
        public async Task AKeywordSearchGroupsTheMatchesByTheCabinetsPreferenceAndOpensOne()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            // Grouping by Client Name is what puts the results below under upper-case client
            // headings, with two invoices sharing the first heading.
            device.ChoosePreference("Group Search By", "Clients", "Client Name");

            Search(device, "Clients", "invoice");

            foreach (var text in new[] { "4 items found", "## ACME LTD", "> Acme Ltd - Invoice INV-0999", "> Acme Ltd - Invoice INV-1001",
                         "## BRIGHTSIDE CO", "> Brightside Co - Invoice INV-1002", "## CARTER & SONS", "> Carter & Sons - Invoice INV-1003" })
                device.WaitFor(text);
            device.Step("tap Brightside Co - Invoice INV-1002", "== Brightside Co - Invoice INV-1002 ==");
            device.WaitFor("[Open]");
        }

        [Fact]
        public async Task AKeywordSearchFindsOnlyThatCabinetsDocumentsAndSaysSoWhenNoneMatch()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            Search(device, "HR", "notes");
            device.WaitFor("1 item found");
            device.WaitFor("> Aisha Khan - Review notes");

            // The HR search box is reused. No invoice is found here although Clients holds four,
            // so the search covers only the chosen cabinet.
            device.Send("type invoice");
            device.Send("submit");
            device.WaitFor("No items found.");
        }

        [Fact]
        public async Task AModifiedDateOptionNarrowsTheResultsToThatRange()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            Search(device, "Clients", "invoice");
            device.WaitFor("4 items found");

            // The Modified button opens the date picker and a tick marks the choice. Done returns
            // with the button relabelled and the search run again, and only two of the four
            // invoices fall in the last 30 days.
            device.Step("tap Modified: All", "== Modified Date ==");
            device.Step("tap Last 30 days", "Last 30 days | (CheckIcon)");
            device.Step("tap Done", "[Modified: Last 30 days]");

            device.WaitFor("2 items found");
            device.WaitFor("> Acme Ltd - Invoice INV-1001");
            device.WaitFor("> Brightside Co - Invoice INV-1002");
        }

        [Fact]
        public async Task AKeyIndexListsItsRecentValuesAndAValueFindsItsDocuments()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            // Choosing Client Name as a key index for Clients is what lists it under KEY INDEXES.
            // Its values show when each was last used, and tapping one searches the cabinet for
            // that value.
            device.ChoosePreference("Key Indexes", "Clients", "Client Name");
            device.Step("tap Files", "[Search]");
            device.Step("tap Search", "> Clients");
            device.Step("tap Clients", "KEY INDEXES");

            device.Step("tap Client Name", "> Acme Ltd | Last used");
            device.WaitFor("> Brightside Co | Last used");
            device.WaitFor("> Carter & Sons | Last used");
            device.Step("tap Brightside Co", "2 items found");

            device.WaitFor("> Brightside Co - Invoice INV-1002");
            device.WaitFor("> Brightside Co - Site photo");
        }

        [Fact]
        public void DateOptionsRunFromMondayWeeksAndWholeMonthsToToday()
        {
            string[] Range(string option) => SearchHelpers.GetDateRange(new SearchDateOptions(option));
            var today = DateTime.Today;

            var thisWeek = DateTime.Parse(Range(DisplayNames.ThisWeek)[0]);
            var lastWeek = Range(DisplayNames.LastWeek);
            var lastMonth = Range(DisplayNames.LastMonth);

            Assert.Equal(DayOfWeek.Monday, thisWeek.DayOfWeek);
            // The week starts on Monday: on a Monday the gap is 0 days, and on a Sunday it is 6.
            Assert.InRange((today - thisWeek).Days, 0, 6);
            // Last week runs from this week's Monday minus 7 days to the Sunday just before that
            // Monday.
            Assert.Equal(new[] { thisWeek.AddDays(-7), thisWeek.AddDays(-1) }, Array.ConvertAll(lastWeek, DateTime.Parse));
            // Last month runs from the first of the previous month to the day before the first of
            // this month, so month lengths never need counting.
            Assert.Equal(new[] { new DateTime(today.Year, today.Month, 1).AddMonths(-1), new DateTime(today.Year, today.Month, 1).AddDays(-1) },
                Array.ConvertAll(lastMonth, DateTime.Parse));
            Assert.Equal(today.ToString("yyyy-MM-dd"), Range(DisplayNames.Last30days)[1]);
            Assert.Equal(new[] { "", "" }, Range(DisplayNames.All));
        }

        /// <summary>
        /// Waits for the cabinet in the list and then for the empty search box before typing.
        /// Waiting for the results is left to callers.
        /// </summary>
        private static void Search(AndroidDevice device, string cabinet, string keyword)
        {
            device.Step("tap Files", "[Search]");
            device.Step("tap Search", "> " + cabinet);
            device.Step("tap " + cabinet, "<search search: >");
            device.Send("type " + keyword);
            device.Send("submit");
        }
    }
}
