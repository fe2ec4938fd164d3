using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Brings a list of item view models in line with a list of models: an item whose model is
    /// still in the source is kept and updated, one for a new model is created, the others are
    /// dropped. A new collection is set only when the items or their order change; a null source
    /// sets null.
    /// </summary>
    public static class ListUpdateHelper
    {
        /// <summary>
        /// Items are matched to models by the model's own equality.
        /// </summary>
        public static void UpdateItems<TItem, TModel, TOrder>(UIObservableCollection<TItem> items, Action<UIObservableCollection<TItem>> setItems, IEnumerable<TModel> source,
            Func<TItem, TModel> itemKeySelector, Func<TModel, TItem> createFunc, Action<TItem> updateFunc, Func<TItem, TOrder> orderBy)
        {
            UpdateItems(items, setItems, source, (x, y) => EqualityComparer<TModel>.Default.Equals(x, y), itemKeySelector, createFunc,
                updateFunc == null ? null : (item, model) => updateFunc(item), orderBy);
        }

        public static void UpdateItems<TItem, TModel>(UIObservableCollection<TItem> items, Action<UIObservableCollection<TItem>> setItems, IEnumerable<TModel> source,
            Func<TItem, TModel> itemKeySelector, Func<TModel, TItem> createFunc, Action<TItem> updateFunc)
        {
            UpdateItems<TItem, TModel, object>(items, setItems, source, itemKeySelector, createFunc, updateFunc, null);
        }

        /// <summary>
        /// Items are matched to models by <paramref name="equals"/>, called with the item's model and
        /// a source model.
        /// </summary>
        public static void UpdateItems<TItem, TModel, TOrder>(UIObservableCollection<TItem> items, Action<UIObservableCollection<TItem>> setItems, IEnumerable<TModel> source,
            Func<TModel, TModel, bool> equals, Func<TItem, TModel> itemKeySelector, Func<TModel, TItem> createFunc, Action<TItem, TModel> updateFunc, Func<TItem, TOrder> orderBy)
        {
            if (source == null)
            {
                setItems(null);
                return;
            }

            var unused = items?.ToList() ?? new List<TItem>();
            var result = new List<TItem>();
            foreach (var model in source)
            {
                var item = unused.FirstOrDefault(x => equals(itemKeySelector(x), model));
                if (item != null)
                {
                    unused.Remove(item);
                    updateFunc?.Invoke(item, model);
                }
                else
                {
                    item = createFunc(model);
                }
                result.Add(item);
            }

            if (orderBy != null)
                result = result.OrderBy(orderBy).ToList();

            if (items == null || !items.SequenceEqual(result))
                setItems(new UIObservableCollection<TItem>(result));
        }

        public static void UpdateItems<TItem, TModel>(UIObservableCollection<TItem> items, Action<UIObservableCollection<TItem>> setItems, IEnumerable<TModel> source,
            Func<TModel, TModel, bool> equals, Func<TItem, TModel> itemKeySelector, Func<TModel, TItem> createFunc, Action<TItem, TModel> updateFunc)
        {
            UpdateItems<TItem, TModel, object>(items, setItems, source, equals, itemKeySelector, createFunc, updateFunc, null);
        }
    }
}
