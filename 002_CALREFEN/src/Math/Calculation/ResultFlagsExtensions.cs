/*
 * Turns result flags into a localized validity text for naming patterns, in a given culture or the
 * current one.
 */
using System.Globalization;
using CALREFEN.Babel;

namespace CALREFEN.Math.Calculation
{
    public static class ResultFlagsExtensions
    {
        public static string ToNamingPatternValidityInfo(this ResultFlags m, CultureInfo culture)
        {
            // Invalid is checked before Unsafe, so a result with both flags reports only invalid.
            // With neither flag the text is empty.
            if (m.HasFlag(ResultFlags.Invalid))
                return "ResultIsInvalid".LocalizeSpecific(culture);
            if (m.HasFlag(ResultFlags.Unsafe))
                return "ResultIsUnsafe".LocalizeSpecific(culture);
            return string.Empty;
        }

        public static string ToNamingPatternValidityInfoCurrentCulture(this ResultFlags m)
        {
            // Uses the culture held by Babel at the moment of the call.
            return m.ToNamingPatternValidityInfo(Babel.Babel.CurrentCulture);
        }
    }
}
