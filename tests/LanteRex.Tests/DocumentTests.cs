/*
 * Tests Recents and the document page end to end. Each test starts a service with its seeded
 * documents and views, pairs a device, and checks the screen text along with the service's data
 * (read under a lock) or the device's cached files. Open is the common step: it taps a row, waits
 * for the page header, then waits for a marker that the page finished loading, the Indexes button
 * by default. Views counts the view records the service holds for one file, which shows whether an
 * open reached the service or was served from the cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>Recents and the document page on the stand-in device, against the stand-in service's seed.</summary>
    public class DocumentTests
    {
        private const string Invoice = "Acme Ltd - Invoice INV-1001";

        private static void Open(AndroidDevice device, string row, string shown = "[Indexes]")
        {
            device.Send("tap " + row);
            device.WaitFor($"== {row} ==");
            device.WaitFor(shown);
        }

        private static int Views(CabinetService service, int fileId)
        {
            lock (service.Data)
                return service.Data.Views.Count(v => v.FileId == fileId);
        }

        [Fact]
        public async Task RecentsListsTheViewedDocumentsAndPullToRefreshReloadsThem()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            // Each row shows the title, the document date as d MMM yyyy and the size; the seed
            // starts the count at five viewed files.
            device.WaitFor($"> {Invoice} | {service.Data.Find(1001).Date:d MMM yyyy} - 640 B");
            device.WaitFor("Last 5 files viewed");

            lock (service.Data)
                service.Data.Views.Add(new View { UserId = service.Data.PhoneUserId, FileId = 1002, When = DateTime.Now });
            device.Send("refresh");
            device.WaitFor("> Acme Ltd - Statement 07");
            device.WaitFor("Last 6 files viewed");
        }

        [Fact]
        public async Task RecentsWithNothingViewedSaysNoDocumentsFound()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            // Cleared before the device pairs, so the first load already finds no views.
            service.Data.Views.Clear();
            using var device = await AndroidDevice.PairedAsync(service);
            device.WaitFor("No documents found");
        }

        [Fact]
        public async Task AnOpenedDocumentIsCachedReadOnlyHandedToAnotherAppAndOpenedAgainFromTheCache()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            // The device folder is kept so the test can inspect the cached file under its files
            // subfolder.
            using var device = await AndroidDevice.PairedAsync(service, folder);
            device.WaitFor(Invoice);

            device.Send("tap " + Invoice);
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/1001-1.pdf (application/pdf)");
            // The download reports the file size and its progress before the page shows its
            // Indexes button.
            device.WaitFor("640 B - 100%");
            device.WaitFor("[Indexes]");
            Assert.True(new FileInfo(Path.Combine(folder, "files", "1001-1.pdf")).IsReadOnly);
            // The view count taken here is the baseline for the second open below.
            Assert.Equal(2, Views(service, 1001));

            device.Send("back");
            device.WaitFor("== Recents ==");
            device.Send("tap " + Invoice);
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/1001-1.pdf");
            device.WaitFor("[Indexes]");
            // The count is unchanged: the second open comes from the read-only cached file and
            // records no new view on the service.
            Assert.Equal(2, Views(service, 1001));
        }

        [Fact]
        public async Task ADocumentTheServiceNoLongerHasIsNotFound()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            device.WaitFor("Carter & Sons - Usage chart");
            lock (service.Data)
                service.Data.Documents.RemoveAll(d => d.FileId == 1007);

            Open(device, "Carter & Sons - Usage chart", "Document not found!");
        }

        [Fact]
        public async Task AnEmailShowsItsHeadersAndBodyAndOpensItsAttachment()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            device.WaitFor("Order confirmation 4471");

            Open(device, "Order confirmation 4471", "From: \"Tom Baker\" <tom.baker@acme.example>");
            device.WaitFor("To: \"Jane Smith\" <jsmith@lanterex.example>");
            device.WaitFor("Date: 03 Mar 2025 10:15");
            device.WaitFor("[web: Hello Jane, Please find the order confirmation attached. Tom]");
            device.WaitFor("[Attachments]");
            device.Send("tap Attachments");
            device.WaitFor("> order-4471.txt | 41 B");
            device.Send("tap order-4471.txt");
            // Attachments are saved in a folder named by their FileId.Version.AttachmentNumber
            // identifier, here 1003.1.1, under the original file name.
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/1003.1.1/order-4471.txt (text/plain)");
            device.WaitFor("== order-4471.txt ==");
        }

        [Fact]
        public async Task IndexesShowTheDocumentsIndexValuesAndCloseReturnsToAPageThatStillHearsTheNetwork()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            device.WaitFor(Invoice);
            Open(device, Invoice);

            device.Send("tap Indexes");
            device.WaitFor("== Indexes ==");
            // Index names and their values appear on alternate lines.
            device.WaitFor("Reference\nINV-1001\nYear\n2025");
            device.Send("tap Close");
            device.WaitFor($"== {Invoice} ==");
            // Step sends the command and waits for the text. The alert shows that the page
            // returned to after Close still responds to connectivity changes.
            device.Step("network off", "No Internet Connection\n");
        }

        [Fact]
        public async Task AnImageShowsInTheViewerAndShareHandsOverTheCachedFile()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var folder = AndroidDevice.NewFolder();
            using var device = await AndroidDevice.PairedAsync(service, folder);
            device.WaitFor("Brightside Co - Site photo");

            var photo = Path.Combine(folder, "files", "1005-1.jpg");
            // Images are shown in the web viewer from the cached file's local path, and Share
            // hands over that same path.
            Open(device, "Brightside Co - Site photo", $"[web: file:///{photo}]");
            device.WaitFor("[Indexes]");
            device.Send("tap Share");
            device.WaitFor("share sheet: " + photo);
        }

        [Fact]
        public async Task RecentsGainTheDocumentsOpened()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            device.WaitFor("Last 5 files viewed");
            device.Send("tap Files");
            device.WaitFor("[My Intray]");
            device.Send("tap My Intray");
            device.WaitFor("Scanned invoice");
            Open(device, "Scanned invoice");

            device.Send("back");
            device.WaitFor("== My Intray ==");
            device.Send("back");
            device.WaitFor("== Files ==");
            device.Send("tap Recents");
            device.WaitFor("[*Recents*]");
            device.Send("refresh");
            // After refresh the newly opened document heads the list, and the count goes from five
            // to six.
            device.WaitFor("== Recents ==\n> Scanned invoice");
            device.WaitFor("Last 6 files viewed");
        }
    }
}
