using System;

namespace CALREFEN.Babel
{
    /// <summary>
    /// Class LazyLocalizationString.
    /// Implements the <see cref="System.IEquatable{CALREFEN.Babel.LazyLocalizationString}" />
    /// </summary>
    /// <seealso cref="System.IEquatable{CALREFEN.Babel.LazyLocalizationString}" />
    public class LazyLocalizationString : IEquatable<LazyLocalizationString>
    {
        /// <summary>
        /// The localized value
        /// </summary>
        private object _localizedValue;

        /// <summary>
        /// Gets the localization string.
        /// </summary>
        /// <value>The localization string.</value>
        public string LocalizationString { get; }

        /// <summary>
        /// Gets the localized value.
        /// </summary>
        /// <value>The localized value.</value>
        public object LocalizedValue
        {
            get
            {
                // Decodes at most once; the result is cached, so later reads skip the serializer.
                // A null LocalizationString stays null and is decoded again on each read.
                return _localizedValue ?? (_localizedValue = LocalizationString.IsEncodedLocalizableText() ? LocalizationString.ToLocalizableText() : LocalizationString);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyLocalizationString"/> class.
        /// </summary>
        /// <param name="localizationString">The localization string.</param>
        public LazyLocalizationString(string localizationString = null)
        {
            LocalizationString = localizationString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyLocalizationString"/> class.
        /// </summary>
        /// <param name="localizedValue">The localized value.</param>
        public LazyLocalizationString(LocalizableText localizedValue)
        {
            // An empty LocalizationString marks an instance built from a LocalizableText; Equals,
            // ToString and GetLocalizableString rely on that.
            LocalizationString = string.Empty;
            _localizedValue = localizedValue;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Hash uses only LocalizationString, so every instance built from a LocalizableText
            // hashes to the same value of the empty string.
            return LocalizationString?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // For any other type the fallback is reference equality.
            return obj is LazyLocalizationString other ? Equals(other) : obj == this;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns><c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.</returns>
        public bool Equals(LazyLocalizationString other)
        {
            // Two non-empty strings compare by text alone; otherwise the lazily computed values
            // are compared, which forces decoding on both sides.
            return (!string.IsNullOrEmpty(LocalizationString) && !string.IsNullOrEmpty(other?.LocalizationString) && LocalizationString == other?.LocalizationString) || Equals(LocalizedValue, other?.LocalizedValue);
        }

        /// <summary>
        /// Returns a <see cref="string" /> of the localization.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents the localization.</returns>
        public override string ToString()
        {
            // Avoids touching LocalizedValue when nothing is set, since LocalizedValue.ToString
            // would throw on a null string.
            return !string.IsNullOrEmpty(LocalizationString) || _localizedValue != null ? LocalizedValue.ToString() : string.Empty;
        }

        /// <summary>
        /// Gets the localizable string.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetLocalizableString()
        {
            // Prefers the original string; for instances built from a LocalizableText it
            // re-encodes the value so it can be stored and decoded later.
            return string.IsNullOrEmpty(LocalizationString) ? LocalizedValue is LocalizableText l ? l.Encode() : LocalizedValue?.ToString() ?? string.Empty : LocalizationString;
        }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="l">The l.</param>
        /// <param name="r">The r.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(LazyLocalizationString l, LazyLocalizationString r)
        {
            if ((ReferenceEquals(l, null)) && (ReferenceEquals(r, null)))
            {
                return true;
            }
            if ((ReferenceEquals(l, null)) || (ReferenceEquals(r, null)))
            {
                return false;
            }
            if (ReferenceEquals(l, r))
            {
                return true;
            }

            return l.Equals(r);
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="l">The l.</param>
        /// <param name="r">The r.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(LazyLocalizationString l, LazyLocalizationString r)
        {
            return !(l == r);
        }
    }
}
