/*
 * Describes one end of an axis as either free or pinned to a fixed value.
 */
namespace CALREFEN.Toolkit.Product {

	public class AxisEndScale {

		public AxisEndScaleMode AxisEndScaleMode { get; set; }
		public double FixedValue { get; set; }

		/// <summary>
		/// In Free mode this returns null, leaving the end unbounded; in any other mode it returns
		/// FixedValue.
		/// </summary>
		public double? ToOptionalDouble() {
		    if (AxisEndScaleMode == AxisEndScaleMode.Free) {
				return null;
			}
			return FixedValue;
		}

		/// <summary>
		/// There is no parameterless constructor, so both values must be supplied.
		/// </summary>
		public AxisEndScale(AxisEndScaleMode axisEndScaleMode, double fixedValue) {
			AxisEndScaleMode = axisEndScaleMode;
			FixedValue = fixedValue;
		}

		protected bool Equals(AxisEndScale other) {
			// Because double.Equals is used, two NaN fixed values count as equal.
			return AxisEndScaleMode == other.AxisEndScaleMode && FixedValue.Equals(other.FixedValue);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((AxisEndScale)obj);
		}

		public override int GetHashCode() {
			// ReSharper disable NonReadonlyMemberInGetHashCode
			return (((int)AxisEndScaleMode * 397) ^ FixedValue.GetHashCode());
			// ReSharper restore NonReadonlyMemberInGetHashCode
		}
	}
}
