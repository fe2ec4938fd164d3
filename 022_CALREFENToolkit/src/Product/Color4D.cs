/*
 * Holds a colour as four double components, R, G, B and A, each written under the same fixed name
 * by both data-contract and XML serialization. Equality and the hash code both use all four
 * components. Clone copies them into a new instance, and the non-generic ICloneable member
 * forwards to it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{
    [DataContract]
    public class Color4D : ICloneable<Color4D>, System.ICloneable
    {
        #region Properties

        [DataMember(Name = "R")]
        [XmlElement("R")]
        public double R { get; set; }

        [DataMember(Name = "G")]
        [XmlElement("G")]
        public double G { get; set; }

        [DataMember(Name = "B")]
        [XmlElement("B")]
        public double B { get; set; }

        [DataMember(Name = "A")]
        [XmlElement("A")]
        public double A { get; set; }

        #endregion Properties

        #region Methods

        protected bool Equals(Color4D other)
        {
            // double.Equals treats NaN as equal to NaN, so two colours with NaN in the same
            // channel compare equal, which == would not do.
            return R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && A.Equals(other.A);
        }

        public override bool Equals(object obj)
        {
            if(obj is null) return false;
            if(ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a derived instance never equals a plain Color4D
            // even with identical components; the cast cannot fail after that check.
            return obj.GetType() == GetType() && Equals((Color4D) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = R.GetHashCode();
                hashCode = (hashCode * 397) ^ G.GetHashCode();
                hashCode = (hashCode * 397) ^ B.GetHashCode();
                hashCode = (hashCode * 397) ^ A.GetHashCode();
                return hashCode;
            }
        }

        public Color4D Clone()
        {
            return new Color4D
            {
                R = R,
                G = G,
                B = B,
                A = A
            };
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        #endregion Methods
    }
}
