/*
 * Describes an uploaded file to the service through its bucket and path, the owner's identity, the
 * target intray, an upload id and an AvStatus text. Every field is a plain string, and nothing
 * here checks or requires any of them.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class GetDocumentUploadRequest
    {
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("cognitoIdentitySub")]
        public string CognitoIdentitySub { get; set; }

        [JsonProperty("s3Bucket")]
        public string S3Bucket { get; set; }

        [JsonProperty("s3Path")]
        public string S3Path { get; set; }

        [JsonProperty("intray")]
        public string Intray { get; set; }

        [JsonProperty("uploadId")]
        public string UploadId { get; set; }

        [JsonProperty("avStatus")]
        public string AvStatus { get; set; }  
    }
}
