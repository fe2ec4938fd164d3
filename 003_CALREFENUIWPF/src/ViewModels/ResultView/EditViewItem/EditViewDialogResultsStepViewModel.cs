using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
    /// <summary>
    /// Results step of the edit dialog; lists the result slots of the chosen view type.
    /// </summary>
    public class EditViewDialogResultsStepViewModel : StepsItemViewModel
    {
        #region Fields

        private ResultsSelectionListViewModel _results;
        private bool _requiresMultipleResultsSelection;

        #endregion

        /// <summary>
        /// Gets or sets the available results.
        /// </summary>
        public ResultsSelectionListViewModel Results
        {
            get => _results;
            set
            {
                if (value == _results) return;
                _results = value;
                OnPropertyChanged();
                // True only with more than one slot, e.g. X and Y of a line chart; one slot or
                // null gives false. Derived only when Results is set, not when its items change
                // later.
                RequiresMultipleResultsSelection = _results!=null && _results.Items.Count > 1;
            }
        }

        
        /// <summary>
        /// Gets or sets a value indicating whether this step requires multiple results.
        /// </summary>
        public bool RequiresMultipleResultsSelection
        {
            get => _requiresMultipleResultsSelection;
            set
            {
                if (value == _requiresMultipleResultsSelection) return;
                _requiresMultipleResultsSelection = value;
                OnPropertyChanged();
            }
        }
      
        /// <summary>
        /// Initializes a new instance of the <see cref="EditViewDialogResultsStepViewModel"/> class.
        /// </summary>
        /// <param name="results">The results.</param>
        public EditViewDialogResultsStepViewModel(ResultsSelectionListViewModel results)
        {
            Results = results;
            HeaderKey = "Results";
        }
    }
}
