using LanteRex.MobileService.Shared.Request;

namespace LanteRex.Core.Models
{
    /// <summary>The device description the platform gives, sent as it is with DEVICEINFO.</summary>
    public class AppDeviceInfo : PutDeviceInfoRequest
    {
        public PutDeviceInfoRequest ConvertToDeviceInfo() => this;
    }
}
