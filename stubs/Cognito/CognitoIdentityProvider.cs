// Stand-in for AWSSDK.CognitoIdentityProvider: the user-pool client the core creates, asking the
// sign-in stand-in found through AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER in the JSON form of
// the service (an X-Amz-Target operation and a JSON body; failures as {"__type", "message"}).
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Amazon.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentityProvider
{
    public interface IAmazonCognitoIdentityProvider : IDisposable
    {
        /// <summary>
        /// A single raw call by operation name stands in for the typed request methods of the real
        /// interface, such as InitiateAuthAsync.
        /// </summary>
        Task<JObject> InvokeAsync(string operation, object request);
    }

    public class AmazonCognitoIdentityProviderClient : IAmazonCognitoIdentityProvider
    {
        private readonly JsonServiceClient _client;

        /// <summary>
        /// The credentials are not used, so requests go out unsigned; the real client signs them
        /// with the credentials it is given.
        /// </summary>
        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
        {
            _client = new JsonServiceClient("COGNITO_IDENTITY_PROVIDER", "cognito-idp", "AWSCognitoIdentityProviderService", region);
        }

        public Task<JObject> InvokeAsync(string operation, object request) => _client.InvokeAsync(operation, request);

        public void Dispose() { }
    }

    public sealed class ChallengeNameType
    {
        /// <summary>
        /// Only this challenge name is defined here; FindValue makes a new instance for any other
        /// name.
        /// </summary>
        public static readonly ChallengeNameType NEW_PASSWORD_REQUIRED = new ChallengeNameType("NEW_PASSWORD_REQUIRED");

        public ChallengeNameType(string value) { Value = value; }

        public string Value { get; }

        public static ChallengeNameType FindValue(string value) => value == null ? null : new ChallengeNameType(value);

        public static bool operator ==(ChallengeNameType a, ChallengeNameType b) => a?.Value == b?.Value;
        public static bool operator !=(ChallengeNameType a, ChallengeNameType b) => !(a == b);
        public override bool Equals(object obj) => obj is ChallengeNameType other && other.Value == Value;
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public override string ToString() => Value;
    }

    public class AmazonCognitoIdentityProviderException : AmazonServiceException
    {
        public AmazonCognitoIdentityProviderException(string message, HttpStatusCode status) : base(message) { StatusCode = status; }
    }

    public class NotAuthorizedException : AmazonCognitoIdentityProviderException
    {
        public NotAuthorizedException(string message) : base(message, HttpStatusCode.BadRequest) { }
    }

    public class UserNotFoundException : AmazonCognitoIdentityProviderException
    {
        public UserNotFoundException(string message) : base(message, HttpStatusCode.BadRequest) { }
    }

    /// <summary>Posts one operation to the service's endpoint and maps its failures to exceptions.</summary>
    internal class JsonServiceClient
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseProxy = false });
        private readonly string _endpoint;
        private readonly string _targetPrefix;

        public JsonServiceClient(string serviceId, string hostPrefix, string targetPrefix, RegionEndpoint region)
        {
            _endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_" + serviceId)
                        ?? $"https://{hostPrefix}.{region?.SystemName}.amazonaws.com/";
            _targetPrefix = targetPrefix;
        }

        public async Task<JObject> InvokeAsync(string operation, object request)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, _endpoint)
            {
                Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/x-amz-json-1.1")
            };
            message.Headers.TryAddWithoutValidation("X-Amz-Target", _targetPrefix + "." + operation);
            using (var response = await Http.SendAsync(message).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                if (response.IsSuccessStatusCode) return json;

                var type = (string)json["__type"] ?? string.Empty;
                type = type.Substring(type.LastIndexOf('#') + 1);
                var error = (string)json["message"] ?? response.ReasonPhrase;
                switch (type)
                {
                    case "NotAuthorizedException": throw new NotAuthorizedException(error);
                    case "UserNotFoundException": throw new UserNotFoundException(error);
                    // Other error types all fall to this base exception, while the real client
                    // throws a specific class for each modelled error.
                    default: throw new AmazonCognitoIdentityProviderException(error, response.StatusCode);
                }
            }
        }
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
