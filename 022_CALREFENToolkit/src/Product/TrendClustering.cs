using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Clustering options for trend graphs.
	/// </summary>
	[DataContract]
	public class TrendClustering : ICloneable<TrendClustering>
	{
		/// <summary>
		/// The <see cref="TrendClusteringMode"/>.
		/// </summary>
		[DataMember]
		public TrendClusteringMode TrendClusteringMode { get; set; }

		/// <summary>
		/// Desired value count when clustering is based on the number of values.
		/// </summary>
		[DataMember]
		public int Count { get; set; }

		/// <summary>
		/// Maximum duration in milliseconds for a value cluster when clustering is based on time.
		/// </summary>
		[DataMember]
		public long DurationMs { get; set; }

		/// <summary>
		/// Maximum displacement of the column graph per minimum value cluster (e.g. 1 mm).
		/// </summary>
		[DataMember]
		public Math.Length Length { get; set; }


		#region Contract

		/// <summary>
		/// Defaults: 50 values per cluster, 300000 ms (five minutes) per time cluster, and 1 mm
		/// column displacement.
		/// </summary>
		public TrendClustering()
		{
			this.Count = 50;
			this.DurationMs = 300000;
			this.Length = new Math.Length(1, Math.LengthUnit.Millimeter);
		}

		#endregion


		#region Generic Methods

		/// <summary>
		/// Two instances are equal only when the mode and all three limits match, including the
		/// ones the current mode does not use.
		/// </summary>
		protected bool Equals(TrendClustering other)
		{
			return
				this.TrendClusteringMode == other.TrendClusteringMode &&
				this.Count == other.Count &&
				this.DurationMs == other.DurationMs &&
				this.Length == other.Length;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// The exact type must match, so a derived instance never equals a base instance with
			// the same values.
			return obj.GetType() == GetType() && Equals((TrendClustering)obj);
		}

		/// <summary>
		/// Combines the same four fields Equals compares, so equal instances give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = (int)this.TrendClusteringMode;
				hashCode = (hashCode * 397) ^ this.Count.GetHashCode();
				hashCode = (hashCode * 397) ^ this.DurationMs.GetHashCode();
				hashCode = (hashCode * 397) ^ this.Length.GetHashCode();
				return hashCode;
			}
		}

		#endregion


		#region ICloneable Implementation

		/// <summary>
		/// Length is copied by assignment; if it is a reference type the copy shares it with the
		/// original.
		/// </summary>
		public TrendClustering Clone()
		{
			return new TrendClustering
			{
				TrendClusteringMode = this.TrendClusteringMode,
				Count = this.Count,
				DurationMs = this.DurationMs,
				Length = this.Length
			};
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
