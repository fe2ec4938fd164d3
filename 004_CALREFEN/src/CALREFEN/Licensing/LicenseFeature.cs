/*
 * Represents a licensable feature as an immutable name and version pair that compares by value.
 * The constructor passes both strings to VerifyFeature before storing them. Equals, the == and !=
 * operators and GetHashCode all rest on those same two strings, so features built separately from
 * equal text match in lookups.
 */
using System;

namespace CALREFEN.Licensing
{
    public partial class LicenseFeature
    {
        public const int FeatureNameMaxLength = 30;

        public LicenseFeature(string name, string version)
        {
            VerifyFeature(name, version);

            Name = name;
            Version = version;
        }

        public string Name { get; }
        public string Version { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is LicenseFeature feature))
                return false;

            return feature.Name == Name && feature.Version == Version;
        }

        public static bool operator ==(LicenseFeature first, LicenseFeature second)
        {
            // object.Equals returns true when both are null and false when only one is; otherwise
            // it calls the override above.
            return Equals(first, second);
        }

        public static bool operator !=(LicenseFeature first, LicenseFeature second)
        {
            return !Equals(first, second);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Version != null ? Version.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            // Gives "name|version", the same layout a plain license file line uses.
            return Name + "|" + Version;
        }

        private const int FeatureVersionMaxLength = 4;
        private static readonly char[] InvalidFeatureNameCharacters = { '|', ';', '\t', ' ' };
    }
}
