/*
 * A settable implementation of IAppData, whose five values GoogleAnalyticsHelper sends as
 * application fields.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public class GoAppData : IAppData
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Version { get; set; }
        public string InstallerId { get; set; }
        public string DataSource { get; set; }
    }
}
