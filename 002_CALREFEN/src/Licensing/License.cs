/*
 * Holds one process-wide licensing service in a static field and answers feature checks through
 * it.
 */
using System;

namespace CALREFEN.Licensing
{
    internal static class License
    {
        private static ILicensingService _instance;

        internal static void SetLicensingService(ILicensingService licensingService)
        {
            _instance = licensingService;
        }

        internal static bool IsLicensed(LicenseFeature feature)
        {
            if (feature == null)
                throw new ArgumentNullException(nameof(feature));

            // With no service set yet, every feature reads as unlicensed instead of throwing.
            return _instance != null && _instance.IsLicensed(feature);
        }
    }
}
