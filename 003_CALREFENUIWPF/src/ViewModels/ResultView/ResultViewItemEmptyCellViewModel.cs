namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    using CALREFEN.UI.Base;

    /// <summary>
    /// This type is backend for empty results cell.
    /// </summary>
    public class ResultViewItemEmptyCellViewModel : ViewModelBase
    {
        /// <summary>
        /// Provides a shared instance of the empty cell view model.
        /// </summary>
        public static readonly ResultViewItemEmptyCellViewModel Instance = new();

        /// <summary>
        /// Provides a second shared instance of the empty cell view model.
        /// </summary>
        public static readonly ResultViewItemEmptyCellViewModel Instance2 = new();

        /// <summary>
        /// The private constructor limits the type to the two shared instances.
        /// </summary>
        private ResultViewItemEmptyCellViewModel()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell is being refreshed.
        /// </summary>
        public bool IsRefreshing { get; set; } = false;

        /// <summary>
        /// Gets or sets the context commands of the cell.
        /// </summary>
        public object ContextCommands { get; set; }
    }
}
