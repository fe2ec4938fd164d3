/*
 * Combines several licensing services and grants a feature when any one of them does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Licensing
{
    internal abstract class LicenseManagerBase : ILicensingService
    {
        private readonly List<ILicensingService> _services;

        protected LicenseManagerBase()
        {
            _services = new List<ILicensingService>();
            // Each new manager replaces whatever service License held before, so the most recently
            // constructed one answers all global checks.
            License.SetLicensingService(this);
        }

        protected void AddService(ILicensingService service)
        {
            lock (_services)
            {
                _services.Add(service);
            }
        }

        public bool IsLicensed(LicenseFeature feature)
        {
            if (feature == null)
                throw new ArgumentNullException(nameof(feature));

            // The same lock guards AddService, so a check never enumerates the list while it
            // grows.
            lock (_services)
            {
                return _services.Any(service => service.IsLicensed(feature));
            }
        }
    }
}
