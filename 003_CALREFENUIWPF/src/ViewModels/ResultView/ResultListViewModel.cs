/*
 * Builds the flat list of rows shown for a set of result descriptions, with category header rows
 * between the result rows. It also builds a two-level split form of the same list. Rebuild groups
 * the results, either by graph category when IsGarmerio is set or by calculation name. Where
 * result headers repeat, it splits them into finer sections or adds sub-headers, then replaces
 * Items in one assignment. RebuildSplitView reads those Items, so it must run after Rebuild; it
 * turns each category row into an entry of CategoriesList that holds its own list of rows.
 * Selection is shared through each ResultListResultItemViewModel's IsSelected, which the split
 * lists copy to and from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Model;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultListViewModel : ListViewModelBase<ResultListViewModel, ResultListItemViewModelBase>
    {
        #region Constructors
               
        /// <summary>
        /// Used when the graph is supplied directly; AvailableOutputsCache stays null, so Rebuild
        /// reads ResultGraph.
        /// </summary>
        public ResultListViewModel(ResultGraph resultGraph)
        {
            ResultGraph = resultGraph;
            Items = new UIObservableCollection<ResultListItemViewModelBase>();
        }

        /// <summary>
        /// With a cache set, Rebuild takes the graph from AvailableOutputsCache.ResultGraph and
        /// never reads ResultGraph.
        /// </summary>
        public ResultListViewModel(AvailableOutputsCache availableOutputsCache)
        {
            AvailableOutputsCache = availableOutputsCache;
            Items = new UIObservableCollection<ResultListItemViewModelBase>();
        }

        #endregion

        #region Properties

        public ResultGraph ResultGraph { get; internal set; }

        public AvailableOutputsCache AvailableOutputsCache { get; set; }

        /// <summary>
        /// Yields only result rows; the type filter skips the category header rows that share Items
        /// with them.
        /// </summary>
        public IEnumerable<ResultListResultItemViewModel> ResultItems => Items.OfType<ResultListResultItemViewModel>();

        public IEnumerable<ResultListResultItemViewModel> SelectedResultItems =>
            SelectedItems.OfType<ResultListResultItemViewModel>();

        #endregion

        #region Events

        public delegate void ResultItemDoubleClickedDelegate(ResultListResultItemViewModel item);
        
        public event ResultItemDoubleClickedDelegate ResultItemDoubleClicked;
        
        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        internal void OnResultItemDoubleClicked(ResultListResultItemViewModel item)
        {
            this.ResultItemDoubleClicked?.Invoke(item);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuild still prefers the cache's graph when AvailableOutputsCache is set, so the graph
        /// assigned here is used only without a cache.
        /// </summary>
        public void Rebuild(ResultGraph newResultGraph, List<ResultDescription> results)
        {
            ResultGraph = newResultGraph;
            Rebuild(results);
        }

        public void Rebuild(List<ResultDescription> results)
        {
            var resultGraph = this.AvailableOutputsCache != null ? this.AvailableOutputsCache.ResultGraph : this.ResultGraph;
            // Rows are collected in a separate collection and assigned to Items once at the end,
            // so Items is replaced as a whole rather than edited row by row.
            var newItems = new UIObservableCollection<ResultListItemViewModelBase>();
            if (CALREFEN.Toolkit.UserInterface.IsGarmerio && resultGraph != null)
            {
                // Groups by the localized category text of the result's graph node, falling back
                // to CalculationName when the ResultID has no node. Groups are ordered by the
                // Index of the node of their first result; a group with no such node sorts first,
                // because a null Index orders before any value.
                var categoryAndCalculationNameGroupings = results.GroupBy(x => resultGraph[x.ResultID]?.GetLocalizablePelbeVelCategory().LocalizationString ?? x.CalculationName)
                        .OrderBy(x=> resultGraph[x.First().ResultID]?.Index);
                foreach (var grContributingResults in categoryAndCalculationNameGroupings)
                {
                    var items = new List<ResultListResultItemViewModel>(grContributingResults.Select(CreateResultItem));
                    // Within one group, results that share a header text get their ResultCategory
                    // as SubHeader so the rows can be told apart; a header that occurs once gets
                    // no SubHeader.
                    var allResultListResultItems = items.GroupBy(x => x.Header.LocalizationString).ToList();
                    foreach (var group in allResultListResultItems)
                    {
                        if (group.Count() > 1)
                        {
                            foreach (var listItem in group)
                            {
                                listItem.SubHeader = new LazyLocalizationString(listItem.Model.ResultCategory);
                            }
                        }
                    }
                    newItems.Add(CreateCategoryItem(grContributingResults.Key));
                    foreach (var resultListResultItemViewModel in items)
                    {
                        resultListResultItemViewModel.Category = grContributingResults.Key;
                        newItems.Add(resultListResultItemViewModel);
                    }
                }
            }
            else
            {
                // GroupBy keeps the order in which each CalculationName first appears in results.
                var categoryGroupings = results.GroupBy(x => x.CalculationName);
                foreach (var gr in categoryGroupings)
                {
                    var items = new List<ResultListResultItemViewModel>(gr.Select(CreateResultItem));
                    
                    var allResultListResultItems = items.GroupBy(x => x.Header.LocalizationString).ToList();
                    // A calculation is split further only when two of its results share a header.
                    // Example: two "Stress" results with categories "Max" and "Mean" leave no
                    // repeat inside either category, so they become the sections "Max" and "Mean".
                    if (allResultListResultItems.Any(x => x.Count()>1))
                    {
                        var typeGroups = items.GroupBy(x => x.Model.ResultCategory).ToList();
                        if (resultGraph != null)
                        {
                            // Taken when grouping by ResultCategory still leaves a repeated header
                            // inside some category, so categories alone cannot separate the rows.
                            if (typeGroups.Any(x => x.GroupBy(y => y.Header.LocalizationString).Any(z => z.Count() > 1)))
                            {
                                foreach (var resultListResultItemViewModel in items)
                                {
                                    // Each row's section label becomes the calculation name
                                    // followed by the names of its root inputs, or the calculation
                                    // name alone when it has none; rows with the same label then
                                    // share a section.
                                    var inputs = (resultGraph[resultListResultItemViewModel.Model.ResultID].GetRootInputs(false));
                                    resultListResultItemViewModel.Category = 
                                        inputs.Any() ? 
                                            new LocalizableText(false, "{0} / {1}", gr.Key, inputs.Select(r => r.Result.GetResultName()).JoinToLocalizableText(", ")) :
                                            new LocalizableText(false, "{0}", gr.Key);
                                }

                                foreach (var groupDisplay in items.GroupBy(x => x.Category))
                                {
                                    newItems.Add(CreateCategoryItem(groupDisplay.Key));
                                    foreach (var resultListResultItemViewModel in groupDisplay) 
                                    {
                                        newItems.Add(resultListResultItemViewModel);
                                    }
                                    var _typeGroups = groupDisplay.GroupBy(x => x.Header.LocalizationString).ToList();
                                    foreach (var group in _typeGroups)
                                    {
                                        var groupList = group.ToList();
                                        if (groupList.Count > 1)
                                        {
                                            // Among rows that still share a header inside a
                                            // section, only those with exactly one direct input
                                            // get that input's CalculationName as SubHeader; rows
                                            // with zero or several direct inputs get none.
                                            foreach (var listItem in groupList.Where(x=>resultGraph[x.Model.ResultID].DirectInputs.Count == 1))
                                            {
                                                listItem.SubHeader = new LazyLocalizationString(resultGraph[listItem.Model.ResultID].DirectInputs[0].Result.CalculationName);
                                            }
                                        }
                                    }
                                }                                
                                // This calculation's rows are already added, so the single-section
                                // output at the end of the loop is skipped.
                                continue;
                            }
                        }
                        
                        // Reached when categories resolve the repeats or no graph is available;
                        // each ResultCategory becomes its own section, in first-seen order.
                        foreach (var groupDisplay in typeGroups)
                        {
                            newItems.Add(CreateCategoryItem(groupDisplay.Key));
                            foreach (var resultListResultItemViewModel in groupDisplay)
                            {
                                resultListResultItemViewModel.Category = groupDisplay.Key;
                                newItems.Add(resultListResultItemViewModel);
                            }
                        }
                        
                        continue;
                    }

                    // Without repeats, the calculation forms one section; a null or empty
                    // calculation name adds its rows with no header row above them.
                    if (String.IsNullOrEmpty(gr.Key) == false)
                    {
                        newItems.Add(CreateCategoryItem(gr.Key));
                    }
                    foreach (var resultListResultItemViewModel in items)
                    {
                        resultListResultItemViewModel.Category = gr.Key;
                        newItems.Add(resultListResultItemViewModel);
                    }
                }               
            }
            Items = newItems;
        }                

        /// <summary>
        /// Walks the flat Items in order. Each category row opens a new per-category list, and the
        /// result rows that follow are added to it until the next category row appears.
        /// </summary>
        public void RebuildSplitView(List<ResultDescription> missingResults = null)
        {
            var categoriesListItems = new UIObservableCollection<SimpleListBoxItemViewModel>();
            var resultListSplitListViewModel = new ResultListResultsInCategoryListViewModel();           
            foreach (var resultListItemViewModelBase in this.Items)
            {
                if (resultListItemViewModelBase is ResultListCategoryItemViewModel category)
                {
                    var categoryItemViewModel = new SimpleListBoxItemViewModel
                    {
                        Header = category.Header,
                    };
                    resultListSplitListViewModel = new ResultListResultsInCategoryListViewModel {Items = new UIObservableCollection<SimpleListBoxItemViewModel>(), SelectionMode = this.SelectionMode};
                    categoryItemViewModel.Value = resultListSplitListViewModel;
                    
                    categoriesListItems.Add(categoryItemViewModel);
                }
                else
                {
                    var resultItem = (ResultListResultItemViewModel)resultListItemViewModelBase;
                    var item = new SimpleListBoxItemViewModel
                    {
                        Header = resultItem.Header,
                        Value = resultItem,
                    };
                    // In Single selection mode a click selects the row; otherwise a click toggles
                    // it, which allows several rows to be selected.
                    item.ClickCommand = this.SelectionMode == ListSelectionMode.Single ? item.SelectCommand : item.ToggleSelectionCommand;
                    resultListSplitListViewModel.Items.Add(item);
                    // Copies the result view model's current selection, so the split view starts
                    // with what the flat list had selected.
                    item.IsSelected = resultItem.IsSelected;
                }
            }

            // Handlers are attached only after every IsSelected above has been copied, so those
            // first writes cannot reach OnResultsInCategorySelectedItemsChanged. The cast relies
            // on each Value being the per-category list set when its category row was met.
            foreach (var simpleListBoxItemViewModel  in categoriesListItems)
            {
                ((SimpleListBoxViewModel)simpleListBoxItemViewModel.Value).SelectedItemsChanged += OnResultsInCategorySelectedItemsChanged;
            }

            // A new instance is assigned each time, so the setter raises a property change.
            CategoriesList = new SimpleListBoxViewModel
            {
                Items = categoriesListItems
            };
        }

        /// <summary>
        /// First writes the changed list's selection into the shared result view models. Then it
        /// copies every model's IsSelected back into all category lists, so each list shows the
        /// state the models hold.
        /// </summary>
        void OnResultsInCategorySelectedItemsChanged(object sender, EventArgs e)
        {
            foreach (var item in ((SimpleListBoxViewModel) sender).Items)
            {
                ((ResultListResultItemViewModel)item.Value).IsSelected = item.IsSelected;
            }

            foreach (var category in CategoriesList.Items)
            {
                var simpleListBoxViewModel = ((SimpleListBoxViewModel) category.Value);
                // SelectedItemsChanged is detached while IsSelected is written back and reattached
                // afterwards.
                simpleListBoxViewModel.SelectedItemsChanged -= OnResultsInCategorySelectedItemsChanged;
                // With the handler detached, these writes cannot call back into this method while
                // it is still looping over the lists.
                foreach (var result in simpleListBoxViewModel.Items)
                {
                    result.IsSelected = ((ResultListResultItemViewModel) result.Value).IsSelected;
                }
                simpleListBoxViewModel.SelectedItemsChanged += OnResultsInCategorySelectedItemsChanged;
            }
        }

        #endregion

        #region SplitListViewModel

        private SimpleListBoxViewModel _categoriesList;

        public SimpleListBoxViewModel CategoriesList
        {
            get => this._categoriesList;
            private set
            {
                // Assigning the instance already held raises no PropertyChanged.
                if (value == this._categoriesList) return;
                this._categoriesList = value;
                OnPropertyChanged(nameof(CategoriesList));
            }
        }

        #endregion
        
        #region For Derived Types
        
        /// <summary>
        /// Rebuild creates every row through these two methods, so a derived type can supply its
        /// own row view models.
        /// </summary>
        protected virtual ResultListResultItemViewModel CreateResultItem(ResultDescription result)
        {
            return new ResultListResultItemViewModel(result);
        }
        
        protected virtual ResultListCategoryItemViewModel CreateCategoryItem(string category)
        {
            return new ResultListCategoryItemViewModel(category);
        }

        /// <summary>
        /// With setCalculationName, the calculation name goes in SubHeader and the category goes in
        /// SubSubHeader; without it only SubHeader is set, to the category, and SubSubHeader keeps
        /// its value.
        /// </summary>
        protected static void SetSubHeadersForItem(ResultListResultItemViewModel item, bool setCalculationName)
        {
            if (setCalculationName)
            {
                item.SubSubHeader = new LazyLocalizationString(item.Model.ResultCategory);
                item.SubHeader = new LazyLocalizationString(item.Model.CalculationName);
            } else {
                item.SubHeader = new LazyLocalizationString(item.Model.ResultCategory);
            }
        }
        #endregion
    }
}
