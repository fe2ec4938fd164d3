/*
 * Wraps one SystemEvent as a row of the event list. Update stores the event and copies its level,
 * category, message and time into bindable properties, which notify only on change. Acknowledging
 * is handed to the owning list.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.UAC;

namespace CALREFEN.UI.WPF.ViewModels.Pages.EventHistory;

public class SystemEventListItemViewModel : ListItemViewModelBase<SystemEventListViewModel, SystemEventListItemViewModel>
{
    private LogLevel _type;
    private LazyLocalizationString _title;
    private LazyLocalizationString _message;
    private DateTime _timeStamp;

    /// <summary>
    /// The command is tied to the given user action id through UACRelayCommand. Update runs last,
    /// so every property is filled before the row is used.
    /// </summary>
    public SystemEventListItemViewModel(SystemEvent model, string acknowledgeUserActionId)
    {
        AcknowledgeCommand = new UACRelayCommand(acknowledgeUserActionId, OnAcknowledge);
        Update(model);
    }

    public void Update(SystemEvent model)
    {
        Model = model;
        Update();
    }

    public void Update()
    {
        Type = Model.Type;
        // The title comes from the event's category.
        Title = new LazyLocalizationString(Model.Category);
        Message = new LazyLocalizationString(Model.Message);
        TimeStamp = Model.TimeStamp;
    }

    public SystemEvent Model { get; private set; }

    public LogLevel Type
    {
        get => _type;
        set
        {
            if (value == _type)
                return;
            _type = value;
            OnPropertyChanged();
        }
    }

    public LazyLocalizationString Title
    {
        get => _title;
        set
        {
            if (value == _title)
                return;
            _title = value;
            OnPropertyChanged();
        }
    }

    public LazyLocalizationString Message
    {
        get => _message;
        set
        {
            if (value == _message)
                return;
            _message = value;
            OnPropertyChanged();
        }
    }

    public DateTime TimeStamp
    {
        get => _timeStamp;
        set
        {
            if (value == _timeStamp)
                return;
            _timeStamp = value;
            OnPropertyChanged();
        }
    }

    public System.Windows.Input.ICommand AcknowledgeCommand { get; }

    /// <summary>
    /// List is the owning SystemEventListViewModel. Its Acknowledge informs the provider when the
    /// event needs it and removes this row.
    /// </summary>
    private void OnAcknowledge()
    {
        List.Acknowledge(this);
    }
}
