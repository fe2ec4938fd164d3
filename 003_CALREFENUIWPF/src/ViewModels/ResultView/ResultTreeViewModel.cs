/*
 * Builds and maintains the top level of the result tree from calculation descriptions, reusing
 * existing calculation nodes matched by name instead of replacing them. UpdateFrom stores its
 * input and the remove-empty choice, and ApplyFilter later replays them with new type filters.
 * MergeCalculationDescriptions combines two description sets into one by calculation name. Each
 * update and each localization pass ends by reordering the items by SortOrder, and double-clicks
 * on nodes surface as the ItemDoubleClicked event.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Licensing;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultTreeViewModel : TreeViewModelBase<ResultTreeViewModel, ResultTreeItemViewModel>, ILocalizableViewModel
    {
        #region Nested Types

        public delegate void ItemDoubleClickedDelegate(ResultTreeItemViewModel item);

        /// <summary>
        /// Two output definitions count as equal when their outputs share a ResultID, so Distinct
        /// keeps only the first definition seen for each ID.
        /// </summary>
        private class OutputResultDefinitionEqualityByResultIdComparer : IEqualityComparer<OutputResultDefinition>
        {
            public bool Equals(OutputResultDefinition x, OutputResultDefinition y) => x.Output.ResultID == y.Output.ResultID;

            public int GetHashCode(OutputResultDefinition obj) => obj.Output.ResultID.GetHashCode();
        }

        #endregion

        #region Events

        public event ItemDoubleClickedDelegate ItemDoubleClicked;

        #endregion

        #region Properties

        public CalculationDescription[] Calculations { get; private set; }

        public bool RemoveEmpty { get; private set; }

        #endregion

        public void ApplyFilter(ICollection<ResultType> includedResultTypes = null, ICollection<ResultSourceType> includedResultSourceTypes = null)
        {
            // There is nothing to refilter until UpdateFrom has run at least once.
            if (Calculations != null)
            {
                UpdateFrom(Calculations, RemoveEmpty, includedResultTypes, includedResultSourceTypes);
            }
        }

        public void UpdateFrom(ProductContainer product, bool removeEmpty = false, ICollection<ResultType> includedResultTypes = null, ICollection<ResultSourceType> includedResultSourceTypes = null)
        {
            // A null product gives an empty collection, so the loop adds nothing and every
            // existing item is removed as an orphan.
            var calculationDescriptions = product?.CalculationSetting.CalculationDescriptions ?? new CalculationDescriptionCollection();
            UpdateFrom(calculationDescriptions, removeEmpty, includedResultTypes, includedResultSourceTypes);
        }

        public void UpdateFrom(IEnumerable<CalculationDescription> calculationDescriptions, bool removeEmpty = false, ICollection<ResultType> includedResultTypes = null, ICollection<ResultSourceType> includedResultSourceTypes = null)
        {
            // The input is materialized once so it is enumerated a single time and can be replayed
            // later by ApplyFilter.
            Calculations = calculationDescriptions.ToArray();
            RemoveEmpty = removeEmpty;

            // Copy our existing children, so that we can remove any we don't need anymore
            var oldItems = Items.Cast<ResultTreeCalculationDescriptionItemViewModel>().ToList();

            int sort = 0;

            foreach (var description in Calculations)
            {
                // A matched node is taken out of oldItems so it survives the orphan sweep;
                // otherwise a new node is appended. If the input repeats a name, the second
                // description gets a new node, because the first match has already left oldItems.
                var matchingItem = oldItems.FirstOrDefault(i => i.Model.CalculationName == description.CalculationName);
                if (matchingItem != null) oldItems.Remove(matchingItem);
                else Items.Add(matchingItem = new ResultTreeCalculationDescriptionItemViewModel(description));

                matchingItem.Update(description, includedResultTypes);
                // Order follows the input sequence, so the third description gets SortOrder 2. The
                // counter still advances for pruned items, which leaves gaps but keeps the
                // relative order.
                matchingItem.SortOrder = sort++;

                // A node pruned here has already left oldItems, so the orphan sweep does not touch
                // it again.
                if (removeEmpty && !matchingItem.HasItems)
                {
                    Items.Remove(matchingItem);
                }
            }

            // Remove any "orphans"
            foreach (var outdatedCalculationDescription in oldItems)
            {
                Items.Remove(outdatedCalculationDescription);
            }

            SortItems();
        }

        public static IEnumerable<CalculationDescription> MergeCalculationDescriptions(IEnumerable<CalculationDescription> a, IEnumerable<CalculationDescription> b)
        {
            // Groups are built by name over both inputs. A name seen once passes through
            // unchanged, and a name seen twice becomes a new description holding the union of both
            // output lists by ResultID, with the earlier entry winning. For example, X with
            // results {1,2} in a and {2,3} in b gives X with {1,2,3}, where 2 comes from a.
            foreach (var calculationGroupByName in a.Concat(b).ToLookup(x => x.CalculationName))
            {
                var calculationDescriptions = calculationGroupByName.ToArray();
                if (calculationDescriptions.Length == 1)
                {
                    yield return calculationDescriptions[0];
                }
                else if (calculationDescriptions.Length == 2)
                {
                    var a1 = calculationDescriptions[0];
                    var b1 = calculationDescriptions[1];

                    var mergedResults = a1.Outputs.Concat(b1.Outputs).Distinct(new OutputResultDefinitionEqualityByResultIdComparer());

                    // The merged description carries only the shared name and the combined
                    // outputs.
                    var mergedCalculationDescription = new CalculationDescription()
                    {
                        CalculationName = a1.CalculationName,
                        Outputs = new OutputResultDefinitionCollection(mergedResults)
                    };

                    yield return mergedCalculationDescription;
                }
            }
        }

        public ResultTreeViewModel()
        {
            Items = new UIObservableCollection<ResultTreeItemViewModel>();
            ExpansionMode = TreeExpansionMode.ToplevelNotifiable;
        }

        public void Localize()
        {
            // Localize our children (depth-first, their children are automatically localized)
            foreach (var item in EnumerateItemsDepthFirst().OfType<ILocalizableViewModel>())
                item.Localize();

            // Sort items
            SortItems();
        }

        /// <summary>
        /// If nothing has subscribed, the double-click is silently ignored.
        /// </summary>
        internal void OnItemDoubleClicked(ResultTreeItemViewModel item) => ItemDoubleClicked?.Invoke(item);

        private void SortItems()
                                                                         {
            // Top-level items are ordered ascending by the SortOrder values assigned in
            // UpdateFrom.
            Items.SortWithoutReset((ResultTreeItemViewModel i) => i.SortOrder);
        }
    }
}
