/*
 * Gives a ComponentCollection of SystemEvent its own named type, with an empty constructor and one
 * that fills it from a sequence.
 */
using CALREFEN.Common.Data;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit
{
    public class SystemEventCollection : ComponentCollection<SystemEvent>
    {
        public SystemEventCollection() : base()
        {
        }
        public SystemEventCollection(IEnumerable< SystemEvent> components) : base(components)
        {
        }
    }
}
