/*
 * Holds a trend graph's sigma display mode and a sigma factor, which defaults to 1. Equals,
 * GetHashCode and Clone all use these two values.
 */
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Sigma display options for trend graphs.
	/// </summary>
	[DataContract]
	public class TrendSigmaDisplay : ICloneable<TrendSigmaDisplay>
	{
		/// <summary>
		/// Sigma adjustment mode.
		/// </summary>
		[DataMember]
		public TrendSigmaDisplayMode DisplayMode { get; set; }

		/// <summary>
		/// Sigma multiplicator.
		/// </summary>
		[DataMember]
		public double SigmaFactor { get; set; }

		#region Contract

		public TrendSigmaDisplay()
		{
			this.SigmaFactor = 1;
		}

		#endregion


		#region Generic Methods

		/// <summary>
		/// SigmaFactor is compared exactly with ==, so 1 and 1.0000001 differ.
		/// </summary>
		protected bool Equals(TrendSigmaDisplay other)
		{
			return
				this.DisplayMode == other.DisplayMode &&
				SigmaFactor == other.SigmaFactor;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			return obj.GetType() == GetType() && Equals((TrendSigmaDisplay)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A DisplayMode of 2 with SigmaFactor 1 hashes to 794 XOR 1.0.GetHashCode().
				return ((int)this.DisplayMode * 397) ^ SigmaFactor.GetHashCode();
			}
		}

		#endregion


		#region ICloneable Implementation

		/// <summary>
		/// Both members are value types, so this member-wise copy is independent of the original.
		/// </summary>
		public TrendSigmaDisplay Clone()
		{
			return new TrendSigmaDisplay
			{
				DisplayMode = this.DisplayMode,
				SigmaFactor = this.SigmaFactor
			};
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
