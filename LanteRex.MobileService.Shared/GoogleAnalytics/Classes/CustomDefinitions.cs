/*
 * Holds extra values that GoogleAnalytics.TrackEvent adds to an event; blank dimensions, and a
 * metric of zero or less, are left out of the hit.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public class CustomDefinitions
    {
        public string SourceDimension { get; set; }

        public string ViewTypeDimension { get; set; }

        public int TimeToCompleteMetric { get; set; }
    }

    public class CustomMetric
    {
        public string Source { get; set; }
        public int TimeToComplete { get; set; }
    }

}
