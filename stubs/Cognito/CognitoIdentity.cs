// Stand-in for AWSSDK.CognitoIdentity: identity-pool credentials, fetched from the identity
// stand-in found through AWS_ENDPOINT_URL_COGNITO_IDENTITY, that the real AmazonS3Client signs with.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : RefreshingAWSCredentials
    {
        private readonly JsonServiceClient _client;
        private readonly Dictionary<string, string> _logins = new Dictionary<string, string>();
        private string _identityId;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            IdentityPoolId = identityPoolId;
            _client = new JsonServiceClient("COGNITO_IDENTITY", "cognito-identity", "AWSCognitoIdentityService", region);
        }

        public string IdentityPoolId { get; }

        public void AddLogin(string providerName, string token) => _logins[providerName] = token;

        public async Task<string> GetIdentityIdAsync()
        {
            if (_identityId == null)
            {
                var reply = await _client.InvokeAsync("GetId", new { IdentityPoolId, Logins = _logins }).ConfigureAwait(false);
                _identityId = (string)reply["IdentityId"];
            }
            return _identityId;
        }

        /// <summary>Forgets the identity and its credentials.</summary>
        public void Clear()
        {
            _identityId = null;
            ClearCredentials();
        }

        protected override CredentialsRefreshState GenerateNewCredentials() => GenerateNewCredentialsAsync().GetAwaiter().GetResult();

        protected override async Task<CredentialsRefreshState> GenerateNewCredentialsAsync()
        {
            var identityId = await GetIdentityIdAsync().ConfigureAwait(false);
            var reply = await _client.InvokeAsync("GetCredentialsForIdentity", new { IdentityId = identityId, Logins = _logins }).ConfigureAwait(false);
            var c = reply["Credentials"];
            var expiration = DateTimeOffset.FromUnixTimeSeconds((long)c["Expiration"]).UtcDateTime;
            return new CredentialsRefreshState(new ImmutableCredentials((string)c["AccessKeyId"], (string)c["SecretKey"], (string)c["SessionToken"]), expiration);
        }
    }
}
