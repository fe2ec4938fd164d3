using System;
using System.Linq;
using System.Globalization;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.Toolkit;

namespace CALREFEN.UI.WPF.LocalizationHelper
{
    /// <summary>
    /// Extensionmethods for string.
    /// </summary>
    [Obsolete("Use StringExtensions.Localize() from CALREFEN.Common!")]
    public static class StringExtensions
    {
        /// <summary>
        /// Returns a double? value of the string or the nullOrEmptyValue if the string is empty or null value (has default value of the C# nullable).
        /// </summary>
        public static double? ToDoubleAdvanced(this string me, double? nullOrEmptyValue = null,
            NumberStyles parseNumberStyles = NumberStyles.Any)
        {
            // Null and empty input both yield nullOrEmptyValue, while unparseable text yields
            // null, so callers can tell "no input" from "bad input" only if they pass a non-null
            // default.
            if (string.IsNullOrEmpty(me))
                return nullOrEmptyValue;

            // Try to parse it with no language dependencies if we are on the garmerio.
            if (UserInterface.IsGarmerio && double.TryParse(me, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                return parsed;

            // This second attempt uses the caller's number styles with the current localization
            // culture and runs whenever the invariant attempt is skipped or fails.
            if (double.TryParse(me, parseNumberStyles, LocalizeDictionary.Instance.Culture, out parsed))
                return parsed;

            return null;
        }
    }
}
