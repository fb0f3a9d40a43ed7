using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Core.Helpers;

using AddFileRequest = LanteRex.Core.Models.AddFileRequest;
using ApiRequestModel = LanteRex.Core.Models.ApiRequestModel;
using ConnectivityChangedEventArgs = Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs;
using DocumentResponse = LanteRex.Core.Models.DocumentResponse;
using FileItem = LanteRex.Core.Models.FileItem;
using MailItem = LanteRex.Core.Models.MailItem;
using PutDeviceInfoRequest = LanteRex.MobileService.Shared.Request.PutDeviceInfoRequest;
using Result = LanteRex.Core.Models.Result;
using ServiceData = LanteRex.Core.Models.ServiceData;
using ResponseModel = LanteRex.Core.Models.ResponseModel;
using Tag = Amazon.S3.Model.Tag;


namespace LanteRex.Core.Services
{
  /// <summary>
  /// Client-side core service: registers the device from a QR code, signs in again silently from
  /// stored settings, moves documents between S3 and the local cache, and signs out. Cognito user
  /// and credentials are held per instance, but the login semaphore is static and shared by every
  /// instance.
  /// </summary>
  public class LanteRexService : ILanteRexService
  {
    #region instance properties

    /// <summary>Injected service that interacts with the current platform</summary>
    private readonly IPlatformService _platformService;

    /// <summary>Connectivity monitoring service that is injected into this service</summary>
    private readonly IConnectivity _connectivityService;

    /// <summary>Injected communications service</summary>
    private readonly IMessenger _messengerService;

    /// <summary>Flag that will be set to true if student is logging in for the first time</summary>
    private bool _isFirstTime;

    #endregion


    #region Cognito and cloud service variables

    /// <summary>Cognito user plugin that handles username and password authentication with the pool</summary>
    private CognitoUser _cognitoUser;

    /// <summary>Cognito credentials plugin that handles the pool and identity</summary>
    private CognitoAWSCredentials _cognitoCredentials;

    /// <summary>AddFile cancellation token source - only one file can be added at a time</summary>
    private CancellationTokenSource _addFileCancellationTokenSource;

    /// <summary>Cancel token source that will be used to cancel services </summary>
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>Device information used in Api requests</summary>
    private PutDeviceInfoRequest _deviceInformation;

    /// <summary>Internet availability status</summary>
    private bool? _hasInternetAccess;

    #endregion


    #region static properties

    /// <summary>Semaphore that controls access, so only one task can access it at a time</summary>
    private static SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

    #endregion


    #region LanteRex classes

    /// <summary>
    /// A flag that will be set to true if the service has successfully logged on.
    /// If a user remains logged in when the app is closed down, on awakening, <see cref="LoginAsync"/> sets it
    /// </summary>
    public bool HasLoggedInSuccessfully { get; set; }


    /// <summary>LanteRex constructor, creates the Connectivity
    /// and internal <see cref="LanteRex.Core.Interfaces.IPlatformService"/> implementing services, as well as
    /// subscribing to the Connectivity Changed event.</summary>
    public LanteRexService()
    {
      // Parameterless constructor resolves its dependencies from the SimpleIoc container, so those
      // three services must be registered before this runs.
      _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
      _messengerService = SimpleIoc.Default.GetInstance<IMessenger>();
      _connectivityService = SimpleIoc.Default.GetInstance<IConnectivity>();
      _connectivityService.ConnectivityChanged += Current_ConnectivityChanged;
    }


    /// <summary>LanteRex constructor, creates the Connectivity
    /// and internal <see cref="LanteRex.Core.Interfaces.IPlatformService"/> implementing services, as well as
    /// subscribing to the Connectivity Changed event.</summary>
    public LanteRexService(IPlatformService platformService, IMessenger messengerService, IConnectivity connectivityService)
    {
      _platformService = platformService;
      _messengerService = messengerService;
      _connectivityService = connectivityService;
      _connectivityService.ConnectivityChanged += Current_ConnectivityChanged;
    }


    /// <summary>Triggered when connection status to the Internet status has changed
    /// Updates internal flags and updates the ViewModel through a message
    /// </summary>
    /// <param name="sender">Mandatory Event argument</param>
    /// <param name="e">The event arguments</param>
    private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
      HasInternetAccess = _connectivityService.IsConnected;

