/*
 * Builds the reference spectrum list from a sequence of results, creating one item per result with
 * its position as index. Expert mode allows multiple selection and, when at least one result
 * exists, appends three formula entries numbered after the results. A null sequence gives an empty
 * list.
 */
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory
{
    public class ReferenceSpectrumListViewModel : ListViewModelBase<ReferenceSpectrumListViewModel, ReferenceSpectrumListItemViewModel>
    {
        public CategorizedSpectraListItemViewModel Parent { get; set; }

        public ReferenceSpectrumListViewModel(
            IEnumerable<ISpectrumResult> results,
            bool expertMode = true
        )
        {
            SelectionMode = expertMode ?
                ListSelectionMode.Multiple :
                ListSelectionMode.Single;

            var resultsList = results?.ToList() ?? new List<ISpectrumResult>();

            var resultsItems = new UIObservableCollection<ReferenceSpectrumListItemViewModel>(resultsList.Select((x, i) => new ReferenceSpectrumListItemViewModel(x, i)));

            if (resultsItems.Any() && expertMode)
            {
                // Count grows with each Add, so four results give formula entries the indices 4, 5
                // and 6.
                resultsItems.Add(new ReferenceCalculationListItemViewModel(resultsItems.Count));
                resultsItems.Add(new ReferenceCalculationListItemViewModel(resultsItems.Count));
                resultsItems.Add(new ReferenceCalculationListItemViewModel(resultsItems.Count));
            }

            Items = resultsItems;
        }
    }
}
