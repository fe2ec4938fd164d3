/*
 * Runs a device test case, but first checks for running measurement systems that use the device.
 * Affected systems are groups that have a unit parameter sourced from this device and that the
 * control provider reports as running. With none, the base run starts at once. Otherwise a warning
 * dialog names the affected products. OK stops them behind a busy dialog and then runs the test;
 * inside a multi-case run, Skip passes control to RunNext instead. Update rebuilds the checklist
 * results from the model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Interface;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea;

public class DeviceTestDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
{
    private CheckListEntryListViewModel _entries;

    public DeviceTestDiagnosticCaseListItemViewModel(DeviceTestDiagnosticCase model) : base(model)
    {
        IsTest = true;
    }

    public CheckListEntryListViewModel Entries
    {
        get => _entries;
        set
        {
            if (value == _entries)
            {
                return;
            }

            _entries = value;
            OnPropertyChanged();
        }
    }

    internal override void Run(List<DiagnosticCaseListItemViewModel> all = null)
    {
        var dc = (DeviceTestDiagnosticCase) Model;
        var pm = List.Page.ConfigurationProvider.GetSystemEquipmentParameter();
        // Group names are collected only when a unit parameter's SourceID equals this case's
        // DeviceId and that group is running right now.
        var runningAffectedMeasurementSystems = pm.Groups.Where(x => x.UnitParameters.Any(y => y.SourceID == dc.DeviceId) && List.Page.ControlProvider.GetIsRunning(x.Name)).Select(x => x.Name).ToList();

        if (runningAffectedMeasurementSystems.Any())
        {
            // Product names are joined with ", ", for example "Line A, Line B". This string and
            // the case header fill the localized message.
            var runningAffectedMeasurementSystemsNames = string.Join(", ", runningAffectedMeasurementSystems.Select(x => List.Page.ControlProvider.GetProductInfo(x).Name));

            // A lone run (all is null or holds one case) offers only OK and Cancel. Cancel has no
            // action, so the test simply does not start.
            if (all is null || all.Count == 1)
            {
                List.Page.DialogHost.ShowDialog
                (
                    new MessageDialogViewModel
                    (
                        MessageDialogStyle.Warning,
                        "MeasurementSystemIcon",
                        "StopMeasurementOfProductsToTestDeviceDialogCaption".Localize(),
                        string.Format("StopMeasurementOfProductsToTestDeviceDialogMessage".Localize(), runningAffectedMeasurementSystemsNames, Header),
                        content: null,
                        buttons:
                        [
                            new MessageDialogButtonViewModel
                            (
                                "OK".Localize(),
                                () => StopMeasurementSystemsAndRun(runningAffectedMeasurementSystems, all), 
                                isDefault:false,
                                isAffirmative:true
                            ),
                            new MessageDialogButtonViewModel
                            (
                                "Cancel".Localize(),
                                isCancel: true
                            )
                        ]
                    )
                );
            }
            else
            {
                // In a run of several cases, Skip hands the list to RunNext without testing this
                // device. Cancel again has no action.
                List.Page.DialogHost.ShowDialog
                (
                    new MessageDialogViewModel
                    (
                        MessageDialogStyle.Warning,
                        "MeasurementSystemIcon",
                        "StopMeasurementOfProductsToTestDeviceDialogCaption".Localize(),
                        string.Format("StopMeasurementOfProductsToTestDeviceDialogMessage".Localize(), runningAffectedMeasurementSystemsNames, Header),
                        content: null,
                        buttons:
                        [
                            new MessageDialogButtonViewModel
                            (
                                "OK".Localize(),
                                () => StopMeasurementSystemsAndRun(runningAffectedMeasurementSystems, all),
                                isDefault:false,
                                isAffirmative:true
                            ),
                            new MessageDialogButtonViewModel
                            (
                                "Skip".Localize(),
                                () => RunNext(all),
                                isDefault:false,
                                isAffirmative:true
                            ),
                            new MessageDialogButtonViewModel
                            (
                                "Cancel".Localize(),
                                isCancel: true
                            )
                        ]
                    )
                );
            }
        }
        else
        {
            base.Run(all);
        }
    }

    /// <summary>
    /// The busy dialog receives Work and OnCompleted, so the test runs through base.Run only after
    /// every listed system has been stopped.
    /// </summary>
    private void StopMeasurementSystemsAndRun(List<string> measurementSystems, List<DiagnosticCaseListItemViewModel> all)
    {
        void Work()
        {
            // Systems are stopped one after another. For each one, a stop is requested and
            // GetIsRunning is polled every 5 ms until it returns false, and only then does the
            // next one start.
            foreach (var measurementSystem in measurementSystems)
            {
                List.Page.ControlProvider.RequestStop(measurementSystem);
                while (List.Page.ControlProvider.GetIsRunning(measurementSystem))
                {
                    Thread.Sleep(5);
                }
            }
        }

        // Calls the base Run, not this override, so the running-systems check is not repeated once
        // the systems are stopped.
        void OnCompleted() => base.Run(all);

        List.Page.DialogHost.ShowBusyDialog
        (
            "StoppingMeasurementBusyDialogCaption".Localize(),
            "StoppingMeasurementBusyDialogMessage".Localize(),
            Work,
            OnCompleted
        );
    }

    public override void Update(DiagnosticCase model)
    {
        base.Update(model);

        var mm = (DeviceTestDiagnosticCase)model;

        // A new list view model is built on every update, which replaces the old checklist items.
        // When the model has no entries, Entries becomes null.
        Entries = mm.Entries is not null ? new CheckListEntryListViewModel(mm.Entries) : null;
    }
}
