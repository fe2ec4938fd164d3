/*
 * A serializable axis range holds a mode plus Min and Max bounds. It compares by value and clones
 * field by field.
 */
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product {
	[DataContract]
	public class AxisScale : ICloneable<AxisScale> {
		[DataMember]
		public AxisScaleMode AxisScaleMode { get; set; }
		[DataMember]
		public double Min { get; set; }
		[DataMember]
		public double Max { get; set; }

		/// <summary>
		/// This is one shared, settable instance built with the parameterless constructor: the mode
		/// is the enum's default, and Min and Max are 0.
		/// </summary>
		public static readonly AxisScale Default = new AxisScale();

		public AxisScale() {

		}

		public AxisScale(AxisScaleMode axisScaleMode, double min, double max) {
			AxisScaleMode = axisScaleMode;
			Min = min;
			Max = max;
		}

		protected bool Equals(AxisScale other) {
			return AxisScaleMode == other.AxisScaleMode && Min == other.Min && Max == other.Max;
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((AxisScale)obj);
		}

		public override int GetHashCode() {
			// ReSharper disable NonReadonlyMemberInGetHashCode
			return (((int)AxisScaleMode * 397) ^ Min.GetHashCode()) * 397 ^ Max.GetHashCode();
			// ReSharper restore NonReadonlyMemberInGetHashCode
		}

		public AxisScale Clone() {
			return new AxisScale(AxisScaleMode, Min, Max);
		}

		object System.ICloneable.Clone() {
			return Clone();
		}
	}
}
