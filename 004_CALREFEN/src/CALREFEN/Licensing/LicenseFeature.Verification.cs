using System;

namespace CALREFEN.Licensing
{
    public partial class LicenseFeature
    {
        private const string FeatureNamePrefix = "MI_OSS_";

        /// <summary>
        /// A feature name starts with the product prefix, stays within FeatureNameMaxLength and holds none of the
        /// separators of the plain license file; a version is at most FeatureVersionMaxLength characters long.
        /// </summary>
        private static void VerifyFeature(string name, string version)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (version == null)
                throw new ArgumentNullException(nameof(version));
            if (!name.StartsWith(FeatureNamePrefix, StringComparison.Ordinal) || name.Length > FeatureNameMaxLength || name.IndexOfAny(InvalidFeatureNameCharacters) >= 0)
                throw new ArgumentException("Invalid license feature name: " + name, nameof(name));
            if (version.Length == 0 || version.Length > FeatureVersionMaxLength || version.IndexOfAny(InvalidFeatureNameCharacters) >= 0)
                throw new ArgumentException("Invalid license feature version: " + version, nameof(version));
        }
    }
}
