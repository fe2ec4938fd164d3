/*
 * A named span along a position axis, made of an optional title and optional From and To lengths,
 * with value equality and cloning.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Math;

namespace CALREFEN.Toolkit.Product
{
	[DataContract]
	public class PositionAxisSection : ICloneable<PositionAxisSection>
	{
		[DataMember]
		public string Title { get; set; }
		[DataMember]
		public Length? From { get; set; }
		[DataMember]
		public Length? To { get; set; }

		/// <summary>
		/// A section is empty when it has no visible title and lacks at least one bound, so a
		/// whitespace-only title with only From set counts as empty.
		/// </summary>
		public bool IsEmpty => string.IsNullOrWhiteSpace(Title) && !IsDefined;
        public bool IsDefined => From.HasValue && To.HasValue;

        protected bool Equals(PositionAxisSection other)
		{
			return Title == other.Title && From == other.From && To == other.To;
		}

		public override bool Equals(object obj)
		{
			return obj is PositionAxisSection other && Equals(other);
		}

		public override int GetHashCode()
		{
			// Combines the hashes of the three members that Equals compares, using the multiplier
			// 397; unchecked lets the products wrap around.
			return unchecked((((Title != null ? Title.GetHashCode() : 0) * 397) ^ From.GetHashCode()) * 397) ^ To.GetHashCode();
		}

        public PositionAxisSection Clone()
        {
            return new PositionAxisSection
            {
				Title = Title,
				From = From,
				To = To
			};
        }

        object ICloneable.Clone()
	    {
            return Clone();
	    }
	}
}
