/*
 * Keeps measurement metadata in a property collection keyed by the MetaDataConstantsBase names,
 * with typed properties that read and write each entry's Value. Both constructors call
 * EnsureExistingProperties afterwards, so every key the accessors use exists with a value of the
 * expected type before any getter runs. Static helpers turn two validity flags into a short text
 * and back. UpdateExtendedInfo passes the stored validity texts to a spectrum's extended info.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Common.Data
{
    [Serializable]
    public class SpectralMetaDataBase : PropertyCollection
    {
        /// <summary>
        /// An empty collection is filled with every default entry.
        /// </summary>
        public SpectralMetaDataBase()
            : base()
        {
            EnsureExistingProperties();
        }

        /// <summary>
        /// The base adds the supplied properties first, and only keys for which Contains still
        /// returns false get defaults, so supplied values and their types take precedence.
        /// </summary>
        public SpectralMetaDataBase(IEnumerable<Property> spectralMetaDataBase)
            : base(spectralMetaDataBase)
        {
            EnsureExistingProperties();
        }

        /// <summary>
        /// Each missing key is added with its type, a default value, an empty category and the key
        /// itself as description. The defaults are DateTime.MinValue, 0 as double or uint, the
        /// SpectrumType value 0, or string.Empty.
        /// </summary>
        private void EnsureExistingProperties()
        {
            if (!base.Contains(MetaDataConstantsBase.MeasParTime))
                base.Add(new Property(MetaDataConstantsBase.MeasParTime, typeof(DateTime), DateTime.MinValue) { Category = string.Empty, Description = MetaDataConstantsBase.MeasParTime });

            if (!base.Contains(MetaDataConstantsBase.MeasIntegTime))
                base.Add(new Property(MetaDataConstantsBase.MeasIntegTime, typeof(double), 0D) { Category = string.Empty, Description = MetaDataConstantsBase.MeasIntegTime });

            // The default must be boxed as uint, because the SampleAverage getter unboxes with
            // (uint) and a boxed int 0 would throw InvalidCastException there.
            if (!base.Contains(MetaDataConstantsBase.MeasAverage))
                base.Add(new Property(MetaDataConstantsBase.MeasAverage, typeof(uint), (uint)0) { Category = string.Empty, Description = MetaDataConstantsBase.MeasAverage });

            if (!base.Contains(MetaDataConstantsBase.MeasIntegTimeBypass))
                base.Add(new Property(MetaDataConstantsBase.MeasIntegTimeBypass, typeof(double), 0D) { Category = string.Empty, Description = MetaDataConstantsBase.MeasIntegTimeBypass });

            if (!base.Contains(MetaDataConstantsBase.MeasAverageBypass))
                base.Add(new Property(MetaDataConstantsBase.MeasAverageBypass, typeof(uint), (uint)0) { Category = string.Empty, Description = MetaDataConstantsBase.MeasAverageBypass });

            // The default is the enum value 0, boxed as SpectrumType, which matches what the
            // Normalization getter unboxes.
            if (!base.Contains(MetaDataConstantsBase.Normalization))
                base.Add(new Property(MetaDataConstantsBase.Normalization, typeof(SpectrumType), (SpectrumType)0) { Category = string.Empty, Description = MetaDataConstantsBase.Normalization });

            // String keys default to string.Empty, so their getters return empty text rather than
            // null on a fresh instance.
            if (!base.Contains(MetaDataConstantsBase.ModuleNo))
                base.Add(new Property(MetaDataConstantsBase.ModuleNo, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.ModuleNo });

            if (!base.Contains(MetaDataConstantsBase.SerialNo))
                base.Add(new Property(MetaDataConstantsBase.SerialNo, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.SerialNo });

            if (!base.Contains(MetaDataConstantsBase.XType))
                base.Add(new Property(MetaDataConstantsBase.XType, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.XType });

            if (!base.Contains(MetaDataConstantsBase.YType))
                base.Add(new Property(MetaDataConstantsBase.YType, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.YType });

            if (!base.Contains(MetaDataConstantsBase.ZType))
                base.Add(new Property(MetaDataConstantsBase.ZType, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.ZType });

            if (!base.Contains(MetaDataConstantsBase.InfoShort))
                base.Add(new Property(MetaDataConstantsBase.InfoShort, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.InfoShort });

            if (!base.Contains(MetaDataConstantsBase.Path))
                base.Add(new Property(MetaDataConstantsBase.Path, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.Path });

            if (!base.Contains(MetaDataConstantsBase.InfoLong))
                base.Add(new Property(MetaDataConstantsBase.InfoLong, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.InfoLong });

            if (!base.Contains(MetaDataConstantsBase.Origin))
                base.Add(new Property(MetaDataConstantsBase.Origin, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.Origin });

            if (!base.Contains(MetaDataConstantsBase.ValidityInfoShort))
                base.Add(new Property(MetaDataConstantsBase.ValidityInfoShort, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.ValidityInfoShort });

            if (!base.Contains(MetaDataConstantsBase.ValidityInfoLong))
                base.Add(new Property(MetaDataConstantsBase.ValidityInfoLong, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.ValidityInfoLong });

            if (!base.Contains(MetaDataConstantsBase.ModuleNoAll))
                base.Add(new Property(MetaDataConstantsBase.ModuleNoAll, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.ModuleNoAll });

            if (!base.Contains(MetaDataConstantsBase.MeasIntegTimeAll))
                base.Add(new Property(MetaDataConstantsBase.MeasIntegTimeAll, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.MeasIntegTimeAll });

            if (!base.Contains(MetaDataConstantsBase.MeasAverageAll))
                base.Add(new Property(MetaDataConstantsBase.MeasAverageAll, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.MeasAverageAll });

            if (!base.Contains(MetaDataConstantsBase.MeasFlashNumberAll))
                base.Add(new Property(MetaDataConstantsBase.MeasFlashNumberAll, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.MeasFlashNumberAll });

            if (!base.Contains(MetaDataConstantsBase.MetaDataJson))
                base.Add(new Property(MetaDataConstantsBase.MetaDataJson, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.MetaDataJson });

            if (!base.Contains(MetaDataConstantsBase.GramsLogBlock))
                base.Add(new Property(MetaDataConstantsBase.GramsLogBlock, typeof(string), string.Empty) { Category = string.Empty, Description = MetaDataConstantsBase.GramsLogBlock });
        }


        public DateTime TimeStamp
        {
            // Getters unbox with a direct cast, so a value of another type supplied through the
            // constructor, or a null Value, throws here. The key is MeasParTime, not a name
            // matching the property.
            get { return (DateTime)base[MetaDataConstantsBase.MeasParTime].Value; }
            set { base[MetaDataConstantsBase.MeasParTime].Value = value; }
        }

        public double SampleIntTime
        {
            // Reads the key MeasIntegTime; a value stored as float or int rather than double
            // throws InvalidCastException on read.
            get { return (double)base[MetaDataConstantsBase.MeasIntegTime].Value; }
            set { base[MetaDataConstantsBase.MeasIntegTime].Value = value; }
        }

        public uint SampleAverage
        {
            // Setting through this property always stores a uint, so it round-trips. Writes made
            // directly through the collection must keep that type.
            get { return (uint)base[MetaDataConstantsBase.MeasAverage].Value; }
            set { base[MetaDataConstantsBase.MeasAverage].Value = value; }
        }

        public double BypassIntTime
        {
            // The bypass values use the separate ...Bypass keys, parallel to the sample keys.
            get { return (double)base[MetaDataConstantsBase.MeasIntegTimeBypass].Value; }
            set { base[MetaDataConstantsBase.MeasIntegTimeBypass].Value = value; }
        }

        public uint BypassAverage
        {
            get { return (uint)base[MetaDataConstantsBase.MeasAverageBypass].Value; }
            set { base[MetaDataConstantsBase.MeasAverageBypass].Value = value; }
        }

        public SpectrumType Normalization
        {
            // Unboxing to an enum also accepts a boxed value of the enum's underlying type, but
            // not other numeric types.
            get { return (SpectrumType)base[MetaDataConstantsBase.Normalization].Value; }
            set { base[MetaDataConstantsBase.Normalization].Value = value; }
        }

        public string ModuleNumber
        {
            // Reads the key ModuleNo. A string cast accepts null, so string getters like this one
            // do not throw for a null Value, only for a non-string one.
            get { return (string)base[MetaDataConstantsBase.ModuleNo].Value; }
            set { base[MetaDataConstantsBase.ModuleNo].Value = value; }
        }

        public string SerialNumber
        {
            get { return (string)base[MetaDataConstantsBase.SerialNo].Value; }
            set { base[MetaDataConstantsBase.SerialNo].Value = value; }
        }

        public string XType
        {
            get { return (string)base[MetaDataConstantsBase.XType].Value; }
            set { base[MetaDataConstantsBase.XType].Value = value; }
        }

        public string YType
        {
            get { return (string)base[MetaDataConstantsBase.YType].Value; }
            set { base[MetaDataConstantsBase.YType].Value = value; }
        }

        public string ZType
        {
            get { return (string)base[MetaDataConstantsBase.ZType].Value; }
            set { base[MetaDataConstantsBase.ZType].Value = value; }
        }

        public string InfoShort
        {
            get { return (string)base[MetaDataConstantsBase.InfoShort].Value; }
            set { base[MetaDataConstantsBase.InfoShort].Value = value; }
        }

        public string InfoLong
        {
            get { return (string)base[MetaDataConstantsBase.InfoLong].Value; }
            set { base[MetaDataConstantsBase.InfoLong].Value = value; }
        }

        public string Path
        {
            get { return (string)base[MetaDataConstantsBase.Path].Value; }
            set { base[MetaDataConstantsBase.Path].Value = value; }
        }

        public string Origin
        {
            get { return (string)base[MetaDataConstantsBase.Origin].Value; }
            set { base[MetaDataConstantsBase.Origin].Value = value; }
        }

        public string ValidityInfoShort
        {
            get { return (string)base[MetaDataConstantsBase.ValidityInfoShort].Value; }
            set { base[MetaDataConstantsBase.ValidityInfoShort].Value = value; }
        }

        public string ValidityInfoLong
        {
            get { return (string)base[MetaDataConstantsBase.ValidityInfoLong].Value; }
            set { base[MetaDataConstantsBase.ValidityInfoLong].Value = value; }
        }

        public string ModuleNumberAll
        {
            get { return (string)base[MetaDataConstantsBase.ModuleNoAll].Value; }
            set { base[MetaDataConstantsBase.ModuleNoAll].Value = value; }
        }

        public string IntTimeAll
        {
            // The property name differs from its key, MeasIntegTimeAll. AverageAll and
            // FlashNumberAll follow the same pattern with their ...All keys.
            get { return (string)base[MetaDataConstantsBase.MeasIntegTimeAll].Value; }
            set { base[MetaDataConstantsBase.MeasIntegTimeAll].Value = value; }
        }

        public string FlashNumberAll
        {
            get { return (string)base[MetaDataConstantsBase.MeasFlashNumberAll].Value; }
            set { base[MetaDataConstantsBase.MeasFlashNumberAll].Value = value; }
        }

        public string AverageAll
        {
            get { return (string)base[MetaDataConstantsBase.MeasAverageAll].Value; }
            set { base[MetaDataConstantsBase.MeasAverageAll].Value = value; }
        }

        /// <summary>
        /// Stored as a plain string; nothing here parses or checks its content.
        /// </summary>
        public string MetaDataJson
        {
            get { return (string)base[MetaDataConstantsBase.MetaDataJson].Value; }
            set { base[MetaDataConstantsBase.MetaDataJson].Value = value; }
        }

        public string GramsLogBlock
        {
            get { return (string)base[MetaDataConstantsBase.GramsLogBlock].Value; }
            set { base[MetaDataConstantsBase.GramsLogBlock].Value = value; }
        }

        /// <summary>
        /// Validity info for spectrum
        /// </summary>
        /// <param name="isInvalid"></param>
        /// <param name="isUnsafe"></param>
        public static string BuildValidityInfoShort(bool isInvalid, bool isUnsafe)
        {
            // Invalid takes precedence, so (true, true) returns "Invalid", (false, true) returns
            // "Unsafe", and (false, false) returns an empty string.
            if (isInvalid)
                return "Invalid";
            if (isUnsafe)
                return "Unsafe";
            return string.Empty;
        }

        public static void ParseValidityInfoShort(string infoShort, out bool isInvalid, out bool isUnsafe)
        {
            // Matches case-insensitively with invariant culture, so "unsafe" sets isUnsafe. Null,
            // empty or any other text leaves both flags false, making this the inverse of
            // BuildValidityInfoShort.
            isInvalid = string.Compare("Invalid", infoShort, StringComparison.InvariantCultureIgnoreCase) == 0;
            isUnsafe = (isInvalid == false) && string.Compare("Unsafe", infoShort, StringComparison.InvariantCultureIgnoreCase) == 0;
        }


        public void UpdateExtendedInfo(Spectrum spectrum)
        {
            // A null spectrum is ignored; otherwise both stored validity texts go to
            // ImportFlagsFromValidityInfo on its ExtendedInfo.
            if (spectrum != null)
                spectrum.ExtendedInfo.ImportFlagsFromValidityInfo(ValidityInfoShort, ValidityInfoLong);
        }
    }
}
