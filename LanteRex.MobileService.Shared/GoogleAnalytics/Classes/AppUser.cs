/*
 * Holds the user identity and analytics switch read by GoogleAnalytics, which replaces a blank
 * SiteId with "0".
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public class AppUser : IAppUser
    {
        public string CognitoUserId { get; set; }
        public string SiteId { get; set; }

        public bool SupportAnalytics { get; set; }
        public IAppData Application { get; set; }
    }
}
