/*
 * Asks the service for one document version, built from a FileItemDto together with the caller's
 * identity.
 */
using Newtonsoft.Json;
using LanteRex.MobileService.Shared.Model;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class GetDocumentRequest
    {
        [JsonProperty("fileId")]
        public int FileId { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("cognitoIdentitySub")]
        public string CognitoIdentitySub { get; set; }

        /// <summary>
        /// Identifier takes FileItemDto.FileName, so FileId, Version and Extension must already be
        /// set. A null fileItem throws a NullReferenceException.
        /// </summary>
        public GetDocumentRequest(FileItemDto fileItem, string cognitoIdentity)
        {
            this.FileId = fileItem.FileId;
            this.Version = fileItem.Version;
            this.Identifier = fileItem.FileName;
            this.CognitoIdentitySub = cognitoIdentity;
        }

        /// <summary>
        /// This parameterless form lets Newtonsoft create an instance when reading JSON.
        /// </summary>
        public GetDocumentRequest()
        {
        }
    }
}
