/*
 * Holds a file upload's S3 bucket, key prefix and local file path, mapped to camel-case JSON
 * names.
 */
using Newtonsoft.Json;

namespace LanteRex.Core.Models
{
  public class AddFileRequest
  {
    /// <summary>
    /// Joined directly to the file's name to form the object key, so any separator must be part of
    /// the prefix.
    /// </summary>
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
