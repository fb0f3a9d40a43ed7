/*
 * Holds labels for whether a viewed document came from the cache or was downloaded.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public static class DocumentViewTypes
    {
        public static readonly string FromCache = "Cache";
        public static readonly string Downloaded = "Download";
    }
}
