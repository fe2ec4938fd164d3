/*
 * Picks which licensing services back the license checks: a plain license file, only in debug
 * builds and only when it exists; otherwise a crypt file in the Windows folder if present;
 * otherwise both a Thales and a FlexNet service.
 */
using System;
using System.IO;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.Licensing;
using CALREFEN.Licensing.FlexNet;
using CALREFEN.Licensing.PlainFile;
using CALREFEN.Licensing.Thales;

namespace CALREFEN.GalmeDor
{
    internal class GalmeDorLicenseManager : LicenseManagerBase
    {
        internal GalmeDorLicenseManager() : this(string.Empty)
        {
        }

        internal GalmeDorLicenseManager(string applicationName)
        {
            var plainLicenseFile = $"{AssemblyExtensions.GetEntryAssemblyPathWithoutExtension()}.license";
            var winXp64cryptFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "info.licx");

            // A given name replaces the default. For example, name Foo gives Foo.license in the
            // current directory instead of a file beside the entry assembly.
            if (!string.IsNullOrEmpty(applicationName))
            {
                plainLicenseFile = Path.Combine(Environment.CurrentDirectory, $"{applicationName}.license");
            }

            if (ApplicationSettings.IsDebug() && CalrefenFile.Exists(plainLicenseFile))
            {
                AddLicensingService(new PlainFileLicensingService(plainLicenseFile));
            }
            else if (CalrefenFile.Exists(winXp64cryptFile))
            {
                AddLicensingService(new CALREFEN.Licensing.CryptFile.CryptFileLicensingService(winXp64cryptFile));
            }
            else
            {
                AddLicensingService(ThalesLicensingService.GetInstance());
                AddLicensingService(new FlexNetLicensingService());
            }
        }

        /// <summary>
        /// Expects at least two entries, taken as the two LicenseFeature arguments; any further
        /// entries are ignored.
        /// </summary>
        public bool IsLicensed(string[] feature)
        {
            return IsLicensed(new LicenseFeature(feature[0], feature[1]));
        }

    }
}
