// Part of the stand-in service: the sign-in. A user pool of mobile users (each one a LanteRex user,
// kept in a file of the data folder so that a paired phone signs in again after a restart) and an
// identity pool that gives each mobile user an identity and the S3 keys of that identity.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanteRex.MobileService
{
    public class SignIn
    {
        public const string UserPoolId = "eu-west-2_LanteRexGo";
        public const string ClientId = "3kq7lanterexmobileclient";
        public const string IdentityPoolId = "eu-west-2:6f1d2c3b-8e4a-4c57-9a0e-1b2c3d4e5f60";
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        public class MobileUser
        {
            public int UserId { get; set; }
            public string Password { get; set; }
            public bool MustChangePassword { get; set; }
            public string IdentityId { get; set; }
        }

        private readonly string _file;
        private readonly Dictionary<string, MobileUser> _users;
        private readonly ConcurrentDictionary<string, (string User, DateTime Expires)> _tokens = new ConcurrentDictionary<string, (string, DateTime)>();
        private readonly ConcurrentDictionary<string, string> _challenges = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, (string Identity, string SessionToken, DateTime Expires)> _keys =
            new ConcurrentDictionary<string, (string, string, DateTime)>();

        public SignIn(string dataDir)
        {
            _file = Path.Combine(dataDir, "signin.json");
            _users = File.Exists(_file)
                ? JsonConvert.DeserializeObject<Dictionary<string, MobileUser>>(File.ReadAllText(_file))
                : new Dictionary<string, MobileUser>();
        }

        /// <summary>A new mobile user of the LanteRex user, with a temporary password that must be changed.</summary>
        public (string Name, string TemporaryPassword) CreateUser(int userId, string userName)
        {
            var name = $"mobile-{userName}-{Random(4).ToLowerInvariant()}";
            var password = $"Tmp-{Random(6)}";
            lock (_users)
            {
                _users[name] = new MobileUser { UserId = userId, Password = password, MustChangePassword = true, IdentityId = $"eu-west-2:{Guid.NewGuid()}" };
                Save();
            }
            return (name, password);
        }

        public MobileUser Find(string name)
        {
            lock (_users) return name != null && _users.TryGetValue(name, out var user) ? user : null;
        }

        /// <summary>The mobile user an id token was issued to, while it is valid; else null.</summary>
        public string UserOfToken(string token) =>
            token != null && _tokens.TryGetValue(token, out var t) && t.Expires > DateTime.UtcNow ? t.User : null;

        /// <summary>The identity an S3 access key was issued to, while it is valid; else null.</summary>
        public string IdentityOfKey(string accessKey, string sessionToken) =>
            accessKey != null && _keys.TryGetValue(accessKey, out var k) && k.SessionToken == sessionToken && k.Expires > DateTime.UtcNow ? k.Identity : null;

        /// <summary>Runs one operation of the user pool or identity pool: (HTTP status, reply).</summary>
        public (int Status, object Reply) Handle(string operation, JObject request)
        {
            switch (operation)
            {
                case "InitiateAuth": return InitiateAuth(request);
                case "RespondToAuthChallenge": return RespondToAuthChallenge(request);
                case "GetId": return GetId(request);
                case "GetCredentialsForIdentity": return GetCredentials(request);
                default: return Error("InvalidAction", $"Unknown operation {operation}.");
            }
        }

        private (int, object) InitiateAuth(JObject request)
        {
            // This reads no AuthFlow; Cognito requires one in the request and picks the sign-in
            // flow from it.
            var name = (string)request["AuthParameters"]?["USERNAME"];
            if ((string)request["ClientId"] != ClientId) return Error("ResourceNotFoundException", "User pool client does not exist.");
            var user = Find(name);
            if (user == null) return Error("UserNotFoundException", "User does not exist.");
            if ((string)request["AuthParameters"]["PASSWORD"] != user.Password) return Error("NotAuthorizedException", "Incorrect username or password.");
            if (!user.MustChangePassword) return (200, new { AuthenticationResult = Tokens(name) });

            var session = Random(32);
            _challenges[session] = name;
            return (200, new { ChallengeName = "NEW_PASSWORD_REQUIRED", Session = session, ChallengeParameters = new { USER_ID_FOR_SRP = name } });
        }

        private (int, object) RespondToAuthChallenge(JObject request)
        {
            var name = (string)request["ChallengeResponses"]?["USERNAME"];
            var password = (string)request["ChallengeResponses"]?["NEW_PASSWORD"];
            if ((string)request["ChallengeName"] != "NEW_PASSWORD_REQUIRED" || !_challenges.TryRemove((string)request["Session"] ?? string.Empty, out var owner) || owner != name)
                return Error("NotAuthorizedException", "Invalid session for the user.");
            // Only a length of at least 8 is checked; Cognito applies the pool's password policy,
            // which can also demand upper and lower case, digits and symbols.
            if (string.IsNullOrEmpty(password) || password.Length < 8)
                return Error("InvalidPasswordException", "Password does not conform to policy.");
            lock (_users)
            {
                _users[name].Password = password;
                _users[name].MustChangePassword = false;
                Save();
            }
            return (200, new { AuthenticationResult = Tokens(name) });
        }

        private (int, object) GetId(JObject request)
        {
            var user = Find(LoggedIn(request));
            if ((string)request["IdentityPoolId"] != IdentityPoolId || user == null) return Error("NotAuthorizedException", "Invalid login token.");
            return (200, new { IdentityId = user.IdentityId });
        }

        private (int, object) GetCredentials(JObject request)
        {
            var identity = (string)request["IdentityId"];
            if (Find(LoggedIn(request))?.IdentityId != identity || identity == null) return Error("NotAuthorizedException", "Invalid login token.");
            var key = "ASIA" + Random(8);
            var sessionToken = Random(32);
            var expires = DateTime.UtcNow.Add(Lifetime);
            // The secret key is returned but never stored, so nothing here can check a request
            // signed with it, whereas AWS verifies every signature against that secret.
            _keys[key] = (identity, sessionToken, expires);
            return (200, new
            {
                IdentityId = identity,
                Credentials = new { AccessKeyId = key, SecretKey = Random(20), SessionToken = sessionToken, Expiration = new DateTimeOffset(expires).ToUnixTimeSeconds() }
            });
        }

        /// <summary>The mobile user of the id token in the request's Logins.</summary>
        private string LoggedIn(JObject request) =>
            (request["Logins"] as JObject)?.Properties().Select(p => UserOfToken((string)p.Value)).FirstOrDefault(u => u != null);

        private object Tokens(string name)
        {
            // These tokens are random hex strings, not the signed JWTs Cognito issues. Only the id
            // token is remembered, so the access and refresh tokens are accepted by nothing in
            // this stub.
            var idToken = Random(32);
            _tokens[idToken] = (name, DateTime.UtcNow.Add(Lifetime));
            return new { AccessToken = Random(32), IdToken = idToken, RefreshToken = Random(32), ExpiresIn = (int)Lifetime.TotalSeconds, TokenType = "Bearer" };
        }

        private void Save() => File.WriteAllText(_file, JsonConvert.SerializeObject(_users, Formatting.Indented));

        private static string Random(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));

        private static (int, object) Error(string type, string message) => (400, new Dictionary<string, string> { ["__type"] = type, ["message"] = message });
    }
}
