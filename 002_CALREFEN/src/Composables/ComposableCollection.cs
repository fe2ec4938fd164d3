/*
 * Typed collection of composables with lookup by unique ID or by name, plus a non-generic form
 * fixed to IComposable that the builder and links use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;

namespace CALREFEN.Composables
{
    public class ComposableCollection<TType> : ComponentCollection<TType>, IComposableCollection<TType>
        where TType : IComposable
    {
        public ComposableCollection()
        {
        }

        public ComposableCollection(IEnumerable<TType> components)
            : base(components)
        {
        }

        public ComposableCollection(params TType[] components)
            : base(components)
        {
        }

        #region IComposableCollection<IComposable> Members

        /// <summary>
        /// Linear search that returns the first match, or the default of TType when nothing
        /// matches.
        /// </summary>
        public TType this[Guid uniqueID]
        {
            get { return this.FirstOrDefault(channel => channel.UniqueID.Equals(uniqueID)); }
        }

        public TType this[string name]
        {
            // Ordinal, case-sensitive match on Name; the first match wins, otherwise the default
            // is returned.
            get { return this.FirstOrDefault(x => x.Name.Equals(name)); }
        }

        public bool Contains(Guid uniqueID)
        {
            // Lets GetChildren skip a GUID whose composable it has already built.
            return this.Any(x => x.UniqueID.Equals(uniqueID));
        }
        #endregion
    }

    public class ComposableCollection : ComposableCollection<IComposable>
    {
        public ComposableCollection()
        {
        }

        public ComposableCollection(IEnumerable<IComposable> components)
            : base(components)
        {
        }

        public ComposableCollection(params IComposable[] components)
            : base(components)
        {
        }
    }
}
