using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CALREFEN.Common
{
    /// <summary>
    /// Provides a container class for a list of <see cref="NamedSourceCollection"/>.
    /// </summary>
    public class NamedSourceCollection : List<INamedSource>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="sources">List of sources to initialize the <see cref="List" /> with</param>
        public NamedSourceCollection(IEnumerable<INamedSource> sources) : this()
        {
            // AddRange throws ArgumentNullException for a null sequence; entries are kept in the
            // given order.
            this.AddRange(sources);
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="source">Source to initialize the <see cref="List" /> with</param>
        public NamedSourceCollection(INamedSource source) : this()
        {
            this.Add(source);
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public NamedSourceCollection()
        {
        }

        /// <summary>
        /// Converts all sources to an equivalent string presentation
        /// </summary>
        /// <returns>string that consists of all contained sources</returns>
        public override string ToString()
        {
            return ToString(this);
        }

        /// <summary>
        /// Converts all sources to an equivalent string presentation
        /// </summary>
        /// <param name="sources">List of sources</param>
        /// <returns>string that consists of all contained sources</returns>
        public static string ToString(IEnumerable<INamedSource> sources)
        {
            // 50 is only the starting capacity; the builder grows as needed.
            StringBuilder sb = new StringBuilder(50);

            foreach (INamedSource source in sources)
            {
                // Each entry is the ID in its 36-character hyphenated form, followed directly by
                // the name and a line break, with no separator in between.
                sb.Append(source.SourceID);
                sb.AppendLine(source.SourceName);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Determines whether the specified object has the same value.
        /// </summary>
        /// <param name="obj">object to compare</param>
        /// <returns>true if object is equal</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type match: a subclass or a plain List with the same items is never equal.
            if (obj.GetType() != typeof (NamedSourceCollection))
                return false;
            return Equals((NamedSourceCollection) obj);
        }

        /// <summary>
        /// Determines whether the specified object has the same value.
        /// </summary>
        /// <param name="other">See <see cref="NamedSourceCollection"/>.</param>
        /// <returns>true if object is equal</returns>
        public bool Equals(NamedSourceCollection other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Equality compares the text forms, so it depends on order, IDs and names only, not on
            // the concrete INamedSource types.
            return Equals(other.ToString(), ToString());
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>String hash code for this instance's <see cref="ToString"/> result</returns>
        public override int GetHashCode()
        {
            // Derived from the same text as Equals, so equal collections hash alike; once the
            // contents change, the hash changes too.
            return ToString().GetHashCode();
        }
    }
}
