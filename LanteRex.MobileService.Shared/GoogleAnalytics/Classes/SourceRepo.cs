/*
 * Values for the source dimension, which TrackEvent sends as cd2 through
 * CustomDefinitions.SourceDimension, grouped by screen area.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    /// <summary>
    /// Source dimension of the event. ex cd2
    /// </summary>
    public static class SourceRepo
    {
        public static readonly string RecentDocument = "Recents";

        //Intray
        public static readonly string MyIntray = "MyIntray";
        public static readonly string UserIntray = "UserIntray";
        public static readonly string GroupIntray = "GroupIntray";

        //Search
        public static readonly string KeywordSearch = "KeywordSearch";
        public static readonly string KeyIndexSearch = "KeyIndexSearch";

        // Task
        public static readonly string TaskDetails = "TaskDetails";

        /// <summary>
        /// Empty, so TrackEvent's whitespace check leaves cd2 out when this is chosen as the
        /// source.
        /// </summary>
        public static readonly string Undefined = string.Empty;
    }
}
