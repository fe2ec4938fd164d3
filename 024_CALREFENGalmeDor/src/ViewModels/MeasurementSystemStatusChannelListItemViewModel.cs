/*
 * Wraps one system status channel of the equipment as a list row, with its name, enabled state,
 * selection and writability. Update reads the channel's status into a private property that backs
 * a flags editor, and reads the additional-signal flag into AdditionalSignalEnabled. SetState
 * writes the edited status back to the channel, and AcknowledgeAdditionalSignal acknowledges the
 * signal; both then call Update to show the channel's resulting state. The name follows the
 * composable through a weak PropertyChanged listener, and IsEnabled through a PropertyBinding.
 * Channel access is serialized by locking on the instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CALREFEN.Driver.Constants;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;
using Color = System.Windows.Media.Color;
using Image = System.Drawing.Image;
using Path = System.IO.Path;

namespace CALREFEN.GalmeDor.ViewModels;

public class MeasurementSystemStatusChannelListItemViewModel : ViewModelBase, IWeakEventListener
{
    public ObservableComposable Composable { get; private set; }
    public ObservableSystemStatusChannel SystemStatusChannel
    {
        get
        {
            return Composable.AsSystemStatusChannel;
        }
    }
    public MeasurementSystemStatusChannelListViewModel List { get; private set; }

    string _name;
    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            if (value == _name)
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    bool _isSelected;
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        // Only the owning list sets this, from its SelectedItem setter. Unlike the spectrum rows,
        // it does not write back to the list.
        internal set
        {
            if (value == _isSelected)
                return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public ICommand SelectCommand { get; private set; }

    private void Select()
    {
        List.SelectedItem = this;
    }

    /// <summary>
    /// Mirrors the list-wide writing switch. The list calls NotifyIsWritablePropertyChanged on
    /// every row when the switch changes, since this getter has no change event of its own.
    /// </summary>
    public bool IsWritable
    {
        get
        {
            return List.IsWritingEnabled;
        }
    }
    internal void NotifyIsWritablePropertyChanged()
    {
        OnPropertyChanged(nameof(IsWritable));
    }

    bool _isEnabled = true;
    public bool IsEnabled
    {
        get
        {
            return _isEnabled;
        }
        private set
        {
            if (value == _isEnabled)
                return;
            _isEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));
        }
    }


    bool _additionalSignalEnabled;
    public bool AdditionalSignalEnabled
    {
        get
        {
            return _additionalSignalEnabled;
        }
        // Writes the flag to the channel. Failures are logged to the error log instead of thrown,
        // so a binding that sets this does not see the exception.
        set
        {
            if (value == _additionalSignalEnabled)
                return;
            try
            {
                _additionalSignalEnabled = value;
                SystemStatusChannel.SystemStatusChannel.AdditionalSignalActivated = value;
                OnPropertyChanged(nameof(AdditionalSignalEnabled));
            }
            catch (Exception e)
            {
                ErrorLogViewModel.Instance.AddError(null, e);
            }
        }
    }

    /// <summary>
    /// Holds the status value shown and edited through States. It starts as SystemStatusEnum.Error
    /// until the first Update reads the channel.
    /// </summary>
    private readonly Common.Data.Property _property;
    private readonly PropertyBinding _isEnabledBinding;

    /// <summary>
    /// The value read is routed through the AdditionalSignalEnabled setter, so when it differs from
    /// the cached flag it is also written to the channel and raises PropertyChanged. Read errors
    /// are logged and the previous values stay in place.
    /// </summary>
    public void Update()
    {
        lock (this)
        {
            try
            {
                _property.Value = SystemStatusChannel.SystemStatusChannel.GetStatus();
                AdditionalSignalEnabled = SystemStatusChannel.SystemStatusChannel.AdditionalSignalActivated;
            }
            catch (Exception e)
            {
                ErrorLogViewModel.Instance.AddError(null, e);
            }
        }
    }

    public RelayCommand AcknowledgeAdditionalSignalCommand { get; private set; }

    /// <summary>
    /// The lock is reentrant, so the nested lock in Update does not block. An exception from the
    /// acknowledge call is not caught here, so it reaches the command. Only errors inside Update
    /// are logged.
    /// </summary>
    private void AcknowledgeAdditionalSignal()
    {
        lock (this)
        {
            SystemStatusChannel.SystemStatusChannel.AcknowledgeAdditionalSignal();
            Update();
        }
    }

    public RelayCommand SetStateCommand { get; private set; }

    private void SetState()
    {
        lock (this)
        {
            // Sends whatever flags are currently set in _property, possibly edited through States,
            // and then reads back the state the channel actually holds.
            SystemStatusChannel.SystemStatusChannel.SetStatus((SystemStatusEnum)_property.Value);
            Update();
        }
    }

    public PropertyGridFlagsEnumEditorViewModel States { get; private set; }

    public MeasurementSystemStatusChannelListItemViewModel(ObservableComposable systemStatusChannel, MeasurementSystemStatusChannelListViewModel list)
    {
        Composable = systemStatusChannel;
        List = list;

        Name = Composable.Name;

        _property = new Common.Data.Property("XXX" /* Will never be changed so the naming here doesn't matter */, SystemStatusEnum.Error);
        States = new PropertyGridFlagsEnumEditorViewModel(new ObservableComposablePropertyDescriptor(null, _property, "XXX"));

        // The listener is filtered to the Name property, and the weak manager means the composable
        // does not keep this row alive.
        PropertyChangedEventManager.AddListener(Composable, this, nameof(ObservableComposable.Name));

        SelectCommand = new RelayCommand(Select);
        AcknowledgeAdditionalSignalCommand = new RelayCommand(AcknowledgeAdditionalSignal);
        SetStateCommand = new RelayCommand(SetState);
        _isEnabledBinding = new PropertyBinding(Composable, nameof(ObservableComposable.IsEnabled), this, nameof(IsEnabled));
    }

    #region IWeakEventListener implementation
    /// <summary>
    /// Events from any other manager, and any property other than Name, are ignored, but the event
    /// is still reported as handled.
    /// </summary>
    public bool ReceiveWeakEvent(System.Type managerType, object sender, EventArgs e)
    {
        if (managerType != typeof(PropertyChangedEventManager))
            return true;
        PropertyChangedEventArgs propertyChangedArgs = (PropertyChangedEventArgs)e;
        switch (propertyChangedArgs.PropertyName)
        {
            case nameof(ObservableComposable.Name):
                Name = Composable.Name;
                break;
            default:
                break;
        }
        return true;
    }
    #endregion
}
