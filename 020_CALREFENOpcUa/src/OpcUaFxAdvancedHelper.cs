using System.IO;
using Opc.UaFx;
using Opc.UaFx.Client;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Utility;

namespace CALREFEN.Opc.Ua
{
    internal abstract class OpcUaFxAdvancedHelper
    {
        /// <summary>
        /// The license key for NetFramework platform from OPC UA Framework Advanced.
        /// </summary>
        private const string NetFrameworkLicenseKey = "<OPC-UA-SDK-LICENSE-KEY>";

        /// <summary>
        /// The generic license key for all other platforms from OPC UA Framework Advanced.
        /// </summary>
        private const string NetCoreLicenseKey = "<OPC-UA-SDK-LICENSE-KEY>";

        /// <summary>
        /// A value indicating if the OPCUA Framework license was set.
        /// </summary>
        private static bool _isLicenseSet;

        /// <summary>
        /// A value indicating if the persist key set flag creation was disabled.
        /// </summary>
        private static bool _isPersistKeySetFlagDisabled;

        /// <summary>
        /// Gets the absolute path of the store, the library uses for storing the OPC UA related certificates.
        /// </summary>
        internal static string GetGenericCertificateStore()
        {
            // Certificates are kept in a fixed subfolder of the application data folder, so every
            // use of this helper shares one store.
            return Path.Combine(FileSystemUtility.CalraLinAppDataFolder, "CertificatesStore");
        }

        /// <summary>
        /// Sets the license key for the OPC UA framework advanced library.
        /// </summary>
        internal static void SetLicense()
        {
            // The flag makes repeated calls cheap; it is only set after a check has passed, so a
            // failed attempt is retried on the next call.
            if (_isLicenseSet)
            {
                return;
            }

            // If the first check throws, the same key is applied and checked again; a second
            // failure propagates and leaves the licence flag unset.
            try
            {
                Licenser.LicenseKey = OpcUaFxAdvancedHelper.NetCoreLicenseKey;
                OpcUaFxAdvancedHelper.CheckLicense();
            }
            catch (System.Exception)
            {
                Licenser.LicenseKey = OpcUaFxAdvancedHelper.NetCoreLicenseKey;
                OpcUaFxAdvancedHelper.CheckLicense();
            }

            _isLicenseSet = true;
        }

        /// <summary>
        /// Checks the license of the OPC UA framework, and throws an exception, if the license is expired or an evaluation license.
        /// </summary>
        internal static void CheckLicense()
        {
            var licence = Licenser.LicenseInfo;
            // Evaluation licences are rejected as well as expired ones, even though the message
            // only mentions expiry.
            if (licence.IsExpired || licence.IsEvaluation)
            {
                throw new LocalizableException("The OPA UA Framework Advanced license is expired!");
            }
        }

        /// <summary>
        /// Disables the creation of persist key set flags during OPC UA certificate creation on Linux machines.
        /// </summary>
        internal static void DisablePersistKeySetFlag()
        {
            // The handler must be registered once per process; without the flag each call would
            // add another subscriber to the static event.
            if (_isPersistKeySetFlagDisabled ||
                Framework.TargetPlatform != TargetPlatform.Linux)
            {
                return;
            }

            _isPersistKeySetFlagDisabled = true;
            OpcCertificateManager.QueryInstance += (s, e) =>
            {
                // A certificate already supplied by another handler or the framework is left
                // untouched.
                if (e.Certificate != null)
                {
                    return;
                }

                // KeyStorage is nullable; when it is null no flags are passed and the constructors
                // without a flags argument are used.
                var flags = e.KeyStorage;

                // PersistKeySet is not available for Linux -> Reset flag!
                flags &= ~System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet;

                // Raw data takes precedence over a path when both are given; if neither is set the
                // event leaves Certificate null.
                if (e.RawData != null)
                {
                    if (e.Password == null &&
                        flags == null)
                    {
                        e.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                            e.RawData);
                    }
                    else if (e.Password != null && flags == null)
                    {
                        e.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                            e.RawData, e.Password);
                    }
                    else if (flags != null)
                    {
                        e.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                            e.RawData, e.Password, flags.Value);
                    }
                }
                else if (e.Path != null)
                {
                    if (e.Password == null && flags == null)
                    {
                        e.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(e.Path);
                    }
                    else if (e.Password != null && flags == null)
                    {
                        e.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                            e.Path, e.Password);
                    }
                    else if (flags != null)
                    {
                        e.Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                            e.Path, e.Password, flags.Value);
                    }
                }
            };
        }
    }
}
