/*
 * Describes how one bound spectrum is derived from a source spectrum: optional Savitzky-Golay
 * smoothing, a constant offset, and a quadratic lift at both ends of the wavelength range.
 * ComputeManipulatedSpectrum applies these steps in that order to a clone, so the source stays
 * unchanged. Value equality, a matching hash and the == and != operators let callers compare an
 * instance with a stored default by content. Clone copies the Bending array so that instances
 * never share it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Math.Calculation
{
    [Serializable]
    [DataContract]
    public class SpectrumManipulationMetaInformation : Common.ICloneable<SpectrumManipulationMetaInformation>, IEquatable<SpectrumManipulationMetaInformation>
    {
        [DataMember]
        [XmlElement("IsEnabled")]
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Bending[0] is the fraction of the wavelength range affected at each end, and Bending[1]
        /// is the lift added at the range edges. Any length other than two, or a zero in either
        /// entry, turns bending off.
        /// </summary>
        [DataMember]
        [XmlElement("Bending")]
        public double[] Bending { get; set; }
        /// <summary>
        /// Values above 0 are clamped to the range 2 to 12 before smoothing; 0 or less skips
        /// smoothing.
        /// </summary>
        [DataMember]
        [XmlElement("SavitzkyGolaySmoothingKernelSize")]
        public int SavitzkyGolaySmoothingKernelSize { get; set; }
        [DataMember]
        [XmlElement("Offset")]
        public double Offset { get; set; }

        /// <summary>
        /// The default Bending has a zero lift, so a new instance applies no bending until
        /// Bending[1] is set. With Offset and the kernel size also 0, its output equals a copy of
        /// the input.
        /// </summary>
        public SpectrumManipulationMetaInformation()
        {
            IsEnabled = true;
            Bending = new double[2] { 0.2, 0.0 };
        }

        /// <summary>
        /// Copies the Bending array, so later changes to one instance's array do not reach the
        /// other.
        /// </summary>
        public SpectrumManipulationMetaInformation Clone()
        {
            return new SpectrumManipulationMetaInformation()
            {
                IsEnabled = IsEnabled,
                Bending = Bending != null ? Bending.ToArray() : null,
                SavitzkyGolaySmoothingKernelSize = SavitzkyGolaySmoothingKernelSize,
                Offset = Offset
            };
        }
        /// <summary>
        /// Explicit implementation that forwards to the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        // ReSharper disable once PossibleNullReferenceException
        public bool Equals(SpectrumManipulationMetaInformation other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Bending matches when both sides are the same reference (including both null) or both
            // are non-null with equal elements. Offset uses double.Equals, so NaN equals NaN.
            return IsEnabled.Equals(other.IsEnabled) && (Bending == other.Bending || 
                Bending != null && other.Bending != null && Bending.SequenceEqual(other.Bending)) &&
                SavitzkyGolaySmoothingKernelSize == other.SavitzkyGolaySmoothingKernelSize && Offset.Equals(other.Offset);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((SpectrumManipulationMetaInformation) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = IsEnabled.GetHashCode();
                // Hashes Bending element by element, consistent with the SequenceEqual test in
                // Equals; unchecked lets the multiplications wrap.
                hashCode = (hashCode*397) ^ (Bending != null ? Bending.Aggregate(0, (h, v) => (h*397) ^ v.GetHashCode()) : 0);
                hashCode = (hashCode*397) ^ SavitzkyGolaySmoothingKernelSize;
                hashCode = (hashCode*397) ^ Offset.GetHashCode();
                return hashCode;
            }
        }

        // ReSharper disable once ArrangeObjectCreationWhenTypeEvident
        // ReSharper disable once RedundantNameQualifier
        // to avoid ambiguous call to Object.Equals
        public static bool operator ==(SpectrumManipulationMetaInformation left, SpectrumManipulationMetaInformation right)
        {
            // object.Equals handles null on either side and then calls the overridden Equals, so
            // == compares contents rather than references.
            return object.Equals(left, right);
        }

        // ReSharper disable once ArrangeObjectCreationWhenTypeEvident
        // ReSharper disable once RedundantNameQualifier
        // to avoid ambiguous call to Object.Equals
        public static bool operator !=(SpectrumManipulationMetaInformation left, SpectrumManipulationMetaInformation right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// Returns null for a null source or a disabled recipe; otherwise it works on a clone.
        /// </summary>
        public Spectrum ComputeManipulatedSpectrum(Spectrum sourceSpectrum)
        {
            if (sourceSpectrum == null || !IsEnabled)
            {
                return null;
            }

            var a = sourceSpectrum.Clone();

            if (SavitzkyGolaySmoothingKernelSize > 0)
            {
                // The kernel size is clamped, so 1 becomes 2 and 20 becomes 12.
                SavitzkyGolaySmooth.Calculate(a, System.Math.Max(2, System.Math.Min(SavitzkyGolaySmoothingKernelSize, 12)), true);
            }

            if (Offset != 0)
            {
                a += Offset;
            }

            // Adds a parabolic lift within bs of each end, largest at the edge and zero at the
            // band's inner border. For example, wavelengths 400 to 700 give a range of 300; with
            // Bending {0.2, 1}, bs is 60, so 400 gets +1, 430 gets +0.25 and 460 gets 0, and
            // likewise from 700 down to 640. Only the first data line is changed, and the edges
            // come from sourceSpectrum rather than from the smoothed, shifted clone.
            if (Bending != null && Bending.Length == 2 && Bending[0] != 0 && Bending[1] != 0)
            {
                var min = sourceSpectrum.MinWavelength;
                var max = sourceSpectrum.MaxWavelength;
                var range = max - min;
                var bs = Bending[0]*range;

                var lambda = sourceSpectrum.WavelengthArray.GetLine(0);
                // Each loop stops at the first point outside its band, so each scan begins at that
                // band's end of the array: index 0 upward for the low band when ascending, and the
                // last index downward otherwise.
                if (sourceSpectrum.StartWavelength < sourceSpectrum.EndWavelength)
                {
                    double wsb = min + bs;
                    for (int i = 0; i < lambda.Length && lambda[i] <= wsb; i++)
                    {
                        a.Data[0][i] += System.Math.Pow((wsb - lambda[i])/bs, 2)*Bending[1];
                    }
                    double wse = max - bs;
                    for (int i = lambda.Length - 1; i >= 0 && lambda[i] >= wse; i--)
                    {
                        a.Data[0][i] += System.Math.Pow((wse - lambda[i]) / bs, 2) * Bending[1];
                    }
                }
                else
                {
                    double wsb = min + bs;
                    for (int i = lambda.Length - 1; i >= 0 && lambda[i] <= wsb; i--)
                    {
                        a.Data[0][i] += System.Math.Pow((wsb - lambda[i]) / bs, 2) * Bending[1];
                    }
                    double wse = max - bs;
                    for (int i = 0; i < lambda.Length && lambda[i] >= wse; i++)
                    {
                        a.Data[0][i] += System.Math.Pow((wse - lambda[i]) / bs, 2) * Bending[1];
                    }
                }
            }

            return a;
        }
    }

    // SpectrumManipulationMetaInformation
}
// CALREFEN.Math.Calculation
