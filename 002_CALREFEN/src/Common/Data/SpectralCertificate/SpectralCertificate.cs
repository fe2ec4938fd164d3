/*
 * Builds a certificate view of a Spectrum. It passes the wavelength and data arrays to the base
 * constructor, clones the extended info, and reads each certificate field from the additional
 * property whose name matches one of the constants here. A missing property leaves its field at
 * the type default. A missing or unparseable type leaves SpectralCertificateType at the enum
 * default. Certificate fields are get-only and are set once, in the constructor.
 */
using System;
using System.Linq;

namespace CALREFEN.Common.Data.SpectralCertificate
{
    public class SpectralCertificate : Spectrum
    {
        public const string VersionPropertyName = "CertificateVersion";
        public const string TypePropertyName = "CertificateType";
        public const string NamePropertyName = "Name";
        public const string DisplayNamePropertyName = "DisplayName";
        public const string VendorPropertyName = "Vendor";
        public const string DescriptionPropertyName = "Description";
        public const string CreationDatePropertyName = "CreationDate";
        public const string ValidityDatePropertyName = "ValidityDate";
        public const string TestEquipmentNumberPropertyName = "TestEquipmentNumber";
        public const string CertificateNumberPropertyName = "CertificateNumber";
        public const string MaterialNumberPropertyName = "MaterialNumber";
        public const string VendorCertificateNumberPropertyName = "VendorCertificateNumber";
        public const string VendorSerialNumberPropertyName = "VendorSerialNumber";
        public const string GeometryPhotometricReflectionPropertyName = "GeometryPhotometricReflection";
        public const string WavelengthPeakResolutionPropertyName = "WavelengthPeakResolution";
        /// <summary>
        /// The key string is IndexOfStandardSet, which matches the property name rather than the
        /// constant's name.
        /// </summary>
        public const string IndexOfSetNumberPropertyName = "IndexOfStandardSet";

        public int CertificateVersion { get; }
        public CertificateType SpectralCertificateType { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public string Vendor { get; }
        public string Description { get; }
        public DateTime CreationDate { get; }
        public DateTime ValidityDate { get; }
        public string TestEquipmentNumber { get; }
        public string CertificateNumber { get; }
        public string MaterialNumber { get; }
        public string VendorCertificateNumber { get; }
        public string VendorSerialNumber { get; }
        public string GeometryPhotometricReflection { get; }
        public string WavelengthPeakResolution { get; }

        /// <summary>
        /// The index of the set of standards in the certificate
        /// </summary>
        public int IndexOfStandardSet { get; }
        public SpectralCertificate(Spectrum spectrum) : base(spectrum.WavelengthArray, spectrum.Data)
        {
            // we need this cloned, otherwise all spectuam objects from one certificates files would have the same memory reference in .ExtendedInfo
            ExtendedInfo = spectrum.ExtendedInfo.Clone();

            // Each lookup below runs on the cloned ExtendedInfo, so it reads the values copied
            // from the source spectrum.
            CertificateVersion = GetOrCreateAdditionalProperty<int>(VersionPropertyName);
            // The type text is matched without regard to case; a missing value gives null,
            // TryParse then returns false, and the enum default stays.
            if (Enum.TryParse(GetOrCreateAdditionalProperty<string>(TypePropertyName), true, out CertificateType certificateType))
                    SpectralCertificateType = certificateType;
            Name = GetOrCreateAdditionalProperty<string>(NamePropertyName);
            DisplayName = GetOrCreateAdditionalProperty<string>(DisplayNamePropertyName);
            Vendor = GetOrCreateAdditionalProperty<string>(VendorPropertyName);
            Description = GetOrCreateAdditionalProperty<string>(DescriptionPropertyName);
            // A missing date yields DateTime.MinValue, not null.
            CreationDate = GetOrCreateAdditionalProperty<DateTime>(CreationDatePropertyName);
            ValidityDate = GetOrCreateAdditionalProperty<DateTime>(ValidityDatePropertyName);
            TestEquipmentNumber = GetOrCreateAdditionalProperty<string>(TestEquipmentNumberPropertyName);
            CertificateNumber = GetOrCreateAdditionalProperty<string>(CertificateNumberPropertyName);
            MaterialNumber = GetOrCreateAdditionalProperty<string>(MaterialNumberPropertyName);
            VendorCertificateNumber = GetOrCreateAdditionalProperty<string>(VendorCertificateNumberPropertyName);
            VendorSerialNumber = GetOrCreateAdditionalProperty<string>(VendorSerialNumberPropertyName);
            GeometryPhotometricReflection = GetOrCreateAdditionalProperty<string>(GeometryPhotometricReflectionPropertyName);
            WavelengthPeakResolution = GetOrCreateAdditionalProperty<string>(WavelengthPeakResolutionPropertyName);
            IndexOfStandardSet = GetOrCreateAdditionalProperty<int>(IndexOfSetNumberPropertyName);
        }

        /// <summary>
        /// Same as calling the constructor; it suits method-group use such as
        /// Select(SpectralCertificate.FromSpectrum).
        /// </summary>
        public static SpectralCertificate FromSpectrum(Spectrum spectrum) => new SpectralCertificate(spectrum);

        /// <summary>
        /// Returns default(T) when no property matches; nothing is added to AdditionalProperties.
        /// </summary>
        private T GetOrCreateAdditionalProperty<T>(string additionalPropertyName)
        {
            T value = default(T);
            // The name comparison is exact and case-sensitive, and the first match wins, so later
            // duplicates are ignored.
            var prop = ExtendedInfo.AdditionalProperties.FirstOrDefault(p => p.Name == additionalPropertyName);
            // Only a cast is applied, with no conversion, so the stored value must already be of
            // type T.
            if (prop != null)
                value = (T)prop.Value;

            return value;
        }
    }
}
