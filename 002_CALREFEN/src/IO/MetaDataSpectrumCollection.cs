/*
 * Holds an ordered list of spectra with their metadata. It renders a one-line summary, compares
 * lists element by element and exposes the spectra as SpectralArgument items. It also rolls
 * per-spectrum invalid and unsafe states up into a SpectralMetaDataBase's short and long validity
 * info. A separate comparer orders entries by their metadata timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;

namespace CALREFEN.IO
{
    /// <summary>
    /// represents a list of MetaDataSpectrum(s)
    /// </summary>
    [Serializable]
    public class MetaDataSpectrumCollection : List<MetaDataSpectrum>
    {
        public MetaDataSpectrumCollection() { }

        /// <param name="capacity"></param>
        public MetaDataSpectrumCollection(int capacity) : base(capacity) { }

        #region Methods

        /// <summary>
        /// Writes the count with a singular or plural noun, then each spectrum after " / "; two
        /// entries give "2 Spectra / A / B", and an empty list gives "0 Spectra".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            if (this.Count == 1)
            {
                sb.AppendFormat("{0} Spectrum", this.Count);
            }
            else
            {
                sb.AppendFormat("{0} Spectra", this.Count);
            }

            foreach (var spectrum in this)
            {
                sb.Append(" / ");
                sb.Append(spectrum.Spectrum);
            }

            return sb.ToString();
        }

        #region IEquatable<MetaDataSpectrumCollection> Member

        /// <param name="obj"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public override bool Equals(object obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            return Equals((MetaDataSpectrumCollection)obj);
        }

        /// <summary>
        /// Order matters: entries are compared pairwise by position, so the same spectra in a
        /// different order are not equal.
        /// </summary>
        public bool Equals(MetaDataSpectrumCollection obj)
        {
            if (obj.Count != this.Count)
            {
                return false;
            }
            var i = 0;
            foreach (var spectrum in this)
            {
                if (!spectrum.Equals(obj[i++]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        /// <summary>
        /// For compatibility purposes only.
        /// </summary>
        public IList<SpectralArgument> GetSpectralArgumentList()
        {
            // Each Spectrum is placed in a new list as a SpectralArgument, in collection order.
            return new List<SpectralArgument>(this.Select(mds => mds.Spectrum));
        }

        /// <summary>
        /// Builds the ValidityInfoShort and the ValidityInfoLong for this collection.
        /// </summary>
        /// <param name="metaBase"></param>
        public void UpdateValidityInfo(SpectralMetaDataBase metaBase)
        {
            // update the validity info in the meta data base
            bool hasErrors = this.Any(metaspec => (metaspec.Spectrum.ExtendedInfo?.IsInvalid) ?? false);
            // A spectrum whose ExtendedInfo is null counts as neither invalid nor unsafe in these
            // two checks.
            bool hasWarnings = this.Any(metaspec => (metaspec.Spectrum.ExtendedInfo?.IsUnsafe) ?? false);

            // The short info is written on every call, even when neither condition holds.
            metaBase.ValidityInfoShort = SpectralMetaDataBase.BuildValidityInfoShort(hasErrors, hasWarnings);

            // The long info is rebuilt only when a problem exists; otherwise ValidityInfoLong
            // keeps its previous value.
            if (hasWarnings || hasErrors)
            {
                var col = new KeyedSpectralStatusFlagCollection();

                foreach (var metaspec in this)
                {
                    // Errors take precedence. If any spectrum is invalid, every spectrum
                    // contributes its InvalidFlags and no UnsafeFlags are gathered. Only when none
                    // is invalid are the UnsafeFlags used.
                    col.Add(hasErrors ? metaspec.Spectrum.ExtendedInfo.InvalidFlags : metaspec.Spectrum.ExtendedInfo.UnsafeFlags);
                }

                // for compatibility convert flags to old string codes:
                metaBase.ValidityInfoLong = col.BuildValidityInfoLong();
            }
        }
        #endregion
    }

    /// <summary>
    /// Orders entries by ascending metadata TimeStamp, for example for List.Sort; a null entry
    /// throws ArgumentNullException.
    /// </summary>
    public class MetaDataSpectrumTimeStampComparer : System.Collections.Generic.IComparer<MetaDataSpectrum>
    {
        #region IComparer<Spectrum> Member

        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public int Compare(MetaDataSpectrum x, MetaDataSpectrum y)
        {
            if(x == null) throw new ArgumentNullException("x");
            if(y == null) throw new ArgumentNullException("y");

            return x.MetaDataBase.TimeStamp.CompareTo(y.MetaDataBase.TimeStamp);
        }
        #endregion
    }
}
