/*
 * Maps the device's main display orientation, read through Xamarin.Essentials, onto the app's own
 * DeviceDisplayOrientation values, for platform subclasses that hand a document path on to the
 * core platform service.
 */
using LanteRex.Core.Models;
using LanteRex.Core.Services;
using Xamarin.Essentials;

namespace LanteRex.Services
{
    public abstract class BasePlatformService : CorePlatformService
    {
        protected BasePlatformService(string documentPath) : base(documentPath)
        {
        }

        public override DeviceDisplayOrientation DeviceDisplayOrientation 
        {
            get
            {
                switch (DeviceDisplay.MainDisplayInfo.Orientation)
                {
                    case DisplayOrientation.Landscape:
                        return DeviceDisplayOrientation.Landscape;
                    case DisplayOrientation.Portrait:
                        return DeviceDisplayOrientation.Portrait;
                    // Any other reported orientation, such as Unknown, becomes Unknown rather than
                    // raising an error.
                    default:
                        return DeviceDisplayOrientation.Unknown;
                }
            }
        }

        public override DeviceDisplayOrientation GetCurrentDisplayOrientation()
        {
            // The display is read again on every call, so the result follows a rotation.
            return this.DeviceDisplayOrientation;
        }

        /// <summary>
        /// Callers get an empty string here, not null.
        /// </summary>
        public override string IconsPath => string.Empty;
    }
}
