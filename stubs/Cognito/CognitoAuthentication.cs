// Stand-in for Amazon.Extensions.CognitoAuthentication: a user pool and its user. It is a plain
// stand-in of the sign-in: the password is sent to the sign-in stand-in as it is (no SRP).
using System.Threading.Tasks;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Newtonsoft.Json.Linq;

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        internal string PoolID { get; }
        internal string ClientID { get; }
        internal IAmazonCognitoIdentityProvider Provider { get; }

        /// <summary>
        /// The clientSecret argument is dropped here, while the real pool uses it to add a secret
        /// hash to its sign-in requests.
        /// </summary>
        public CognitoUserPool(string poolID, string clientID, IAmazonCognitoIdentityProvider provider, string clientSecret = null)
        {
            PoolID = poolID;
            ClientID = clientID;
            Provider = provider;
        }

        public CognitoUser GetUser(string userID) => new CognitoUser(userID, this);
    }

    public class CognitoUser
    {
        private readonly string _userId;
        private readonly CognitoUserPool _pool;
        private AuthenticationResultType _session;

        internal CognitoUser(string userId, CognitoUserPool pool)
        {
            _userId = userId;
            _pool = pool;
        }

        public async Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest request)
        {
            var reply = await _pool.Provider.InvokeAsync("InitiateAuth", new
            {
                AuthFlow = "USER_PASSWORD_AUTH",
                ClientId = _pool.ClientID,
                AuthParameters = new { USERNAME = _userId, PASSWORD = request.Password }
            }).ConfigureAwait(false);
            return Read(reply);
        }

        public async Task<AuthFlowResponse> RespondToNewPasswordRequiredAsync(RespondToNewPasswordRequiredRequest request)
        {
            var reply = await _pool.Provider.InvokeAsync("RespondToAuthChallenge", new
            {
                ChallengeName = ChallengeNameType.NEW_PASSWORD_REQUIRED.Value,
                ClientId = _pool.ClientID,
                Session = request.SessionID,
                ChallengeResponses = new { USERNAME = _userId, NEW_PASSWORD = request.NewPassword }
            }).ConfigureAwait(false);
            return Read(reply);
        }

        public CognitoAWSCredentials GetCognitoAWSCredentials(string identityPoolID, RegionEndpoint identityPoolRegion)
        {
            var credentials = new CognitoAWSCredentials(identityPoolID, identityPoolRegion);
            // With no signed-in session the login gets a null token, whereas the real user throws
            // NotAuthorizedException when it is not authenticated.
            credentials.AddLogin($"cognito-idp.{identityPoolRegion?.SystemName}.amazonaws.com/{_pool.PoolID}", _session?.IdToken);
            return credentials;
        }

        /// <summary>Signs out locally: the tokens of this user are forgotten.</summary>
        public void SignOut() => _session = null;

        private AuthFlowResponse Read(JObject reply)
        {
            var result = reply["AuthenticationResult"]?.ToObject<AuthenticationResultType>();
            if (result != null) _session = result;
            return new AuthFlowResponse
            {
                SessionID = (string)reply["Session"],
                ChallengeName = ChallengeNameType.FindValue((string)reply["ChallengeName"]),
                AuthenticationResult = result
            };
        }
    }

    public class AuthFlowResponse
    {
        public string SessionID { get; set; }
        public ChallengeNameType ChallengeName { get; set; }
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class RespondToNewPasswordRequiredRequest
    {
        public string SessionID { get; set; }
        public string NewPassword { get; set; }
    }
}
