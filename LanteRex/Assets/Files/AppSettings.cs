/*
 * Persists the cloud storage location as one string in the cross-platform settings store and wraps
 * it in a CloudStorageLocationStruct on each read. IsClientSettingsLoaded is held only in memory.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using LanteRex.Core.Constants;
using LanteRex.Core.Models;
using LanteRex.Core.Models.Contracts;

namespace LanteRex.Assets.Files
{
	public class AppSettings : IAppSettings
	{
		public CloudStorageLocationStruct CloudStorageLocation
		{
			get => new CloudStorageLocationStruct(Location);
			set => Location = value.Location;
		}

		public bool IsClientSettingsLoaded { get; set; }

		private ISettings AppSettingsFile => CrossSettings.Current;

		private string Location
		{
			// When no value has been saved, reads fall back to the UsGov location.
			get => AppSettingsFile.GetValueOrDefault(nameof(Location), CloudStorageLocationStruct.UsGov.Location);
			set => AppSettingsFile.AddOrUpdateValue(nameof(Location), value);
		}
	}
}
