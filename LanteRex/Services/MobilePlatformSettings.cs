using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Request;
using Newtonsoft.Json;
using Plugin.Settings;

namespace LanteRex.Services
{
  /// <summary>
  /// Keeps the signed-in user's credentials and preferences for the phone clients in the device's
  /// settings store. The platform service makes a new instance on every read, so every value is
  /// written straight to the store and read back from it. Credentials are stored encrypted and
  /// returned as stored, as WpfPlatformSettings returns them after a save; the other values are
  /// stored as JSON, and each read returns a fresh copy.
  /// </summary>
  public class MobilePlatformSettings : ILanteRexSettings
  {
    public string AccessToken { get => Get(); set => SetEncrypted(value); }
    public string MobileUserName { get => Get(); set => SetEncrypted(value); }
    public string Password { get => Get(); set => SetEncrypted(value); }
    public string RefreshToken { get => Get(); set => SetEncrypted(value); }
    public string IdToken { get => Get(); set => SetEncrypted(value); }
    public string CognitoUserPoolId { get => Get(); set => SetEncrypted(value); }
    public string CognitoUserPoolClientId { get => Get(); set => SetEncrypted(value); }
    public string IdentityPoolId { get => Get(); set => SetEncrypted(value); }
    public string ApiGatewayUrl { get => Get(); set => SetEncrypted(value); }

    public SessionInfo SessionInfo
    {
      get => GetJson(new SessionInfo
      {
        FirstName = "<undefined>",
        UserName = "<undefined>",
        LastName = "<undefined>",
        ServerVersion = "<undefined>"
      });
      set => SetJson(value);
    }

    public GetFoldersRequest CabinetAndIndexes
    {
      get => GetJson(new GetFoldersRequest { Cabinets = new List<Cabinet>(), FolderIndexes = new List<FolderIndexes>() });
      set => SetJson(value);
    }

    public ObservableCollection<PreferredIndexes> FileNamePreferences { get => GetJson(new ObservableCollection<PreferredIndexes>()); set => SetJson(value); }
    public ObservableCollection<PreferredIndexes> GroupSearchByPreferences { get => GetJson(new ObservableCollection<PreferredIndexes>()); set => SetJson(value); }
    public ObservableCollection<PreferredIndexes> KeyIndexesPreferences { get => GetJson(new ObservableCollection<PreferredIndexes>()); set => SetJson(value); }
    public ObservableCollection<IntrayProfile> OtherIntrays { get => GetJson(new ObservableCollection<IntrayProfile>()); set => SetJson(value); }

    public void ClearSettings() => CrossSettings.Current.Clear();

    /// <summary>
    /// Nothing to do: every value was saved when it was set.
    /// </summary>
    public void SaveCredentials()
    {
    }

    public void SaveOtherSettings()
    {
    }

    private static string Get([CallerMemberName] string key = null) => CrossSettings.Current.GetValueOrDefault(key, string.Empty);

    private static void SetEncrypted(string value, [CallerMemberName] string key = null) =>
      CrossSettings.Current.AddOrUpdateValue(key, value.ToEncrypted());

    /// <summary>
    /// An unset value, or the "null" Json.NET writes for a null one, reads as the default.
    /// </summary>
    private static T GetJson<T>(T defaultValue, [CallerMemberName] string key = null)
    {
      var json = CrossSettings.Current.GetValueOrDefault(key, null);
      return string.IsNullOrWhiteSpace(json) || json == "null" ? defaultValue : JsonConvert.DeserializeObject<T>(json);
    }

    private static void SetJson<T>(T value, [CallerMemberName] string key = null) =>
      CrossSettings.Current.AddOrUpdateValue(key, JsonConvert.SerializeObject(value));
  }
}
