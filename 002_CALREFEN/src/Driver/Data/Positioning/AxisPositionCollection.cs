/*
 * Typed ComponentCollection of AxisPosition, created empty or seeded from a sequence that the
 * second constructor hands directly to the base class.
 */
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.Positioning
{
    public class AxisPositionCollection : ComponentCollection<AxisPosition>
    {
        public AxisPositionCollection()
        {
        }

        public AxisPositionCollection(IEnumerable<AxisPosition> components) : base(components)
        {
        }
    }
}
