/*
 * Shows one lamp inside a device pane. The newest entry of a lamp trend supplies the name, the
 * lifetime text and four state values, and every entry feeds a two-series chart of voltage and
 * current over time. Update can be called again with a new trend to refresh all of these in place.
 * Resetting lamp hours asks for confirmation and then calls the parent's equipment parameter
 * provider with the parent's system and source names and this lamp's source id. The same provider
 * decides whether the reset command is enabled.
 */
using System.Linq;
using System.Windows.Input;

using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.UI;
using CALREFEN.Referencing;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.UAC;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DeviceSettings;

public class LampInfoViewModel : ViewModelBase
{
    public LampInfoTrend Model { get; private set; }

    public DevicePropertiesViewModel Parent { get; }

    private string _name;
    public string Name
    {
        get => _name;
        set
        {
            if (value == _name)
            {
                return;
            }

            _name = value;
            OnPropertyChanged();
        }
    }

    private LazyLocalizationString _lifeTimeText;
    public LazyLocalizationString LifeTimeText
    {
        get => _lifeTimeText;
        set
        {
            if (value == _lifeTimeText)
            {
                return;
            }

            _lifeTimeText = value;
            OnPropertyChanged();
        }
    }

    private LampLifetimeState _lifeTimeState;
    public LampLifetimeState LifeTimeState
    {
        get => _lifeTimeState;
        private set
        {
            if (value == _lifeTimeState)
            {
                return;
            }

            _lifeTimeState = value;
            OnPropertyChanged();
        }
    }

    private LampElectricCurrentState _electricCurrentState;
    public LampElectricCurrentState ElectricCurrentState
    {
        get => _electricCurrentState;
        private set
        {
            if (value == _electricCurrentState)
            {
                return;
            }

            _electricCurrentState = value;
            OnPropertyChanged();
        }
    }

    private LampOutputVoltageState _outputVoltageState;
    public LampOutputVoltageState OutputVoltageState
    {
        get => _outputVoltageState;
        set
        {
            if (value == _outputVoltageState)
            {
                return;
            }

            _outputVoltageState = value;
            OnPropertyChanged();
        }
    }

    private LampTemperatureState _temperatureState;
    public LampTemperatureState TemperatureState
    {
        get => _temperatureState;
        set
        {
            if (value == _temperatureState)
            {
                return;
            }

            _temperatureState = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Created once in the constructor and refilled by every Update, so bindings keep the same
    /// chart instance.
    /// </summary>
    public SCDualDateTimeValueChartViewModel Trends
    {
        get;
    }

    public ICommand ResetLampHoursCommand
    {
        get;
    }

    /// <summary>
    /// OK performs the reset with no further check; Cancel is given no action.
    /// </summary>
    private void ResetLampHours()
    {
        Parent.DialogHost.ShowDialog(MessageDialogStyle.OkCancel,
                                     (string)"ResetLampHoursYesNoDialogCaption".ToLocalizableText(),
                                     (string)"ResetLampHoursYesNoDialogMessage".ToLocalizableText(),
                                     new[]
                                     {
                                             new MessageDialogButtonViewModel("OK".Localize(),
                                                                              () => Parent.EquipmentParameterProvider.ResetLampHours(Parent.MeasurementSystemName, Parent.Model.SourceName, Model.SourceId),
                                                                              false,
                                                                              false,
                                                                              true),
                                             new MessageDialogButtonViewModel("Cancel".Localize(),
                                                                              true,
                                                                              true)
                                     });
    }

    /// <summary>
    /// Reads Model, so the check always uses the source id from the trend most recently passed to
    /// Update.
    /// </summary>
    private bool CanResetLampHours()
    {
        return Parent.EquipmentParameterProvider.CanResetLampHours(Parent.MeasurementSystemName, Parent.Model.SourceName, Model.SourceId);
    }

    public LampInfoViewModel(LampInfoTrend model,
                             DevicePropertiesViewModel parent)
    {
        Parent = parent;
        Trends = new SCDualDateTimeValueChartViewModel();
        ResetLampHoursCommand = new UACRelayCommand(parent.ResetLampHoursAction,
                                                    ResetLampHours,
                                                    CanResetLampHours);
        // Update must run here, because Model, Name, the texts and the states are set only there,
        // and CanResetLampHours depends on Model.
        Update(model);
    }

    /// <summary>
    /// Last throws InvalidOperationException when the trend has no entries, so every trend passed
    /// in must hold at least one. The newest entry is taken as the last one.
    /// </summary>
    public void Update(LampInfoTrend model)
    {
        Model = model;
        var lampInfo = model.Objects.Last();
        Name = lampInfo.ProfileName;
        // When the division truncates to whole thousands, 2500 gives 2 and is shown as 2000. A
        // maximum below 1000, such as 750, gives 0, so the raw 750 is shown instead of 0.
        var maxHours = lampInfo.MaximumLifetimeHours / 1000;
        LifeTimeText = new LocalizableText("LampLifeTimeInfoText",
                                           lampInfo.CurrentLifetimeHours,
                                           maxHours == 0
                                                   ? lampInfo.MaximumLifetimeHours
                                                   : maxHours * 1000);
        // These setters raise PropertyChanged only on real changes, so repeated updates with
        // unchanged states raise no notifications.
        LifeTimeState = lampInfo.LampLifetimeState;
        ElectricCurrentState = lampInfo.LampElectricCurrentState;
        OutputVoltageState = lampInfo.LampOutputVoltageState;
        TemperatureState = lampInfo.LampTemperatureState;

        // Both series take their timestamps from every trend entry, one for voltage in mV and one
        // for current in mA. Each axis label puts the lamp name above the localized unit label,
        // separated by a newline.
        Trends.Update(model.Objects.Select(x => new EnergyTrendPoint(x.Timestamp, x.VoltageMv)).ToList(),
                      new LocalizableText(false, "{0}\n{1}", Name, "LampInfoTrendVoltageMvAxisLabel".ToLocalizableText()),
                      model.Objects.Select(x => new EnergyTrendPoint(x.Timestamp, x.CurrentMa)).ToList(),
                      new LocalizableText(false, "{0}\n{1}", Name, "LampInfoTrendCurrentMaAxisLabel".ToLocalizableText()));
    }
}
