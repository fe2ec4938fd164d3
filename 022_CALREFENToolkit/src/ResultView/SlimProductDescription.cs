/*
 * Names a product by category and name in a serializable form. Value equality over both strings
 * lets equal descriptions be matched in lists, sets and dictionaries.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class SlimProductDescription : IEquatable<SlimProductDescription>
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Category { get; set; }

        public SlimProductDescription(string category, string name)
        {
            this.Category = category;
            this.Name = name;
        }

        private SlimProductDescription()
        {
        }

        #region Equality

        public bool Equals(SlimProductDescription other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Both strings are compared ordinally; two nulls count as equal.
            return string.Equals(this.Name, other.Name) && string.Equals(this.Category, other.Category);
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

            // Demands the exact same runtime type, so an instance of a derived class never equals
            // a base instance.
            return obj.GetType() == this.GetType() && this.Equals((SlimProductDescription)obj);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals. Since they are settable, changing one while the
            // object is a hash set entry or dictionary key loses it.
            return ((this.Name != null ? this.Name.GetHashCode() : 0) * 397) ^ (this.Category != null ? this.Category.GetHashCode() : 0);
        }

        public static bool operator ==(SlimProductDescription left, SlimProductDescription right)
        {
            // The static object.Equals handles null on either side before calling the override, so
            // two null operands are equal.
            return Equals(left, right);
        }

        public static bool operator !=(SlimProductDescription left, SlimProductDescription right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
