using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Filter options for trend graphs.
	/// </summary>
	[DataContract]
	public class TrendFilter : ICloneable<TrendFilter>
	{
		/// <summary>
		/// The <see cref="TrendFilterMode"/>.
		/// </summary>
		[DataMember]
		public TrendFilterMode TrendFilterMode { get; set; }

		/// <summary>
		/// Point indices.
		/// </summary>
		[DataMember]
		public int[]? PointIndices { get; set; }

		/// <summary>
		/// Point tags.
		/// </summary>
		[DataMember]
		public string[] PointTags { get; set; }


		/// <summary>
		/// Index mode never returns null or an empty array; with no selection it returns index 0.
		/// Other modes return null.
		/// </summary>
		public int[]? ToPointIndices()
		{
			switch (this.TrendFilterMode)
			{
				case TrendFilterMode.PointIndex:
					return this.PointIndices == null || !PointIndices.Any()
						? new[] {0} // Use Point Index 0 as default if none has been selected.
						: this.PointIndices;
				default:
					return null;
			}
		}

		/// <summary>
		/// Tag mode never returns null or an empty array; with no selection it returns a single
		/// empty tag. Other modes return null.
		/// </summary>
		public string[]? ToPointTags()
		{
			switch (this.TrendFilterMode)
			{
				case TrendFilterMode.PointTag:
					return this.PointTags == null || !PointTags.Any()
						? new[] { "" } // Use Point Tag "" as default if none has been selected.
						: this.PointTags;
				default:
					return null;
			}
		}


		#region Contract

		public TrendFilter()
		{
			// A new filter selects point index 1, while ToPointIndices falls back to 0 when the
			// selection is empty. PointTags starts null.
			this.PointIndices = new[] { 1 };
		}

		/// <summary>
		/// The arrays are stored as given, not copied.
		/// </summary>
		public TrendFilter(TrendFilterMode trendFilterMode, int[] pointIndices, string[] pointTags)
		{
			this.TrendFilterMode = trendFilterMode;
			this.PointIndices = pointIndices;
			this.PointTags = pointTags;
		}

		#endregion


		#region Generic Methods

		/// <summary>
		/// Arrays compare by contents, and two null arrays count as equal.
		/// </summary>
		protected bool Equals(TrendFilter other)
		{
			return
				this.TrendFilterMode == other.TrendFilterMode &&
				(
					this.PointIndices == other.PointIndices ||
					(
						this.PointIndices != null &&
						other.PointIndices != null &&
						this.PointIndices.SequenceEqual(other.PointIndices)
					)
				) &&
				(
					this.PointTags == other.PointTags ||
					(
						this.PointTags != null &&
						other.PointTags != null &&
						this.PointTags.SequenceEqual(other.PointTags)
					)
				);
		}

		public override bool Equals(object? obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			return obj.GetType() == GetType() && Equals((TrendFilter)obj);
		}

		/// <summary>
		/// The array hashes come from the array contents, and only non-null
		/// arrays are mixed in.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = (int)this.TrendFilterMode;
				if (this.PointIndices != null)
					hashCode = (hashCode * 397) ^ this.PointIndices.Aggregate(17, (h, i) => unchecked(h * 31 + i));

				if (this.PointTags != null)
					hashCode = (hashCode * 397) ^ this.PointTags.Aggregate(17, (h, s) => unchecked(h * 31 + (s?.GetHashCode() ?? 0)));

				return hashCode;
			}
		}

		#endregion


		#region ICloneable Implementation

		public TrendFilter Clone()
		{
			// The copy refers to the same arrays as the original, so changing an element through
			// one changes the other.
			return new TrendFilter(this.TrendFilterMode, this.PointIndices, this.PointTags);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
