/*
 * Typed ComponentCollection of ActionPosition, created empty or seeded from a sequence that the
 * second constructor hands directly to the base class.
 */
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.Positioning
{
    public class ActionPositionCollection : ComponentCollection<ActionPosition>
    {
        public ActionPositionCollection()
        {
        }

        public ActionPositionCollection(IEnumerable<ActionPosition> components) : base(components)
        {
        }
    }
}
