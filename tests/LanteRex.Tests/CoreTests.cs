/*
 * Unit-tests the core layer without a device: LanteRexService's QR code checks, password
 * generation and cancellation tokens, the string encryption helpers, the platform service's save
 * paths and cache rules, and how ApiRequestModel turns HTTP failures into status codes. Each
 * service comes from NewService, which wraps a TestPlatformService unless one is given. The two
 * ApiRequestModel tests point the encrypted gateway URL at a loopback port: one has a raw TCP
 * listener that answers once, and the other has nothing listening.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LanteRex.Core.Helpers;
using LanteRex.Core.Models;
using LanteRex.Core.Services;
using LanteRex.MobileService;
using Plugin.Connectivity;
using Xunit;

namespace LanteRex.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Each call builds a new Messenger, so registrations made on one test's service are not
        /// seen by another's; connectivity is the real CrossConnectivity.Current.
        /// </summary>
        private static LanteRexService NewService(CorePlatformService platform = null) =>
            new LanteRexService(platform ?? new TestPlatformService(), new Messenger(), CrossConnectivity.Current);

        [Fact]
        public async Task ValidateQrCode_RefusesTextThatIsNoCode()
        {
            var result = await NewService().ValidateQrCode("LanteRexGo not-a-code");

            Assert.Equal(StatusCode.QrCodeIsInValid, result.Status);
        }

        [Fact]
        public async Task ValidateQrCode_RefusesACodeOlderThan24Hours()
        {
            // No listener is started for the address in the code, so the expired status comes from
            // the generation time alone: 25 hours back, past the 24-hour limit.
            var code = QrCode.Create(DateTime.UtcNow.AddHours(-25), "mobile-user", "Temp#1", "eu-west-2_pool", "client",
                "eu-west-2:identity", "http://127.0.0.1:1");

            var result = await NewService().ValidateQrCode(code);

            Assert.Equal(StatusCode.QrCodeHasExpired, result.Status);
        }

        [Fact]
        public void CreatePassword_HasEveryCharacterKindAndOnlyAllowedCharacters()
        {
            const string lower = "abcdefgijkmnopqrstwxyz", upper = "ABCDEFGHJKLMNPQRSTWXYZ", digits = "23456789", symbols = "*$-+?_&=!%{}/";
            var password = NewService().CreatePassword();

            Assert.InRange(password.Length, 22, 33);
            // Assert.Contains(collection, predicate) treats the password as a sequence of chars
            // and passes if any char is in the set.
            Assert.All(new[] { lower, upper, digits, symbols }, set => Assert.Contains(password, set.Contains));
            Assert.All(password, c => Assert.Contains(c, lower + upper + digits + symbols));
        }

        [Fact]
        public void CancelAllPreviousTokens_ReachesWorkStartedBeforeALaterCallAndTheNextCallStartsAfresh()
        {
            var service = NewService();
            service.SetupCancellationToken();
            // Captures the first token before a second setup replaces it, to show that the cancel
            // still reaches it.
            var running = service.CancellationToken;
            service.SetupCancellationToken();

            service.CancelAllPreviousTokens();
            Assert.True(running.IsCancellationRequested);

            service.SetupCancellationToken();
            Assert.False(service.CancellationToken.IsCancellationRequested);
        }

        [Fact]
        public void PclEncryption_RoundTripsAndReadsBlankOrForeignTextAsEmpty()
        {
            var encrypted = "secret value".ToEncrypted();

            Assert.NotEqual("secret value", encrypted);
            Assert.Equal("secret value", encrypted.FromEncrypted());
            Assert.Equal(string.Empty, ((string)null).FromEncrypted());
            // Text that ToEncrypted did not produce reads back as empty rather than throwing, just
            // as null does.
            Assert.Equal(string.Empty, "plain text".FromEncrypted());
        }

        [Fact]
        public void CorePlatformService_SavesDocumentsAtTheRootAndAttachmentsInTheirFolder()
        {
            var platform = new TestPlatformService();
            var document = new FileItem { FileId = 12, Version = 2, Extension = ".pdf" };
            var attachment = new FileItem { FileId = 12, Version = 2, AttachmentNumber = 1, OriginalFileName = "a.txt", AttachmentIdentifier = "12.2.1" };

            // Worked example: FileId 12, Version 2 and Extension .pdf give the name 12-2.pdf, at
            // the root and under a temp subfolder for temporary saves. An attachment goes in a
            // folder named by its identifier, 12.2.1 (FileId.Version.AttachmentNumber), under its
            // original file name.
            Assert.Equal(Path.Combine(platform.LocalStorageDirectory, "12-2.pdf"), platform.GetSavePath(document));
            Assert.Equal(Path.Combine(platform.LocalStorageDirectory, "temp", "12-2.pdf"), platform.GetTemporarySavePath(document));
            Assert.Equal(Path.Combine(platform.LocalStorageDirectory, "12.2.1", "a.txt"), platform.GetSavePath(attachment));
            Assert.Equal("12.2.1", platform.GetAttachmentIdentifier(document, 1));
        }

        [Fact]
        public async Task CorePlatformService_CachesOnlyFiledVersionsAndNamesConvertedTiffsAsPdf()
        {
            var platform = new TestPlatformService();
            platform.TestSettings.SessionInfo.ServerVersion = "4.4.1.238";
            var filed = new FileItem { FileId = 3, Version = 1, Extension = ".tif" };
            var intray = new FileItem { FileId = 4, Version = 0, Extension = ".pdf" };
            foreach (var file in new[] { filed, intray })
            {
                var temp = Path.Combine(platform.LocalStorageDirectory, $"{file.FileId}.download");
                File.WriteAllText(temp, "x");
                Assert.True((await platform.MoveToCacheFolder(temp, platform.GetSavePath(file))).Success);
            }

            // The .tif of a version-1 document is named 3-1.pdf, and the cached copy is read-only.
            // The version-0 intray file is not counted as cached even though its move succeeded.
            Assert.EndsWith("3-1.pdf", platform.GetSavePath(filed));
            Assert.True(platform.IsCached(filed));
            Assert.False(platform.IsCached(intray));
            Assert.True(File.GetAttributes(platform.GetSavePath(filed)).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public async Task ApiRequestModel_MapsA401ToAuthenticationFailure()
        {
            using var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Answers exactly one connection: it reads the request once, up to 4096 bytes, then
            // sends a bare 401 with an empty body and closes.
            var answer = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                await stream.ReadAsync(new byte[4096]);
                await stream.WriteAsync("HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
            });
            var platform = new TestPlatformService();
            // The gateway URL is stored encrypted, in the form the settings hold it.
            platform.TestSettings.ApiGatewayUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}".ToEncrypted();

            var result = await new ApiRequestModel(platform, "FOLDERS", null).DeserializeOptimizedFromStreamCallAsync(CancellationToken.None);
            // Awaiting the listener task surfaces any failure on the server side of the exchange.
            await answer;

            Assert.False(result.Success);
            Assert.Equal(StatusCode.AuthenticationFailure, result.Status);
        }

        [Fact]
        public async Task ApiRequestModel_MapsARefusedConnectionToFailedToConnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees the port it was given, so the request meets a refused
            // connection.
            listener.Stop();
            var platform = new TestPlatformService();
            platform.TestSettings.ApiGatewayUrl = $"http://127.0.0.1:{port}".ToEncrypted();

            var result = await new ApiRequestModel(platform, "TASKACTION", new object()).DeserializeOptimizedFromStreamCallAsync(CancellationToken.None);

            Assert.Equal(StatusCode.FailedToConnect, result.Status);
            Assert.Equal(ResultMessage.FailedToConnect, result.ErrorMessage);
        }
    }
}
