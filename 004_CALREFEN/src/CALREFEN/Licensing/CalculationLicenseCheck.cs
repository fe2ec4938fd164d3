using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Licensing
{
    public class CalculationLicenseCheck
    {
        /// <summary>
        /// Check tries the master feature, then prefix plus calculation type, then the groups, and
        /// stops at the first grant.
        /// </summary>
        public CalculationLicenseCheck(LicenseFeature prefixFeature, LicenseFeature masterFeature, Dictionary<LicenseFeature, string[]> licenseGroups)
        {
            _prefixFeature = prefixFeature;
            _masterFeature = masterFeature;
            _licensingGroups = licenseGroups;
        }

        private readonly LicenseFeature _prefixFeature;
        private readonly LicenseFeature _masterFeature;
        private readonly Dictionary<LicenseFeature, string[]> _licensingGroups;

        /// <summary>
        ///     Check if <paramref name="calculationType" /> is licensed.
        ///     Only meant for Web Service applications and <see cref="AbstractCalculation" /> derivatives.
        /// </summary>
        /// <param name="calculationType">
        ///     Name of the calculator, e.g. "IFRS9CHARGE-OFF" for table "IPL_TOLERANZGRENZEN_IFRS9CHARGE_OFF"
        /// </param>
        /// <returns>True if calculation is licensed, false otherwise.</returns>
        public bool Check(string calculationType)
        {
            // A null prefix feature means no licensing is configured for calculations, so every
            // calculation type counts as licensed.
            if (_prefixFeature == null)
            {
                return true;
            }

            // Check <master license>.
            if (_masterFeature != null && LicenseManagerBase.Instance.IsLicensed(_masterFeature))
                return true;

            // Check "<prefix license>+calculation type".
            string featureName = _prefixFeature.Name + calculationType;
            // Keeps the composed name within FeatureNameMaxLength (30). For example, a 6-char
            // prefix plus a 28-char type gives 34 chars, cut to 30, so types that differ only past
            // that point share one feature.
            if (featureName.Length > 30)
                featureName = featureName.Substring(0, 30);

            // The composed feature always carries the prefix feature's version.
            var feature = new LicenseFeature(featureName, _prefixFeature.Version);

            if (LicenseManagerBase.Instance.IsLicensed(feature))
                return true;

            // Check groups.
            if (_licensingGroups.Where(x => x.Value.Contains(calculationType)).Any(x => LicenseManagerBase.Instance.IsLicensed(x.Key)))
                return true;

            return false;
        }
    }
}
