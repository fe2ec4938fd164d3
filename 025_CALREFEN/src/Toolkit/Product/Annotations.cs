/*
 * Holds an ordered list of annotation definitions that is serialized by data contract, compared by
 * value and deep-copied. Equality and hashing both rest on the list, and cloning copies each
 * definition in turn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Element containing multiple annotation definitions
    /// </summary>
    [DataContract]
    public class Annotations : ICloneable<Annotations>
    {
        /// <summary>
        /// Get or set the list of annotation definitions
        /// </summary>
        [DataMember]
        public List<AnnotationDefinition> Definitions { get; set; }

        public Annotations()
        {
            Definitions = new List<AnnotationDefinition>();
        }

        protected bool Equals(Annotations other)
        {
            // Order matters: a list [A, B] does not equal [B, A], even with the same definitions.
            return Definitions.SequenceEqual(other.Definitions);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Annotations) obj);
        }

        public override int GetHashCode()
        {
            // Equal lists always have equal lengths, so this agrees with Equals; any two lists of
            // three definitions share hash 3.
            return Definitions.Count;
        }

        #region Implementation of ICloneable<CALREFEN.Toolkit.Product.Annotations>

        public Annotations Clone()
        {
            // Each definition is cloned, so edits to the copy's definitions leave this instance
            // untouched.
            return new Annotations {Definitions = Definitions.Select(x => x.Clone()).ToList()};
        }

        #endregion

        #region Implementation of ICloneable

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
