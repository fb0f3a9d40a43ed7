/*
 * Tests how MobilePlatformSettings stores values: encrypted credentials, defaults for unset or
 * null values, and ClearSettings. Most writes and reads use separate new instances, so each value
 * must come back from storage rather than from an instance field.
 */
using System;
using System.IO;
using LanteRex.Core.Helpers;
using LanteRex.MobileService.Shared.Model;
using LanteRex.Services;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>The phone's settings, kept by Plugin.Settings in a fresh device folder for each test.</summary>
    public class MobilePlatformSettingsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so this constructor points the
        /// process-wide LANTEREX_DEVICE_DIR variable at a new random folder before every test.
        /// </summary>
        public MobilePlatformSettingsTests() =>
            Environment.SetEnvironmentVariable("LANTEREX_DEVICE_DIR", Path.Combine(Path.GetTempPath(), "lanterex-tests", Path.GetRandomFileName()));

        [Fact]
        public void Credentials_AreStoredEncryptedAndReadBackByTheNextInstance()
        {
            new MobilePlatformSettings().Password = "Temp#1";

            // The getter hands back the stored encrypted text, which FromEncrypted turns back into
            // the password.
            var stored = new MobilePlatformSettings().Password;

            Assert.NotEqual("Temp#1", stored);
            Assert.Equal("Temp#1", stored.FromEncrypted());
        }

        [Fact]
        public void Unset_ValuesReadAsEmptyAndTheSessionAsUndefined()
        {
            var settings = new MobilePlatformSettings();

            Assert.Equal(string.Empty, settings.RefreshToken);
            Assert.Equal("<undefined>", settings.SessionInfo.ServerVersion);
            Assert.Empty(settings.CabinetAndIndexes.Cabinets);
            Assert.Empty(settings.OtherIntrays);
        }

        [Fact]
        public void Objects_RoundTripAndANullOneReadsAsTheDefault()
        {
            new MobilePlatformSettings().SessionInfo = new SessionInfo { ServerVersion = "4.4.1.238" };
            Assert.Equal("4.4.1.238", new MobilePlatformSettings().SessionInfo.ServerVersion);

            // Storing null reads back as the default object, whose ServerVersion is "<undefined>".
            new MobilePlatformSettings().SessionInfo = null;
            Assert.Equal("<undefined>", new MobilePlatformSettings().SessionInfo.ServerVersion);
        }

        [Fact]
        public void ClearSettings_ForgetsEveryValue()
        {
            new MobilePlatformSettings().RefreshToken = "token";
            new MobilePlatformSettings().SessionInfo = new SessionInfo { ServerVersion = "4.4.1.238" };

            // Cleared through yet another instance, so the wipe must reach the stored values.
            new MobilePlatformSettings().ClearSettings();

            Assert.Equal(string.Empty, new MobilePlatformSettings().RefreshToken);
            Assert.Equal("<undefined>", new MobilePlatformSettings().SessionInfo.ServerVersion);
        }
    }
}
