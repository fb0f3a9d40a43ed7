/*
 * Describes the client device as eight free-text fields, each written under its own camel-case
 * JSON key. Nothing is checked or required, so unset fields are written out as null under
 * Newtonsoft's default settings.
 */
using Newtonsoft.Json;


namespace LanteRex.MobileService.Shared.Request
{
    [JsonObject]
    public class PutDeviceInfoRequest
    {
        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("versionString")]
        public string VersionString { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("idiom")]
        public string Idiom { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("identifier")]
        public string Identifier { get; set; }
    }
}
