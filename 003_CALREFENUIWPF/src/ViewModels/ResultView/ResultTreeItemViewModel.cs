/*
 * Abstract base for every node in the result tree. It holds a localizable header that raises
 * change notification only when a different value is assigned, plus a sort position. It also
 * creates the child collection and a double-click command that hands the node to its owning tree.
 */
using CALREFEN.Babel;
using CALREFEN.Licensing;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using Object = System.Object;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public abstract class ResultTreeItemViewModel : TreeItemWithModelCheckResultViewModelBase<ResultTreeViewModel, ResultTreeItemViewModel>
    {
        #region Fields

        private LazyLocalizationString _header;

        #endregion

        #region Properties

        public LazyLocalizationString Header
        {
            get => _header;
            set
            {
                if (value == _header) return;
                _header = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The sorting order of this item.
        /// </summary>
        public int SortOrder { get; set; }

        #endregion

        protected ResultTreeItemViewModel()
        {
            SubItems = new UIObservableCollection<ResultTreeItemViewModel>();
            // Tree is read when the command runs, not when it is created, so the item can be
            // attached to its tree after construction.
            LeftDoubleClickCommand = new RelayCommand(() => Tree.OnItemDoubleClicked(this));
        }
    }
}
