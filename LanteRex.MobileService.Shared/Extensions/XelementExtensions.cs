using System;
using System.Linq;
using System.Xml.Linq;

namespace LanteRex.MobileService.Shared.Extensions
{
    public static class XelementExtensions
    {
        /// <summary>
        ///     Gets the element value as an int
        /// </summary>
        /// <param name="element">XElement we are reading from</param>
        /// <param name="key">Key to retrieve</param>
        /// <returns>Integer value</returns>
        public static int GetIntValue(this XElement element, string key)
        {
            // Returns 0 both when the element is missing and when its text is not an integer, e.g.
            // "abc" or "2147483648".
            var result = 0;
            var child = element.Element(key);
            if (child != null)
            {
                int.TryParse(child.Value, out result);
            }
            return result;
        }

        /// <summary>
        /// Returns string.Empty when the element is missing; an empty element also yields
        /// string.Empty.
        /// </summary>
        public static string GetStringValue(this XElement element, string key)
        {
            var result = string.Empty;
            var value = element.Element(key);
            if (value != null)
            {
                result = value.Value;
            }
            return result;
        }

        /// <summary>
        /// Get element as DateTime
        /// </summary>
        public static DateTime GetDateValue(this XElement element, string key)
        {
            // DateTime.MinValue means missing or unparsable; TryParse also sets it on failure.
            // Parsing uses the current culture.
            var result = DateTime.MinValue;
            var date = element.Element(key);
            if (date != null)
            {
                DateTime.TryParse(date.Value, out result);
            }
            return result;
        }

    }
}
