using System.Collections.Generic;
using System.Linq;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
    /// <summary>
    /// View type list. Item source for type selection.
    /// </summary>
    /// <seealso cref="ListViewModelBase{T, TItem}" />
    public class ViewTypeListViewModel : ListViewModelBase<ViewTypeListViewModel, ViewTypeListItemViewModel>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewTypeListViewModel"/> class.
        /// </summary>
        /// <param name="model">The supported view types.</param>
        /// <param name="outputsCache">The available outputs.</param>
        public ViewTypeListViewModel(IEnumerable<ResultViewType> model, AvailableOutputsCache outputsCache)
        {

            Items = new UIObservableCollection<ViewTypeListItemViewModel>();
            foreach (ResultViewType rvt in model)
            {
                // Without a cache, or for a type without result selection, the type is always
                // added.
                if (outputsCache != null && rvt.SupportsResultSelection())
                {
                    var supportedResultTypes = rvt.GetSupportedResultTypes();
                    var availableOutputs = outputsCache.AvailableOutputs.Select(x => x.Output)
                        .Where(x => supportedResultTypes.Contains(x.ResultType)).ToList();
                    // A type that supports result selection is left out when none of the available
                    // outputs has a supported result type.
                    if (availableOutputs.Any())
                    {
                        var viewType = new ViewTypeListItemViewModel(rvt, outputsCache);
                        Items.Add(viewType);
                        
                        foreach (ResultsSelectionListItemViewModel resultsSelectionListItemViewModel in viewType.Results.Items)
                        {
                            // Each slot list is rebuilt so it shows only outputs of the result
                            // types this view type supports.
                            resultsSelectionListItemViewModel.Results.Rebuild(availableOutputs); //rebuild the list, because the viewtype changed - we only want to display certain types
                        }
                    }
                }
                else Items.Add(new ViewTypeListItemViewModel(rvt, outputsCache));
            }
        }

        #endregion
    }
}
