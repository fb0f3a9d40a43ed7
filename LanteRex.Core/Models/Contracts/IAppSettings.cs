/*
 * Declares app settings: a cloud storage location and a client-settings-loaded flag.
 */
using LanteRex.Core.Constants;

namespace LanteRex.Core.Models.Contracts
{
    public interface IAppSettings
    {
        CloudStorageLocationStruct CloudStorageLocation { get; set; }
        bool IsClientSettingsLoaded { get; set; }
    }
}
