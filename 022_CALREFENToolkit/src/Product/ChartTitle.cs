#nullable disable

namespace CALREFEN.Toolkit.Product
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	///   Describes how the title of a chart is composed.
	/// </summary>
	[DataContract]
	public class ChartTitle : CALREFEN.Common.ICloneable<ChartTitle>, ICloneable
	{
		/// <summary>
		///   The default chart title settings.
		/// </summary>
		public static readonly ChartTitle Default = new ChartTitle();

		/// <summary>
		///   Initializes a new instance of the <see cref="ChartTitle" /> class.
		/// </summary>
		public ChartTitle()
		{
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="ChartTitle" /> class.
		/// </summary>
		/// <param name="chartTitleMode">The title mode.</param>
		/// <param name="customTitle">The custom title.</param>
		public ChartTitle(ChartTitleMode chartTitleMode, string customTitle)
		{
			// Stores the values as given. A null customTitle stays null.
			this.ChartTitleMode = chartTitleMode;
			// Strings are immutable, so sharing this reference with the caller cannot leak later
			// edits.
			this.CustomTitle = customTitle;
		}

		/// <summary>
		///   Gets or sets the title mode.
		/// </summary>
		/// <value>The title mode.</value>
		[DataMember]
		public ChartTitleMode ChartTitleMode { get; set; }

		/// <summary>
		///   Gets or sets the custom title.
		/// </summary>
		/// <value>The custom title.</value>
		[DataMember]
		public string CustomTitle { get; set; }

		/// <summary>
		///   Determines whether the specified title equals this instance.
		/// </summary>
		/// <param name="other">The other title.</param>
		/// <returns><c>true</c> if both are equal; otherwise, <c>false</c>.</returns>
		protected bool Equals(ChartTitle other)
		{
			// Callers must not pass null; only the overload below calls this, and only after it
			// has ruled out null.
			return this.ChartTitleMode == other.ChartTitleMode && this.CustomTitle == other.CustomTitle;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// A null argument is never equal, and this check keeps the cast below from receiving
			// null.
			if (obj == null)
			{
				return false;
			}

			// Same reference is equal without comparing members.
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Uses an exact type match rather than "is", so a subclass instance never equals a
			// plain ChartTitle. This keeps Equals symmetric.
			return obj.GetType() == this.GetType() && this.Equals((ChartTitle)obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Overflow during the multiply is allowed to wrap instead of throwing.
			unchecked
			{
				// Starts from the enum's integer value, so a null title hashes to the mode alone.
				var hashCode = (int)this.ChartTitleMode;
				// A null CustomTitle is left out, matching Equals, where two null titles with the
				// same mode compare equal.
				if (this.CustomTitle != null)
				{
					// Example: mode 1 and a title hash of 5 give (1 * 397) ^ 5 = 397 ^ 5 = 392.
					hashCode = (hashCode * 397) ^ this.CustomTitle.GetHashCode();
				}

				// Equal instances give equal hashes because both methods use the same two members.
				return hashCode;
			}
		}

		/// <inheritdoc />
		public ChartTitle Clone()
		{
			// Both members are a value type and an immutable string, so this copy shares nothing
			// mutable with the source.
			return new ChartTitle(this.ChartTitleMode, this.CustomTitle);
		}

		/// <inheritdoc />
		object ICloneable.Clone()
		{
			// The non-generic interface returns the same typed copy.
			return this.Clone();
		}
	}
}
