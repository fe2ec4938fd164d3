/*
 * Four-component color with red, green, blue and alpha as doubles, serialized under the names R,
 * G, B and A, compared by value and copyable.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Representation of Color4D
    /// </summary>
    [DataContract]
    public class Color4D : ICloneable<Color4D>, ICloneable
    {
        /// <summary>
        /// Red
        /// </summary>
        [DataMember(Name = "R")]
        [System.Xml.Serialization.XmlElement("R")]
        public double R { get; set; }

        /// <summary>
        /// Green
        /// </summary>
        [DataMember(Name = "G")]
        [System.Xml.Serialization.XmlElement("G")]
        public double G { get; set; }

        /// <summary>
        /// Blue
        /// </summary>
        [DataMember(Name = "B")]
        [System.Xml.Serialization.XmlElement("B")]
        public double B { get; set; }

        /// <summary>
        /// Alpha
        /// </summary>
        [DataMember(Name = "A")]
        [System.Xml.Serialization.XmlElement("A")]
        public double A { get; set; }

        protected bool Equals(Color4D other)
        {
            // Uses double.Equals per component, so NaN components compare equal and the result
            // stays consistent with GetHashCode.
            return R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && A.Equals(other.A);
        }

        /// <exclude />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Only an object of exactly the same runtime type can be equal.
            return obj.GetType() == GetType() && Equals((Color4D) obj);
        }

        /// <exclude />
        public override int GetHashCode()
        {
            unchecked
            {
                // Folds each component in by multiplying the running hash by 397 and XOR-ing;
                // unchecked makes overflow wrap.
                var hashCode = R.GetHashCode();
                hashCode = (hashCode * 397) ^ G.GetHashCode();
                hashCode = (hashCode * 397) ^ B.GetHashCode();
                hashCode = (hashCode * 397) ^ A.GetHashCode();
                return hashCode;
            }
        }

        public Color4D Clone()
        {
            // Creates a new instance with all four components copied, so changing the clone leaves
            // this one untouched.
            return new Color4D {R = R, G = G, B = B, A = A};
        }

        object ICloneable.Clone()
        {
            // The non-generic ICloneable form returns the typed copy.
            return Clone();
        }
    }
}
