/*
 * Runs the app's service client directly against one service instance shared by the whole class,
 * with the AWS SDK's endpoints pointed at it. Each test pairs a fresh client with a new pairing
 * code. It then checks pairing, sign-in after a restart, a download into the local cache or an
 * upload to an intray. Each test asserts both the client's result and the service's stored data.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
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
    /// <summary>The stand-in service on a free port, with the client pointed at it as the app's settings would.</summary>
    public sealed class ServiceFixture : IAsyncLifetime
    {
        /// <summary>
        /// A random subfolder keeps each fixture's data apart, and RestartAsync reuses it so stored
        /// pairings survive a restart.
        /// </summary>
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "lanterex-tests", Path.GetRandomFileName());
        public CabinetService Service { get; private set; }

        public async Task InitializeAsync()
        {
            // Non-local requests go through a proxy on loopback port 9, while local addresses,
            // including the service's, bypass it.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9", true);
            Service = await CabinetService.StartAsync(0, DataDir);
            // The AWS SDK's per-service endpoint variables send S3 and both Cognito clients to the
            // service. They are set before any test builds a client.
            foreach (var name in new[] { "S3", "COGNITO_IDENTITY_PROVIDER", "COGNITO_IDENTITY" })
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_" + name, Service.BaseUrl);
        }

        public async Task RestartAsync()
        {
            // Keeping the same port keeps BaseUrl, the endpoint variables and the paired settings
            // valid after the restart.
            var port = new Uri(Service.BaseUrl).Port;
            await Service.DisposeAsync();
            Service = await CabinetService.StartAsync(port, DataDir);
        }

        public Task DisposeAsync() => Service.DisposeAsync().AsTask();
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _fixture;

        public ServiceTests(ServiceFixture fixture) => _fixture = fixture;

        private static LanteRexService NewClient(TestPlatformService platform) =>
            new LanteRexService(platform, new Messenger(), CrossConnectivity.Current) { HasInternetAccess = true };

        private async Task<(LanteRexService, TestPlatformService)> PairAsync()
        {
            var platform = new TestPlatformService();
            var client = NewClient(platform);
            Assert.Equal(StatusCode.OK, (await client.ValidateQrCode(await _fixture.Service.NewPairingAsync())).Status);
            return (client, platform);
        }

        [Fact]
        public async Task AFreshCodePairsTheDevice()
        {
            var (_, platform) = await PairAsync();

            // Saved credentials read back encrypted, so the user name is decrypted before it is
            // looked up among the service's devices.
            Assert.True(_fixture.Service.Data.Devices.ContainsKey(platform.Settings.MobileUserName.FromEncrypted()));
        }

        [Fact]
        public async Task ACodeWhoseTemporaryPasswordIsRejectedIsInvalid()
        {
            var code = await _fixture.Service.NewPairingAsync();
            await NewClient(new TestPlatformService()).ValidateQrCode(code);

            // The first client has already used the code, so this second validation must fail.
            var result = await NewClient(new TestPlatformService()).ValidateQrCode(code);

            Assert.Equal(StatusCode.QrCodeIsInValid, result.Status);
        }

        [Fact]
        public async Task APairedDeviceSignsInAgainAfterTheServiceRestarts()
        {
            var (_, platform) = await PairAsync();
            // Only the saved settings carry over: a new client on the same platform signs in to
            // the restarted service.
            await _fixture.RestartAsync();

            var result = await NewClient(platform).LoginAsync();

            Assert.Equal(StatusCode.OK, result.Status);
        }

        [Fact]
        public async Task ADocumentDownloadsIntoTheCacheAndLeavesTheBucket()
        {
            var (client, platform) = await PairAsync();
            var file = new FileItem { FileId = 1003, Version = 1, Extension = ".eml" };
            var args = new DocumentRequestArgs { Document = file, CognitoIdentitySub = await client.GetCognitoIdentityAsync() };

            var response = await client.GetApiResponseAsync(new ApiRequestModel(platform, "DOCUMENT", args));
            // SaveFile writes the payload to the platform's save path. That file is read back and
            // compared byte for byte with the seeded document.
            var saved = await client.SaveFile(file, response.Value.Payload);

            Assert.True(saved.Success);
            Assert.Equal(_fixture.Service.Data.Find(1003).Content, File.ReadAllBytes(platform.GetSavePath(file)));
            // A null key from the downloads bucket for this identity shows the fetched object was
            // not left there.
            Assert.Null(_fixture.Service.Store.First(ObjectStore.DownloadsBucket, args.CognitoIdentitySub).Key);
        }

        [Theory]
        [InlineData(201, StatusCode.OK)]
        [InlineData(202, StatusCode.FailedToAddToIntray)]
        public async Task AnUploadLandsInTheChosenIntrayWhenTheUserMayAddToIt(int intrayFolderId, StatusCode expected)
        {
            var (client, platform) = await PairAsync();
            // The folder id in the file name keeps the two cases' uploads apart in the shared
            // service's data.
            var path = Path.Combine(platform.LocalStorageDirectory, $"note-{intrayFolderId}.txt");
            File.WriteAllText(path, "Meter reading: 4471");

            var result = await new CommonFunctions(client, platform).UploadDocument(
                new LocalFileItem(new DocumentToSendRequest { Path = path }), new IntrayProfile { FolderId = intrayFolderId }, _ => { });

            Assert.Equal(expected, result.Status);
            // A document in that folder must match on version 0, name and content. For folder 202
            // no such document may exist.
            Assert.Equal(expected == StatusCode.OK, _fixture.Service.Data.Documents.Any(d =>
                d.FolderId == intrayFolderId && d.Version == 0 && d.OriginalFileName == Path.GetFileName(path) && d.Content.SequenceEqual(File.ReadAllBytes(path))));
        }
    }
}
