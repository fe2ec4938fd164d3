/*
 * Runs a search popup that queries the parent's data source for entries matching the search text,
 * the parent's search time range and its selected products. It lists up to the requested count of
 * results and hands the selected entry to the parent on OK or on a double-click. Opening the popup
 * and every change to the text go through RequestUpdate, which keeps at most one background
 * DoUpdate running. A request that arrives while DoUpdate runs cancels the pending query by its id
 * and sets a rerun flag. The finally block of DoUpdate checks that flag under the lock.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CALREFEN.Toolkit.ResultView;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
	public class ResultViewItemTimeRangeSelectorSearchPopupViewModel : PopupViewModelBase
	{
		public IResultViewItemTimeRangeSelectorSearchPopupParent Parent { get; private set; }
		public string SearchText
		{
			get { return _searchText; }
			set
			{
				if(value == _searchText)
					return;

				_searchText = value;
				OnPropertyChanged(nameof(SearchText));
				// Each edit starts a search, or cancels the running one and queues a rerun that
				// will read the latest text.
				RequestUpdate();
			}
		}
		public SimpleListBoxViewModel Results { get; private set; }

		private bool _isUpdatingResults;
		public bool IsUpdatingResults
		{
			get { return _isUpdatingResults; }
			set
			{
				if (value == _isUpdatingResults)
					return;

				_isUpdatingResults = value;
				OnPropertyChanged(nameof(IsUpdatingResults));
			}
		}

		private string _searchText;
		private readonly object _updateLock = new object();
		private bool _needsAnotherUpdate;
		private Guid _requestId;

		#region Constructors

		public ResultViewItemTimeRangeSelectorSearchPopupViewModel(
			IResultViewItemTimeRangeSelectorSearchPopupParent parent)
		{
			Parent = parent;

			Results = new SimpleListBoxViewModel();
			Results.SelectedItemChanged += OnResultsSelectedItemChanged;
			Results.ItemDoubleClicked += OnResultsItemDoubleClicked;
		}

		#endregion

		#region Base class overrides

		protected override bool OnOpen()
		{
			RequestUpdate();
			return true;
		}

		/// <summary>
		/// OK stays disabled until an entry is selected, which is what allows OnOk to cast the
		/// selected item's Value without a check.
		/// </summary>
		protected override bool OkCanExecute(object parameter)
		{
			return Results.SelectedItem != null;
		}

		protected override void OnOk()
		{
			var selectedItem = (TimeRangeSelectorViewItemSearchPopupEntryData) Results.SelectedItem.Value;
			Parent.OnSearchPopupOk(selectedItem);
		}

		#endregion

		#region Event handlers

		private void OnResultsSelectedItemChanged(object sender, EventArgs e)
		{
			// Re-evaluates OkCanExecute so that OK follows the selection.
			UpdateCommands(OkCommand);
		}

		private void OnResultsItemDoubleClicked(SimpleListBoxItemViewModel item)
		{
			// A double-click acts as OK and is subject to the same check.
			if(OkCommand.CanExecute(null))
				OkCommand.Execute(null);
		}

		#endregion

		#region Private methods

		private void RequestUpdate()
		{
			lock(_updateLock)
			{
				if(IsUpdatingResults)
				{
					_needsAnotherUpdate = true;

					var source = Parent.DataSource as ITimeRangeSelectorViewItemDataSource;
					source?.CancelRequest(_requestId);
				}
				else
				{
					// The busy flag is set under the lock before the task starts. A second call
					// that arrives before DoUpdate begins therefore queues a rerun instead of
					// starting a parallel task.
					IsUpdatingResults = true;
					Task.Factory.StartNew(DoUpdate);
				}
			}
		}

		private void DoUpdate()
		{
			try
			{
				lock(_updateLock)
				{
					_requestId = Guid.NewGuid();
					IsUpdatingResults = true;
				}

				// The inputs are read once for this pass. Changes made after this point are picked
				// up by the rerun.
				var searchText = SearchText;
				var searchTimeRange = Parent.SearchTimeRange;
				// This value is null when the parent has no selected products.
				var selectedProductNames = Parent.SelectedProducts?.Select(x => x.Name).ToList();

				var dataSource = Parent.DataSource as ITimeRangeSelectorViewItemDataSource;
				if(dataSource != null && !_needsAnotherUpdate)
				{
					var dataSourceData = dataSource.GetTimeRangeSelectorViewItemSearchPopupData(
						_requestId, searchText, searchTimeRange, selectedProductNames, 10);
					// With no data or no entries, the list is emptied and the method returns. The
					// finally block still runs.
					if(dataSourceData?.Entries == null || !dataSourceData.Entries.Any())
					{
						Results.Items = new UIObservableCollection<SimpleListBoxItemViewModel>();
						return;
					}

					// End times are converted to local time in place on the returned entries
					// before they are shown.
					foreach(var entry in dataSourceData.Entries)
						entry.EndTime = entry.EndTime.ToLocalTime();

					ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
					{
						// Existing list items are matched to the returned entries through their
						// Value, and new entries are wrapped in list items. The last callback does
						// nothing.
						ListUpdateHelper.UpdateItems(
							Results.Items,
							items => Results.Items = items,
							dataSourceData.Entries,
							item => (TimeRangeSelectorViewItemSearchPopupEntryData) item.Value,
							itemModel => new SimpleListBoxItemViewModel {Value = itemModel},
							item => {});
					});
				}
			}
			finally
			{
				lock (_updateLock)
				{
					// If a request arrived during this pass, the pass runs again and
					// IsUpdatingResults stays true in between. Otherwise the busy state ends.
					if (_needsAnotherUpdate)
					{
						_needsAnotherUpdate = false;
						Task.Factory.StartNew(DoUpdate);	
					}
					else
					{
						IsUpdatingResults = false;
					}
				}
			}
		}

		#endregion
	}
}
