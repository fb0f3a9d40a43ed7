/*
 * Recently used values of folder indexes, each with its folder, index number and time of last use.
 */
using System;
using Newtonsoft.Json;
using LanteRex.MobileService.Shared.Model;

namespace LanteRex.MobileService.Shared.Response
{
    [JsonObject]
    public class GetRecentIndexesResponse
    {
        [JsonProperty("keyIndexValues")]
        public KeyIndexValue[] KeyIndexValues { get; set; }
    }

    public class KeyIndexValue
    {
        [JsonProperty("folderId")]
        public int FolderId { get; set; }

        [JsonProperty("indexNumber")]
        public int IndexNumber { get; set; }

        [JsonProperty("indexValue")]
        public string IndexValue { get; set; }

        /// <summary>
        /// Not nullable, so a value missing from the reply reads as DateTime.MinValue.
        /// </summary>
        [JsonProperty("lastUsedDate")]
        public DateTime LastUsedDate { get; set; }
    }
}
