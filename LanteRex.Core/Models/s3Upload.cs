/*
 * Wraps an upload request payload and reads the reply that describes where to upload: the bucket
 * name, key prefix, upload id and file to upload, all as JSON strings.
 */
using Newtonsoft.Json;

namespace LanteRex.Core.Models
{
    public class UploadPayload
    {
        [JsonProperty("payload")]
        public string Payload { get; set; }
    }

    public class UploadPayloadResponse
    {
        [JsonProperty("s3KeyPrefix")]
        public string S3KeyPrefix { get; set; }
        [JsonProperty("s3BucketName")]
        public string S3BucketName { get; set; }
        [JsonProperty("uploadId")]
        public string UploadId { get; set; }
        [JsonProperty("fileToUpload")]
        public string FileToUpload { get; set; }
    }
}
