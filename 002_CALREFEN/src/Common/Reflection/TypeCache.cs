using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CALREFEN.Common.Reflection
{
    /// <summary>
    ///     Type cache storage.
    /// </summary>
    public class TypeCache : ReadOnlyCollection<TypeCacheItem>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="TypeCache" /> class.
        /// </summary>
        /// <param name="list">
        ///     The list.
        /// </param>
        public TypeCache(IList<TypeCacheItem> list)
            : base(list)
        { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TypeCache" /> class.
        /// </summary>
        /// <param name="elements">
        ///     The elements.
        /// </param>
        public TypeCache(IEnumerable<TypeCacheItem> elements)
            : base(elements.ToList())
        { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TypeCache" /> class.
        /// </summary>
        /// <param name="elements">
        ///     The elements.
        /// </param>
        public TypeCache(params TypeCacheItem[] elements)
            : base(elements)
        { }
    }
}
