/*
 * Turns a URL into a dictionary of properties. The URL must begin with the head that
 * RegistrationUtility builds from the prefix, and it carries key=value pairs separated by
 * semicolons after that head.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvraFen.Utilities
{
    public abstract class UrlUtilily
    {
        /// <summary>
        /// For a URL of the form head + "a=1; b=2//", this returns a → 1 and b → 2.
        /// </summary>
        public static Dictionary<string, string> GetPropertiesFromUrl(string urlPrefix, string url)
        {
            // The prefix check ignores case, and a mismatch throws ArgumentException with both the
            // URL and the expected head in the message.
            if (!url.StartsWith(RegistrationUtility.GetUrlHead(urlPrefix), true, CultureInfo.CurrentCulture))
                throw new ArgumentException("Wrong URL '" + url + "'. URL must start with '" + RegistrationUtility.GetUrlHead(urlPrefix) + "'");

            var regex = new Regex("^" + RegistrationUtility.GetUrlHead(urlPrefix), RegexOptions.IgnoreCase);
            url = regex.Replace(url, string.Empty);

            // Trailing slashes are removed so they do not end up in the last value.
            var regex2 = new Regex("/*$", RegexOptions.IgnoreCase);
            url = regex2.Replace(url, string.Empty);

            var properties = new Dictionary<string, string>();
            foreach (var propertyString in url.Trim().Split(';'))
            {
                // Pairs without '=' are skipped, and anything after a second '=' is dropped, so
                // "a=b=c" stores a → b. A repeated key makes Dictionary.Add throw.
                var split = propertyString.Trim().Split('=');
                if (split.Length >= 2)
                    properties.Add(split[0].Trim(), split[1].Trim());
            }

            return properties;
        }
    }
}
