using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Settings for the spectral wavelength interpolation
    /// </summary>
    [DataContract]
    public class InterpolationSettings : ICloneable<InterpolationSettings>, ICloneable
    {
        /// <summary>
        /// Enable/disable spectral interpolation
        /// </summary>
        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Interpolation start
        /// </summary>
        [DataMember]
        public double Start { get; set; }

        /// <summary>
        /// Interpolation end
        /// </summary>
        [DataMember]
        public double End { get; set; }

        /// <summary>
        /// Interpolation step size
        /// </summary>
        [DataMember]
        public double Step { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public InterpolationSettings()
        {
            // Defaults describe a 950 to 1650 range in steps of 2, about 350 intervals, while
            // interpolation stays disabled.
            Start = 950;
            End = 1650;
            Step = 2;
        }

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="isEnabled">isEnabled flag</param>
        /// <param name="start">Start of interpolation.</param>
        /// <param name="end">End of interpolation.</param>
        /// <param name="step">Unit step size of interpolation.</param>
        public InterpolationSettings(bool isEnabled, double start, double end, double step)
        {
            IsEnabled = isEnabled;
            Start = start;
            End = end;
            Step = step;
        }

        protected bool Equals(InterpolationSettings other)
        {
            // Uses exact == on doubles, so NaN settings never equal each other, even the same
            // instance cloned.
            return IsEnabled == other.IsEnabled && Start == other.Start && End == other.End && Step == other.Step;
        }

        /// <exclude />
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

            return obj.GetType() == GetType() && Equals((InterpolationSettings) obj);
        }

        /// <exclude />
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = IsEnabled.GetHashCode();
                hashCode = (hashCode * 397) ^ Start.GetHashCode();
                hashCode = (hashCode * 397) ^ End.GetHashCode();
                hashCode = (hashCode * 397) ^ Step.GetHashCode();
                return hashCode;
            }
        }

        public InterpolationSettings Clone()
        {
            return new InterpolationSettings(IsEnabled, Start, End, Step);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