      // HasInternetAccess is nullable; only an explicit true counts as connected, so null is
      // reported as network lost.
      var actionMessage = HasInternetAccess == true
        ? ActionMessages.ConnectivityMessageForNetworkConnected
        : ActionMessages.ConnectivityMessageForNetworkLost;

      _messengerService.Send(actionMessage);
    }


    /// <summary>Calls into the Amazon Cognito API to log the user in
    /// </summary>
    /// <param name="data">Cognito credentials</param>
    /// <returns>A result indicating success or failure</returns>
    private async Task<Result> CognitoLoginAsync(ServiceData data)
    {
      // Default outcome. Empty input, and any exception other than the ones handled below, returns
      // FailedToConnect.
      Result loginResults = PredefinedResults.FailedToConnect;

      try
      {
        // If any field is missing, the method returns before contacting Cognito, so no tokens or
        // settings are touched.
        if (data.AnyNullEmptyOrWhiteSpace) return loginResults;

        // The identity pool id has the form "region:guid", so the region is the part before the
        // colon, e.g. "eu-west-2:1234..." gives "eu-west-2". An id without a colon makes Substring
        // throw, and the catch below handles it.
        var regionString = data.IdentityPoolId.Substring(0, data.IdentityPoolId.IndexOf(':'));
        RegionEndpoint identityPoolRegion = RegionEndpoint.GetBySystemName(regionString);
        // SRP authentication against the user pool needs no signed AWS credentials, so the
        // provider client runs with anonymous credentials.
        AmazonCognitoIdentityProviderClient userPoolProvider = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), identityPoolRegion);

        var userPool = new CognitoUserPool(data.CognitoUserPoolId,
          data.CognitoUserPoolClientId, userPoolProvider, null);

        _cognitoUser = userPool.GetUser(data.MobileUserId);
        // On first registration this is the temporary password from the QR code. On silent logins
        // LoginAsync passes the stored generated password here.
        AuthFlowResponse context = await _cognitoUser.StartWithSrpAuthAsync(new InitiateSrpAuthRequest() { Password = data.TemporaryPassword });

        // The new-password challenge is answered only during QR registration. At any other time
        // the challenge leaves AuthenticationResult null and the result is AuthenticationFailure.
        if (_isFirstTime && context.ChallengeName == ChallengeNameType.NEW_PASSWORD_REQUIRED)
        {
          RespondToNewPasswordRequiredRequest respondToNewPasswordRequiredRequest =
            new RespondToNewPasswordRequiredRequest() { NewPassword = data.Password, SessionID = context.SessionID };

          context = await _cognitoUser.RespondToNewPasswordRequiredAsync(respondToNewPasswordRequiredRequest);
        }

