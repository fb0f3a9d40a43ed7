using LanteRex.MobileService.Shared.Request;

namespace LanteRex.Core.Models
{
    /// <summary>The device description sent with DEVICEINFO.</summary>
    public class AppDeviceInfo
    {
        public string Idiom { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
        public string Type { get; set; }
        public string VersionString { get; set; }

        public PutDeviceInfoRequest ConvertToDeviceInfo() => new PutDeviceInfoRequest
        {
            Idiom = Idiom,
            Manufacturer = Manufacturer,
            Model = Model,
            Name = Name,
            Platform = Platform,
            Type = Type,
            VersionString = VersionString
        };
    }
}
