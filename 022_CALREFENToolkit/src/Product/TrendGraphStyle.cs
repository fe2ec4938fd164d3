/*
 * Holds the graph style options for a trend graph: a style kind, the nominal flag, the zero line
 * position, the column width and the uniform-width flag. Two instances are equal when all five
 * values match and they have the same runtime type. GetHashCode mixes the same five values, and
 * Clone copies them through the full constructor.
 */
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Graph style options for trend graphs.
	/// </summary>
	[DataContract]
	public class TrendGraphStyle : ICloneable<TrendGraphStyle>
	{
		/// <summary>
		/// The <see cref="TrendGraphStyleKind"/>.
		/// </summary>
		[DataMember]
		public TrendGraphStyleKind TrendGraphStyleKind { get; set; }

		/// <summary>
		/// Determines whether to compute from nominal or not.
		/// </summary>
		[DataMember]
		public bool FromNominal { get; set; }

		/// <summary>
		/// Zero line position.
		/// </summary>
		[DataMember]
		public double ZeroLineY { get; set; }

		/// <summary>
		/// Column width for column graph.
		/// </summary>
		[DataMember]
		public double ColumnWidth { get; set; }

		/// <summary>
		/// Whether all columns shall have the same width.
		/// </summary>
		[DataMember]
		public bool UniformColumnWidth { get; set; }

		#region Contract

		/// <summary>
		/// TrendGraphStyleKind keeps the enum's zero value and ZeroLineY keeps 0 here. DataContract
		/// deserialization does not run this constructor, so these defaults do not apply to objects
		/// read from a stream.
		/// </summary>
		public TrendGraphStyle()
		{
			this.FromNominal = true;
			this.ColumnWidth = 0.5;
			this.UniformColumnWidth = true;
		}

		/// <summary>
		/// Clone uses this constructor, so a new member must be added here and passed in Clone, or
		/// copies will drop it.
		/// </summary>
		public TrendGraphStyle(TrendGraphStyleKind trendGraphStyleKind, bool fromNominal, double zeroLineY, double columnWidth, bool uniformColumnWidth)
		{
			this.TrendGraphStyleKind = trendGraphStyleKind;
			this.FromNominal = fromNominal;
			this.ZeroLineY = zeroLineY;
			this.ColumnWidth = columnWidth;
			this.UniformColumnWidth = uniformColumnWidth;
		}

		#endregion


		#region Generic Methods

		/// <summary>
		/// The doubles are compared with ==, so 0.5 and 0.50000001 count as different styles.
		/// </summary>
		protected bool Equals(TrendGraphStyle other)
		{
			return
				this.TrendGraphStyleKind == other.TrendGraphStyleKind &&
				this.FromNominal == other.FromNominal &&
				this.ZeroLineY == other.ZeroLineY &&
				this.ColumnWidth == other.ColumnWidth &&
				this.UniformColumnWidth == other.UniformColumnWidth;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Requiring the exact same runtime type keeps Equals symmetric between this class and
			// any derived class.
			return obj.GetType() == GetType() && Equals((TrendGraphStyle)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Each step multiplies by 397 and XORs in the next member. Unchecked lets the
				// multiplication wrap on overflow instead of throwing.
				var hashCode = (int)this.TrendGraphStyleKind;
				hashCode = (hashCode * 397) ^ this.FromNominal.GetHashCode();
				hashCode = (hashCode * 397) ^ this.ZeroLineY.GetHashCode();
				hashCode = (hashCode * 397) ^ this.ColumnWidth.GetHashCode();
				hashCode = (hashCode * 397) ^ this.UniformColumnWidth.GetHashCode();
				return hashCode;
			}
		}

		#endregion


		#region ICloneable Implementation

		public TrendGraphStyle Clone()
		{
			return new TrendGraphStyle(this.TrendGraphStyleKind, this.FromNominal, this.ZeroLineY, this.ColumnWidth, UniformColumnWidth);
		}

		/// <summary>
		/// The object-returning Clone returns the same copy as the typed one.
		/// </summary>
		object System.ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
