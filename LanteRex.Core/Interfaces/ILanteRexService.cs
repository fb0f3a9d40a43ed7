#region Imports

using System;
using LanteRex.Core.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LanteRex.MobileService.Shared.Request;

#endregion

namespace LanteRex.Core.Interfaces
{
    /// <summary>
    /// Central session and network contract for sign-in, API calls, uploads and cancellation.
    /// </summary>
    public interface ILanteRexService
    {
        /// <summary>
        /// Nullable, so null means access has not been checked yet, distinct from false.
        /// </summary>
        bool? HasInternetAccess { get; set; }
        bool HasLoggedInSuccessfully { get; set; }
        void SignOutCognitoUser();
        Task<Result> SignOutAsync();
        Task<Result> SaveFile(FileItem fileItem, string payload);
        Result<MailItem> SaveMailDocument(FileItem fileItem);
        Task<Result> LoginAsync();
        void ClearCredentials();
        Task<string> GetCognitoIdentityAsync();
        Task<Result<ResponseModel>> GetApiResponseAsync(ApiRequestModel request);
        Result CheckInternetAccess();

        event ReportProgressEventHandler ReportProgressEvent;

        /// <summary>
        /// Settable token shared by requests; replace it through the setup and cancel methods so
        /// earlier requests stop.
        /// </summary>
        CancellationToken CancellationToken { get; set; }
        void CancelAllPreviousTokens();
        void SetupCancellationToken();

        PutDeviceInfoRequest DeviceInformation { get; }

        bool IsNavigatingBackFromDocumentView { get; set; }

        /// <summary>
        /// Runs after sign-out so callers can reset navigation or state.
        /// </summary>
        Action PostSignOutEvent { get; set; }
        Task<Result> ValidateQrCode(string qrCode);
        /// <summary>
        /// The callback receives upload progress as a double; the tags dictionary is passed with
        /// the file.
        /// </summary>
        Task<Result> UploadFileAsync(Models.AddFileRequest request, Dictionary<string, string> tags, Action<double> callBack);
        /// <summary>
        /// Cancels only the upload token, leaving the shared request token untouched.
        /// </summary>
        void CancelAddFileCancellationToken();
    }

    /// <summary>
    /// A delegate that receives a progress change event from the server
    /// </summary>
    /// <param name="bytes">The number of bytes so have been uploaded / downloaded</param>
    /// <param name="percentage">The percentage of the total number of bytes completed</param>
    public delegate void ReportProgressEventHandler(long bytes, int percentage);
}
