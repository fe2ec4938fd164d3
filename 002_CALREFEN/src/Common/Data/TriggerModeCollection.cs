/*
 * A typed collection of trigger modes, serialized as a data contract under the name
 * TriggerModeCollection. Each constructor passes its initial components to the ComponentCollection
 * base.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
    [CollectionDataContract(Name = "TriggerModeCollection")]
    public class TriggerModeCollection : ComponentCollection<Composables.TriggerMode>
    {
        public TriggerModeCollection()
        {
        }
        public TriggerModeCollection(IEnumerable<Composables.TriggerMode> components) : base(components)
        {
        }
        /// <summary>
        /// The params form allows the call new TriggerModeCollection(a, b) without building an
        /// array first.
        /// </summary>
        public TriggerModeCollection(params Composables.TriggerMode[] components) : base(components)
        {
        }
    }
}
