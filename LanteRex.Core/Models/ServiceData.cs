/*
 * Holds the identifiers, passwords and endpoint used to reach a remote service.
 * AnyNullEmptyOrWhiteSpace reports true when any of six fields is blank, and it checks every field
 * except TemporaryPassword.
 */
namespace LanteRex.Core.Models
{
    public class ServiceData
    {
        public string MobileUserId { get; set; }
        public string TemporaryPassword { get; set; }
        public string Password { get; set; }
        public string CognitoUserPoolId { get; set; }
        public string CognitoUserPoolClientId { get; set; }
        public string IdentityPoolId { get; set; }
        public string ApiGatewayUrl { get; set; }
        public bool AnyNullEmptyOrWhiteSpace => string.IsNullOrWhiteSpace(MobileUserId) || string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(CognitoUserPoolId) || string.IsNullOrWhiteSpace(CognitoUserPoolClientId) || string.IsNullOrWhiteSpace(IdentityPoolId) || string.IsNullOrWhiteSpace(ApiGatewayUrl);
    }
}
