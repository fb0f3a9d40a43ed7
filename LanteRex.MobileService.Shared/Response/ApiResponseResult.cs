/*
 * A general call outcome made of a success flag and error text; a reply without "success" reads as
 * false.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Response
{
    [JsonObject]
    public class ApiResponseResult
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }

}
