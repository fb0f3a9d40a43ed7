using System;

namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    /// <summary>
    /// Object to hold data about a user event for Google analytics
    /// </summary>
    public class UserEvent
    {
        /// <summary>
        /// Event fields; Value is null when the event carries no number.
        /// </summary>
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public int? Value { get; set; }
    }
}
