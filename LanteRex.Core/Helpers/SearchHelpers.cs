/*
 * Builds keyword and index-value search requests and the from/to dates of each date option. Keeps
 * two process-wide static stores: the search arguments last used for a caller's key, and
 * index-value results that each expire 30 minutes after they are stored. Both stores last until
 * their ClearCache is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.Core.Helpers
{
    /// <summary>Builds search requests and date ranges, and remembers the arguments of index-value searches.</summary>
    public static class SearchHelpers
    {
        /// <summary>The most results the service returns for one search.</summary>
        public const int MaxResults = 100;

        /// <summary>
        /// Keyed by a string the caller chooses; a later Set for the same key replaces the earlier
        /// arguments.
        /// </summary>
        private static readonly Dictionary<string, UsedSearchArgs> IndexValueSearchArgs = new Dictionary<string, UsedSearchArgs>();

        /// <summary>
        /// A keyword search matches values that contain the keyword.
        /// </summary>
        public static SearchRequest GetKeywordSearchRequest(Cabinet cabinet, string keyword) => new SearchRequest
        {
            Cabinet = cabinet,
            Keyword = keyword,
            SearchTermOperator = StringSearchOperators.ValueContains
        };

        /// <summary>
        /// An index-value search matches the exact value. The cabinet is rebuilt from the
        /// preference's Id and name.
        /// </summary>
        public static SearchRequest GetIndexValueSearchRequest(PreferredIndexes keyIndex, KeyIndexValue value, string keyword) => new SearchRequest
        {
            Cabinet = new Cabinet { Id = keyIndex.CabinetId, Name = keyIndex.CabinetName },
            IndexNn = keyIndex.Index,
            IndexValue = value.IndexValue,
            Keyword = keyword,
            SearchTermOperator = StringSearchOperators.ValueEquals
        };

        /// <summary>
        /// The eight options in this fixed order, each holding its range as it is computed now.
        /// </summary>
        public static IEnumerable<SearchDateOptions> SearchDateOptionRepo(string selectedDisplayName) =>
            new[]
            {
                DisplayNames.ThisWeek, DisplayNames.LastWeek, DisplayNames.ThisMonth, DisplayNames.LastMonth,
                DisplayNames.Last30days, DisplayNames.Last90days, DisplayNames.ThisYear, DisplayNames.All
            }.Select(name =>
            {
                var option = new SearchDateOptions(name, selectedDisplayName);
                var range = GetDateRange(option);
                option.FromDateString = range[0];
                option.ToDateString = range[1];
                return option;
            }).ToList();

        /// <summary>From and to dates ("yyyy-MM-dd", inclusive) of a date option; empty for "All".</summary>
        public static string[] GetDateRange(SearchDateOptions option)
        {
            var today = DateTime.Today;
            // Steps back to Monday: Sunday (0) gives (0+6)%7 = 6 days back, and Wednesday (3)
            // gives 2.
            var weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var monthStart = new DateTime(today.Year, today.Month, 1);
            DateTime from, to = today;
            switch (option?.DisplayName)
            {
                case DisplayNames.ThisWeek: from = weekStart; break;
                // From the Monday to the Sunday before this week.
                case DisplayNames.LastWeek: from = weekStart.AddDays(-7); to = weekStart.AddDays(-1); break;
                case DisplayNames.ThisMonth: from = monthStart; break;
                // From the first to the last day of the previous month, whatever its length.
                case DisplayNames.LastMonth: from = monthStart.AddMonths(-1); to = monthStart.AddDays(-1); break;
                // Counts back 30 days from today, so with both ends included the range covers 31
                // days.
                case DisplayNames.Last30days: from = today.AddDays(-30); break;
                case DisplayNames.Last90days: from = today.AddDays(-90); break;
                case DisplayNames.ThisYear: from = new DateTime(today.Year, 1, 1); break;
                // "All", a null option and any name not listed all give two empty strings, which
                // means no date limit.
                default: return new[] { string.Empty, string.Empty };
            }
            return new[] { from.ToString("yyyy-MM-dd"), to.ToString("yyyy-MM-dd") };
        }

        public static void SetIndexValueSearchArgs(string key, UsedSearchArgs args) => IndexValueSearchArgs[key] = args;

        /// <summary>
        /// An unknown key gives new empty arguments without storing them.
        /// </summary>
        public static UsedSearchArgs GetIndexValueSearchArgs(string key) =>
            IndexValueSearchArgs.TryGetValue(key, out var args) ? args : new UsedSearchArgs();

        public static void ClearCache() => IndexValueSearchArgs.Clear();

        /// <summary>
        /// Reaching exactly the cap counts as reached, since the service returns no more than that.
        /// </summary>
        public static bool IsMaxResultsReached(int count) => count >= MaxResults;

        /// <summary>
        /// Singular only for exactly one: "1 item found", "0 items found".
        /// </summary>
        public static string GetItemsFoundText(int count) => $"{count} {(count == 1 ? "item" : "items")} found";
    }

    /// <summary>Index-value search results kept for 30 minutes, keyed by everything the search asked for.</summary>
    public static class TemporaryCachedSearchResults
    {
        private static readonly Dictionary<string, KeyValuePair<DateTime, List<FileItemDto>>> Results =
            new Dictionary<string, KeyValuePair<DateTime, List<FileItemDto>>>();

        /// <summary>
        /// Cabinet Id, index, value, keyword and date option joined with "|". A null cabinet leaves
        /// its part empty, and two requests that differ only in other fields share an entry.
        /// </summary>
        private static string Key(SearchRequest r) =>
            $"{r.Cabinet?.Id}|{r.IndexNn}|{r.IndexValue}|{r.Keyword}|{r.DateRangeDisplayName}";

        /// <summary>
        /// The expiry is stored with the results. Null results are cached as an empty list, and
        /// storing again for the same key restarts the 30 minutes.
        /// </summary>
        public static void Add(SearchRequest request, FileItemDto[] results) =>
            Results[Key(request)] = new KeyValuePair<DateTime, List<FileItemDto>>(DateTime.Now.AddMinutes(30), (results ?? new FileItemDto[0]).ToList());

        public static bool TryGet(SearchRequest request, out List<FileItemDto> results)
        {
            results = new List<FileItemDto>();
            // On a miss the out list is empty, not null.
            if (!Results.TryGetValue(Key(request), out var entry)) return false;
            if (entry.Key < DateTime.Now)
            {
                // Expired entries are removed only when looked up; unread ones stay until
                // ClearCache.
                Results.Remove(Key(request));
                return false;
            }
            // A new list is returned, so callers can change it without changing the cached entry.
            results = entry.Value.ToList();
            return true;
        }

        public static void ClearCache() => Results.Clear();
    }
}
