using LanteRex.MobileService.Shared.Request;
using Newtonsoft.Json;

namespace LanteRex.Core.Models
{
    /// <summary>The DOCUMENT reply: the bucket and key where the document waits for download.</summary>
    public class DocumentResponse
    {
        [JsonProperty("s3BucketName")]
        public string S3BucketName { get; set; }

        [JsonProperty("fileTitle")]
        public string FileTitle { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }

    /// <summary>The DOCUMENT arguments: the document request of the shared DTOs plus the user name.</summary>
    public class DocumentRequestArgs : GetDocumentRequest
    {
        private FileItem _document;

        [JsonIgnore]
        public FileItem Document
        {
            get => _document;
            set
            {
                _document = value;
                FileId = value.FileId;
                Version = value.Version;
                Identifier = value.FileName;
            }
        }

        [JsonProperty("cognitoUserName")]
        public string CognitoUserName { get; set; }
    }
}
