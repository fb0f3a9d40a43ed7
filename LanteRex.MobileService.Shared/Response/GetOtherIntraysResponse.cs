namespace LanteRex.MobileService.Shared.Response
{
    using Newtonsoft.Json;

    /// <summary>
    /// GetOtherIntraysResponse.
    /// </summary>
    public class GetOtherIntraysResponse
    {
        /// <summary>
        /// Gets or sets IntraysProfiles.
        /// </summary>
        [JsonProperty("results")]
        public OtherIntray[] IntraysProfiles { get; set; }
    }

    /// <summary>
    /// No JsonProperty names here, so the JSON keys must match the property names as the serializer
    /// resolves them.
    /// </summary>
    public class OtherIntray
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets IsFavorite.
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// An enum value; what goes on the wire depends on the serializer's enum settings.
        /// </summary>
        public IntrayType IntrayType { get; set; }

        public int IntrayFolderId { get; set; }

        /// <summary>
        /// False marks an in-tray that is listed but whose contents the user may not open.
        /// </summary>
        public bool CanView { get; set; }
    }
}
