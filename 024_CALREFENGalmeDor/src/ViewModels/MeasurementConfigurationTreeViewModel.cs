/*
 * Forms the root of the measurement configuration tree. It wraps each entry of the equipment's
 * full measurement unit collection in a top-level item that has this tree as its Tree and no
 * parent. It holds the selected item and an online-toggling flag. It relays per-item IsOnline and
 * IsDisplayed changes as tree-level events. With null equipment nothing is built and Items stays
 * null.
 */
using System;
using System.Collections.ObjectModel;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementConfigurationTreeViewModel : ViewModelBase
    {
        #region members

        private MeasurementConfigurationTreeItemViewModel _selectedItem;
        private readonly ObservableComposableTransformer<MeasurementConfigurationTreeItemViewModel> _itemsTransformer;

        #endregion

        #region events

        /// <summary>
        /// Raised with this tree as sender and null arguments; the changed item is not passed on,
        /// so handlers must inspect Items themselves.
        /// </summary>
        public event EventHandler ItemIsDisplayedChanged;

        internal void OnIsDisplayedChanged(MeasurementConfigurationTreeItemViewModel item)
        {
            if (ItemIsDisplayedChanged != null)
            {
                ItemIsDisplayedChanged(this, null);
            }
        }

        public event EventHandler ItemIsOnlineChanged;

        internal void OnIsOnlineChanged(MeasurementConfigurationTreeItemViewModel item)
        {
            if (ItemIsOnlineChanged != null)
            {
                ItemIsOnlineChanged(this, null);
            }
        } 

        #endregion

        #region properties

        public MeasurementConfigurationTreeItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (value == _selectedItem)
                {
                    return;
                }
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public ObservableCollection<MeasurementConfigurationTreeItemViewModel> Items
        {
            get
            {
                // Null only when the constructor received null equipment; InitColor depends on
                // this to skip coloring.
                if (_itemsTransformer == null)
                {
                    return null;
                }
                return _itemsTransformer.Collection;
            }
        }

        /// <summary>
        /// Only stored and notified here.
        /// </summary>
        private bool _isOnlineTogglingEnabled = true;

        public bool IsOnlineTogglingEnabled
        {
            get
            {
                return _isOnlineTogglingEnabled;
            }
            set
            {
                if (value == _isOnlineTogglingEnabled)
                {
                    return;
                }
                _isOnlineTogglingEnabled = value;
                OnPropertyChanged("IsOnlineTogglingEnabled");
            }
        }

        #endregion

        #region constructor

        public MeasurementConfigurationTreeViewModel(ObservableComposable equipment)
        {
            if (equipment == null)
            {
                return;
            }

            // While this transformer builds the first items, _itemsTransformer is still unassigned
            // and Items returns null, so those items skip color assignment.
            _itemsTransformer = new ObservableComposableTransformer<MeasurementConfigurationTreeItemViewModel>(equipment.AsEquipment.MeasurementUnitFullCollection,
                c => new MeasurementConfigurationTreeItemViewModel(c, this, null));

            // Assigns colors in collection order, each item avoiding the colors already shown by
            // others. Example: three enabled items receive the first, second and third default
            // colors.
            foreach (var item in Items)
            {
                item.InitColor();
            }
        }

        #endregion
    }
}
