/*
 * Combines licensing services behind the static Instance, which each new subclass object replaces
 * in its constructor. IsLicensed returns true as soon as any registered service grants the
 * feature, and false when none is registered.
 */
using System.Linq;
using System.Collections.Generic;

namespace CALREFEN.Licensing
{
    public abstract class LicenseManagerBase
    {
        protected LicenseManagerBase()
        {
            Instance = this;
        }

        public static LicenseManagerBase Instance { get; private set; }

        private readonly HashSet<ILicensingService> _services = new HashSet<ILicensingService>();

        protected void AddLicensingService(ILicensingService licensingService)
        {
            if (!_services.Contains(licensingService))
            {
                _services.Add(licensingService);
            }
        }

        public bool IsLicensed(LicenseFeature feature)
        {
            return _services.Any(x => x.IsLicensed(feature));
        }
    }
}
