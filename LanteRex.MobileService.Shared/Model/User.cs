/*
 * Name fields of a user, under the same three JSON keys that SessionInfo also uses.
 */
namespace LanteRex.MobileService.Shared.Model
{
    using Newtonsoft.Json;

    public class User
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }
    }
}
