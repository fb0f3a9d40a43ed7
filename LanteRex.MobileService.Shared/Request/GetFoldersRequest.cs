/*
 * Carries lists of Cabinet and FolderIndexes. The Cabinets property is written under the JSON key
 * cabinetList, and either list may be null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using LanteRex.MobileService.Shared.Model;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class GetFoldersRequest
    {        
        [JsonProperty("cabinetList")]
        public List<Cabinet> Cabinets { get; set; }

        [JsonProperty("folderIndexes")]
        public List<FolderIndexes> FolderIndexes { get; set; }
    }
}
