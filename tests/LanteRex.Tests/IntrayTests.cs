using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>My Intray, the other intrays and moving documents between them, on the stand-in device.</summary>
    public class IntrayTests
    {
        private const int MyIntray = 101, Accounts = 201;

        /// <summary>Taps the text and waits for the screen to show <paramref name="shown"/>; returns what it printed.</summary>
        private static string Tap(AndroidDevice device, string text, string shown)
        {
            device.Send("tap " + text);
            return device.WaitFor(shown);
        }

        private static void OpenMyIntray(AndroidDevice device)
        {
            Tap(device, "Files", "[My Intray]");
            Tap(device, "My Intray", "== My Intray ==");
        }

        /// <summary>Opens the intray document, taps Move and picks the intray.</summary>
        private static void Move(AndroidDevice device, string document, string intray)
        {
            Tap(device, document, "[Move]");
            Tap(device, "Move", "## USERS");
            Tap(device, intray, "* " + intray.Substring(0, 1) + " | " + intray);
            device.Send("tap Move To");
        }

        private static int FolderOf(CabinetService service, int fileId)
        {
            lock (service.Data)
                return service.Data.Find(fileId).FolderId;
        }

        [Fact]
        public async Task MyIntrayListsTheCallersIntrayDocumentsAndPullToRefreshReloadsThem()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            OpenMyIntray(device);
            device.WaitFor($"> Scanned invoice | {service.Data.Find(3001).Date:d MMM yyyy} - 640 B\n> Receipt photo");

            lock (service.Data)
                service.Data.Find(3003).FolderId = MyIntray;
            device.Send("refresh");
            device.WaitFor("> Remittance advice");
        }

        [Fact]
        public async Task AnEmptyIntraySaysSo()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            service.Data.Documents.RemoveAll(d => d.FolderId == MyIntray);
            using var device = await AndroidDevice.PairedAsync(service);
            OpenMyIntray(device);
            device.WaitFor("No Files to display");
        }

        [Fact]
        public async Task OtherIntraysListTheGroupAndUserIntraysTheCallerMayViewAndOpenOne()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            Tap(device, "Files", "[Other Intrays]");
            var listed = Tap(device, "Other Intrays", "## GROUPS\n> A | Accounts\n> H | HR\n## USERS\n> B | bjones (Bob Jones)");

            listed += Tap(device, "HR", "== HR ==");
            device.WaitFor("> Timesheet");
            Assert.DoesNotContain("akhan", listed);
        }

        [Fact]
        public async Task AMovedDocumentLeavesItsIntrayForTheOther()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            OpenMyIntray(device);
            device.WaitFor("Receipt photo");

            Move(device, "Scanned invoice", "Accounts");
            device.WaitFor("Moving file...");
            device.WaitFor("== My Intray ==\n> Receipt photo");
            Assert.Equal(Accounts, FolderOf(service, 3001));

            device.Send("back");
            Tap(device, "Other Intrays", "> A | Accounts");
            Tap(device, "Accounts", "== Accounts ==");
            device.WaitFor("> Scanned invoice");
        }

        [Fact]
        public async Task AMoveToAnIntrayTheCallerCannotAddToFailsAndTheDocumentStays()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            OpenMyIntray(device);
            device.WaitFor("Receipt photo");

            Move(device, "Scanned invoice", "HR");
            device.WaitFor("Failed to move document.");
            Assert.Equal(MyIntray, FolderOf(service, 3001));
        }

        [Fact]
        public async Task AFiledDocumentOffersNoMove()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            device.WaitFor("Last 5 files viewed");
            Tap(device, "Acme Ltd - Invoice INV-1001", "[Indexes]");
            device.Send("back");
            Assert.DoesNotContain("[Move]", device.WaitFor("== Recents =="));
        }
    }
}
