using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Duration options for trend graphs.
	/// </summary>
	[DataContract]
	public class TrendDuration : ICloneable<TrendDuration>
	{
		/// <summary>
		/// Used both as the Default mode's span and as the initial FixedValueMs.
		/// </summary>
		public static readonly TimeSpan DefaultTrendLength = TimeSpan.FromMinutes(5);

		/// <summary>
		/// The <see cref="TrendDurationMode"/>.
		/// </summary>
		[DataMember]
		public TrendDurationMode TrendDurationMode { get; set; }

		/// <summary>
		/// Fixed duration in milliseconds when duration is set to fixed time.
		/// </summary>
		[DataMember]
		public long FixedValueMs { get; set; }

		/// <summary>
		/// Fixed count when duration is set to fixed value count.
		/// </summary>
		[DataMember]
		public int FixedValueCount { get; set; }

		/// <summary>
		/// Fixed plate count when duration is set to fixed plate count.
		/// </summary>
		[DataMember]
		public int FixedPlateCount { get; set; }


		/// <summary>
		/// Returns the fixed value count or the fixed plate count for the count-based modes; every
		/// other mode returns defaultCount (50, the initial FixedValueCount, when the caller gives none).
		/// </summary>
		public int ToCount(int defaultCount = 50)
		{
			switch (TrendDurationMode)
			{
				case TrendDurationMode.Count:
					return FixedValueCount;
				case TrendDurationMode.PlateCount:
					return FixedPlateCount;
				default:
					return defaultCount;
			}
		}

		/// <summary>
		/// Time mode converts FixedValueMs, for example 300000 to five minutes. Default mode
		/// returns DefaultTrendLength. Any other mode returns null.
		/// </summary>
		public TimeSpan? ToTimeSpan()
		{
			switch (this.TrendDurationMode)
			{
				case TrendDurationMode.Time:
					return TimeSpan.FromMilliseconds(this.FixedValueMs);
				case TrendDurationMode.Default:
					return DefaultTrendLength;
				default:
					return null;
			}
		}


		#region Contract

		public TrendDuration()
		{
			// Five minutes gives 300000 ms, which fits in an int before it is stored in the long.
			this.FixedValueMs = (int)DefaultTrendLength.TotalMilliseconds;
			this.FixedValueCount = 50;
			this.FixedPlateCount = 50;
		}

		public TrendDuration(TrendDurationMode trendDurationMode, long fixedValueMs, int fixedValueCount, int fixedPlateCount)
		{
			this.TrendDurationMode = trendDurationMode;
			this.FixedValueMs = fixedValueMs;
			this.FixedValueCount = fixedValueCount;
			this.FixedPlateCount = fixedPlateCount;
		}

		#endregion


		#region Generic Methods

		/// <summary>
		/// All fields are compared regardless of mode, so two instances that convert to the same
		/// span can still be unequal.
		/// </summary>
		protected bool Equals(TrendDuration other)
		{
			return
				this.TrendDurationMode == other.TrendDurationMode &&
				this.FixedValueMs == other.FixedValueMs &&
				this.FixedValueCount == other.FixedValueCount &&
				this.FixedPlateCount == other.FixedPlateCount;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			return obj.GetType() == GetType() && Equals((TrendDuration)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = (int)this.TrendDurationMode;
				hashCode = (hashCode * 397) ^ this.FixedValueMs.GetHashCode();
				hashCode = (hashCode * 397) ^ this.FixedValueCount;
				hashCode = (hashCode * 397) ^ this.FixedPlateCount;
				return hashCode;
			}
		}

		#endregion


		#region ICloneable Implementation

		public TrendDuration Clone()
		{
			// All members are value types, so the copy shares no state with the original.
			return new TrendDuration(this.TrendDurationMode, this.FixedValueMs, this.FixedValueCount, this.FixedPlateCount);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
