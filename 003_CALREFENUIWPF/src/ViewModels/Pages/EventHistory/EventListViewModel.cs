/*
 * Drives the event history list. It mirrors system events from an ISystemInformationProvider into
 * row view models and shows them through a filtered collection view. Events come from periodic
 * polling while auto-update is enabled, or from a saved history file. Each batch is merged into
 * the existing rows by unique id, so rows for events still present are updated in place, and every
 * row added or removed also registers or unregisters its event in CategoryFilter. Text, category,
 * type and awaiting-acknowledgement filters are combined in OnFilter, and changing any of them
 * refreshes the view and the two bulk commands.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.Dialogs;
using Path = System.IO.Path;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

using EventHistory = CALREFEN.Toolkit.EventHistory;

public class EventListViewModel : ViewModelBase, ILocalizableViewModel
{
	public static readonly TimeSpan AutoUpdateInterval = TimeSpan.FromSeconds(10);

	private ISystemInformationProvider? _model;
	private readonly CollectionViewSource _viewSource;
	private bool _isAutoUpdateEnabled;
	private bool _isUpdating;
	private string? _textFilter;
	private bool _awaitsAcknowledgeFilter;
	private readonly IntervalActionHelper _pollingHelper;
	private readonly PropertyChangedReactor<object?> _categoryFilterSelectedItemTextChanged;
	private readonly PropertyChangedReactor<object?> _typeFilterSelectedItemChanged;

	public ISystemInformationProvider? Model
	{
		get => _model;
		set
		{
			if (ReferenceEquals(_model, value))
				return;

			_model = value;
			// Switching provider discards all rows built from the previous one.
			Items.Clear();
		}
	}

	public MessageDialogHostViewModel? DialogHost { get; set; }

	public string? AcknowledgeUserActionId { get; private set; }

	public UIObservableCollection<EventListItemViewModel> Items { get; private set; }

	public ICollectionView ItemsView => _viewSource.View;

	/// <summary>
	/// Refiltering changes which rows are visible. Both bulk commands judge their can-execute state
	/// from the visible rows, so they are re-evaluated here too.
	/// </summary>
	internal void RefreshItemsView()
	{
		ItemsView.Refresh();
		UpdateCommands(SaveAllCommand, AcknowledgeAllCommand);
	}

	public bool IsAutoUpdateEnabled
	{
		get => _isAutoUpdateEnabled;
		set
		{
			if (value == _isAutoUpdateEnabled)
				return;

			_isAutoUpdateEnabled = value;

			OnPropertyChanged();

			// The polling helper was built to call Update every AutoUpdateInterval, 10 seconds,
			// while it is enabled.
			_pollingHelper.IsEnabled = _isAutoUpdateEnabled;
		}
	}

	public bool IsUpdating
	{
		get => _isUpdating;
		set
		{
			if (value == _isUpdating)
				return;
			_isUpdating = value;
			OnPropertyChanged();
		}
	}

	public string? TextFilter
	{
		get => _textFilter;
		set
		{
			if (value == _textFilter)
				return;
			_textFilter = value;
			OnPropertyChanged();

			RefreshItemsView();
		}
	}

	public CategoryChoiceListViewModel CategoryFilter { get; private set; }

	public TypeChoiceListViewModel TypeFilter { get; private set; }

	public bool AwaitsAcknowledgeFilter
	{
		get => _awaitsAcknowledgeFilter;
		set
		{
			if (value == _awaitsAcknowledgeFilter)
				return;
			_awaitsAcknowledgeFilter = value;
			OnPropertyChanged();

			RefreshItemsView();
		}
	}

	public ICommand SaveAllCommand { get; private set; }

	private void SaveAll()
	{
		var now = CalrefenDateTime.Now;
		var datePart = now.ToString("yyyyMMdd_HHmmss");

		var dialog = new System.Windows.Forms.SaveFileDialog()
		{
			FileName = datePart + " Event History",
			DefaultExt = ".oehx",
			Filter = "CALREFEN Event History Files|*.oehx|All Files|*.*".Localize(),
		};

		// Only rows visible through the current filters are saved, in their current view order.
		if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			EventHistory.Save(new SystemEventCollection(ItemsView.Cast<EventListItemViewModel>().Select(eli => eli.Model).ToArray()), dialog.FileName);
	}

	private bool SaveAllCanExecute()
	{
		return !ItemsView.IsEmpty;
	}

	public ICommand AcknowledgeAllCommand { get; private set; }

	private void AcknowledgeAll()
	{
		if (DialogHost != null)
		{
			DialogHost.ShowTextInputDialog(
				MessageDialogCommonSymbol.Acknowledge,
				"AcknowledgeAllAction".Localize(),
				"You are about to acknowledge all system events at once. You can enter a comment here now.".Localize(),
				AcknowledgeAll);
		}
		else
			AcknowledgeAll(null);
	}

	private void AcknowledgeAll(string? comment)
	{
		// Only visible rows that still await acknowledgement are included, and their ids go to the
		// provider in a single call.
		var awaitsAcknowledgeItems = ItemsView.Cast<EventListItemViewModel>().Where(item => item.AwaitsAcknowledge).ToArray();
		Model!.AcknowledgeSystemEvents(awaitsAcknowledgeItems.Select(eli => eli.Model.UniqueID).ToArray(), comment);

		foreach (var eli in awaitsAcknowledgeItems)
			eli.UpdateIsAcknowledged();

		if (AwaitsAcknowledgeFilter)
			RefreshItemsView();
	}

	private bool AcknowledgeAllCanExecute()
	{
		// True when at least one visible row still awaits acknowledgement.
		if (!ItemsView.IsEmpty)
		{
			foreach (EventListItemViewModel item in ItemsView)
			{
				if (item.AwaitsAcknowledge)
					return true;
			}
		}

		return false;
	}

	public ICommand ToggleIsAutoUpdateEnabledCommand { get; private set; }

	private void ToggleIsAutoUpdateEnabled()
	{
		IsAutoUpdateEnabled = !IsAutoUpdateEnabled;
	}

	public ICommand LoadCommand { get; set; }

	private void Load()
	{
		// Loading requires a dialog host, and the chosen path is passed to Load(string).
		DialogHost!.ShowOpenFileDialog(
			"Open saved history",
			"CALREFEN Event History Files|*.oehx|All Files|*.*".Localize(),
			Load);
	}

	private void Load(string file)
	{
		// Polling is stopped first, so a later tick does not merge the provider's live events over
		// the loaded history.
		IsAutoUpdateEnabled = false;

		// The loaded events are sorted oldest first by time stamp. Passing clearFirst forces a
		// full rebuild rather than a merge.
		var systemEvents = new SystemEventCollection(EventHistory
			.Load(file)
			.OrderBy(x => x.TimeStamp));

		Update(systemEvents, true);
	}

	/// <summary>
	/// Pulls the provider's current events and merges them in. Model must be set before this runs.
	/// </summary>
	public void Update()
	{
		IsUpdating = true;
		var systemEvents = Model!.GetSystemEvents();
		Update(systemEvents, false);
		IsUpdating = false;
	}

	/// <summary>
	/// Merges a batch into Items, which holds rows in reverse batch order, with the last event at
	/// index 0. The batch's first event is searched for from the bottom of Items. If it is absent,
	/// everything is rebuilt. Otherwise rows below the match are dropped, and batch and rows are
	/// walked together upward: matching ids update the row, unmatched rows are removed, and
	/// leftover events go on top. Example: rows [E5,E4,E3,E2] with batch [E3,E5,E6] give
	/// [E6,E5,E3].
	/// </summary>
	private void Update(SystemEventCollection events, bool clearFirst)
	{
		IsUpdating = true;

		if (clearFirst)
		{
			Items.Clear();
			// After clearing, the search below finds nothing, so the whole batch is rebuilt.
			CategoryFilter.UnregisterAllEvents();
		}

		// An empty batch empties the list and sets every category count to zero.
		if (events.Count == 0)
		{
			Items.Clear();
			CategoryFilter.UnregisterAllEvents();
		}
		else
		{
			var topEvent = events.First();

			int i;

			for (i = Items.Count - 1; i >= 0; i--)
			{
				if (topEvent.UniqueID == Items[i].Model.UniqueID)
					break;
			}

			if (i == -1)
			{
				Items.Clear();
				CategoryFilter.UnregisterAllEvents();

				// The batch is added in reverse, so its last event becomes the first row.
				foreach (var systemEvent in events.Reverse())
				{
					Items.Add(new EventListItemViewModel(systemEvent, this, AcknowledgeUserActionId));
					CategoryFilter.RegisterEvent(systemEvent);
				}
			}
			else
			{
				// Rows below the matched row are dropped, since the batch begins at the matched
				// event.
				for (var j = Items.Count - 1; j > i; j--)
				{
					CategoryFilter.UnregisterEvent(Items[j].Model);

					Items.RemoveAt(j);
				}

				// j advances only when an event is consumed. i moves up one row per step, whether
				// that row was matched or removed. Removing at i leaves the indices of the rows
				// above unchanged.
				for (var j = 0; j < events.Count;)
				{
					var systemEvent = events[j];

					if (i >= 0)
					{
						var eviewmodel = Items[i];

						if (systemEvent.UniqueID == eviewmodel.Model.UniqueID)
						{
							eviewmodel.Update(systemEvent);
							j++;
						}
						else
						{
							CategoryFilter.UnregisterEvent(eviewmodel.Model);
							Items.RemoveAt(i);
						}

						i--;
					}
					else
					{
						// Once every existing row has been passed, each remaining event is
						// inserted at index 0, so the batch's last event ends up first.
						Items.Insert(0, new EventListItemViewModel(systemEvent, this, AcknowledgeUserActionId));
						CategoryFilter.RegisterEvent(systemEvent);
						j++;
					}
				}
			}
		}

		// The refresh goes through ExecuteOrInvokeInAppThread rather than a direct call, since
		// Update is also started by the polling helper.
		ThreadingOperations.ExecuteOrInvokeInAppThread(RefreshItemsView);

		IsUpdating = false;
	}

	public EventListViewModel(string? acknowledgeUserActionId)
	{
		AcknowledgeUserActionId = acknowledgeUserActionId;

		CategoryFilter = new CategoryChoiceListViewModel();
		TypeFilter = new TypeChoiceListViewModel();

		Items = new UIObservableCollection<EventListItemViewModel>();

		_viewSource = new CollectionViewSource { Source = Items };
		_viewSource.Filter += OnFilter;

		_pollingHelper = new IntervalActionHelper(AutoUpdateInterval, Update);

		// The category filter compares against the selected entry's Text, so the view refreshes
		// when the selection or that text changes, for example after relocalization. The type
		// filter compares values and only watches the selection.
		_categoryFilterSelectedItemTextChanged = new PropertyChangedReactor<object?>(
			CategoryFilter,
			"SelectedItem.Text",
			(r, ov, nv) => RefreshItemsView(),
			ThreadedExecutionMode.ExecuteInCurrentThread);
		_typeFilterSelectedItemChanged = new PropertyChangedReactor<object?>(
			TypeFilter,
			nameof(TypeFilter.SelectedItem),
			(r, ov, nv) => RefreshItemsView(),
			ThreadedExecutionMode.ExecuteInCurrentThread);

		SaveAllCommand = new RelayCommand(SaveAll, SaveAllCanExecute);
		AcknowledgeAllCommand = new UACRelayCommand(AcknowledgeUserActionId, AcknowledgeAll, AcknowledgeAllCanExecute);
		ToggleIsAutoUpdateEnabledCommand = new RelayCommand(ToggleIsAutoUpdateEnabled);
		LoadCommand = new RelayCommand(Load);
	}

	/// <summary>
	/// Rebuilds every localized text in the rows and in both filter lists. A new text on the
	/// selected category then refreshes the view through the reactor set up in the constructor.
	/// </summary>
	public void Localize()
	{
		foreach (var item in Items)
			item.UpdateText();

		foreach (var cfi in CategoryFilter.Items)
			cfi.UpdateText();

		foreach (var tfi in TypeFilter.Items)
			tfi.UpdateText();
	}

	private void OnFilter(object sender, FilterEventArgs e)
	{
		// Each filter runs only while the row is still accepted. Items holds only
		// EventListItemViewModel rows, so the cast holds.
		var viewModel = (EventListItemViewModel)e.Item;
		var result = true;

		if (result &&
			AwaitsAcknowledgeFilter &&
			!viewModel.AwaitsAcknowledge)
			result = false;

		if (result &&
			!string.IsNullOrEmpty(TextFilter))
		{
			// Matching ignores case by upper-casing both sides, and a row passes if any of six
			// displayed texts contains the filter. For example, "warn" matches a row whose
			// TypeAsText is "Warning".
			var filter = TextFilter.ToUpperInvariant();
			result = false;

			if (viewModel.TimeStampAsText?.ToUpperInvariant().Contains(filter) == true)
				result = true;
			else if (viewModel.TypeAsText?.ToUpperInvariant().Contains(filter) == true)
				result = true;
			else if (viewModel.Message?.ToUpperInvariant().Contains(filter) == true)
				result = true;
			else if (viewModel.Title?.ToUpperInvariant().Contains(filter) == true)
				result = true;
			else if (viewModel.Category?.ToUpperInvariant().Contains(filter) == true)
				result = true;
			else if (viewModel.AcknowledgeInfo?.ToUpperInvariant().Contains(filter) == true)
				result = true;
		}

		// A selected entry with a null Value, the catch-all, lets every row pass. Otherwise the
		// row's displayed category must equal the entry's displayed text.
		if (result &&
			CategoryFilter.SelectedItem!.Value != null)
		{
			result = viewModel.Category == CategoryFilter.SelectedItem.Text;
		}

		if (result &&
			TypeFilter.SelectedItem!.Value != null)
		{
			// A null Value on the type selection lets every row pass. Otherwise the event's level
			// must equal the selected one.
			result = viewModel.Type == TypeFilter.SelectedItem.Value;
		}

		e.Accepted = result;
	}

	/// <summary>
	/// A design-time instance is built once and cached, holding two sample events and no provider
	/// or dialog host.
	/// </summary>
	private static EventListViewModel? _designData;

	public static EventListViewModel DesignData
	{
		get
		{
			if (_designData == null)
			{
				_designData = new EventListViewModel(null);
				_designData.Items.Add(new EventListItemViewModel(new SystemEvent("Test Message 1", LogLevel.Warning, "Category 1"), _designData, null));
				_designData.Items.Add(new EventListItemViewModel(new SystemEvent("Test Message 2", LogLevel.Error, "Category 2"), _designData, null));
			}

			return _designData;
		}
	}
}
