/*
 * Holds a nullable reference status together with two keyed collections of invalid and unsafe
 * spectral flags, and routes every instance, including clones, through one constructor so both
 * collections are non-null right after construction.
 */
using System;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Common
{
    public class DetailedReferenceStatusFlags : ICloneable
    {
        public KeyedSpectralStatusFlagCollection UnsafeFlags;

        public KeyedSpectralStatusFlagCollection InvalidFlags;

        public ReferenceStatusFlags? ReferenceFlags;

        public DetailedReferenceStatusFlags() : this(null, null, null)
        {
        }

        /// <summary>
        /// Each collection argument is passed through its own Clone, or replaced by a new empty
        /// collection when null; the reference status is stored as given.
        /// </summary>
        public DetailedReferenceStatusFlags(ReferenceStatusFlags? referenceFlags, KeyedSpectralStatusFlagCollection invalidFlags, KeyedSpectralStatusFlagCollection unsafeFlags)
        {
            this.ReferenceFlags = referenceFlags;
            this.InvalidFlags = invalidFlags != null
                ? invalidFlags.Clone()
                : new KeyedSpectralStatusFlagCollection();

            this.UnsafeFlags = unsafeFlags != null
                ? unsafeFlags.Clone()
                : new KeyedSpectralStatusFlagCollection();
        }

        public object Clone()
        {
            return new DetailedReferenceStatusFlags(this.ReferenceFlags, this.InvalidFlags, this.UnsafeFlags);
        }
    }
}
