/*
 * Lists spectrum results as selectable sources under a "Results" header with a spectrum icon. The
 * constructor wraps each given result and selects the first. AddResult appends later results
 * without changing the selection, which is left to SelectFirstOrDefault.
 */
using System.Collections.Generic;
using System.Linq;

using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;


namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings
{
    public class ResultSpectraDatabaseListItemViewModel : SpectraDatabaseListItemViewModelBase
    {
        public ResultSpectraDatabaseListItemViewModel(IEnumerable<ISpectrumResult> results)
        {
            Header = "Results".ToLocalizableText();
            Icon = "SpectrumIcon";

            SpectraSources.Items = new UIObservableCollection<SpectraSourceListItemViewModelBase>(results.Select(x => new ResultSpectraSourceListItemViewModel(x)));
            // With no results the selection is null.
            SpectraSources.SelectedItem = SpectraSources.Items.FirstOrDefault();
        }

        public ResultSpectraSourceListItemViewModel AddResult(ISpectrumResult result, LazyLocalizationString saveNamePostFix = null)
        {
            ResultSpectraSourceListItemViewModel model = new ResultSpectraSourceListItemViewModel(result, saveNamePostFix);
            SpectraSources.Items.Add(model);
            return model;
        }

        /// <summary>
        /// Resets the selection to the first item, or to null when the list is empty.
        /// </summary>
        public void SelectFirstOrDefault()
        {
            SpectraSources.SelectedItem = SpectraSources.Items.FirstOrDefault();
        }
    }
}
