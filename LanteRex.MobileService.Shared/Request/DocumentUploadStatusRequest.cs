/*
 * Asks for the state of one upload by the uploadId that a DocumentUploadResponse carries.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class DocumentUploadStatusRequest
    {
        [JsonProperty("uploadId")]
        public string UploadId { get; set; }
    }
}
