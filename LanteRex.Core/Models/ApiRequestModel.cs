/*
 * Builds the gateway request, sends it and turns the outcome into a Result that callers check
 * through Success. CreateRequest forms the URL from the stored gateway address and picks the HTTP
 * method by looking for the route among the public static fields of ApiGet and ApiPut.
 * DeserializeOptimizedFromStreamCallAsync maps the HTTP status and exceptions to predefined
 * failures and parses the body into a ResponseModel. PostMessageAsync goes one step further and
 * reads an upload slot out of that response's payload string. The gateway address and the token
 * are stored encrypted and are decrypted for each request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.MobileService.Shared;
using Newtonsoft.Json;

namespace LanteRex.Core.Models
{
    /// <summary>
    /// One call to the mobile API gateway: "{ApiGatewayUrl}/{route}" with the stored IdToken as
    /// Authorization. The HTTP method is that of the class in ApiEndPoints holding the route key;
    /// GET arguments travel as "?payload=json", PUT and POST bodies as {"payload":"json"}.
    /// </summary>
    public class ApiRequestModel
    {
        /// <summary>
        /// One client shared by every request, so its default timeout is the one every call runs
        /// to.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private static readonly JsonSerializer Serializer = new JsonSerializer();

        private readonly IPlatformService _platformService;
        private readonly string _apiTask;
        private readonly object _requestArgs;

        public ApiRequestModel(IPlatformService platformService, string apiTask, object requestArgs)
        {
            _platformService = platformService;
            _apiTask = apiTask;
            _requestArgs = requestArgs;
        }

        /// <summary>Searches and document downloads stop when the user leaves; other calls run to their timeout.</summary>
        public bool CanCancelTask => _apiTask == ApiGet.Search || _apiTask == ApiGet.Document;

        public async Task<Result<ResponseModel>> DeserializeOptimizedFromStreamCallAsync(CancellationToken cancellationToken)
        {
            try
            {
                using (var request = CreateRequest())
                using (var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    // 401 and 403 both become an authentication failure, so callers can tell a
                    // sign-in problem from a connection failure.
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                        return Failure<ResponseModel>(PredefinedResults.AuthenticationFailure);
                    if (!response.IsSuccessStatusCode)
                        return Failure<ResponseModel>(PredefinedResults.FailedToConnect);

                    // With ResponseHeadersRead the body is parsed from the stream as it arrives
                    // instead of being read into one string first.
                    using (var reader = new JsonTextReader(new StreamReader(await response.Content.ReadAsStreamAsync())))
                        return new Result<ResponseModel> { Value = Serializer.Deserialize<ResponseModel>(reader) };
                }
            }
            catch (OperationCanceledException)
            {
                // HttpClient also reports its own timeout as a cancellation, so a timed-out call
                // ends here as TaskCancelled.
                return Failure<ResponseModel>(PredefinedResults.TaskCancelled);
            }
            catch (Exception)
            {
                // Any other error, malformed JSON included, is reported as a failed connection.
                return Failure<ResponseModel>(PredefinedResults.FailedToConnect);
            }
        }

        /// <summary>Asks for an upload slot: the bucket, key prefix and upload id.</summary>
        public async Task<Result<UploadPayloadResponse>> PostMessageAsync()
        {
            // Passes no token, so an upload slot request cannot be cancelled.
            var response = await DeserializeOptimizedFromStreamCallAsync(CancellationToken.None);
            // Passes on the first call's status and error message unchanged.
            if (!response.Success) return Failure<UploadPayloadResponse>(response);

            // The payload is JSON inside a string. A null payload becomes an empty string, which
            // parses to null and so fails below.
            var slot = JsonConvert.DeserializeObject<UploadPayloadResponse>(response.Value.Payload ?? string.Empty);
            return slot == null ? Failure<UploadPayloadResponse>(PredefinedResults.FailedToConnect) : new Result<UploadPayloadResponse> { Value = slot };
        }

        private HttpRequestMessage CreateRequest()
        {
            // A trailing slash is trimmed so the route is not joined with a double slash.
            var url = $"{_platformService.Settings.ApiGatewayUrl.FromEncrypted().TrimEnd('/')}/{_apiTask}";
            // With null arguments a GET has no query, and a PUT or POST body carries a null
            // payload.
            var payload = _requestArgs == null ? null : JsonConvert.SerializeObject(_requestArgs);

            HttpRequestMessage request;
            // A route found in neither ApiGet nor ApiPut is sent as a POST.
            if (IsRouteOf(typeof(ApiGet)))
            {
                request = new HttpRequestMessage(HttpMethod.Get, payload == null ? url : $"{url}?payload={Uri.EscapeDataString(payload)}");
            }
            else
            {
                request = new HttpRequestMessage(IsRouteOf(typeof(ApiPut)) ? HttpMethod.Put : HttpMethod.Post, url)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(new UploadPayload { Payload = payload }), Encoding.UTF8, "application/json")
                };
            }

            // Added without validation, so the token goes out as stored, with no scheme check.
            request.Headers.TryAddWithoutValidation("Authorization", _platformService.Settings.IdToken.FromEncrypted());
            return request;
        }

        /// <summary>
        /// Compares each field's value with the route key, not the field's name.
        /// </summary>
        private bool IsRouteOf(Type routes) =>
            routes.GetFields(BindingFlags.Public | BindingFlags.Static).Any(f => (string)f.GetValue(null) == _apiTask);

        /// <summary>
        /// Copies the status and message of a failed result into a Result of another value type.
        /// </summary>
        private static Result<T> Failure<T>(Result result) =>
            new Result<T> { Success = false, Status = result.Status, ErrorMessage = result.ErrorMessage };
    }
}
