/*
 * Keeps a list of unacknowledged system events in step with an IInformationProvider. A one-second
 * timer calls Update, which runs UpdateInAppThread on the UI thread. That method reads at most 100
 * events, refreshes rows it already has, inserts new ones, removes rows whose events are gone,
 * sorts newest first and records the highest level. Acknowledging one row or all rows goes to the
 * provider under the same lock as the rebuild.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.UAC;
using CALREFEN.UI.WPF.ViewModels.Pages.Main;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

public class SystemEventListViewModel : ListViewModelBase<SystemEventListViewModel, SystemEventListItemViewModel>
{
    private readonly IntervalActionHelper _updateHelper;
    private bool _isVisible;
    private bool _isOver100;
    private Common.Logging.LogLevel _type;

    public string AcknowledgeUserActionId { get; set; }
    public MessageDialogHostViewModel DialogHost { get; set; }

    public SystemEventListViewModel(IInformationProvider informationProvider, string acknowledgeUserActionId, MessageDialogHostViewModel dialogHost)
    {
        AcknowledgeUserActionId = acknowledgeUserActionId;
        DialogHost = dialogHost;
        Items = new UIObservableCollection<SystemEventListItemViewModel>();
        AcknowledgeAllCommand = new UACRelayCommand(acknowledgeUserActionId, OnAcknowledgeAll);
        ToggleCollapseCommand = new RelayCommand(OnToggleCollapse);

        _updateHelper = new IntervalActionHelper(TimeSpan.FromSeconds(1), Update);
        Update(informationProvider);
    }

    /// <summary>
    /// The timer is paused while the provider is swapped and is turned on only for a non-null
    /// provider, so a null provider gets no periodic updates.
    /// </summary>
    public void Update(IInformationProvider informationProvider)
    {
        if (Model != null)
            _updateHelper.IsEnabled = false;

        Model = informationProvider;
        Update();

        if (Model != null)
            _updateHelper.IsEnabled = true;
    }

    public void Update()
    {
        // The rebuild runs on the UI thread, so a tick never holds the lock while waiting for it.
        ThreadingOperations.ExecuteOrInvokeInAppThread(() => UpdateInAppThread());
    }

    private void UpdateInAppThread()
    {
        lock (this)
        {
            Common.Logging.LogLevel type = default;
            SystemEventCollection informationProviderEvents;
            try
            {
                // A null provider and a failure while reading it both yield an empty collection,
                // which clears the list below.
                informationProviderEvents = Model != null ? Model.GetUnacknowledgedSystemEvents() : new SystemEventCollection();
            }
            catch
            {
                informationProviderEvents = new SystemEventCollection();
            }

            // For 150 events, IsOver100 becomes true and the first 100 in provider order are kept.
            IsOver100 = informationProviderEvents.Count > 100;
            // Take at most 100 events in order to avoid memory overload
            informationProviderEvents = new SystemEventCollection(informationProviderEvents.TakeWhile((x, i) => i < 100));

            // A copy of the current rows. Each row matched to an event is taken out of it, so what
            // remains belongs to events the provider no longer reports.
            var modelEvents = new UIObservableCollection<SystemEventListItemViewModel>(Items);
            foreach (var systemEvent in informationProviderEvents)
            {
                var model = modelEvents.FirstOrDefault(x => x.Model.UniqueID == systemEvent.UniqueID);

                // Type ends up as the highest level among the kept events, by enum order; with no
                // events it stays at the default.
                if (systemEvent.Type > type)
                    type = systemEvent.Type;

                if (model != null)
                {
                    model.Update(systemEvent);
                    modelEvents.Remove(model);
                }
                else
                {
                    var @event = systemEvent;

                    // New rows and their dialogs are created on the UI thread, since Items is
                    // bound to the view.
                    ThreadingOperations.ExecuteOrInvokeInAppThread(() =>
                    {
                        void Insert(SystemEvent model)
                        {
                            var viewModel = new SystemEventListItemViewModel(@event, AcknowledgeUserActionId);
                            // New rows are inserted at the top; the sort below reorders them
                            // anyway.
                            Items.Insert(0, viewModel);

                            // Show items that need action immediately (other messages will be displayed, but not processed)
                            if (!viewModel.Model.ShowMessageBox)
                                return;

                            // Error and Warning map to their own dialog styles; every other level
                            // is shown as informational.
                            var messageDialogStyle = viewModel.Type == Common.Logging.LogLevel.Error ? MessageDialogStyle.Error :
                                viewModel.Type == Common.Logging.LogLevel.Warning ? MessageDialogStyle.Warning :
                                                                                    MessageDialogStyle.Informational;
                            DialogHost.ShowDialog(messageDialogStyle,
                                                  model.Title.Localize(),
                                                  model.Message.Localize(),
                                                  new MessageDialogButtonViewModel("OK".Localize(), true, true));
                        }

                        Insert(@event);
                    });
                }
            }

            foreach (var unknownItem in modelEvents)
            {
                var model = unknownItem;

                ThreadingOperations.ExecuteOrInvokeInAppThread(() =>
                {
                    void Remove()
                    {
                        Items.Remove(model);
                    }

                    Remove();
                });
            }

            // The negated comparison sorts by time stamp descending, newest first.
            Items.SortWithoutReset((x, y) => -x.TimeStamp.CompareTo(y.TimeStamp));
            Type = type;

            // An empty list collapses the view. IsVisible is set back to true only by the toggle
            // command.
            if (Items.Count == 0)
                IsVisible = false;

            if (IsVisible)
                UpdateCommands(AcknowledgeAllCommand);
        }
    }

    public IInformationProvider Model { get; private set; }
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (value == _isVisible)
                return;
            _isVisible = value;
            OnPropertyChanged();
            UpdateCommands(AcknowledgeAllCommand);
        }
    }

    public bool IsOver100
    {
        get => _isOver100;
        set
        {
            if (value == _isOver100)
                return;
            _isOver100 = value;
            OnPropertyChanged();
        }
    }

    public ICommand ToggleCollapseCommand { get; }
    private void OnToggleCollapse()
    {
        IsVisible = !IsVisible;
    }

    public ICommand AcknowledgeAllCommand { get; }
    private void OnAcknowledgeAll()
    {
        lock (this)
        {
            // Acknowledges every unacknowledged event of the provider, including any beyond the
            // 100 shown, then replaces the rows with an empty collection.
            var guids = Model.GetUnacknowledgedSystemEvents().Select(x => x.UniqueID).ToArray();
            Model.AcknowledgeSystemEvents(guids, null);
            Items = new UIObservableCollection<SystemEventListItemViewModel>();
        }
    }

    public void Acknowledge(SystemEventListItemViewModel item)
    {
        lock (this)
        {
            // The provider is told only about events that need acknowledgement; the row is removed
            // either way.
            if (item.Model.NeedsAcknowledge)
                Model.AcknowledgeSystemEvent(item.Model.UniqueID, string.Empty);
            Items.Remove(item);
        }
    }

    public Common.Logging.LogLevel Type
    {
        get => _type;
        private set
        {
            if (value == _type)
                return;
            _type = value;
            OnPropertyChanged();
        }
    }
}
