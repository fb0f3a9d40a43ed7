/*
 * Gives the core services a platform for tests: the core platform base over a new random folder in
 * the temp directory, plus settings held only in memory. Members that reach mail, viewer or
 * attachment features return fixed values. Of the settings' save and clear calls, only
 * SaveCredentials does anything.
 */
using System.Collections.ObjectModel;
using System.IO;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Core.Services;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Request;

namespace LanteRex.Tests
{
    /// <summary>The core's platform base over a fresh temporary folder, with settings held in memory.</summary>
    public class TestPlatformService : CorePlatformService
    {
        /// <summary>
        /// Each instance gets its own storage folder, so files written by one test's client cannot
        /// meet another's.
        /// </summary>
        public TestPlatformService() : base(Path.Combine(Path.GetTempPath(), "lanterex-tests", Path.GetRandomFileName()))
        {
        }

        public TestSettings TestSettings { get; } = new TestSettings();
        /// <summary>
        /// Settings returns the same TestSettings instance each time, so a platform passed to a new
        /// client carries its credentials along.
        /// </summary>
        public override ILanteRexSettings Settings => TestSettings;
        public override ISystemIoWrapper SystemIoWrapper { get; } = new CoreSystemIoWrapper();
        public override string AppVersion() => "1.0";
        public override MailItem CreateMailItem(FileItem fileItem) => new MailItem();
        public override bool IsRenderedInWebViewer(FileItem fileItem) => false;
        public override Result SaveAttachment(FileItem attachment) => PredefinedResults.Ok;
    }

    public class TestSettings : ILanteRexSettings
    {
        public string AccessToken { get; set; } = string.Empty;
        public string MobileUserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        /// <summary>
        /// Defaults are non-null, including empty cabinet and index lists, so code reading a fresh
        /// instance meets empty values rather than null.
        /// </summary>
        public SessionInfo SessionInfo { get; set; } = new SessionInfo { ServerVersion = "<undefined>" };
        public GetFoldersRequest CabinetAndIndexes { get; set; } = new GetFoldersRequest { Cabinets = new(), FolderIndexes = new() };
        public ObservableCollection<PreferredIndexes> FileNamePreferences { get; set; } = new();
        public ObservableCollection<PreferredIndexes> GroupSearchByPreferences { get; set; } = new();
        public ObservableCollection<PreferredIndexes> KeyIndexesPreferences { get; set; } = new();
        public ObservableCollection<IntrayProfile> OtherIntrays { get; set; } = new();
        public string IdToken { get; set; } = string.Empty;
        public string CognitoUserPoolId { get; set; } = string.Empty;
        public string CognitoUserPoolClientId { get; set; } = string.Empty;
        public string IdentityPoolId { get; set; } = string.Empty;
        public string ApiGatewayUrl { get; set; } = string.Empty;
        public void ClearSettings() { }

        /// <summary>Like the app's settings, the credentials read back encrypted once saved.</summary>
        public void SaveCredentials()
        {
            // Each call encrypts the values as they stand, so values already encrypted would be
            // encrypted again.
            AccessToken = AccessToken.ToEncrypted();
            MobileUserName = MobileUserName.ToEncrypted();
            Password = Password.ToEncrypted();
            RefreshToken = RefreshToken.ToEncrypted();
            IdToken = IdToken.ToEncrypted();
            CognitoUserPoolId = CognitoUserPoolId.ToEncrypted();
            CognitoUserPoolClientId = CognitoUserPoolClientId.ToEncrypted();
            IdentityPoolId = IdentityPoolId.ToEncrypted();
            ApiGatewayUrl = ApiGatewayUrl.ToEncrypted();
        }

        /// <summary>
        /// Nothing else is persisted, so settings last only as long as the instance.
        /// </summary>
        public void SaveOtherSettings() { }
    }
}
