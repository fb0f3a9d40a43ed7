/*
 * Describes a document search within a cabinet, either by keyword or by an index value with a
 * string operator, optionally bounded by date strings. The file also holds the date-range choices
 * and the operator codes used to fill such a request in.
 */
using LanteRex.MobileService.Shared.Model;

namespace LanteRex.Core.Models
{
    public class SearchRequest
    {
        public Cabinet Cabinet { get; set; }
        public string Keyword { get; set; }
        public int IndexNn { get; set; }
        public string IndexValue { get; set; }
        /// <summary>
        /// IndexNn decides the kind of search, and zero or less means keyword. A positive IndexNn
        /// with a blank IndexValue, such as IndexNn 3 and "  ", is neither kind.
        /// </summary>
        public bool IsKeywordSearch => IndexNn <= 0;
        public bool IsIndexValueSearch => IndexNn > 0 && !string.IsNullOrWhiteSpace(IndexValue);
        public string SearchTermOperator { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string DateRangeDisplayName { get; set; }
    }

    public static class StringSearchOperators
    {
        public static string ValueEquals => "eq";
        public static string ValueContains => "cn";
        public static string ValueStartsWith => "sw";
        public static string ValueEndsWith => "ew";
    }

    public class SearchDateOptions
    {
        /// <summary>
        /// IsSelected is true only when the names match exactly. With the default null selection,
        /// any non-null name starts unselected.
        /// </summary>
        public SearchDateOptions(string displayName, string selectedOptionDisplayName = null)
        {
            DisplayName = displayName;
            IsSelected = displayName == selectedOptionDisplayName;
        }

        public string DisplayName { get; set; }
        public string FromDateString { get; set; }
        public string ToDateString { get; set; }
        public bool IsSelected { get; set; }
    }

    public class DisplayNames
    {
        public const string ThisWeek = "This Week";
        public const string LastWeek = "Last Week";
        public const string ThisMonth = "This Month";
        public const string LastMonth = "Last Month";
        public const string Last30days = "Last 30 days";
        public const string Last90days = "Last 90 days";
        public const string ThisYear = "This Year";
        public const string All = "All";
    }
}
