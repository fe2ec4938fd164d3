/*
 * A List of TrendElement marked with CollectionDataContract so it serializes as a collection; its
 * constructors mirror those of List.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    [CollectionDataContract]
    public class TrendElementCollection : List<TrendElement>
    {
        public TrendElementCollection()
        {
            
        }

        public TrendElementCollection(int capacity)
            : base(capacity)
        {
        }

        public TrendElementCollection(IEnumerable<TrendElement> items)
            : base(items)
        {
        }
    }
}
