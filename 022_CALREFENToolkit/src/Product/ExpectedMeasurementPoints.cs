using System.Runtime.Serialization;

using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Summarizes how many measurement points that are expected from a measurement.
	/// </summary>
	[DataContract]
	public class ExpectedMeasurementPoints : ICloneable<ExpectedMeasurementPoints>, System.ICloneable
	{
		/// <summary>
		/// Mode is left at the default value of its enum and Count at 5.
		/// </summary>
		public ExpectedMeasurementPoints()
		{
		}

		public ExpectedMeasurementPoints(ExpectedMeasurementPointsMode mode, int count)
		{
			Mode = mode;
			Count = count;
		}

		/// <summary>
		/// Indicates if the <see cref="Count"/> is a fixed or a maximum number.
		/// </summary>
		[DataMember]
		public ExpectedMeasurementPointsMode Mode { get; set; }

		/// <summary>
		/// Number of expected measurement points.
		/// </summary>
		[DataMember]
		public int Count { get; set; } = 5;

		/// <summary>
		/// Two instances are equal when both Mode and Count match. The caller must pass a non-null
		/// value; Equals(object) makes sure of that first.
		/// </summary>
		protected bool Equals(ExpectedMeasurementPoints other)
		{
			return Mode == other.Mode && Count == other.Count;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requires the exact same runtime type, so an instance of a subclass never equals a
			// base instance even when Mode and Count match.
			return obj.GetType() == GetType() && Equals((ExpectedMeasurementPoints)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Uses the same two fields as Equals. For example, Mode 1 with Count 5 gives (1 *
				// 397) ^ 5 = 392. The unchecked block allows overflow instead of throwing.
				return ((int)Mode * 397) ^ Count;
			}
		}

		public ExpectedMeasurementPoints Clone()
		{
			return new ExpectedMeasurementPoints(Mode, Count);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}
	}
}
