/*
 * Keeps a target collection in step with a source collection by mapping each source item through a
 * transform function. It can filter through a CollectionViewSource and can create PropertyBinding
 * objects linking each source item to its target. The constructor fills Collection once, then
 * registers with CollectionChangedEventManager. Source or view changes then reach
 * ReceiveWeakEvent, which repeats adds, removals, single-item moves and resets at the same
 * indices, so nothing else may change Collection.
 */
using CALREFEN.UI.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF
{
    public class ElementTransformer<TSource, TTarget, TCollection> : IWeakEventListener
    where TCollection : ObservableCollection<TTarget>, new()
    {
        public delegate void ItemRemovedDelegate(TSource source, TTarget target);
        public event ItemRemovedDelegate ItemRemoved;

        private readonly CollectionViewSource _viewSource;
        /// <summary>
        /// Exists only when auto bindings are given. Keyed by source item, it holds each item's
        /// bindings and drops them on removal or reset.
        /// </summary>
        private readonly Dictionary<TSource, PropertyBinding[]> _sourceToBindings;

        public ElementTransformer(IEnumerable source, Func<TSource, TTarget> transformFunction, Predicate<TSource> filterFunction = null, params ElementTransformerAutoBinding[] autoBindings)
        {
            Source = source;
            TransformFunction = transformFunction;
            FilterFunction = filterFunction;
            // An empty array counts as no auto bindings, leaving AutoBindings null and no binding
            // dictionary.
            AutoBindings = autoBindings == null || autoBindings.Length == 0 ? null : autoBindings;
            if (AutoBindings != null)
            {
                _sourceToBindings = new Dictionary<TSource, PropertyBinding[]>();
            }
            if (filterFunction != null)
            {
                _viewSource = new CollectionViewSource
                {
                    Source = source
                };
                // With a filter, Collection mirrors the filtered view, and the indices in change
                // events refer to that view.
                _viewSource.Filter += (s, e) => e.Accepted = filterFunction((TSource)e.Item);
                var elements = SourceView.Cast<TSource>().Select(Transform);
                Collection = new TCollection();
                foreach (var v in elements)
                {
                    Collection.Add(v);
                }
                // The listener is registered weakly, so the source alone does not keep this
                // transformer alive.
                ThreadingOperations.ExecuteOrInvokeInAppThread(() => CollectionChangedEventManager.AddListener((INotifyCollectionChanged)SourceView, this));
            }
            else
            {
                var elements = source.Cast<TSource>().Select(Transform);
                Collection = new TCollection();
                foreach (var v in elements)
                {
                    Collection.Add(v);
                }
                // A source that raises no collection changes is copied once and never updated.
                if (source is INotifyCollectionChanged)
                {
                    ThreadingOperations.ExecuteOrInvokeInAppThread(() => CollectionChangedEventManager.AddListener((INotifyCollectionChanged)source, this));
                }
            }
        }

        public TCollection Collection { get; private set; }
        public IEnumerable Source { get; private set; }
        public Func<TSource, TTarget> TransformFunction { get; private set; }
        public Predicate<TSource> FilterFunction { get; private set; }
        public ICollectionView SourceView => _viewSource.View;
        public ElementTransformerAutoBinding[] AutoBindings { get; private set; }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Events from another manager or another sender are ignored. Every path that does not
            // throw returns true.
            if ((managerType != typeof(CollectionChangedEventManager)) ||
                !ReferenceEquals(sender, Source) && !ReferenceEquals(sender, SourceView))
                return true;

            var args = (NotifyCollectionChangedEventArgs)e;
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var startIndex = args.NewStartingIndex;
                    // Each new item goes to the start index plus its offset, so two items added at
                    // index 3 land at 3 and 4.
                    for (var i = 0; i < args.NewItems.Count; i++)
                    {
                        Collection.Insert(startIndex + i, Transform((TSource)args.NewItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var old in args.OldItems.Cast<TSource>())
                    {
                        if (_sourceToBindings != null)
                        {
                            _sourceToBindings.Remove(old);
                        }
                        // Every removed item is taken from the same start index, because each
                        // removal shifts the next one down. Two items removed at 3 both come out
                        // of position 3.
                        var target = Collection[args.OldStartingIndex];
                        Collection.RemoveAt(args.OldStartingIndex);
                        
                        OnItemRemoved(old, target);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    if (args.OldItems.Count != 1)
                    {
                        throw new NotSupportedException("Source change action 'Move' not supported for items count != 1.");
                    }
                    Collection.Move(args.OldStartingIndex, args.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    if (_sourceToBindings != null)
                    {
                        _sourceToBindings.Clear();
                    }
                    Collection.Clear();
                    // A reset rebuilds everything, reading the view when a filter is set, and
                    // creates fresh bindings. ItemRemoved is not raised for the cleared targets.
                    foreach (var v in (_viewSource == null ? Source : SourceView).Cast<TSource>().Select(Transform))
                    {
                        Collection.Add(v);
                    }
                    break;
                default:
                    throw new NotSupportedException("Source change action not supported yet.");
            }
            return true;
        }

        private void OnItemRemoved(TSource source, TTarget target)
        {
            if(ItemRemoved != null)
            {
                ItemRemoved(source, target);
            }
        }

        private TTarget Transform(TSource source)
        {
            var target = TransformFunction(source);
            if (AutoBindings != null)
            {
                // With auto bindings, each source item must appear only once, since Dictionary.Add
                // throws on a key already present.
                _sourceToBindings.Add(source, (from ab in AutoBindings
                                               select new PropertyBinding(source, ab.SourcePath,
                                                   target, ab.TargetPath,
                                                   ab.Mode)).ToArray());
            }
            return target;
        }
    }

    /// <summary>
    /// Fixes the target collection type to UIObservableCollection.
    /// </summary>
    public class ElementTransformer<TSource, TTarget> : ElementTransformer<TSource, TTarget, UIObservableCollection<TTarget>>
    {
        public ElementTransformer(IEnumerable source, Func<TSource, TTarget> transformFunction, Predicate<TSource> filterFunction = null, params ElementTransformerAutoBinding[] autoBindings) : base(source, transformFunction, filterFunction, autoBindings)
        {
        }
    }

    /// <summary>
    /// Describes one property link made for every transformed item: the source path on the source
    /// item and the target path on its target. The link uses the given mode, one way by default.
    /// </summary>
    public class ElementTransformerAutoBinding
    {
        public ElementTransformerAutoBinding(string sourcePath, string targetPath, BindingMode mode = BindingMode.OneWay)
        {
            SourcePath = sourcePath;
            TargetPath = targetPath;
            Mode = mode;
        }

        public string SourcePath { get; private set; }
        public string TargetPath { get; private set; }
        public BindingMode Mode { get; private set; }
    }
}