        if (context.AuthenticationResult != null)
        {
          // Old identity credentials are cleared before new ones are created, so the previous
          // identity is not reused after a fresh login.
          ClearCredentials();
          SaveSessionData(data, context);

          _cognitoCredentials = _cognitoUser.GetCognitoAWSCredentials(data.IdentityPoolId, identityPoolRegion);
          loginResults = PredefinedResults.Ok;
        }
        else
          loginResults = PredefinedResults.AuthenticationFailure;
      }
      catch (Exception ex)
      {
        // have experienced an exception when network was entirely lost
        if (HasInternetAccess == null || HasInternetAccess == false)
          loginResults = PredefinedResults.NoInternetConnection;
        // exception when login details are incorrect
        else if ((ex is NotAuthorizedException) || (ex is UserNotFoundException))
          loginResults = PredefinedResults.AuthenticationFailure;
      }
      finally { _isFirstTime = false; }

      // _isFirstTime has already been reset by the finally block, even when the login failed or
      // threw.
      return loginResults;
    }


    /// <summary>
    /// Store the AWS session info on the device
    /// </summary>
    /// <param name="data">The service data from QR code</param>
    /// <param name="authFlowResponse">The login results returned b AWS</param>
    private void SaveSessionData(ServiceData data, AuthFlowResponse authFlowResponse)
    {
      // Tokens are persisted so the session can survive an app restart.
      _platformService.Settings.AccessToken = authFlowResponse.AuthenticationResult.AccessToken;
      _platformService.Settings.IdToken = authFlowResponse.AuthenticationResult.IdToken;
      _platformService.Settings.RefreshToken = authFlowResponse.AuthenticationResult.RefreshToken;

      // Current platforms  settings are encrypted when they are saved to the file system
      _platformService.Settings.CognitoUserPoolId = data.CognitoUserPoolId;
      _platformService.Settings.CognitoUserPoolClientId = data.CognitoUserPoolClientId;
      _platformService.Settings.IdentityPoolId = data.IdentityPoolId;
      _platformService.Settings.ApiGatewayUrl = data.ApiGatewayUrl;
      _platformService.Settings.MobileUserName = data.MobileUserId;

      // The generated password replaces the temporary one and becomes the only credential used for
      // later silent logins.
      _platformService.Settings.Password = data.Password;
      _platformService.Settings.SaveCredentials();
    }


    /// <summary>Decomposing the  QR Code data into its Mobile API call, mobile service parameters, calls Amazon Cognito API to register the user, then submits a PutDeviceInfo Api call to the Mobile service
    /// </summary>
    /// <param name="data">List of LanteRex API service data</param>
    /// <returns>True if device was registered, false or otherwise</returns>
    private async Task<Result> ProcessQrData(string[] data)
    {
      Result response = PredefinedResults.QrCodeIsInValid;

      // A valid payload has exactly 7 fields: index 0 is the generation time (checked by the
      // caller), and indexes 1 to 6 are the Cognito and API values.
      if (data.Length != 7) return response;

      var cognitoArguments = new ServiceData
      {
        MobileUserId = data[1],
        TemporaryPassword = data[2],
        CognitoUserPoolId = data[3],
        CognitoUserPoolClientId = data[4],
        IdentityPoolId = data[5],
        ApiGatewayUrl = data[6],
        Password = CreatePassword()
      };

      // Must be set immediately before the login so the new-password challenge is answered.
      // CognitoLoginAsync clears it again.
      _isFirstTime = true;
      Result result = await CognitoLoginAsync(cognitoArguments);

      // An authentication failure keeps the QrCodeIsInValid result, so a rejected temporary
      // password is reported as a bad code.
      if (result.Status != StatusCode.AuthenticationFailure)
        response = result;

      if (response.Success)
      {
        // if we login successfully log this device
        var deviceInfo = DeviceInformation;
        // Reads the user name that SaveSessionData just stored, so this step only works after a
        // successful login.
        deviceInfo.Identifier = _platformService.Settings.MobileUserName.FromEncrypted();

        ApiRequestModel request = new ApiRequestModel(_platformService, "DEVICEINFO", deviceInfo);
        // GetApiResponseAsync logs in again with the stored credentials before sending the
        // request.
        var mobileServiceResponse = await GetApiResponseAsync(request);
        if (!mobileServiceResponse.Success)
        {
          // If the device cannot be registered, the new session is signed out and cleared locally,
          // and the result becomes FailedToConnect.
          SignOutCognitoUser();
          response = PredefinedResults.FailedToConnect;
        }
      }

      HasLoggedInSuccessfully = response.Success;

      return response;
    }


    /// <summary>Creates the Cognito password that is used to verify the user account</summary>
    /// <returns>A random password that will be used for initial authentication</returns>
    public string CreatePassword()
    {
      // Set up each character group in StringBuilder
      StringBuilder password = new StringBuilder();

      using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
      {
        // Returns a value in [minValue, maxValue) from cryptographic random bytes, e.g. Next(0, 8)
        // gives 0 to 7.
        int Next(int minValue, int maxValue)
        {
          byte[] bytes = new byte[4];
          rng.GetBytes(bytes);
          return minValue + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(maxValue - minValue));
        }

        // Grab character lists and sort them randomly so order of mandatory character types is also random
        var passwordCharacters = new List<string>
        {
          "abcdefgijkmnopqrstwxyz",
          "ABCDEFGHJKLMNPQRSTWXYZ",
          "23456789",
          "*$-+?_&=!%{}/"
        };
        // Shuffles the four character groups so the mandatory characters below appear in random
        // group order.
        passwordCharacters = passwordCharacters.OrderBy(r => Next(0, int.MaxValue)).ToList();

        // add one each of the mandatory types
        for (int i = 0; i < 4; i++)
        {
          string chars = passwordCharacters[i];
          int pos = Next(0, chars.Length);
          password.Append(chars[pos]);
        }


        // Create remainder of password from any character types
        int iPassLength = Next(18, 30);
        while (0 < iPassLength--)
        {
          // Each extra character comes from a randomly chosen group.
          string chars = passwordCharacters[Next(0, 4)];
          int pos = Next(0, chars.Length);
          password.Append(chars[pos]);
        }
      }

      return password.ToString();
    }


    /// <summary>
    /// Calls into the Amazon Cognito API to log the user in with the stored credentials
    /// </summary>
    /// <returns>A result indicating success or failure</returns>
    public async Task<Result> LoginAsync()
    {
      // The token source is set up before waiting on the semaphore, so a cancel issued while
      // queued applies to this call.
      SetupCancellationToken();

      // wait until this call comes out the convoy - so it can run
      await _semaphoreSlim.WaitAsync();

      Result loginResults = PredefinedResults.FailedToConnect;

      try
      {
        var cognitoData = new ServiceData
        {
          Password = _platformService.Settings.Password.FromEncrypted(),
          CognitoUserPoolId = _platformService.Settings.CognitoUserPoolId.FromEncrypted(),
          CognitoUserPoolClientId = _platformService.Settings.CognitoUserPoolClientId.FromEncrypted(),
          IdentityPoolId = _platformService.Settings.IdentityPoolId.FromEncrypted(),
          ApiGatewayUrl = _platformService.Settings.ApiGatewayUrl.FromEncrypted(),
          MobileUserId = _platformService.Settings.MobileUserName.FromEncrypted(),
          TemporaryPassword = _platformService.Settings.Password.FromEncrypted()
        };

        loginResults = await CognitoLoginAsync(cognitoData);
        HasLoggedInSuccessfully = loginResults.Success;
      }
      finally
      {
        // Cancellation is checked after the login completes, and it overrides the login result
        // with TaskCancelled.
        if (_cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested)
          loginResults = PredefinedResults.TaskCancelled;

        // Released in finally so a throwing login cannot block every later caller.
        _semaphoreSlim.Release();
      }

      return loginResults;
    }

    
    #endregion


    #region properties

    /// <summary>Flag to indicate when internet access is available</summary>
    public virtual bool? HasInternetAccess
    {
      get
      {
        // Filled lazily from the connectivity service on first read. After that, only the
        // ConnectivityChanged event or a setter updates it.
        if (!_hasInternetAccess.HasValue)
          _hasInternetAccess = _connectivityService.IsConnected;

        return _hasInternetAccess;
      }
      // assigned in unit tests
      set { _hasInternetAccess = value; }
    }

    
    /// <summary>Cancel all current operations that are currently executing</summary>
    public CancellationToken CancellationToken { get; set; }


    /// <summary>Cancel any existing requests to upload a file</summary>
    public CancellationToken AddFileCancellationToken { get; set; }


    /// <summary>If any tasks are in the process of uploading files - they will stop when their task completion sources are removed</summary>
    public void CancelAddFileCancellationToken()
    {
      _addFileCancellationTokenSource?.Cancel();
    }


    /// <summary>Required by the basket (also when the user changes the upload destination)
    /// we need to be able to cancel all current requests, and initialise a new cancellation token source
    /// </summary>
    private void SetUpAddFileCancellationTokenSource()
    {
      // cancel any previously existing requests
      _addFileCancellationTokenSource?.Cancel();

      // start again
      _addFileCancellationTokenSource = new CancellationTokenSource();
      AddFileCancellationToken = _addFileCancellationTokenSource.Token;
    }


    /// <summary>
    /// Stop all async tasks currently processing
    /// </summary>
    public void CancelAllPreviousTokens()
    {
      _cancellationTokenSource?.Cancel();
    }


    /// <summary>
    /// Generates a new cancellation token source, once the previous one is cancelled, and sets the
    /// CancellationToken property
    /// </summary>
    public void SetupCancellationToken()
    {
      // a source that is not cancelled is kept: work still running holds its token, so
      // CancelAllPreviousTokens must still reach it
      if (_cancellationTokenSource?.IsCancellationRequested == false)
      {
        CancellationToken = _cancellationTokenSource.Token;
        return;
      }

      // get rid of the previous source
      _cancellationTokenSource?.Dispose();

      // create new cancellation tokens for all other services
      _cancellationTokenSource = new CancellationTokenSource();
      CancellationToken = _cancellationTokenSource.Token;
    }


    /// <summary>Creates a new cancellation token with a timeout after 40 seconds</summary>
    /// <returns>A cancellation token with a timeout of 40 seconds</returns>
    private CancellationToken GetTimeoutToken()
    {
      var source = new CancellationTokenSource();
      // 40000 ms is 40 seconds.
      source.CancelAfter(40000);

      return source.Token;
    }

    #endregion


    #region mail

    /// <summary>
    /// Saves a mail document on disk, adjusting file names accordingly
    /// </summary>
    /// <param name="fileItem">File to save</param>
    /// <returns>A result holding the created mail item</returns>
    public Result<MailItem> SaveMailDocument(FileItem fileItem)
    {
      // adjust a file attachment filenames to reflect attachment page numbers 
      if (fileItem.AttachmentNumber > 0)
        _platformService.SaveAttachment(fileItem);

      // Create a new MailItem, set its attachment file name and file size
      var mailItem = _platformService.CreateMailItem(fileItem);

      return new Result<MailItem> { Value = mailItem };
    }

    #endregion


    #region file saving - files are normally saved in bytes

    /// <summary>Saves a file to the file system
    /// </summary>
    /// <param name="fileItem">The file to save</param>
    /// <param name="payload">File content</param>
    /// <returns>A result that indicates success or failure</returns>
    public async Task<Result> SaveFile(FileItem fileItem, string payload)
    {
      Result results = PredefinedResults.FailedToConnect;
      // The payload is the JSON document response naming the bucket and object key to download.
      var response = JsonConvert.DeserializeObject<DocumentResponse>(payload);

      string tempFilePath = _platformService.GetTemporarySavePath(fileItem);

      // An error message with no bucket means there is nothing to download. "Empty dataset" is
      // treated as a quiet failure with no message.
      if (!string.IsNullOrWhiteSpace(response.ErrorMessage) && string.IsNullOrWhiteSpace(response.S3BucketName))
      {
        if (!response.ErrorMessage.Equals("Empty dataset"))
          results.ErrorMessage = response.ErrorMessage;

        return results;
      }

      // The client region is derived from the bucket name; see GetRegion.
      using (AmazonS3Client s3Client = new AmazonS3Client(_cognitoCredentials, GetRegion(response.S3BucketName)))
      {
        GetObjectRequest objRequest = new GetObjectRequest
        {
          BucketName = response.S3BucketName,
          Key = response.FileTitle
        };

        try
        {
          // save to temporary file path
          using (GetObjectResponse getObjectResponse = await s3Client.GetObjectAsync(objRequest, CancellationToken))
          {
            // if caller has assigned progress event handler, download progress is tracked
            if (ReportProgressEvent != null)
              getObjectResponse.WriteObjectProgressEvent += (sender, args) =>
              {
                ReportProgressEvent?.Invoke(args.TotalBytes, args.PercentDone);
              };

            // Downloads to a temporary path first, overwriting any earlier file (append is false),
            // so a partial download never lands in the cache.
            await getObjectResponse.WriteResponseStreamToFileAsync(tempFilePath, false, CancellationToken);
            // After a successful download the object is removed from the bucket. A failed delete
            // is only logged and does not fail the save.
            await DeleteObjectFromBucketAsync(s3Client, objRequest);
          }

          results.Success = true;
        }
        catch (OperationCanceledException)
        {
          results = PredefinedResults.TaskCancelled;
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.ToString());
          results.Success = false;
        }
        finally
        {
          // Runs in finally, but the file is moved into the cache only after a successful
          // download.
          if (results.Success)
          {
            var savePath = _platformService.GetSavePath(fileItem);
            await _platformService.MoveToCacheFolder(tempFilePath, savePath);
          }
        }
      }

      return results;
    }
    #endregion


    #region amazon s3 file handling

    /// <summary>Uploads a file to the S3 bucket named in the request, tagging it and reporting progress</summary>
    /// <param name="request">The upload destination and the file to upload</param>
    /// <param name="tags">Tags that are attached to the uploaded object</param>
    /// <param name="callBack">Receives the upload progress as a fraction between 0 and 1</param>
    /// <returns>A result that indicates success or failure</returns>
    public async Task<Result> UploadFileAsync(AddFileRequest request, Dictionary<string, string> tags, Action<double> callBack)
    {
      Result result = PredefinedResults.FailureConnectingToS3;

      try
      {
        // Replaces AddFileCancellationToken, which is used for the upload below.
        SetUpAddFileCancellationTokenSource();

        using (AmazonS3Client s3Client = new AmazonS3Client(_cognitoCredentials, GetRegion(request.S3BucketName)))
        {
          var transferUtility = new TransferUtility(s3Client);
          var fileInfo = new FileInfo(request.FileToUpload);
          // The object key is the prefix plus the local file name, e.g. "inbox/" + "scan.pdf"
          // gives "inbox/scan.pdf".
          string key = request.S3KeyPrefix + fileInfo.Name;

          var uploadRequest = new TransferUtilityUploadRequest
          {
            BucketName = request.S3BucketName,
            FilePath = request.FileToUpload,
            StorageClass = S3StorageClass.StandardInfrequentAccess,
            PartSize = 6 * 1024 * 1024,
            Key = key,
            CannedACL = S3CannedACL.NoACL,
            TagSet = tags.Select(t => new Tag { Key = t.Key, Value = t.Value }).ToList()
          };

          uploadRequest.UploadProgressEvent += (sender, args) =>
          {
            // The SDK reports a percentage from 0 to 100; the callback receives a fraction, e.g.
            // 45 becomes 0.45.
            callBack(args.PercentDone / 100d);
          };

          await transferUtility.UploadAsync(uploadRequest, AddFileCancellationToken);
          result.Success = true;
        }
      }
      catch (TaskCanceledException)
      {
        result.Status = StatusCode.TaskCancelled;
        result.Success = false;
      }
      catch (AmazonS3Exception ex)
      {
        result.ErrorMessage = ex.Message;
      }
      catch (OperationCanceledException)
      {
        result.Status = StatusCode.TaskCancelled;
        result.Success = false;
      }
      catch (Exception)
      {
        result = PredefinedResults.FailureConnectingToS3;
      }

      return result;
    }


    /// <summary>Removes a downloaded object from its bucket, logging any failure</summary>
    /// <param name="client">The S3 client used for the download</param>
    /// <param name="downloadRequest">The request that was used to download the object</param>
    private static async Task DeleteObjectFromBucketAsync(AmazonS3Client client, GetObjectRequest downloadRequest)
    {
      try
      {
        // A default token is used, so user cancellation does not stop the cleanup delete.
        await client.DeleteObjectAsync(downloadRequest.BucketName, downloadRequest.Key, default(CancellationToken));
      }
      catch (AmazonS3Exception ex)
      {
        Console.WriteLine("Error encountered on server. Message:'{0}' when writing an object", ex.Message);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Unknown encountered on server. Message:'{0}' when writing an object", ex.Message);
      }
    }


    /// <summary>Works out the bucket region from the bucket name (everything after the fifth dash)</summary>
    /// <param name="bucketName">The S3 bucket name</param>
    /// <returns>The bucket region, or EU West 2 if it cannot be determined</returns>
    private RegionEndpoint GetRegion(string bucketName)
    {
      try
      {
        // The region is every dash-separated part from the sixth onward, e.g.
        // "a-b-c-d-e-eu-west-2" gives "eu-west-2".
        string[] nameParts = bucketName.Split('-');
        string regionName = string.Empty;

        for (int i = 5; i < nameParts.Length; i++)
          regionName = regionName + nameParts[i] + "-";

        return RegionEndpoint.GetBySystemName(regionName.TrimEnd('-'));
      }
      catch
      {
        // Any exception while resolving the region falls back to EU West 2.
        return RegionEndpoint.EUWest2;
      }
    }


    /// <summary>Reports the progress to a character stream with the actual size of the file or the file or the file length
    /// as arguments to <see cref="AddFileRequest"/>.  It can be used by WriteObjectProgressEvent as long as the argument passed 
    /// in implements <see cref="TransferProgress"/></summary>
    public event ReportProgressEventHandler ReportProgressEvent;


    /// <summary>Wipes out current AWS S3 credentials
    /// ClearCredentials does not send a request to Amazon Cognito to sign out, it simply deletes existing credentials from memory
    /// You can use the ClearCredentials method to force generation of either new guest or authenticated credentials depending
    /// on the identity provider associated with your credentials. Call ClearCredentials when the user signs out to force generation
    /// of guest credentials for them until they sign in again
    /// </summary>
    public void ClearCredentials()
    {
      //call Clear() on the IdentityCredentials object from your CognitoAWSCredentials object.
      _cognitoCredentials?.Clear();
    }



    /// <summary>Get the cognito id</summary>
    /// <returns>The cognito identity</returns>
    public async Task<string> GetCognitoIdentityAsync()
    {
      return await TryGetCognitoIdentityAsync();
    }


    /// <summary> Try to retrieve the cognito identity, and retry if exceptions (cognito exception) are caught
    /// </summary>
    /// <returns>The unique cognito Identity</returns>
    private async Task<string> TryGetCognitoIdentityAsync()
    {
      string cognitoId = string.Empty;
      List<Exception> exceptions = new List<Exception>();

      // Up to three attempts, with a 250 ms pause between failures and none after the last one.
      for (int i = 0; i < 3; ++i)
      {
        try
        {
          if (_cognitoCredentials == null)
          {
            // if required (session may well already have been saved across app invocations
            var identityPoolId = _platformService.Settings.IdentityPoolId.FromEncrypted();
            // The full identity pool id is kept for the credentials call; only its prefix before
            // the colon gives the region.
            RegionEndpoint identityPoolRegion = RegionEndpoint.GetBySystemName(identityPoolId.Substring(0, identityPoolId.IndexOf(':')));

            _cognitoCredentials = _cognitoUser.GetCognitoAWSCredentials(identityPoolId, identityPoolRegion);
          }

          // note: if  session has expired, an exception will be thrown
          cognitoId = await _cognitoCredentials.GetIdentityIdAsync();

          // Setting the counter to 3 ends the loop after a success.
          i = 3;
        }
        catch (AggregateException ex)
        {
          exceptions.Add(ex);

          if (i < 2)
            await Task.Delay(250, CancellationToken.None);
        }
        catch (Exception ex)
        {
          exceptions.Add(ex);

          if (i < 2)
            await Task.Delay(250, CancellationToken.None);
        }
      }

      // Returns an empty string when all three attempts fail. The collected exceptions are not
      // returned.
      return cognitoId;
    }

    #endregion


    #region Mobile service API calls


    /// <summary>
    /// Retrieves the response model from an Api request
    /// First tries returning the response based on the runtime the user is using
    /// Note: although NullReferenceException was not adding value to the stack trace
    /// and is intentionaly ignored
    /// </summary>
    /// <param name="request">The datamodel that contains mobile service information</param>
    /// <returns>The deserialised response model or null</returns>
    [SuppressMessage("Microsoft.Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task",
       Justification = "All UI code *requires* marshaling back to the UI thread.")]
    public async Task<Result<ResponseModel>> GetApiResponseAsync(ApiRequestModel request)
    {
      // Every API call logs in again first, so a login failure short-circuits with the login
      // status.
      Result loginResult = await LoginAsync();
      if (!loginResult.Success)
        return new Result<ResponseModel>
        {
          Success = false,
          Status = loginResult.Status,
          ErrorMessage = loginResult.ErrorMessage
        };



      // Cancellable requests share the service-wide token. All others get their own 40-second
      // timeout.
      CancellationToken cancellationToken = request.CanCancelTask ? CancellationToken : GetTimeoutToken();

      // returns null if the task is cancelled (that's normal behaviour)
      return await request.DeserializeOptimizedFromStreamCallAsync(cancellationToken);
    }
    #endregion


    #region sign out and clear cache

    /// <summary>
    /// Gets or sets a value indicating whether is navigating back from document view.
    /// </summary>
    /// <value><c>true</c> if is navigating back from document view; otherwise, <c>false</c>.</value>
    public bool IsNavigatingBackFromDocumentView { get; set; }


    /// <summary>Callback to notify owning client that sign out has completed
    /// Triggered after local sign out and cleanup has taken place
    /// Can be used to reset UI elements to their initial state
    /// </summary>
    public Action PostSignOutEvent { get; set; }


    /// <summary>User has signed out, clear Api credentials, clean up executors,
    /// and remove all files from cache
    /// </summary>
    /// <returns>A result describing the status of the post sign out activity</returns>
    public async Task<Result> SignOutAsync()
    {
      Result results = PredefinedResults.Ok;

      // immediately stop all other async processes - also disables the spinner
      CancelAllPreviousTokens();

      // attempt to contact the cloud if we have internet access.  If there is no internet access,
      // carry on to clear the local cloud session, local cache, and reset the internal state of the service
      if (HasInternetAccess.HasValue && HasInternetAccess.Value)
      {
        Result<ResponseModel> response = await GetApiResponseAsync(new ApiRequestModel(_platformService, "SIGNOUT", null));
        results.Status = response.Status;
        results.Success = response.Success;
        results.ErrorMessage = response.ErrorMessage;
      }

      // whether or not we have logged out of the cloud, we need to clear the credentials and session details locally
      // so that next time we log in we are forced to make new connection, authenticate and login fully
      _cognitoUser?.SignOut();
      ClearCredentials();

      TemporaryCache.ClearCache();
      TemporaryCachedSearchResults.ClearCache();
      SearchHelpers.ClearCache();
      TemporaryCachedTasks.InvalidateCache();

      // Clearing settings removes the stored password and pool ids, so LoginAsync has nothing to
      // sign in with afterwards.
      _platformService.Settings.ClearSettings();
      _platformService.DeleteAllCachedFiles();

      _cognitoUser = null;
      _cognitoCredentials = null;
      HasLoggedInSuccessfully = false;

      // callback into the client, giving it a chance to reset its state
      PostSignOutEvent?.Invoke();

      return results;
    }


    /// <summary>
    /// Signs the cognito user out of the cloud and related services
    /// </summary>
    public void SignOutCognitoUser()
    {
      // immediately stop all async tasks
      CancelAllPreviousTokens();

      // wait for the cloud sign out to finish before clearing the local session
      _ = Task.Run(async () => HasInternetAccess == true && ((await GetApiResponseAsync(new ApiRequestModel(_platformService, "SIGNOUT", null))).Success)).Result;

      _cognitoUser?.SignOut();
      ClearCredentials();

      TemporaryCache.ClearCache();
      TemporaryCachedSearchResults.ClearCache();
      SearchHelpers.ClearCache();
      TemporaryCachedTasks.InvalidateCache();

      _platformService.Settings.ClearSettings();
      _platformService.DeleteAllCachedFiles();

      _cognitoUser = null;
      _cognitoCredentials = null;
      HasLoggedInSuccessfully = false;

      PostSignOutEvent?.Invoke();
    }
    #endregion


    #region internet connectivity 

    /// <summary>Checks internet access
    /// </summary>
    /// <returns>A boolean indicating online stats</returns>
    public Result CheckInternetAccess()
    {
      if (HasInternetAccess == null || HasInternetAccess == false)
        return PredefinedResults.NoInternetConnection;

      return PredefinedResults.Ok;
    }

    #endregion


    #region QR code processing

    /// <summary>
    /// Processes a QR code, and validates its contents, performing a login if required
    /// </summary>
    /// <param name="qrCode">The Qr code containing Cognito data</param>
    /// <returns>A result indicating success or failure</returns>
    public async Task<Result> ValidateQrCode(string qrCode)
    {
      // A null code is treated as empty, which fails decryption or the field count and is reported
      // as invalid.
      string code = qrCode ?? string.Empty;
      string decryptedQrCode;

      // intentionally swallowed - an undecryptable code is reported as invalid
      try { decryptedQrCode = Encryption.Decrypt(code.Split(' ').LastOrDefault()); }
      catch (Exception) { decryptedQrCode = string.Empty; }

      Result returnValue = PredefinedResults.QrCodeIsInValid;
      var dataValues = decryptedQrCode.Split(' ');

      // The decrypted text must split into exactly 7 space-separated fields.
      if (dataValues.Length != 7) { returnValue = PredefinedResults.QrCodeIsInValid; return returnValue; }

      // check to see how long it has been since the QR code was generated (allow up to 24 hours)
      double.TryParse(dataValues[0], out double dateGeneratedInSeconds);
      var dateGenerated = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(dateGeneratedInSeconds);

      // The timestamp is in Unix seconds UTC. A code older than 24 hours is rejected without any
      // login attempt.
      if ((DateTime.Now.ToUniversalTime() - dateGenerated).TotalHours > 24) returnValue = PredefinedResults.QrCodeHasExpired;

      else returnValue = await ProcessQrData(dataValues);

      return returnValue;
    }

    #endregion

    /// <summary>Properties to create the device information, request device information PUT request</summary>
    public PutDeviceInfoRequest DeviceInformation => _deviceInformation ?? (_deviceInformation = _platformService.GetDeviceInfo.ConvertToDeviceInfo());
  }
}
