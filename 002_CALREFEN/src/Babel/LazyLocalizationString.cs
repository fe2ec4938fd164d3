namespace CALREFEN.Babel
{
    using System;
    using Common.Extensions;

    public class LazyLocalizationString : IEquatable<LazyLocalizationString>
    {
        public string LocalizationString { get; }

        private object _localizedValue;
        /// <summary>
        /// Evaluated on first read and then cached; encoded text becomes a LocalizableText, any
        /// other string is returned as it is.
        /// </summary>
        public object LocalizedValue => _localizedValue ?? (_localizedValue = LocalizationString.IsEncodedLocalizableText() ? LocalizationString.ToLocalizableText() : (object)LocalizationString);

        public LazyLocalizationString(string localizationString = null)
        {
            LocalizationString = localizationString;
        }

        public LazyLocalizationString(LocalizableText localizedValue)
        {
            // When built from a LocalizableText, the key string is empty, so Equals and
            // GetHashCode rely on the localized value.
            LocalizationString = string.Empty;
            _localizedValue = localizedValue;
        }

        public override int GetHashCode()
        {
            // All instances built from a LocalizableText share the hash of the empty string, even
            // when their values differ.
            return LocalizationString?.GetHashCode() ?? 0;
        }

        public override bool Equals(object obj)
        {
            var other = obj as LazyLocalizationString;
            return other != null ? Equals(other) : ReferenceEquals(obj, this);
        }

        public bool Equals(LazyLocalizationString other)
        {
            // NOTE: For backwards compatibility, if the strings are equal, we will say that we are equal to.
            //       If the strings are not equal, but the localized values are equal, we will say that are equal,
            //       but for backwards compatibility, we should (probably) return only the string.
            return (!string.IsNullOrEmpty(LocalizationString) && !string.IsNullOrEmpty(other.LocalizationString) && (LocalizationString == other.LocalizationString)) || Equals(LocalizedValue, other.LocalizedValue);
        }

        public override string ToString()
        {
            // An instance with no string and no value prints as empty and does not evaluate
            // anything.
            return string.IsNullOrEmpty(LocalizationString) && _localizedValue == null ? string.Empty : LocalizedValue.ToString();
        }

        public static bool operator ==(LazyLocalizationString l, LazyLocalizationString r)
        {
            if (ReferenceEquals(l, null) && ReferenceEquals(r, null))
                return true;
            if (ReferenceEquals(l, null) || ReferenceEquals(r, null))
                return false;
            return ReferenceEquals(l, r) || l.Equals(r);
        }

        public static bool operator !=(LazyLocalizationString l, LazyLocalizationString r)
        {
            return !(l == r);
        }
    }
}
