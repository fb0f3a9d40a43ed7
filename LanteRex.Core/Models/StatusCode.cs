/*
 * Status codes with implicit values counting up from OK at zero. Inserting or reordering members
 * changes the number of every later member, which matters wherever codes are stored or compared as
 * integers.
 */
namespace LanteRex.Core.Models
{
    /// <summary>
    /// The mobile service status codes.
    /// </summary>
    public enum StatusCode
    {
        OK,
        NoInternetConnection,
        AuthenticationFailure,
        QrCodeIsInValid,
        QrCodeHasExpired,
        FailedToConnect,
        TaskCancelled,
        RequestServerUpgrade,
        FailedToMoveDocument,
        PathTooLongException,
        Exception,
        TaskInstanceHasError,
        TaskActionNotSupported,
        FailedToActionTask,
        DocumentLargerThan100Mb,
        FailureConnectingToS3,
        FailedAntiVirusCheck,
        FailedToAddToIntray,
        FailedToAddToTimedOut,
        DocumentAlreadyExists,
        UserNotSelected
    }
}
