/*
 * Property editor item that lets the user pick, from a multi-select list, which annotating results
 * to attach. The list is built from the result graph of a result view item. It holds either the
 * annotations of the single effective result or, when dynamic result selection is on, those of
 * every enabled spectral result. Each selection change writes a new Annotations value holding the
 * chosen definitions. OnUpdate rebuilds the list from the current context and re-selects the items
 * that match the current value, with the change handler detached so that restoring the selection
 * does not write back into Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    using Annotations = CALREFEN.Toolkit.Product.Annotations;

    public class AnnotationsPropertyViewModel : PropertyListItemViewModel
    {
        public SimpleListBoxViewModel Annotations { get; }

        /// <summary>
        /// One selected item shows its header, none shows the localized "None", and two or more
        /// show only the count. For example, three selected items yield 3.
        /// </summary>
        public override object ValueAsShortText
        {
            get
            {
                var selectedItems = Annotations.SelectedItems.ToList();
                switch (selectedItems.Count)
                {
                    case 1: return selectedItems[0].Header;
                    case 0: return "None".ToLocalizableText();
                    default: return selectedItems.Count;
                }
            }
        }

        /// <summary>
        /// The list starts with an empty collection so that UpdateAnnotationsItems can replace
        /// Items. OnUpdate is sealed, so this constructor call cannot reach a derived override.
        /// </summary>
        public AnnotationsPropertyViewModel(IProperty model, ResultViewItemResultViewModelBase resultViewItem)
            : base(model, true)
        {
            Annotations = new SimpleListBoxViewModel
            {
                SelectionMode = ListSelectionMode.Multiple,
                Items = new UIObservableCollection<SimpleListBoxItemViewModel>()
            };
            UpdateAnnotationsItems(resultViewItem);

            OnUpdate();
        }

        private void UpdateAnnotationsItems(ResultViewItemResultViewModelBase resultViewItem)
        {
            // A set, so the same node reached from several spectral results is listed once.
            var results = new HashSet<ResultGraphNode>();
            
            var resultGraph = resultViewItem.ResultGraph;
            if (resultGraph is not null)
            {
                if (!resultViewItem.IsDynamicResultSelectionEnabled)
                {
                    // Falls back to Guid.Empty when there is no effective result description. A
                    // null node leaves the list empty.
                    var graphNode = resultGraph[resultViewItem.EffectiveResultDescription?.ResultID ?? Guid.Empty];
                    if (graphNode is not null)
                    {
                        foreach (var annotation in graphNode.GetAnnotatingResults())
                        {
                            results.Add(annotation);
                        }
                    }
                }
                else
                {
                    // Dynamic selection gathers the annotations of every enabled spectral node in
                    // the graph rather than of one chosen result.
                    var spectralResults = resultGraph.IdToNode.Values.Where(x => x.IsEnabled && x.Result.ResultType == ResultType.Spectral);
                    foreach (var spectralResult in spectralResults)
                    {
                        foreach (var annotation in spectralResult.GetAnnotatingResults())
                        {
                            results.Add(annotation);
                        }
                    }
                }
            }

            // The handler is detached while Items is replaced, so any selection change raised by
            // swapping the collection is not written into Value.
            Annotations.SelectedItemsChanged -= OnAnnotationsSelectedItemsChanged;
            // Items are ordered by node Index. Each Value is an AnnotationDefinition of
            // calculation name and result label, and OnUpdate later matches against these with
            // Equals.
            Annotations.Items = new UIObservableCollection<SimpleListBoxItemViewModel>(
                results.OrderBy(x => x.Index)
                    .Select(x => new SimpleListBoxItemViewModel
                    {
                        Header = x.Result.GetLocalizableQualifiedName(" / "),
                        Value = new AnnotationDefinition(x.Result.CalculationName, x.Result.ResultLabel)
                    }));
            Annotations.SelectedItemsChanged += OnAnnotationsSelectedItemsChanged;
        }

        /// <summary>
        /// Replaces Value with a fresh Annotations holding the definitions of all currently
        /// selected items, rather than editing the existing one.
        /// </summary>
        private void OnAnnotationsSelectedItemsChanged(object sender, EventArgs e)
        {
            Value = new Annotations
            {
                Definitions = Annotations.SelectedItems.Select(x => (AnnotationDefinition) x.Value).ToList()                
            };
        }

        protected sealed override void OnUpdate()
        {
            // The context is reached through the list's parent chain. If any link is null, the
            // list is kept as it was built.
            var resultViewItemResultViewModelBase = List?.Parent?.CreateItemContext?.ResultViewItem;
            if (resultViewItemResultViewModelBase is not null)
            {
                UpdateAnnotationsItems(resultViewItemResultViewModelBase);
            }

            // Only marks matches as selected. Definitions with no matching item are skipped, and
            // no item is deselected here.
            var selectedAnnotationDefinitions = (Value as Annotations)?.Definitions;
            if (selectedAnnotationDefinitions is not null)
            {
                Annotations.SelectedItemsChanged -= OnAnnotationsSelectedItemsChanged;
                foreach (var definition in selectedAnnotationDefinitions)
                {
                    var viewModel = Annotations.Items.FirstOrDefault(x => Equals(x.Value, definition));
                    if (viewModel is not null)
                    {
                        viewModel.IsSelected = true;
                    }
                }
                Annotations.SelectedItemsChanged += OnAnnotationsSelectedItemsChanged;
            }
        }
    }
}
