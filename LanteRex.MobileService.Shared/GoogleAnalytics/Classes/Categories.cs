/*
 * Event category names for tracking; because they are static readonly, callers read these values
 * at run time instead of copying them in.
 */
namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    /// <summary>
    /// Categories of the events.
    /// </summary>
    public static class Categories
    {
        public static readonly string Document = "Document";
        public static readonly string Intray = "Intray";
        public static readonly string Search = "Search";
        public static readonly string Task = "Task";
    }
}
