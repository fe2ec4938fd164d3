/*
 * AspectMetaData extends the spectral metadata with five named properties: measurement parameter
 * path, machine id, user id, sub-format and z data. Every constructor calls
 * EnsureExistingProperties, so the typed accessors can index these entries directly. Each accessor
 * reads and writes through the base indexer and casts the stored object. FromSpectrum builds an
 * instance from a Spectrum, copying its timestamp and type. When extended info is present, it also
 * joins per-module values with "/" and fills the serial, validity and JSON fields.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Common.Data
{
    /// <inheritdoc />
    public class AspectMetaData: SpectralMetaDataBase
    {
        /// <inheritdoc />
        public AspectMetaData()
        {
            EnsureExistingProperties();
        }

        /// <inheritdoc />
        public AspectMetaData(IEnumerable<Property> properties): base(properties)
        {
            EnsureExistingProperties();
        }

        /// <inheritdoc />
        public AspectMetaData(SpectralMetaDataBase metaData): base(metaData)
        {
            EnsureExistingProperties();
        }

        #region Private instances

        /// <summary>
        /// Adds only the entries that are missing, with these defaults: an empty string for the
        /// three text fields, Standard for the sub-format and null for ZData. Entries that are
        /// already present, such as those passed to a base constructor, keep their values.
        /// </summary>
        private void EnsureExistingProperties()
        {
            if(!Contains(AspectMetaDataConstants.MeasParPath))
                Add(new Property(AspectMetaDataConstants.MeasParPath, typeof(string), string.Empty) {Category = string.Empty, Description = AspectMetaDataConstants.MeasParPath});
            if (!Contains(AspectMetaDataConstants.MachineId))
                Add(new Property(AspectMetaDataConstants.MachineId, typeof(string), string.Empty) { Category = string.Empty, Description = AspectMetaDataConstants.MachineId });
            if (!Contains(AspectMetaDataConstants.UserId))
                Add(new Property(AspectMetaDataConstants.UserId, typeof(string), string.Empty) { Category = string.Empty, Description = AspectMetaDataConstants.UserId });
            if (!Contains(AspectMetaDataConstants.SubFormat))
                Add(new Property(AspectMetaDataConstants.SubFormat, typeof(AspectSubFormat), AspectSubFormat.Standard) { Category = string.Empty, Description = AspectMetaDataConstants.SubFormat });
            if (!Contains(AspectMetaDataConstants.ZData))
                Add(new Property(AspectMetaDataConstants.ZData, typeof(double[]), null) { Category = string.Empty, Description = AspectMetaDataConstants.ZData });
        }
        #endregion

        #region Public instances

        public string MeasParaPath
        {
            // The cast expects the stored value to be a string or null; a value of any other type
            // makes this getter throw InvalidCastException.
            get { return (string) this[AspectMetaDataConstants.MeasParPath].Value; }
            set { this[AspectMetaDataConstants.MeasParPath].Value = value; }
        }

        public string MachineID
        {
            get { return (string)this[AspectMetaDataConstants.MachineId].Value; }
            set { this[AspectMetaDataConstants.MachineId].Value = value; }
        }

        public string UserID
        {
            get { return (string)this[AspectMetaDataConstants.UserId].Value; }
            set { this[AspectMetaDataConstants.UserId].Value = value; }
        }


        public AspectSubFormat SubFormat
        {
            get { return (AspectSubFormat)this[AspectMetaDataConstants.SubFormat].Value; }
            set { this[AspectMetaDataConstants.SubFormat].Value = value; }
        }

        public double[] ZData
        {
            // Returns null until a caller assigns an array, because that is the default added by
            // EnsureExistingProperties.
            get { return (double[]) this[AspectMetaDataConstants.ZData].Value; }
            set { this[AspectMetaDataConstants.ZData].Value = value; }
        }
        #endregion

        #region Factory methods

        /// <summary>
        /// Creates an aspect meta data object from raw measurements including a native meta data.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="formatType"></param>
        public static AspectMetaData FromSpectrum(Spectrum value, AspectSubFormat formatType = AspectSubFormat.Standard)
        {
            var extended = value.ExtendedInfo;
            // UserID is taken from the account running the process, and XType is always "nm",
            // whatever the spectrum contains.
            var aspectMetaData = new AspectMetaData
            {
                SubFormat = formatType, // default values to ensure compatibility to CALREFEN.
                TimeStamp = value.TimeStamp,
                UserID = System.Environment.UserName,
                XType = "nm",
                Normalization = value.Type
            };
            if (extended != null)
            {
                if (extended.ListMetaInfoModule != null)
                {
                    // Each module's integration time is formatted with two decimals in invariant
                    // culture. For example, modules with 10 and 2.5 ms give "10.00/2.50".
                    aspectMetaData.IntTimeAll = string.Join("/", extended.ListMetaInfoModule.Select(x => x.IntegTimeMs.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
                    // The flash list is written only when at least one module reports a nonzero
                    // count. Two modules with 0 give an empty string instead of "0/0".
                    if (extended.ListMetaInfoModule.Any(x => x.FlashNumber != 0))
                    {
                        aspectMetaData.FlashNumberAll =  string.Join("/", extended.ListMetaInfoModule.Select(x => x.FlashNumber.ToString()));
                    }
                    else
                    {
                        aspectMetaData.FlashNumberAll = string.Empty;
                    }

                    aspectMetaData.AverageAll = string.Join("/", extended.ListMetaInfoModule.Select(x => x.Average.ToString()));
                    aspectMetaData.ModuleNumberAll = string.Join("/", extended.ListMetaInfoModule.Select(x => x.SerialNumber));
                }



                aspectMetaData.SerialNumber = extended.DeviceSerial;
                // isValid holds IsInvalid: when it is true the long text is built from
                // InvalidFlags, otherwise from UnsafeFlags.
                var isValid = extended.IsInvalid;
                aspectMetaData.ValidityInfoShort = BuildValidityInfoShort(isValid, extended.IsUnsafe);
                aspectMetaData.ValidityInfoLong = (isValid? extended.InvalidFlags : extended.UnsafeFlags).BuildValidityInfoLong();
                aspectMetaData.MetaDataJson = extended.ToJson();

                // Origin is filled from the producing application only when Origin is still empty
                // and that application name is not empty.
                if (string.IsNullOrEmpty(aspectMetaData.Origin) && !string.IsNullOrEmpty(extended.ProducingApplication))
                {
                    aspectMetaData.Origin = extended.ProducingApplication;
                }
            }

            // When ExtendedInfo is null, only the values set in the initializer above are carried
            // over.
            return aspectMetaData;
        }
        #endregion
    }
}
