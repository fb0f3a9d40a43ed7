namespace LanteRex.Core.Models
{
    /// <summary>The date option and keyword last used for an index-value search; "All" by default.</summary>
    public class UsedSearchArgs
    {
        public SearchDateOptions SearchDateOptions { get; set; } = new SearchDateOptions(DisplayNames.All, DisplayNames.All);
        public string Keyword { get; set; }
    }
}
