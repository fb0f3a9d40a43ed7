/*
 * Describes the application; GoogleAnalyticsHelper sends these values as fields an, av, aid, aiid
 * and ds.
 */
using System;

namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public interface IAppData
    {
        string Name { get; set; }
        string Id { get; set; }
        string Version { get; set; }
        string InstallerId { get; set; }
        string DataSource { get; set; }
    }
}
