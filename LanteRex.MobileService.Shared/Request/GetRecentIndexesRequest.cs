/*
 * Picks a folder and an index slot. IndexNn is an int here, though FolderIndexes holds it as a
 * string.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class GetRecentIndexesRequest
    {
        [JsonProperty("folderId")]
        public int FolderId { get; set; }

        [JsonProperty("indexNn")]
        public int IndexNn { get; set; }
    }
}
