/*
 * Names an intray by id and a free-text type, unlike OtherIntray, which types it with IntrayType.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class GetIntrayContentRequest
    {
        [JsonProperty("intrayId")]
        public int IntrayId { get; set; }

        [JsonProperty("intrayType")]
        public string IntrayType { get; set; }
        
    }
}
