/*
 * Defines a preference record that is read and written as JSON with camelCase names and ties a
 * cabinet to an index number and label, plus fixed number-and-name pairs for choices that are not
 * real indexes.
 */
using Newtonsoft.Json;

namespace LanteRex.Core.Models
{
    public class PreferredIndexes
    {
        [JsonProperty("cabinetId")] public int CabinetId { get; set; }
        [JsonProperty("cabinetName")] public string CabinetName { get; set; }
        [JsonProperty("indexLabel")] public string IndexLabel { get; set; }
        [JsonProperty("index")] public int Index { get; set; }
        [JsonProperty("preferenceType")] public int PreferenceType { get; set;}
    }

    public static class NonIndexPreferences
    {
        /// <summary>
        /// Each choice pairs a number no greater than zero with its display name, so a
        /// SearchRequest given one of these as IndexNn reports IsKeywordSearch.
        /// </summary>
        public static int NoneIndexNumber = -100;
        public static string NoneDisplayName = "None";

        public static int LastModifiedDateIndexNumber = -25;
        public static string LastModifiedDateDisplayName = "Last Modified Date";

        public static int EntryDateIndexNumber = -20;
        public static string EntryDateDisplayName = "Entry Date";

        public static int OriginalFileNameIndexNumber = 0;
        public static string OriginalFileNameDisplayName = "Original File Name";
    }
}
