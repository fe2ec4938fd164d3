using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CALREFEN.Babel
{
    /// <summary>
    /// Class StringExtensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Localizes the specified me.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>System.String.</returns>
        public static string Localize(this string me)
        {
            // Encoded input is decoded first; plain text is looked up by culture name, and null
            // stays null.
            return me.IsEncodedLocalizableText() ? LocalizableText.Decode(me).Localize() : me == null ? null : Babel.GetString(me, Babel.CurrentCulture.ToString());
        }

        /// <summary>
        /// Localizes the format and fills in the arguments.
        /// </summary>
        /// <param name="me">The format to localize.</param>
        /// <param name="args">The values for the format's placeholders.</param>
        /// <returns>System.String.</returns>
        public static string Localize(this string me, params object[] args)
        {
            return string.Format(me.Localize(), args);
        }

        /// <summary>
        /// Fills the arguments into the format in invariant culture.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The values for the format's placeholders.</param>
        /// <returns>System.String.</returns>
        public static string Fi(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Localizes the invariant.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>System.String.</returns>
        public static string LocalizeInvariant(this string me)
        {
            return LocalizeSpecific(me, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Localizes the specific.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>System.String.</returns>
        public static string LocalizeSpecific(this string me, CultureInfo culture)
        {
            if (!me.IsEncodedLocalizableText())
            {
                // Culture is only checked for plain strings; the encoded path passes a null
                // culture on to the decoded text.
                return me == null ? null : Babel.GetString(me, culture?.ToString() ?? throw new ArgumentNullException(nameof(culture)));
            }

            return LocalizableText.Decode(me).LocalizeSpecific(culture);
        }

        /// <summary>
        /// Localizes if is encoded localizable text.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>System.String.</returns>
        public static string LocalizeIfIsEncodedLocalizableText(this string me)
        {
            // Plain strings are returned unchanged, not looked up for translation.
            return me.IsEncodedLocalizableText() ? LocalizableText.Decode(me).Localize() : me;
        }

        /// <summary>
        /// Localizes if is encoded localizable text.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>System.String.</returns>
        public static string LocalizeIfIsEncodedLocalizableText(this string me, CultureInfo culture)
        {
            return me.IsEncodedLocalizableText() ? LocalizableText.Decode(me).LocalizeSpecific(culture) : me;
        }

        /// <summary>
        /// Determines whether [is encoded localizable text] [the specified me].
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns><c>true</c> if [is encoded localizable text] [the specified me]; otherwise, <c>false</c>.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "<Pending>")]
        public static bool IsEncodedLocalizableText(this string me)
        {
            // Null counts as not encoded; the prefix test is ordinal, so it does not depend on
            // culture.
            return me?.StartsWith(LocalizableText.EncodingPrefix, StringComparison.Ordinal) == true;
        }

        /// <summary>
        /// To the localizable text.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <returns>LocalizableText.</returns>
        public static LocalizableText ToLocalizableText(this string me)
        {
            return !me.IsEncodedLocalizableText() ? new LocalizableText(me) : LocalizableText.Decode(me);
        }

        /// <summary>
        /// To the localizable text with format parameters.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <param name="parameters">The format parameters.</param>
        /// <returns>LocalizableText.</returns>
        public static LocalizableText ToLocalizableText(this string me, params object[] parameters)
        {
            return new LocalizableText(me, parameters);
        }

        /// <summary>
        /// Joins path segments to localizable text, separated by " / ".
        /// </summary>
        /// <param name="me">The path segments.</param>
        /// <returns>LocalizableText.</returns>
        public static LocalizableText JoinToLocalizableText(this IEnumerable<string> me)
        {
            return me.JoinToLocalizableText(" / ");
        }

        /// <summary>
        /// Joins to localizable text.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>LocalizableText.</returns>
        public static LocalizableText JoinToLocalizableText(this IEnumerable<string> me, string separator)
        {
            return me.Cast<object>().JoinToLocalizableText(separator);
        }

        /// <summary>
        /// Joins to localizable text.
        /// </summary>
        /// <param name="me">The me.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>LocalizableText.</returns>
        public static LocalizableText JoinToLocalizableText(this IEnumerable<object> me, string separator)
        {
            if (me == null)
            {
                return new LocalizableText();
            }

            var l = me.ToArray();
            if (l.Length == 0)
            {
                return new LocalizableText();
            }

            if (l.Length == 1)
            {
                // A single LocalizableText is returned as the same instance rather than wrapped.
                if (l[0] is LocalizableText t)
                {
                    return t;
                }
            }

            // Builds a format of one placeholder per item, for example three items with ", " give
            // "{0}, {1}, {2}"; the separator is not escaped, so braces in it would break
            // formatting.
            var b = new StringBuilder("{0}");

            for (var i = 1; i < l.Length; i++)
            {
                b.Append(separator + "{" + i + "}");
            }

            // The format is not translated, but LocalizableText items in it are translated when
            // the whole text is localized.
            return new LocalizableText(false, b.ToString(), l);
        }
    }
}
