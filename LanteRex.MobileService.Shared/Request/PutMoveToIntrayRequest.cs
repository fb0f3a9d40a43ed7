/*
 * Names a file and a target intray, giving both a folder id and intray and user names; nothing
 * here checks that these agree.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class PutMoveToIntrayRequest
    {
        [JsonProperty("fileId")]
        public int FileId { get; set; }
        [JsonProperty("intrayFolderId")]
        public int IntrayFolderId { get; set; }
        [JsonProperty("intrayName")]
        public string IntrayName { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
    }
}
