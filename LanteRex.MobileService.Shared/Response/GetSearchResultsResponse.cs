using LanteRex.MobileService.Shared.Model;
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Response
{
    /// <summary>
    /// GetSearchResultsResponse.
    /// </summary>
    public class GetSearchResultsResponse
    {        
        /// <summary>
        /// Gets or sets SearchResults.
        /// </summary>
        [JsonProperty("results")]
        public FileItemDto[] SearchResults { get; set; }
    }
}
