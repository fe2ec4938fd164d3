/*
 * Holds a naming pattern with its flags and preview text, and gives it value equality over all
 * four members plus a member-wise copy.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	[DataContract]
	public class NamingPattern : ICloneable<NamingPattern>
	{
		[DataMember]
		public string Pattern { get; set; }

		[DataMember]
		public bool DotDotDot { get; set; }

		[DataMember]
		public string Preview { get; set; }
		
		[DataMember]
		public bool IsValid { get; set; }

		protected bool Equals(NamingPattern other)
		{
			return Pattern == other.Pattern && DotDotDot == other.DotDotDot && Preview == other.Preview && IsValid == other.IsValid;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact same runtime type, so an instance of a derived class never equals
			// a plain NamingPattern, even with identical members.
			return obj.GetType() == GetType() && Equals((NamingPattern) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hash = DotDotDot.GetHashCode();
				hash = (hash * 397) ^ IsValid.GetHashCode();

				// Null strings are left out of the hash instead of being hashed. Equal objects
				// have the same nulls, so they still hash alike.
				if(Pattern != null)
					hash = (hash * 397) ^ Pattern.GetHashCode();

				if(Preview != null)
					hash = (hash * 397) ^ Preview.GetHashCode();

				return hash;
			}
		}

		public NamingPattern Clone()
		{
			return new NamingPattern()
			{
				Pattern = Pattern,
				DotDotDot = DotDotDot,
				IsValid = IsValid,
				Preview = Preview
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
