/*
 * Turns filter-changer configuration text into FilterChangerUsage values. ToFilterChangerUsage
 * builds a lowercase lookup table on its first call and then matches a trimmed, lowercased key
 * against it. FilterChangerPosToUsages splits a configuration string on "filter=" or "auto="
 * markers, which may carry digits, and returns the text before the first marker as the prefix. It
 * collects each comma-separated usage once, in order of first appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CALREFEN.Babel;
using CALREFEN.Driver.Exceptions;
using System.ComponentModel;

namespace CALREFEN.Driver.Constants
{
    /// <summary>
    /// Helper method for converting FilterChangerUsage to string and the other way around.
    /// </summary>
    public static class FilterChangerUsageExtensions
    {
        /// <summary>
        /// Filled on the first call and reused by every later call.
        /// </summary>
        static Dictionary<string, FilterChangerUsage> _descriptions;

        /// <summary>
        /// Converts the usage as key to proper enum value.
        /// </summary>
        /// <param name="usageAsKey">The usage as key.</param>
        /// <returns>Value for usageAsKey if possible. Throws exception otherwise.</returns>
        public static FilterChangerUsage ToFilterChangerUsage(this string usageAsKey)
        {
            FilterChangerUsage result;

            if (_descriptions == null)
            {
                _descriptions = new Dictionary<string, FilterChangerUsage>();
                foreach (FilterChangerUsage value in Enum.GetValues(typeof(FilterChangerUsage)))
                {
                    var javaStyle = value.ToString();
                    var descriptions = typeof(FilterChangerUsage).GetField(javaStyle).GetCustomAttributes(typeof(DescriptionAttribute), false);
                    // A description attribute takes precedence over the enum member name.
                    var dotNetStyle = descriptions.Length > 0 ? ((LocalizedDescriptionAttribute) descriptions[0]).NonLocalizedDescription : javaStyle;
                    // For example, a description "FILTERCHANGER_ABC" becomes the key "abc".
                    dotNetStyle = dotNetStyle.ToLower().Replace("filterchanger_", "");
                    // Dictionary.Add throws if two members produce the same key.
                    _descriptions.Add(dotNetStyle, value);
                }
            }

            if (_descriptions.TryGetValue(usageAsKey.Trim().ToLower(), out result))
            {
                return result;
            }

            throw new DataServiceException("Unknown filter changer usage key: " + usageAsKey);
        }

        public static List<FilterChangerUsage> FilterChangerPosToUsages(this string config, out string prefix)
        {
            var result = new List<FilterChangerUsage>();

            // A null config stays null, so the prefix is null and an empty list is returned.
            config = config?.Trim();
            prefix = config;

            if (string.IsNullOrEmpty(config))
            {
                return result;
            }

            // Because the pattern has a capture group, the captured word is kept in the result.
            // For example, "X filter1=a, b auto=c" splits into "X", "filter", "a, b", "auto", "c".
            // A config that starts with a marker gives an empty prefix.
            var parts = Regex.Split(config, @"\s*(filter|auto)\d*\s*=\s*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            for (int i = 0; i < parts.Length; i++)
            {
                if (i == 0)
                {
                    prefix = parts[i];
                    continue;
                }

                if (string.Compare(parts[i], "filter", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                    string.Compare(parts[i], "auto", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    continue;
                }

                // Removing spaces turns "a, b" into "a,b" before the comma split.
                string usagesAsString = parts[i].Replace(" ", "");

                if (string.IsNullOrEmpty(usagesAsString))
                {
                    continue;
                }

                // An unknown key throws from ToFilterChangerUsage and aborts the whole parse.
                foreach (var usage in usagesAsString.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.ToFilterChangerUsage()))
                {
                    // Repeated usages are dropped, so the first occurrence decides the order.
                    if (!result.Contains(usage))
                    {
                        result.Add(usage);
                    }
                }
            }

            return result;
        }
    }
}
