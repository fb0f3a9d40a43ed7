using System;
using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>The Android head's own parts (platform service, settings, renderers, effect) as the app uses them.</summary>
    public class AndroidHeadTests
    {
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
        public async Task ThePlatformServiceGivesTheAppVersionTheDeviceAndTheMailWithItsAttachments()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            var sent = service.Data.Devices[service.MobileUserName];
            Assert.Equal(("Stand-in phone", "LanteRex", "Android", "Phone", service.MobileUserName),
                (sent.Model, sent.Manufacturer, sent.Platform, sent.Idiom, sent.Identifier));
            device.Send("tap Settings");
            device.WaitFor("App version 1.0.1");
            device.Send("tap Recents");
            device.WaitFor("Last 5 files viewed");
            device.Send("tap Order confirmation 4471");
            device.WaitFor("From: \"Tom Baker\" <tom.baker@acme.example>\nTo: \"Jane Smith\" <jsmith@lanterex.example>");
            device.Send("tap Attachments");
            device.WaitFor("> order-4471.txt | 41 B");
            device.Send("tap order-4471.txt");
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/1003.1.1/order-4471.txt (text/plain)");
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
            device.WaitFor("3101-0.mp4]");
            device.Send("back");
            device.WaitFor("> Receipt photo");
            device.Send("tap dot");
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/3102-0.BMP (image/bmp)");
        }

        [Fact]
        public async Task SettingsOutliveARestartAndSigningOutClearsThem()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var deviceFolder = AndroidDevice.NewFolder();
            using (var device = await AndroidDevice.PairedAsync(service, deviceFolder))
                TaskTests.ChooseKeyIndex(device, "Clients", "Reference");

            using (var device = new AndroidDevice(service.BaseUrl, deviceFolder))
            {
                device.WaitFor("== Recents ==");
                device.Send("tap Settings");
                device.WaitFor("[Key Indexes]");
                device.Send("tap Key Indexes");
                device.WaitFor("> HR");
                device.Send("tap Clients");
                device.WaitFor("> Reference | (CheckIcon)");
                device.Send("back");
                device.WaitFor("> HR");
                device.Send("back");
                device.WaitFor("[Sign out]");
                device.Send("tap Sign out");
                device.WaitFor("[Get Started]");
            }

            using (var device = new AndroidDevice(service.BaseUrl, deviceFolder))
                device.WaitFor("[Get Started]");
        }

        [Fact]
        public async Task TheDocumentsWebViewShowsTheCachedFileOrTheMailBodyAndHandsOthersOnEachOpen()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            var deviceFolder = AndroidDevice.NewFolder();
            using var device = await AndroidDevice.PairedAsync(service, deviceFolder);

            device.Send("tap Brightside Co - Site photo");
            device.WaitFor($"[web: file:///{deviceFolder}/files/1005-1.jpg]");
            device.Send("back");
            device.WaitFor("== Recents ==");
            device.Send("tap Order confirmation 4471");
            device.WaitFor("[web: Hello Jane, Please find the order confirmation attached. Tom]");
            device.Send("back");
            device.WaitFor("== Recents ==");
            device.Send("tap Acme Ltd - Invoice INV-1001");
            device.WaitFor("[Open]");
            device.Send("tap Open");
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/1001-1.pdf (application/pdf)");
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
