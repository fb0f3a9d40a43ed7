/*
 * Links a folder to one index slot and its display name; it is sent in the list
 * GetFoldersRequest.FolderIndexes.
 */
namespace LanteRex.MobileService.Shared.Model
{
    using Newtonsoft.Json;

    public class FolderIndexes
    {
        [JsonProperty("folderId")]
        public int FolderId { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("indexNn")]
        public string IndexNn { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }
}
