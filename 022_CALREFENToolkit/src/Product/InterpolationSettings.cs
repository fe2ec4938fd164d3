/*
 * Holds an on/off switch and the start, end and step values for interpolating measurement data,
 * serialized as a data contract. Equality compares all four values, and Clone builds a new
 * instance through the four-argument constructor.
 */
using System.Runtime.Serialization;

using JetBrains.Annotations;

using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	/// Describes the options for interpolating measurement data.
	/// </summary>
	[DataContract]
	[PublicAPI]
	public class InterpolationSettings : ICloneable<InterpolationSettings>, System.ICloneable
	{
		/// <summary>
		/// IsEnabled is left false, so a new instance carries a 950 to 1650 range with step 2 but
		/// is switched off.
		/// </summary>
		public InterpolationSettings()
		{
			Start = 950;
			End = 1650;
			Step = 2;
		}

		public InterpolationSettings(bool isEnabled, double start, double end, double step)
		{
			IsEnabled = isEnabled;
			Start = start;
			End = end;
			Step = step;
		}

		[DataMember]
		public bool IsEnabled { get; set; }

		[DataMember]
		public double Start { get; set; }

		[DataMember]
		public double End { get; set; }

		[DataMember]
		public double Step { get; set; }

		protected bool Equals(InterpolationSettings other)
		{
			return IsEnabled == other.IsEnabled && Start == other.Start && End == other.End && Step == other.Step;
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

			// The exact type check means a derived instance never equals a base instance, even
			// with the same four values.
			return obj.GetType() == GetType() && Equals((InterpolationSettings)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = IsEnabled.GetHashCode();
				hashCode = (hashCode * 397) ^ Start.GetHashCode();
				hashCode = (hashCode * 397) ^ End.GetHashCode();
				hashCode = (hashCode * 397) ^ Step.GetHashCode();
				return hashCode;
			}
		}

		public InterpolationSettings Clone()
		{
			return new InterpolationSettings(IsEnabled, Start, End, Step);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}
	}
}
