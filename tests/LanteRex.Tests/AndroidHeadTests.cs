/*
 * Drives the Android-specific parts of the app through a paired device against a running
 * CabinetService: the device record sent at pairing, the app version on Settings, how videos and
 * bitmaps open, the restyled search close button and the tab labels. Each test starts its own
 * service on port 0 with a new data folder and pairs a fresh device. It then sends screen commands
 * and waits for the expected text. The one helper writes a document straight into the service's
 * data, so it appears in My Intray without any upload.
 */
using System;
using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>The Android head's own parts (platform service, settings, renderers, effect) as the app uses them.</summary>
    public class AndroidHeadTests
    {
        /// <summary>
        /// Extension keeps the case of the name (".BMP" stays upper case), and Value, the name
        /// without its extension, is the row label a test taps. FolderId 101 is the same folder
        /// IntrayTests calls MyIntray.
        /// </summary>
        private static void AddToJanesIntray(CabinetService service, int fileId, string name, byte[] content)
        {
            lock (service.Data)
                service.Data.Documents.Add(new Document
                {
                    FileId = fileId, Extension = System.IO.Path.GetExtension(name), Value = System.IO.Path.GetFileNameWithoutExtension(name),
                    OriginalFileName = name, FolderId = 101, Date = DateTime.Now, EntryDate = DateTime.Now, Content = content, FileSize = content.Length
                });
        }

        [Fact]
        public async Task ThePlatformServiceGivesTheAppVersionAndTheDevice()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            // The device record is keyed by the mobile user name, and its Identifier is that same
            // name.
            var sent = service.Data.Devices[service.MobileUserName];
            Assert.Equal(("Stand-in phone", "LanteRex", "Android", "Phone", service.MobileUserName),
                (sent.Model, sent.Manufacturer, sent.Platform, sent.Idiom, sent.Identifier));
            device.Send("tap Settings");
            device.WaitFor("App version 1.0.1");
        }

        [Fact]
        public async Task VideosOpenInTheWebViewerAndBitmapsInAnotherApp()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            AddToJanesIntray(service, 3101, "clip.mp4", new byte[64]);
            AddToJanesIntray(service, 3102, "dot.BMP", new byte[64]);
            using var device = await AndroidDevice.PairedAsync(service);

            device.Send("tap Files");
            device.WaitFor("[My Intray]");
            device.Send("tap My Intray");
            device.WaitFor("> Receipt photo");
            device.Send("tap clip");
            // A version-0 intray document is saved as FileId-0. The closing bracket in the
            // expected text ends the web viewer's "[web: ...]" marker.
            device.WaitFor("3101-0.mp4]");
            device.Send("back");
            device.WaitFor("> Receipt photo");
            device.Send("tap dot");
            // The upper-case extension still maps to image/bmp, and the file goes to another app
            // through the content provider URI.
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/3102-0.BMP (image/bmp)");
        }

        [Fact]
        public async Task TheSearchBarsCloseButtonIsRestyled()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            device.Send("tap Files");
            device.WaitFor("[Search]");
            device.Send("tap Search");
            device.WaitFor("> HR");
            device.Send("tap Clients");
            device.WaitFor("(close button: ic_close_clear_cancel_gray_24dp)");
        }

        [Fact]
        public async Task TheTabsShowEveryLabel()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            device.WaitFor("tabs: [*Recents*] [Tasks] [Files] [Settings]");
        }
    }
}
