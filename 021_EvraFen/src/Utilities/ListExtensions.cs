using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Utilities
{
    /// <summary>
    /// The string helpers below join the items of a list into one text.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Creates the character separated string.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="stringIfListIsEmpty">The string if list is empty.</param>
        /// <param name="separator">The separator.</param>
        /// <returns></returns>
        public static string CreateCharacterSeparatedString(this List<string> list, string stringIfListIsEmpty, string separator = ", ")
        {
            // Null and empty lists both give the fallback text; a list with only blank items gives
            // an empty string instead.
            if (list == null || list.Count <= 0)
            {
                return stringIfListIsEmpty;
            }

            string result = string.Empty;
            bool first = true;
            foreach (string item in list)
            {
                // Blank and whitespace items are skipped and add no separator.
                if (!string.IsNullOrWhiteSpace(item))
                {
                    result += first ? item : separator + item;
                    first = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Transforms a list containing any amount of strings into a human readable sentence
        /// </summary>
        /// <example>_resultList = {a, b, c}_ => result = "a, b und c"</example>
        /// <param name="list"></param>
        /// <param name="textIfListIsEmpty">What will be returned if the list is empty?</param>
        /// <param name="intermediateConnectionString">Connection string, e. g. ", "</param>
        /// <param name="lastConnectionString">Last connection string, e. g. " und " (needs to include spaces if wanted!)</param>
        public static string CreateHumanReadableString(this List<string> list, string textIfListIsEmpty = null, string intermediateConnectionString = ", ", string lastConnectionString = " und ")
        {
            // Unlike CreateCharacterSeparatedString, a null list throws here and blank items are
            // kept.
            if (list.Count <= 0)
            {
                return textIfListIsEmpty;
            }
            var result = list[0];
            for (var i = 1; i < list.Count; i++)
            {
                if (i < (list.Count - 1))
                {
                    result = result + intermediateConnectionString + list[i];
                }
                else
                {
                    // Only the last item gets lastConnectionString, e.g. {a, b, c} gives "a, b und
                    // c"; with two items only that string is used: "a und b".
                    result = result + lastConnectionString + list[i];
                }
            }
            return result;
        }
    }
}
