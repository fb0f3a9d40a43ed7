/*
 * Outcomes of a document upload; Undefined, the first member, is the default zero value.
 */
namespace LanteRex.MobileService.Shared.Response
{
    public enum DocumentUploadStatus
    {
        Undefined,
        FailedAntiVirusCheck,
        DocumentTooLarge,
        FailureConnectingToS3,
        FailedToAddToIntray,
        SuccessfullyAdded
    }
}
