/*
 * A user whose CognitoUserId, SiteId and Application fill GoogleAnalyticsHelper's per-hit fields.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public interface IAppUser
    {
       string CognitoUserId { get; set; }
       string SiteId { get; set; }
       bool SupportAnalytics { get; set; }
       IAppData Application { get; set; }        
    }
}
