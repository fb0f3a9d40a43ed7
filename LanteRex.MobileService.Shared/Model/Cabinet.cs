/*
 * Names a cabinet by id and display name; it is sent in the list GetFoldersRequest.Cabinets.
 */
namespace LanteRex.MobileService.Shared.Model
{
    using Newtonsoft.Json;

    public class Cabinet
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
