using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
    /// <summary>
    /// Result list.
    /// </summary>
    /// <seealso cref="ListViewModelBase{T, TItem}" />
    public class ResultsSelectionListViewModel : ListViewModelBase<ResultsSelectionListViewModel, ResultsSelectionListItemViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsSelectionListViewModel"/> class.
        /// </summary>
        public ResultsSelectionListViewModel() : base()
        {
            Items = new UIObservableCollection<ResultsSelectionListItemViewModel>();
        }
    }
}
