/*
 * The outcome of an upload as the service reports it, including its id, its file id and a status.
 */
using System;
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Response
{
    public class DocumentUploadResponse
    {
        [JsonProperty("uploadId")]
        public string UploadId { get; set; }

        [JsonProperty("fileId")]
        public int FileId { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("documentUploadStatus")]
        public DocumentUploadStatus UploadStatus { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Newtonsoft matches it by its own name; a reply without it leaves
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CacheExpirationTime { get; set; }
    }
}
