using System.Collections;
using System.Linq;

namespace Appccelerate.Formatters
{
    /// <summary>
    /// Formats values for log and diagnostic texts.
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// Joins the items of a collection with the separator; null items are written as "null".
        /// </summary>
        public static string ConvertToString(IEnumerable items, string separator)
        {
            return items == null ? string.Empty : string.Join(separator, items.Cast<object>().Select(item => item?.ToString() ?? "null"));
        }
    }
}
