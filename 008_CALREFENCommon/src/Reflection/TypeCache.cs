/*
 * Read-only list of TypeCacheItem values. The IList constructor wraps the given list, while the
 * sequence constructor first copies it with ToList.
 */
namespace CALREFEN.Common.Reflection
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class TypeCache : ReadOnlyCollection<TypeCacheItem>
    {
        public TypeCache(IList<TypeCacheItem> list)
            : base(list)
        {
        }

        public TypeCache(IEnumerable<TypeCacheItem> elements)
            : base(elements.ToList())
        {
        }

        public TypeCache(params TypeCacheItem[] elements) 
            : base(elements)
        {
        }
    }
}
