using CALREFEN.UI.Base;
using CALREFEN.Babel;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
	/// <summary>
	/// One result slot of a view type, with its header and the list of results chosen for it.
	/// </summary>
	public class ResultsSelectionListItemViewModel : ListItemViewModelBase<ResultsSelectionListViewModel, ResultsSelectionListItemViewModel>
	{
        /// <summary>
        /// Gets the results.
        /// </summary>
        public ResultListViewModel Results { get; private set; }
        /// <summary>
        /// Gets the header.
        /// </summary>
        public LazyLocalizationString Header { get; private set; }

        /// <summary>
        /// Gets or sets the select command.
        /// </summary>
        public RelayCommand SelectCommand { get; private set; }

      

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsSelectionListItemViewModel"/> class.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="header">The header.</param>
        public ResultsSelectionListItemViewModel(ResultListViewModel results, LazyLocalizationString header)
        {
            Results = results;
            Header = header;

            // Selecting the slot makes it the selected item of its parent list.
            SelectCommand = new RelayCommand(this.Select);
        }
	}
}
