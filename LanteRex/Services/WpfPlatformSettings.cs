/*
 * Keeps the app's settings and sign-in credentials in one lazily loaded shared instance, stored as
 * two XML files under the user's roaming application data folder. Credential strings live in plain
 * properties, while the other settings live as JSON text in private fields and are deserialized
 * afresh on each read. Load keeps the file contents only when the device id saved with the
 * credentials matches the current machine, user and folder creation time. The Save methods write
 * one file and then replace the shared instance with a fresh Load, and ClearSettings deletes both
 * files.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Request;
using PclEncryption = LanteRex.Core.Helpers.PclEncryption;

namespace LanteRex.Services
{
  public class WpfPlatformSettings : ILanteRexSettings
  {
    #region Constants/Members
    /// <summary>
    /// JSON text behind the settings properties. Getters return a newly deserialized object each
    /// time, so changing a returned object or collection stores nothing until it is assigned back
    /// through the setter.
    /// </summary>
    private string _sessionInfoJson;
    private string _cabinetAndIndexesJson;
    private string _fileNamePreferencesJson;
    private string _groupSearchByPreferencesJson;
    private string _windowSettingsInfoJson;
    private string _otherIntraysJson;
    private string _keyIndexesPreferencesJson;

    /// <summary>
    /// Set by Instance on first read and replaced by SaveCredentials, SaveOtherSettings and
    /// ClearSettings. References taken before a replacement keep pointing at the old object.
    /// </summary>
    private static WpfPlatformSettings _instance;

    /// <summary>
    /// Seeds empty credentials and empty collections, and the setters write the JSON fields.
    /// SessionInfo and KeyIndexesPreferences are left unset and get their defaults lazily in their
    /// getters.
    /// </summary>
    private WpfPlatformSettings()
    {
      AccessToken = string.Empty;
      ApiGatewayUrl = string.Empty;
      CabinetAndIndexes = new GetFoldersRequest
      {
        FolderIndexes = new List<FolderIndexes>(),
        Cabinets = new List<Cabinet>()
      };
      CognitoUserPoolClientId = string.Empty;
      CognitoUserPoolId = string.Empty;
      FileNamePreferences = new ObservableCollection<PreferredIndexes>();
      GroupSearchByPreferences = new ObservableCollection<PreferredIndexes>();
      IdToken = string.Empty;
      IdentityPoolId = string.Empty;
      MobileUserName = string.Empty;
      Password = string.Empty;
      RefreshToken = string.Empty;
      WindowSettings = new WindowSettingsInfo();
      OtherIntrays = new ObservableCollection<IntrayProfile>();
    }
    #endregion

    /// <summary>
    /// Loads from disk on first access only; later reads return the cached object until a Save or
    /// Clear method replaces it.
    /// </summary>
    public static WpfPlatformSettings Instance { get { return _instance ?? (_instance = Load()); } }

    #region Configuration settings and credentials

    /// <summary>
    /// AWS Cognito Identity generated token for user authorization
    /// </summary>
    public string AccessToken { get; set; }
    public string MobileUserName { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// AWS Cognito Identity utility token used to exchange identity tokens for new tokens.
    /// When the token is exchanged a new refresh token is also generated.
    /// </summary>
    public string RefreshToken { get; set; }

    /// <summary>
    /// Whenever trying to authenticate against AWS a token is generated which brings back
    /// utility user information, such as email, firstname, lastname, phone number as well as other info
    /// and it is stored in IdToken
    /// </summary>
    public string IdToken { get; set; }
    /// <summary>
    /// AWS Cognito User Pool Id as recorded inside the AWS API Gateway
    /// </summary>
    public string CognitoUserPoolId { get; set; }
    /// <summary>
    /// AWS Cognito Central Identity Pool Id as recorded inside the AWS API Gateway
    /// </summary>
    public string IdentityPoolId { get; set; }
    /// <summary>
    /// The base URL of the AWS API Gateway serving the Mobile Cabinet Service
    /// </summary>
    public string ApiGatewayUrl { get; set; }
    /// <summary>
    /// The Client Id as received when deploying an Identity Pool and registering a client against it
    /// </summary>
    public string CognitoUserPoolClientId { get; set; }

    /// <summary>
    /// Json.NET writes a null object as the text null, so that text counts as empty here, as do
    /// null and whitespace.
    /// </summary>
    private bool IsNullJson(string json)
    {
      return (string.IsNullOrWhiteSpace(json) || (json == "null"));
    }
    public WindowSettingsInfo WindowSettings
    {
      get
      {
        // GoSettings leaves WindowSettings null, so a load can store the text null. This check
        // turns that into the default 840 by 600 window instead of returning null.
        if (!IsNullJson(_windowSettingsInfoJson))
        {
          return JsonConvert.DeserializeObject<WindowSettingsInfo>(_windowSettingsInfoJson);
        }

        _windowSettingsInfoJson = JsonConvert.SerializeObject(new WindowSettingsInfo());
        return JsonConvert.DeserializeObject<WindowSettingsInfo>(_windowSettingsInfoJson);
      }
      set
      {
        _windowSettingsInfoJson = JsonConvert.SerializeObject(value);
      }
    }
    public SessionInfo SessionInfo
    {
      get
      {
        // Only blank text triggers the placeholder. A null assigned here is stored as the text
        // null and read back as null.
        if (!string.IsNullOrWhiteSpace(_sessionInfoJson)) return JsonConvert.DeserializeObject<SessionInfo>(_sessionInfoJson);

        // These placeholders read <undefined>, while an instance loaded from a default GoSettings
        // carries its <unknown> values.
        _sessionInfoJson = JsonConvert.SerializeObject(new SessionInfo
        {
          FirstName = "<undefined>",
          UserName = "<undefined>",
          LastName = "<undefined>",
          ServerVersion = "<undefined>"
        });
        return JsonConvert.DeserializeObject<SessionInfo>(_sessionInfoJson);
      }
      set { _sessionInfoJson = JsonConvert.SerializeObject(value); }
    }
    public GetFoldersRequest CabinetAndIndexes
    {
      get
      {
        // When the text is blank, it is replaced by the JSON of a request with empty cabinet and
        // folder index lists, then deserialized.
        if (string.IsNullOrWhiteSpace(_cabinetAndIndexesJson))
        {
          _cabinetAndIndexesJson = JsonConvert.SerializeObject(new GetFoldersRequest
          {
            Cabinets = new List<Cabinet>(),
            FolderIndexes = new List<FolderIndexes>()
          });
        }
        return JsonConvert.DeserializeObject<GetFoldersRequest>(_cabinetAndIndexesJson);
      }
      set { _cabinetAndIndexesJson = JsonConvert.SerializeObject(value); }
    }

    public ObservableCollection<PreferredIndexes> FileNamePreferences
    {
      get
      {
        // Starts as an empty JSON array on first read; the three other collection getters below
        // follow the same pattern.
        if (string.IsNullOrWhiteSpace(_fileNamePreferencesJson))
        {
          List<PreferredIndexes> filenamePreferences = new List<PreferredIndexes>();
          _fileNamePreferencesJson = JsonConvert.SerializeObject(filenamePreferences);
        }
        return JsonConvert.DeserializeObject<ObservableCollection<PreferredIndexes>>(_fileNamePreferencesJson);
      }
      set { _fileNamePreferencesJson = JsonConvert.SerializeObject(value); }
    }
    public ObservableCollection<PreferredIndexes> GroupSearchByPreferences
    {
      get
      {
        if (string.IsNullOrWhiteSpace(_groupSearchByPreferencesJson))
        {
          List<PreferredIndexes> groupSearchByPreferences = new List<PreferredIndexes>();
          _groupSearchByPreferencesJson = JsonConvert.SerializeObject(groupSearchByPreferences);
        }
        return JsonConvert.DeserializeObject<ObservableCollection<PreferredIndexes>>(_groupSearchByPreferencesJson);
      }
      set { _groupSearchByPreferencesJson = JsonConvert.SerializeObject(value); }
    }
    public ObservableCollection<IntrayProfile> OtherIntrays
    {
      get
      {
        if (string.IsNullOrWhiteSpace(_otherIntraysJson))
        {
          List<IntrayProfile> intraysPreferences = new List<IntrayProfile>();
          _otherIntraysJson = JsonConvert.SerializeObject(intraysPreferences);
        }
        return JsonConvert.DeserializeObject<ObservableCollection<IntrayProfile>>(_otherIntraysJson);
      }
      set { _otherIntraysJson = JsonConvert.SerializeObject(value); }
    }
    public ObservableCollection<PreferredIndexes> KeyIndexesPreferences
    {
      get
      {
        if (string.IsNullOrWhiteSpace(_keyIndexesPreferencesJson))
        {
          List<PreferredIndexes> keyIndexesPreferences = new List<PreferredIndexes>();
          _keyIndexesPreferencesJson = JsonConvert.SerializeObject(keyIndexesPreferences);
        }
        return JsonConvert.DeserializeObject<ObservableCollection<PreferredIndexes>>(_keyIndexesPreferencesJson);
      }
      set { _keyIndexesPreferencesJson = JsonConvert.SerializeObject(value); }
    }
    /// <summary>
    /// Built with backslash separators under the roaming application data folder, so the paths
    /// assume Windows.
    /// </summary>
    private static readonly string BaseConfigDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Syrotor Software Ltd\\LanteRex Go\\Config";
    private static readonly string ConfigFilePath = BaseConfigDirectory + "\\Settings.xml";
    private static readonly string CredentialsFilePath = BaseConfigDirectory + "\\Credentials.xml";

    /// <summary>
    /// Loads the current configuration settings and credentials stored as XML files on the device
    /// </summary>
    private static WpfPlatformSettings Load()
    {
      // Any exception from reading, deserializing or decrypting lands in the empty catch, and the
      // method returns a default instance.
      try
      {
        // Defaults stand in for a missing file.
        GoSettings settings = new GoSettings();
        if (File.Exists(ConfigFilePath))
        {
          using (TextReader reader = new StreamReader(ConfigFilePath))
          {
            XmlSerializer ser = new XmlSerializer(typeof(GoSettings));
            settings = (GoSettings)ser.Deserialize(reader);
          }
        }

        GoCredentials credentials = new GoCredentials();
        if (File.Exists(CredentialsFilePath))
        {
          credentials.DeviceId = string.Empty;

          using (TextReader reader = new StreamReader(CredentialsFilePath))
          {
            XmlSerializer ser = new XmlSerializer(typeof(GoCredentials));
            credentials = (GoCredentials)ser.Deserialize(reader);
          }
        }

        // Settings.xml alone counts as existing, but the default credentials then have a null
        // DeviceId, so deviceMatches is false and everything falls back to defaults. Settings are
        // kept only alongside a matching credentials file.
        bool configFilesExisted = (File.Exists(ConfigFilePath) || File.Exists(CredentialsFilePath));
        // The stored id is decrypted and compared with the id computed now. A different machine
        // name, user name or config folder creation time rejects both files.
        bool deviceMatches = (!string.IsNullOrWhiteSpace(credentials.DeviceId) && PclEncryption.FromEncrypted(credentials.DeviceId) == GetDeviceId());

        // A mismatch yields a blank instance rather than an exception. On a match, each setting
        // goes through its setter, which serializes it into the JSON fields.
        return !(configFilesExisted && deviceMatches)
          ? new WpfPlatformSettings { }
          : new WpfPlatformSettings
          {
            AccessToken = credentials.AccessToken,
            MobileUserName = credentials.MobileUserName,
            Password = credentials.Password,
            RefreshToken = credentials.RefreshToken,
            IdToken = credentials.IdToken,
            CognitoUserPoolId = credentials.CognitoUserPoolId,
            IdentityPoolId = credentials.IdentityPoolId,
            ApiGatewayUrl = credentials.ApiGatewayUrl,
            CognitoUserPoolClientId = credentials.CognitoUserPoolClientId,
            SessionInfo = settings.SessionInfo,
            GroupSearchByPreferences = settings.GroupSearchByPreferences,
            KeyIndexesPreferences = settings.KeyIndexesPreferences,
            CabinetAndIndexes = settings.CabinetAndIndexes,
            FileNamePreferences = settings.FileNamePreferences,
            WindowSettings = settings.WindowSettings,
            OtherIntrays = settings.OtherIntrays
          };
      }
      catch
      {
        // Ignored
      }

      return new WpfPlatformSettings();
    }

    /// <summary>
    /// Joins the machine name, the user name and the config directory's UTC creation time as
    /// fourteen digits in day, month, year, hour, minute, second order, giving HOST-USER- followed
    /// by those digits. Recreating the directory changes the id and invalidates saved credentials.
    /// </summary>
    private static string GetDeviceId()
    {
      string deviceIdDate = new FileInfo(CredentialsFilePath).Directory?.CreationTimeUtc.ToString("ddMMyyyyhhmmss");
      return Environment.MachineName + "-" + Environment.UserName + "-" + deviceIdDate;
    }

    public void SaveCredentials()
    {
      FileInfo fi = new FileInfo(CredentialsFilePath);
      // The directory must exist before GetDeviceId runs below, since its creation time forms part
      // of the saved id.
      if (fi.DirectoryName != null && !Directory.Exists(fi.DirectoryName))
      {
        Directory.CreateDirectory(fi.DirectoryName);
      }

      if (!File.Exists(CredentialsFilePath))
      {
        File.Create(CredentialsFilePath).Dispose();
      }

      // Each property is passed through ToEncrypted. DeviceId is the value Load later decrypts and
      // compares.
      GoCredentials credentials = new GoCredentials
      {
        AccessToken = AccessToken.ToEncrypted(),
        MobileUserName = MobileUserName.ToEncrypted(),
        Password = Password.ToEncrypted(),
        RefreshToken = RefreshToken.ToEncrypted(),
        IdToken = IdToken.ToEncrypted(),
        CognitoUserPoolId = CognitoUserPoolId.ToEncrypted(),
        IdentityPoolId = IdentityPoolId.ToEncrypted(),
        ApiGatewayUrl = ApiGatewayUrl.ToEncrypted(),
        CognitoUserPoolClientId = CognitoUserPoolClientId.ToEncrypted(),
        DeviceId = GetDeviceId().ToEncrypted()
      };
      // StreamWriter truncates the file, so the XML replaces any earlier contents.
      using (StreamWriter writer = new StreamWriter(CredentialsFilePath))
      {
        XmlSerializer ser = new XmlSerializer(typeof(GoCredentials));
        ser.Serialize(writer, credentials);
      }

      // Reloads from disk so Instance reflects what was written; this object is no longer the
      // shared instance.
      _instance = Load();
    }

    /// <summary>
    /// Writes the JSON-backed settings, read as fresh copies, into Settings.xml and then reloads.
    /// </summary>
    public void SaveOtherSettings()
    {
      System.IO.FileInfo fi = new System.IO.FileInfo(ConfigFilePath);
      if (fi.DirectoryName != null && !Directory.Exists(fi.DirectoryName))
      {
        Directory.CreateDirectory(fi.DirectoryName);
      }

      if (!File.Exists(ConfigFilePath))
      {
        File.Create(ConfigFilePath).Dispose();
      }

      GoSettings settings = new GoSettings
      {
        GroupSearchByPreferences = GroupSearchByPreferences,
        KeyIndexesPreferences = KeyIndexesPreferences,
        CabinetAndIndexes = CabinetAndIndexes,
        FileNamePreferences = FileNamePreferences,
        SessionInfo = SessionInfo,
        WindowSettings = WindowSettings,
        OtherIntrays = OtherIntrays
      };
      using (StreamWriter writer = new StreamWriter(ConfigFilePath))
      {
        XmlSerializer ser = new XmlSerializer(typeof(GoSettings));
        ser.Serialize(writer, settings);
      }

      // Load keeps settings only with a matching credentials file. Saving here before
      // SaveCredentials therefore leaves Instance at defaults, even though Settings.xml holds the
      // values.
      _instance = Load();
    }

    public void ClearSettings()
    {
      // The loop always runs three passes and does not stop on success; once the files are gone,
      // the later passes find nothing. A failed pass waits one second unless it is the last. For
      // example, failures on passes one and two cost two seconds, and a failure on pass three is
      // discarded.
      const int totalAttempts = 3;
      for (int attemptedCount = 0; attemptedCount < totalAttempts; attemptedCount++)
      {
        try
        {
          if (File.Exists(ConfigFilePath))
          {
            File.Delete(ConfigFilePath);
          }

          if (File.Exists(CredentialsFilePath))
          {
            File.Delete(CredentialsFilePath);
          }
        }
        catch
        {
          if (attemptedCount < totalAttempts - 1)
          {
            System.Threading.Thread.Sleep(1000);
          }
        }
      }

      // The shared instance is reset to defaults whether or not the deletes succeeded.
      _instance = new WpfPlatformSettings();
    }
    #endregion

    /// <summary>
    /// XML shape of Credentials.xml. The constructor leaves DeviceId null, which makes a default
    /// object fail the device check in Load.
    /// </summary>
    public class GoCredentials
    {
      public GoCredentials()
      {
        AccessToken = string.Empty;
        ApiGatewayUrl = string.Empty;
        CognitoUserPoolClientId = string.Empty;
        CognitoUserPoolId = string.Empty;
        IdToken = string.Empty;
        IdentityPoolId = string.Empty;
        MobileUserName = string.Empty;
        Password = string.Empty;
        RefreshToken = string.Empty;
      }

      public string AccessToken { get; set; }
      public string MobileUserName { get; set; }
      public string Password { get; set; }
      public string RefreshToken { get; set; }
      public string IdToken { get; set; }
      public string CognitoUserPoolId { get; set; }
      public string IdentityPoolId { get; set; }
      public string ApiGatewayUrl { get; set; }
      public string CognitoUserPoolClientId { get; set; }
      public string DeviceId { get; set; }
    }
    /// <summary>
    /// XML shape of Settings.xml. The constructor leaves WindowSettings null and gives SessionInfo
    /// &lt;unknown&gt; placeholders.
    /// </summary>
    public class GoSettings
    {
      public GoSettings()
      {
        CabinetAndIndexes = new GetFoldersRequest
        {
          FolderIndexes = new List<FolderIndexes>(),
          Cabinets = new List<Cabinet>()
        };
        FileNamePreferences = new ObservableCollection<PreferredIndexes>();
        SessionInfo = new SessionInfo
        {
          FirstName = "<unknown>",
          LastName = "<unknown>",
          ServerVersion = "<unknown>",
          UserName = "<unknown>"
        };
        GroupSearchByPreferences = new ObservableCollection<PreferredIndexes>();
        KeyIndexesPreferences = new ObservableCollection<PreferredIndexes>();
        OtherIntrays = new ObservableCollection<IntrayProfile>();
      }
      public SessionInfo SessionInfo { get; set; }
      public GetFoldersRequest CabinetAndIndexes { get; set; }

      public ObservableCollection<PreferredIndexes> FileNamePreferences { get; set; }
      public ObservableCollection<PreferredIndexes> GroupSearchByPreferences { get; set; }
      public ObservableCollection<PreferredIndexes> KeyIndexesPreferences { get; set; }

      public WindowSettingsInfo WindowSettings { get; set; }

      public ObservableCollection<IntrayProfile> OtherIntrays { get; set; }
    }
    /// <summary>
    /// Public fields are written by both Json.NET and XmlSerializer. A new instance means position
    /// 0,0, a size of 840 by 600, and not maximized.
    /// </summary>
    public class WindowSettingsInfo
    {
      public double Left;
      public double Top;
      public double Width = 840.0;
      public double Height = 600.0;
      public bool IsMaximized;
    }
  }
}
