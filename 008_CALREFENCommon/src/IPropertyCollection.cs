/*
 * Read-only view of Property objects that can be enumerated and counted, checked for membership,
 * and looked up by index or by name.
 */
using System.Collections.Generic;

using CALREFEN.Common.Data;

namespace CALREFEN.Common
{
    /// <summary>
    /// Interface for a collection of properties
    /// </summary>
    public interface IPropertyCollection : IEnumerable<Property>
    {
        bool Contains(Property property);

        bool Contains(string name);

        int Count { get; }

        Property this[int index] { get; }

        Property this[string name] { get; }
    }
}
