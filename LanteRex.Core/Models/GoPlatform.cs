namespace LanteRex.Core.Models
{
    /// <summary>
    /// Platform enum
    /// </summary>
    public enum GoPlatform
    {
        /// <summary>
        /// Unknown is the default zero value when no platform is set.
        /// </summary>
        Unknown,
        Android,
        iOS,
        WPF
    }
}
