/*
 * The result of a task action: a success flag, error text and a RequiresListRefresh flag; missing
 * flags read as false.
 */
namespace LanteRex.MobileService.Shared.Response
{
    using Newtonsoft.Json;

    [JsonObject]
    public class TaskActionResponse
    {
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("requiresListRefresh")]
        public bool RequiresListRefresh { get; set; }

        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }
    }
}
