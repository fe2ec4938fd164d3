/*
 * Binds one link description to a collection-typed property on a composable. The constructor
 * validates the property and installs a fresh ComposableCollection<T> in it. Later additions,
 * removals and reordering all act on that instance through a non-generic list. Check then enforces
 * that the property still holds the same instance and that the item count lies within the
 * description's bounds.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Composables
{
    public class ComposableLink : IComposableLink
    {
        private readonly IComposableLinkDescription _description;
        private readonly PropertyInfo _propertyInfo;
        /// <summary>
        /// The same object that was assigned to the property; Check compares references against it.
        /// </summary>
        private readonly IList _list;

        public ComposableLink(IComposable composable, IComposableLinkDescription description, PropertyInfo propertyInfo)
        {
            // Only a zero maximum is rejected here; the minimum is enforced later by Check.
            Verify(description.MinimumItemCount, description.MaximumItemCount);

            Composable = composable;
            _description = description;
            _propertyInfo = propertyInfo;

            if (!_propertyInfo.CanRead || !propertyInfo.CanWrite)
            {
                throw new ComposableException(Composable.UniqueID, string.Format("Composable link for kind '{0}' must have readable and writable property!", _description.Kind), Composable.Name);
            }

            // Requires exactly one generic argument; for example, a property of type
            // IComposableCollection<T> yields T as the argument.
            if (_propertyInfo.PropertyType.GenericTypeArguments.Length != 1)
            {
                throw new ComposableException(Composable.UniqueID, string.Format("Composable link for kind '{0}' must inherit from IComposableCollection<>!", _description.Kind), Composable.Name);
            }

            var arg = _propertyInfo.PropertyType.GenericTypeArguments[0];

            if (!typeof(IComposableCollection<>).MakeGenericType(arg).IsAssignableFrom(_propertyInfo.PropertyType))
            {
                throw new ComposableException(Composable.UniqueID, string.Format("Composable links for kind '{0}' must inherit from IComposableCollection<>!", _description.Kind), Composable.Name);
            }

            var type = typeof(ComposableCollection<>).MakeGenericType(arg);

            _list = Activator.CreateInstance(type) as IList;
            // Any collection already in the property is replaced, so children held there before
            // this link was created are discarded.
            _propertyInfo.SetValue(Composable, _list);
        }

        #region IComposableLink Members

        public IComposable Composable { get; private set; }
        public ComposableKind Kind { get { return _description.Kind; } }
        public string[] CompatibleNames { get { return _description.CompatibleNames; } }
        public int SortOrder { get { return _description.SortOrder; } }
        public int MinimumItemCount { get { return _description.MinimumItemCount; } }
        public int MaximumItemCount { get { return _description.MaximumItemCount; } }

        public IComposableCollection<IComposable> GetLinkedComposables()
        {
            // Returns a new collection over the current items, so changing it does not change the
            // link.
            return new ComposableCollection<IComposable>(_list.OfType<IComposable>());
        }

        public bool CanAddLink()
        {
            // Example: with MaximumItemCount 1, an empty link returns true and a link holding one
            // item returns false.
            return _list.Count < MaximumItemCount;
        }

        public void AddLink(IComposable target, bool ignoreTypeFilter)
        {
            if (_list.Count >= MaximumItemCount)
            {
                throw new ComposableException(string.Format("Can not add a link to '{0}' on composable '{1}'. Maximum link count ({2}) reached.", _propertyInfo.Name, Composable.Name, MaximumItemCount));
            }
            // The name filter applies only when it is not ignored and the description lists at
            // least one name; a null or empty list accepts any type.
            if (!ignoreTypeFilter && CompatibleNames != null && CompatibleNames.Length > 0)
            {
                bool typeCompatible = false;
                foreach (var name in CompatibleNames)
                {
                    // Exact, case-sensitive comparison against the target's type name.
                    if (target.ComposableType.Equals(name))
                    {
                        typeCompatible = true;
                    }
                }
                if (!typeCompatible)
                {
                    throw new ComposableException(string.Format("Can not add link on composable '{0}'. Target composable type '{1}' not allowed.", Composable.Name, target.ComposableType));
                }
            }
            _list.Add(target);
        }

        public void RemoveLink(IComposable target)
        {
            if (_list.Contains(target))
            {
                _list.Remove(target);
            }
        }

        public bool Contains(IComposable target)
        {
            return _list.Contains(target);
        }

        /// <summary>
        /// Example: moving C up in [A, B, C] finds index 2, removes C to give [A, B], then inserts
        /// at 1 to give [A, C, B]. An item at index 0, or one not in the list, is left alone.
        /// </summary>
        public void MoveLinkUp(IComposable target)
        {
            int index = _list.IndexOf(target);
            if (index < 1)
            {
                return;
            }

            _list.Remove(target);
            _list.Insert(index - 1, target);
        }

        public void MoveLinkDown(IComposable target)
        {
            int index = _list.IndexOf(target);
            // The last item is left in place.
            if (index >= (_list.Count - 1))
            {
                return;
            }

            _list.Remove(target);
            _list.Insert(index + 1, target);
        }

        /// <summary>
        /// Called by ComposableReflector.CheckComposableLinks. It detects a property replaced after
        /// construction and item counts outside MinimumItemCount..MaximumItemCount.
        /// </summary>
        public void Check()
        {
            if (!ReferenceEquals(_list, _propertyInfo.GetValue(Composable)))
            {
                throw new ComposableException(Composable.UniqueID, string.Format("Composable link property for kind '{0}' has been set after initialization!", _description.Kind), Composable.Name);
            }

            if (_list.Count < MinimumItemCount)
            {
                throw new ComposableException(string.Format("No or too few '{0}' configured at '{1}'. Maybe the driver type is unknown.", _description.Kind, Composable.Name));
            }
            if (_list.Count > MaximumItemCount)
            {
                throw new ComposableException(string.Format("Too much '{0}' configured at '{1}'", _description.Kind, Composable.Name));
            }
        }

        #endregion

        internal static void Verify(int minimumItemCount, int maximumItemCount)
        {
            if (maximumItemCount == 0)
            {
                throw new ArgumentException("minimum link count is 1");
            }
        }
    }
}
