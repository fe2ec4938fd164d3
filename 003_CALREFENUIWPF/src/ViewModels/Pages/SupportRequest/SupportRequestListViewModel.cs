/*
 * Presents support requests read from a manager as a ranked, filterable list with next and
 * previous selection, and keeps the filter, the selected request id and the chosen binaries in the
 * manager's State. Update rereads the request infos, and ApplyFilter rebuilds the whole Items
 * collection from them rather than editing it in place. Available binaries are loaded
 * synchronously in the constructor and asynchronously by the refresh command, and handed to each
 * existing item. The constructor order matters: Items must exist before RefreshAvailableBinaries
 * loops over it, and binaries are loaded before Update creates items that take the binaries list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.SupportRequest
{
    public class SupportRequestListViewModel : ListViewModelBase<SupportRequestListViewModel, SupportRequestListItemViewModel>, ILocalizableViewModel
    {
        private readonly SupportRequestManagerBase _manager;

        /// <summary>
        /// Kept so items created later by ApplyFilter get the most recently loaded binaries.
        /// </summary>
        private IList<BinaryInfo> _availableBinaries;
        private IList<SupportRequestInfoData> _requestsInfos;

        public MessageDialogHostViewModel DialogHost { get; }

        public SupportRequestListViewModel(SupportRequestManagerBase manager, MessageDialogHostViewModel dialogHost)
        {
            // Model
            _manager = manager;
            DialogHost = dialogHost;

            // Commands
            SelectNextCommand = new RelayCommand(SelectNext);
            SelectPreviousCommand = new RelayCommand(SelectPrevious);
            // The command fetches binaries on a worker thread and applies them on the UI thread,
            // while the constructor call below runs synchronously.
            RefreshAvailableBinariesCommand = new RelayCommand(async () =>
            {
                var binaries = await Task.Run(() => _manager.GetAvailableBinaries());
                _availableBinaries = binaries;
                // Only the items present when loading finishes are updated here; items built
                // afterwards take _availableBinaries from ApplyFilter.
                foreach (var item in Items)
                {
                    item.UpdateBinaries(binaries);
                }
            });

            Items = new UIObservableCollection<SupportRequestListItemViewModel>();

            RefreshAvailableBinaries();
            Update();
        }

        public void Update()
        {
            try
            {
                // If reading throws, the earlier request infos stay in place and the error is
                // logged instead of propagated.
                _requestsInfos = _manager.ReadCurrentInfos();

                ApplyFilter();
            }
            catch (Exception ex)
            {
                ErrorLogViewModel.Instance.AddError("Update failed", ex);
            }
        }

        public RelayCommand SelectNextCommand { get; private set; }

        /// <summary>
        /// With no selection, goes to the first item; at the end it stays put. Example: three items
        /// with index 2 selected leaves the selection unchanged.
        /// </summary>
        private void SelectNext()
        {
            if (Items == null)
                return;

            if (SelectedItem == null)
                SelectedItem = Items.FirstOrDefault();
            else
            {
                var ix = Items.IndexOf(SelectedItem);
                if (ix < Items.Count - 1)
                    SelectedItem = Items[ix + 1];
            }
        }

        public RelayCommand SelectPreviousCommand { get; private set; }

        /// <summary>
        /// Like SelectNext, an empty selection jumps to the first item, and index 0 stays where it
        /// is.
        /// </summary>
        private void SelectPrevious()
        {
            if (Items == null)
                return;

            if (SelectedItem == null)
                SelectedItem = Items.FirstOrDefault();
            else
            {
                var ix = Items.IndexOf(SelectedItem);
                if (ix > 0)
                    SelectedItem = Items[ix - 1];
            }
        }

        /// <summary>
        /// The value lives in the manager's State rather than in this view model, and setting it
        /// re-runs ApplyFilter right away.
        /// </summary>
        public string Filter
        {
            get { return _manager.State.Filter; }
            set
            {
                if (value == Filter)
                    return;

                _manager.State.Filter = value;
                OnPropertyChanged(nameof(Filter));

                ApplyFilter();
            }
        }

        private void ApplyFilter()
        {
            var autoEnvironment = _manager.GetAutoEnvironment();
            // Fresh item view models each time, ordered by search score and then by newest
            // timestamp among equal scores.
            var all = _requestsInfos
                .Select(x => new SupportRequestListItemViewModel(x, _manager, autoEnvironment, _availableBinaries))
                .OrderByDescending(x => x.SearchScore)
                .ThenByDescending(x => x.Model.Timestamp)
                .ToList();

            var hasFilter = !string.IsNullOrEmpty(_manager.State.Filter);

            // Read before the selection is cleared, because the selection-change handler below
            // writes the selected id into this same State field.
            var oldSelectedItem = _manager.State.SelectedRequestId;

            SelectedItem = null;
            Items = new UIObservableCollection<SupportRequestListItemViewModel>(
                !hasFilter ? all : all.Where(x => x.SearchScore > 0));
            // Falls back to the first item, or null when the filtered list is empty.
            SelectedItem = Items.FirstOrDefault(x => x.Model.Id == oldSelectedItem) ?? Items.FirstOrDefault();
        }

        public RelayCommand RefreshAvailableBinariesCommand { get; }

        private void RefreshAvailableBinaries()
        {
            _availableBinaries = _manager.GetAvailableBinaries();

            foreach (var item in Items)
            {
                item.UpdateBinaries(_availableBinaries);
            }
        }

        internal void UpdateSelectedBinaries()
        {
            // For each request, stores the version of the binary selected in its visible item;
            // when the request has no visible item or its selected value is not a BinaryInfo, it
            // keeps the version stored earlier for that id.
            _manager.State.SelectedBinaries = _requestsInfos
                .Select(x => (
                    x.Id,
                    (Items.FirstOrDefault(y => y.Model.Id == x.Id)?
                        .Binaries.SelectedItem.Value as BinaryInfo)?.Version.ToString() ??
                    _manager.State.SelectedBinaries.FirstOrDefault(y => y.Item1 == x.Id).Item2))
                .ToList();
        }

        /// <summary>
        /// Records the new selection's id, or null when nothing is selected, so ApplyFilter can
        /// restore it after a rebuild.
        /// </summary>
        protected override void OnSelectedItemChanged(SupportRequestListItemViewModel oldSelectedItem)
        {
            _manager.State.SelectedRequestId = SelectedItem?.Model.Id;

            UpdateCommands();
        }

        public void Localize()
        {
            // Rebuilding the items recreates them, so their text is produced again in the current
            // language.
            ApplyFilter();
        }
    }
}
