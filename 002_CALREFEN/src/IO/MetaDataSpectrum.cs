/*
 * Pairs a spectrum with its spectral metadata and, while constructing, reconciles the two. A
 * single z value can be stored in Aspect metadata. Module details missing from the spectrum's
 * extended info are filled from JSON and from slash-separated metadata fields. An unknown spectrum
 * type is taken from the metadata's normalization. The parameterless and single-argument
 * constructors both end in the full constructor, which derives Aspect metadata from the spectrum
 * in its standard subformat. Equality compares the metadata first and then the spectrum.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using System;

namespace CALREFEN.IO
{
    /// <summary>
    /// Represents a Spectrum with a MetaDataBase
    /// </summary>
    [Serializable]
    public class MetaDataSpectrum
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public MetaDataSpectrum() : this(new Spectrum()) { }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="spectrum"></param>
        public MetaDataSpectrum(Spectrum spectrum) : this(spectrum, AspectMetaData.FromSpectrum(spectrum, AspectSubFormat.Standard)) { }

        /// <summary>
        /// Reconciliation happens only here: assigning Spectrum or MetaDataBase later bypasses it,
        /// and skipExtendedInfoInitialization turns off the JSON and module merging step.
        /// </summary>
        public MetaDataSpectrum(Spectrum spectrum, SpectralMetaDataBase metaDataBase, double? zValue = null, bool skipExtendedInfoInitialization = false)
        {
            this._spectrum = spectrum;
            this._metaDataBaseField = metaDataBase;

            // The z value is recorded only when the data's first dimension has length 1, the
            // metadata is AspectMetaData and zValue is given; otherwise zValue is ignored.
            if(this._spectrum.Data.GetLength(0) == 1)
            {
                var amd = this._metaDataBaseField as AspectMetaData;
                if(amd != null && zValue != null)
                {
                    amd.ZData = new[] {(double) zValue};
                }
            }

            // When ProducingApplication is already set, the JSON and module merging below is
            // skipped entirely.
            if (this._spectrum.ExtendedInfo.ProducingApplication == null && skipExtendedInfoInitialization == false)
            {
                // use json if we still have them
                if (!string.IsNullOrWhiteSpace(metaDataBase.MetaDataJson))
                {
                        // Non-blank JSON replaces the whole ExtendedInfo object, and the
                        // per-module fields are then merged into that new object.
                        this._spectrum.ExtendedInfo = SpectrumInformationExtensions.FromJson(metaDataBase.MetaDataJson);
                }
                // and add other AtmData 
                var si = this._spectrum.ExtendedInfo;

                // Each of the three fields is split on '/' into one entry per module position; a
                // blank field yields an empty array, so its index checks below never pass.
                var NoAve = string.IsNullOrWhiteSpace(metaDataBase.AverageAll)
                                     ? new string[0]
                                     : metaDataBase.AverageAll.Split('/');
                var NoInt = string.IsNullOrWhiteSpace(metaDataBase.IntTimeAll)
                                     ? new string[0]
                                     : metaDataBase.IntTimeAll.Split('/');
                var SN = string.IsNullOrWhiteSpace(metaDataBase.ModuleNumberAll)
                                     ? new string[0]
                                     : metaDataBase.ModuleNumberAll.Split('/');

                // Modules are created only when none exist, one per average entry; for example
                // AverageAll "10/20" gives two modules, while IntTimeAll alone creates none.
                if (si.ListMetaInfoModule.Count == 0)
                {
                    if (NoAve.Length != 0)
                    {
                        for (int i = 0; i < NoAve.Length; i++)
                            si.ListMetaInfoModule.Add(new ModuleInformation());
                    }
                }
               
                // Entries are matched by index, and a field is filled only while it still holds
                // its unset value, so values from JSON take precedence. Example: AverageAll
                // "10/20" with IntTimeAll "5.5" gives averages 10 and 20, but only module 0 gets
                // 5.5 ms. A non-numeric entry makes Convert throw a FormatException.
                for (int i = 0; i < si.ListMetaInfoModule.Count; i++)
                {
                    // only set if not already set by json
                    ModuleInformation mi = si.ListMetaInfoModule[i];

                    if (mi.Average==0 && i < NoAve.Length)
                    {
                        mi.Average = Convert.ToUInt32(NoAve[i]);
                    }

                  
                    if (mi.IntegTimeMs < 0.001 && i < NoInt.Length)
                    {
                        mi.IntegTimeMs = Convert.ToDouble(NoInt[i]);
                    }

                    if (string.IsNullOrWhiteSpace(mi.SerialNumber) && i < SN.Length)
                    {
                        mi.SerialNumber = SN[i];
                    }
                }
            }
         
            // An Unknown type is replaced by the metadata's Normalization; any other type is left
            // as it is.
            if (this._spectrum.Type == SpectrumType.Unknown)
            {
                this._spectrum.Type = this._metaDataBaseField.Normalization;
            }
        }

        /// <summary>
        /// the Spectrum
        /// </summary>
        public Spectrum Spectrum
        {
            get { return this._spectrum; }

            set { this._spectrum = value; }
        }

        /// <summary>
        /// the MetaData
        /// </summary>
        public SpectralMetaDataBase MetaDataBase
        {
            get { return this._metaDataBaseField; }
            set { this._metaDataBaseField = value; }
        }

        /// <summary>
        /// to string
        /// </summary>
        public override string ToString()
        {
            return Spectrum.ToString();
        }

        #region IEquatable<MetaDataSpectrum> Member

        public override bool Equals(object obj)
        {
            return Equals((MetaDataSpectrum)obj);
        }

        public bool Equals(MetaDataSpectrum obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            // object.Equals accepts null metadata on either side, and two null metadata values
            // count as equal.
            if (!object.Equals(this._metaDataBaseField, obj._metaDataBaseField))
                return false;

            return obj._spectrum.Equals(this._spectrum);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Fields

        private Spectrum _spectrum;
        private SpectralMetaDataBase _metaDataBaseField;

        #endregion
    }
}
