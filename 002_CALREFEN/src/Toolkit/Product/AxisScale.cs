using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Scalable axis
    /// </summary>
    [DataContract]
    public class AxisScale : ICloneable<AxisScale>, ICloneable
    {
        /// <summary>
        /// Mode of the axis scaling
        /// </summary>
        [DataMember]
        public AxisScaleMode AxisScaleMode { get; set; }

        /// <summary>
        /// Minimum axis value
        /// </summary>
        [DataMember]
        public double Min { get; set; }

        /// <summary>
        /// Maximum axis value
        /// </summary>
        [DataMember]
        public double Max { get; set; }

        /// <summary>
        /// parameterless constructor for XML serialization.
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        public AxisScale() { }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="axisScaleMode">mode of the axis scaling</param>
        /// <param name="min">minimum value of the scaling</param>
        /// <param name="max">maximum value of the scaling</param>
        public AxisScale(AxisScaleMode axisScaleMode, double min, double max)
        {
            AxisScaleMode = axisScaleMode;
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Uses exact double comparison; two values that differ only by rounding are treated as
        /// different settings.
        /// </summary>
        protected bool Equals(AxisScale other)
        {
            return AxisScaleMode == other.AxisScaleMode && Min == other.Min && Max == other.Max;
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

            return obj.GetType() == GetType() && Equals((AxisScale) obj);
        }

        /// <exclude />
        public override int GetHashCode()
        {
            // The 397 multiply-and-xor chain must cover the same fields as Equals so equal scales
            // hash alike.
            unchecked
            {
                var hashCode = (int) AxisScaleMode;
                hashCode = (hashCode * 397) ^ Min.GetHashCode();
                hashCode = (hashCode * 397) ^ Max.GetHashCode();
                return hashCode;
            }
        }

        public AxisScale Clone()
        {
            return new AxisScale(AxisScaleMode, Min, Max);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Default axis scale
        /// </summary>
        public static readonly AxisScale Default = new AxisScale();
    }
}
