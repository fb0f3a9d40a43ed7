/*
 * Session details of the signed-in user, as the service returns them.
 */
namespace LanteRex.MobileService.Shared.Model
{
    using Newtonsoft.Json;

    public class SessionInfo
    {
        [JsonProperty("serverVersion")]
        public string ServerVersion { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("userId")]
        public int UserId { get; set; }

        /// <summary>
        /// An int here, while AppUser.SiteId is a string that GoogleAnalytics defaults to "0".
        /// </summary>
        [JsonProperty("siteId")]
        public int SiteId { get; set; }

        /// <summary>
        /// Typed as int rather than bool, so callers test it against a number.
        /// </summary>
        [JsonProperty("isTasksLicensed")]
        public int IsTasksLicensed { get; set; }
    }
}
