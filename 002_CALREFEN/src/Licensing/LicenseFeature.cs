/*
 * Represents a licensed feature as a name and version pair that compares by value, so separately
 * created instances with equal text count as the same feature.
 */
using System;

namespace CALREFEN.Licensing
{
    internal partial class LicenseFeature
    {
        internal const int FeatureNameMaxLength = 30;
        private static readonly char[] InvalidFeatureNameCharacters = { '|', ';', '\t', ' ' };
        private const string FeatureNamePrefix = "MI_OSS_";
        private const int FeatureVersionMaxLength = 4;

        internal LicenseFeature(string name, string version)
        {
            VerifyFeature(name, version);
            Name = name;
            Version = version;
        }

        internal string Name { get; }
        internal string Version { get; }

        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is LicenseFeature other))
                return false;

            return other.Name == Name && other.Version == Version;
        }

        /// <summary>
        /// Static object.Equals handles null on either side and then calls the Equals override;
        /// writing first == second here would call this operator again without end.
        /// </summary>
        public static bool operator ==(LicenseFeature first, LicenseFeature second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(LicenseFeature first, LicenseFeature second)
        {
            return !Equals(first, second);
        }

        /// <summary>
        /// Multiplication binds tighter than XOR, so the name hash is scaled by 397 before the
        /// version hash is mixed in; it uses the same two fields as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name?.GetHashCode() ?? 0) * 397 ^ (Version?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return $"{Name}|{Version}";
        }
    }
}
