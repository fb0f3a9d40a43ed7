/*
 * Models the outcome of an operation as a success flag, a status code and an error message, with a
 * generic form that also carries a value. Setting Success to true forces Status to OK, and setting
 * Value forces Success to true, so the order of assignments decides the final status. User-facing
 * message texts sit in ResultMessage. PredefinedResults builds ready-made outcomes from those
 * texts with matching status codes.
 */
using System;

namespace LanteRex.Core.Models
{
    public class Result
    {
        /// <summary>
        /// Backing field, so the setter can update Status along with the flag.
        /// </summary>
        private bool _success;

        public bool Success {
            get
            {
                return _success;
            }
            // Setting true overwrites Status with OK. Setting false leaves Status as it was, so a
            // failure's status must be assigned separately. In an object initializer, write Status
            // after Success, or a true Success replaces it.
            set
            {
                if(value)
                {
                    Status = StatusCode.OK;
                }
                _success = value;
            }
        }
        public string ErrorMessage { get; set; }
        public StatusCode Status { get; set; }
    }

    /// <summary>
    /// Adds a typed value to a result; the value is stored as given, including null or default.
    /// </summary>
    public class Result<T> : Result
    {
        private T _val;

        public T Value
        {
            get
            {
                return _val;
            }
            // Any assignment, even null, marks the result successful and, through Success, resets
            // Status to OK. Example: a result built with Status FailedToConnect becomes Success
            // true and Status OK once Value is set, so Value belongs only on successful results.
            set
            {
                Success = true;
                _val = value;
            }
        }
    }

    /// <summary>
    /// Holds only static message strings. Some join two sentences with Environment.NewLine, so the
    /// text breaks onto two lines using the current platform's line ending.
    /// </summary>
    public struct ResultMessage
    {
        public static string NoInternetConnection => "No Internet Connection.";
        public static string AuthenticationFailure => "You have been signed out of this App. Please reconnect using LanteRex.";
        public static string QrCodeIsInValid => "That code is not valid or has expired." + Environment.NewLine + "Please try again.";
        public static string QrCodeHasExpired => "That code has expired. Please generate a new code and try again.";
        public static string FailedToConnect => "Failed to retrieve data, please try again.";
        public static string FailedToMoveDocument => "Failed to move document.";
        public static string PathTooLongException => $"The path or file name is too long." + Environment.NewLine + "Please try again.";
        public static string UpgradeToLatest => "Please upgrade your server to the latest version of LanteRex to access this feature.";
        public static string FailedToActionTask => "Failed to action Task. Please try again.";
        public static string FailedToUploadDocumentLargerThan100Mb => "Failed to upload the document. The document cannot be larger than 100MB.";
        public static string FailedToUploadToS3 => "Failed to upload the document. Please check your Internet Connection and try again.";
        public static string FailedAntiVirusCheck => "Failed to upload the document. An issue was identified with the document and it has been quarantined for your safety.";
        public static string FailedToAddToIntray => "Failed to upload the document. The selected Intray is unavailable.";
        public static string FailedToAddToTimedOut => "Failed to upload the document. Your LanteRex server was unavailable, please contact your System Administrator.";
    }

    /// <summary>
    /// Each property has an expression body, so every read builds a new Result. A caller may change
    /// the one it gets without affecting later reads.
    /// </summary>
    public static class PredefinedResults
    {
        /// <summary>
        /// Success true already sets OK; the explicit Status repeats it.
        /// </summary>
        public static Result Ok => new Result() { Success = true, Status = StatusCode.OK }; 
        public static Result NoInternetConnection => new Result() { Success = false, ErrorMessage = ResultMessage.NoInternetConnection, Status = StatusCode.NoInternetConnection };
        public static Result AuthenticationFailure => new Result() { Success = false, ErrorMessage = ResultMessage.AuthenticationFailure, Status = StatusCode.AuthenticationFailure };
        public static Result QrCodeHasExpired => new Result() { Success = false, ErrorMessage = ResultMessage.QrCodeHasExpired, Status = StatusCode.QrCodeHasExpired };
        public static Result QrCodeIsInValid => new Result() { Success = false, ErrorMessage = ResultMessage.QrCodeIsInValid, Status = StatusCode.QrCodeIsInValid };
        public static Result FailedToConnect => new Result() { Success = false, ErrorMessage = ResultMessage.FailedToConnect, Status = StatusCode.FailedToConnect };
        public static Result FailedToMoveDocument => new Result() { Success = false, ErrorMessage = ResultMessage.FailedToMoveDocument, Status = StatusCode.FailedToMoveDocument };
        /// <summary>
        /// Carries no ErrorMessage, so callers get null text for this status.
        /// </summary>
        public static Result TaskCancelled => new Result() { Success = false, Status = StatusCode.TaskCancelled };
        public static Result ServerIncompatibleWithFunctionality => new Result() { Success = false, Status = StatusCode.RequestServerUpgrade, ErrorMessage = ResultMessage.UpgradeToLatest };
        public static Result PathTooLongException => new Result() { Success = false, Status = StatusCode.PathTooLongException, ErrorMessage = ResultMessage.PathTooLongException };
        public static Result TaskActionNotSupported => new Result() { Success = false, Status = StatusCode.TaskActionNotSupported, ErrorMessage = "This Task Action is not yet supported by LanteRex Go. Please action this task from your main LanteRex system." };
        public static Result FailedToActionTask => new Result() { Success = false, Status = StatusCode.FailedToActionTask, ErrorMessage = ResultMessage.FailedToActionTask };
        public static Result FailedToUploadDocumentLargerThan100Mb => new Result() { Success = false, Status = StatusCode.DocumentLargerThan100Mb, ErrorMessage = ResultMessage.FailedToUploadDocumentLargerThan100Mb };
        public static Result FailureConnectingToS3 => new Result() { Success = false, Status = StatusCode.FailureConnectingToS3, ErrorMessage = ResultMessage.FailedToUploadToS3 };
        public static Result FailedAntiVirusCheck => new Result() { Success = false, Status = StatusCode.FailedAntiVirusCheck, ErrorMessage = ResultMessage.FailedAntiVirusCheck };
        public static Result FailedToAddToIntray => new Result() { Success = false, Status = StatusCode.FailedToAddToIntray, ErrorMessage = ResultMessage.FailedToAddToIntray };
        public static Result FailedToAddToTimedOut => new Result() { Success = false, Status = StatusCode.FailedToAddToTimedOut, ErrorMessage = ResultMessage.FailedToAddToTimedOut };
        /// <summary>
        /// Uses the general Exception status rather than a dedicated code, with an inline message
        /// instead of a ResultMessage entry.
        /// </summary>
        public static Result UnableToAccessSelectedFile => new Result() { Success = false, Status = StatusCode.Exception, ErrorMessage = $"Unable to access the selected file" };
    }
}
