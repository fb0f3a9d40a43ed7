using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanteRex.Core.Models;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>Files, Add File on the stand-in device: the picker asks for a path, then the Add File page uploads it.</summary>
    public class AddFileTests
    {
        [Fact]
        public async Task AFileUploadsIntoTheChosenIntrayAndIsListedThere()
        {
            // Each test has its own service and data folder, so uploads from one test never show
            // up in another test's service.Data.
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            // A 20-byte file, far below the 100 MB limit the second test probes.
            var path = NewFile("meter-reading.txt", 20);

            Pick(device, path);
            // WaitFor searches only after what earlier waits found, so the file name must be
            // printed before the user's line.
            device.WaitFor("meter-reading.txt");
            device.WaitFor("jsmith (Jane Smith)");
            device.Step("tap Choose Intray", "> A | Accounts");
            device.Send("tap Accounts");
            // Done returns to the Add File page. Waiting for the intray name there keeps Upload
            // from being tapped before the choice is shown.
            device.Step("tap Done", "== Add File ==");
            device.WaitFor("Accounts");
            device.Send("tap Upload");
            // The Files page's button shows again once the upload is over, so the service data
            // below is read after it.
            device.WaitFor("[Add File]");

            // The stored bytes must equal the local file's bytes, not just its name.
            lock (service.Data)
                Assert.Contains(service.Data.Documents, d => d.FolderId == 201 && d.OriginalFileName == "meter-reading.txt" &&
                                                             d.Content.SequenceEqual(File.ReadAllBytes(path)));
            device.Step("tap Other Intrays", "> A | Accounts");
            // The listing shows the name without its extension.
            device.Step("tap Accounts", "> meter-reading | ");
        }

        [Fact]
        public async Task CancellingThePickerChangesNothingAndAnUnreadableFileOrOneOver100MbIsRefusedBeforeAnyUpload()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            // 101 × 1024 × 1024 = 105,906,176 bytes, just over the 104,857,600 bytes of 100 MB, so
            // the size check refuses it.
            var path = NewFile("scan.pdf", 101 * 1024 * 1024);

            // An empty line cancels the picker; the Files page's button must then show again.
            Pick(device, "");
            device.WaitFor("[Add File]");
            device.Step("tap Add File", "? choose a file");
            device.Step(path, "The document cannot be larger than 100MB.");
            device.Send("answer OK");
            device.Step("tap Add File", "? choose a file");
            // A path with no file behind it gives the access error instead of the size error.
            device.Step(path + ".missing", "Unable to access the selected file");

            File.Delete(path);
            lock (service.Data)
                Assert.Empty(service.Data.Uploads);
        }

        [Fact]
        public async Task AnIntrayTheUserCannotAddToIsUnavailableAndARefusedUploadSlotSaysSo()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            Pick(device, NewFile("timesheet.txt", 20));
            device.WaitFor("jsmith (Jane Smith)");

            device.Step("tap Choose Intray", "> H | HR");
            device.Send("tap HR");
            device.Step("tap Done", "== Add File ==");
            // The app refuses before anything reaches the service, which the next assertion
            // checks.
            device.Step("tap Upload", "The selected Intray is unavailable.");

            lock (service.Data)
            {
                Assert.DoesNotContain(service.Data.Documents, d => d.OriginalFileName == "timesheet.txt");
                // With no contributors left on any intray, the service now refuses the upload slot
                // while the app still has the intray chosen.
                foreach (var intray in service.Data.Intrays)
                    intray.Contributors = new int[0];
            }
            device.Send("answer OK");
            device.Step("tap Upload", ResultMessage.FailedToConnect);
        }

        private static string NewFile(string name, long size)
        {
            // NewFolder only builds a random path, so the folder must be created before the file.
            var path = Path.Combine(AndroidDevice.NewFolder(), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
                file.SetLength(size);
            return path;
        }

        /// <summary>Files, Add File, and the path (or an empty line) for the picker; a file opens the Add File page.</summary>
        private static void Pick(AndroidDevice device, string path)
        {
            device.Step("tap Files", "[Add File]");
            device.Step("tap Add File", "? choose a file");
            device.Send(path);
            // A cancelled pick never opens the page, so waiting for it would only fail at
            // WaitFor's two-minute deadline.
            if (path.Length > 0)
                device.WaitFor("== Add File ==");
        }
    }
}
