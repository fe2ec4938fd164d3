/*
 * Named digital channel with a write flag and a width. Two channels compare equal when name,
 * CanWrite and Width all match. The hash covers only the name, so equal channels share a hash and
 * a null name hashes to 0.
 */
using System;
using System.Xml.Serialization;

namespace CALREFEN.Driver.Data.PositioningSystem
{
	[Serializable]
	public class DigitalChannelReference : ChannelReference, IEquatable<DigitalChannelReference>
	{
		public bool CanWrite { get; set; }

		public int Width { get; set; }

		public override int GetHashCode()
		{
			if (Name == null)
				return 0;

			return Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this))
				return true;
			if (obj == null)
				return false;

			return Equals(obj as DigitalChannelReference);
		}

		public bool Equals(DigitalChannelReference r)
		{
			if (ReferenceEquals(r, null))
				return false;

			return Name == r.Name &&
			       CanWrite == r.CanWrite &&
			       Width == r.Width;
		}
	}
}
