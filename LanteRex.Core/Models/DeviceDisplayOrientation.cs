/*
 * Display orientation values, with Unknown as the default zero value.
 */
namespace LanteRex.Core.Models
{
    public enum DeviceDisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }
}
