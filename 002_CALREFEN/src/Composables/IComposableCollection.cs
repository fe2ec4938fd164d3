/*
 * A list of composables that reports changes and can be indexed by unique id or by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;

namespace CALREFEN.Composables
{
    public interface IComposableCollection<TType> : IList<TType>, INotifyCollectionChanged, INotifyPropertyChanged
        where TType : IComposable
    {
        TType this[Guid uniqueID] { get; }
        TType this[string name] { get; }
        bool Contains(Guid uniqueID);
    }
}
