namespace LanteRex.MobileService.Shared.Response
{
    using Model;
    using Newtonsoft.Json;

    /// <summary>
    /// GetFileItemsResponse.
    /// </summary>
    public class GetFileItemsResponse
    {
        /// <summary>
        /// Gets or sets IntrayName.
        /// </summary>
        [JsonProperty("intrayName")]
        public string IntrayName { get; set; }

        /// <summary>
        /// Gets or sets Files.
        /// </summary>
        [JsonProperty("results")]
        public FileItemDto[] Files { get; set; }
    }
}
