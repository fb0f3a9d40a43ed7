/*
 * Tests My Intray, Other Intrays and the Move action against a running service, checking both the
 * screen and the folder each document has on the service. The helpers chain device steps.
 * OpenMyIntray goes through Files to My Intray. Move opens a document, picks a target in the
 * intray picker and confirms. FolderOf reads the document's folder under a lock on the service's
 * data.
 */
using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>My Intray, the other intrays and moving documents between them, on the stand-in device.</summary>
    public class IntrayTests
    {
        /// <summary>
        /// Folder ids the service uses for the caller's own intray and for the Accounts group
        /// intray.
        /// </summary>
        private const int MyIntray = 101, Accounts = 201;

        private static void OpenMyIntray(AndroidDevice device)
        {
            device.Step("tap Files", "[My Intray]");
            device.Step("tap My Intray", "== My Intray ==");
        }

        /// <summary>Opens the intray document, taps Move and picks the intray.</summary>
        private static void Move(AndroidDevice device, string document, string intray)
        {
            device.Step("tap " + document, "[Move]");
            device.Step("tap Move", "## USERS");
            // The picked row is marked with an asterisk and shows the name's first letter:
            // Accounts gives "* A | Accounts".
            device.Step("tap " + intray, "* " + intray.Substring(0, 1) + " | " + intray);
            // No wait after confirming; each caller waits for the result it expects.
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
            // Done before pairing, so the list is empty from its first load.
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
            device.Step("tap Files", "[Other Intrays]");
            // Groups come before users, and each row is led by the name's first letter. Step
            // returns the text it saw, which is gathered here.
            var listed = device.Step("tap Other Intrays", "## GROUPS\n> A | Accounts\n> H | HR\n## USERS\n> B | bjones (Bob Jones)");

            listed += device.Step("tap HR", "== HR ==");
            device.WaitFor("> Timesheet");
            // A user intray the caller may not view must be absent from all the text gathered.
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
            device.WaitFor("== My Intray ==\n> Receipt photo");
            // The service now holds the document in Accounts, so the move reached the service and
            // not only the screen.
            Assert.Equal(Accounts, FolderOf(service, 3001));

            device.Send("back");
            device.Step("tap Other Intrays", "> A | Accounts");
            device.Step("tap Accounts", "== Accounts ==");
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
            // HR is listed for viewing yet refuses an addition, so the move fails and the
            // document's folder is unchanged.
            device.WaitFor("Failed to move document.");
            Assert.Equal(MyIntray, FolderOf(service, 3001));
        }

        [Fact]
        public async Task AFiledDocumentOffersNoMove()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            device.WaitFor("Last 5 files viewed");
            device.Step("tap Acme Ltd - Invoice INV-1001", "[Indexes]");
            device.Send("back");
            // The text WaitFor returns on the way back to Recents must hold no Move button for
            // this filed, version-1 document.
            Assert.DoesNotContain("[Move]", device.WaitFor("== Recents =="));
        }
    }
}
