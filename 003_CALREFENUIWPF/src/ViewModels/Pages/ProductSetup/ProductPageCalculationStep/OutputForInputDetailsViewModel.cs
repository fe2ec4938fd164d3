/*
 * Presents one output shown for an input row. It exposes whether the output is enabled and a
 * display name made from its labels. Both setting IsEnabled and confirming the label dialog write
 * through to the object returned by Parent.GetPersistedOutput. They then refresh the step's
 * outputs cache and mark the step modified.
 */
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;


public class OutputForInputDetailsViewModel :
    ViewModelBase
{
    private object _outputName;


    public OutputResultDefinition Model { get; private set; }
    public InputResultRowViewModel Parent { get; private set; }

    /// <summary>
    /// Model is first replaced by what GetPersistedOutput returns for it. The flag is written to
    /// that object, and then the cache is refreshed and the step marked modified.
    /// </summary>
    public bool IsEnabled
    {
        get => Model.IsEnabled;
        set
        {
            if(value == IsEnabled)
                return;

            Model = Parent.GetPersistedOutput(Model);
            Model.IsEnabled = value;

            OnPropertyChanged(nameof(IsEnabled));
            Parent.Parent.Step.OutputsCache.UpdateAllAndAvailableOutputs();
            Parent.Parent.Step.SetIsModified();
        }
    }
    public object OutputName { get => _outputName; private set { if(value == _outputName) return; _outputName = value; OnPropertyChanged(nameof(OutputName)); } }


    /// <summary>
    /// A custom label overrides the result label. If a unit is set, it is appended in brackets, so
    /// custom "Mass" with unit "kg" shows "Mass [kg]". With no unit, the chosen label is used on
    /// its own.
    /// </summary>
    private void UpdateOutputName()
    {
        if(string.IsNullOrEmpty(Model.Output.UnitLabel))
            OutputName = string.IsNullOrEmpty(Model.Output.CustomLabel) ? Model.Output.ResultLabel : Model.Output.CustomLabel;
        else
            OutputName = new LocalizableText(false, "{0} [{1}]", string.IsNullOrEmpty(Model.Output.CustomLabel) ? Model.Output.ResultLabel : Model.Output.CustomLabel, Model.Output.UnitLabel);
    }

    public RelayCommand ChangeLabelCommand { get; private set; }

    /// <summary>
    /// The dialog is prefilled with the current labels. Only OK applies them, so Cancel leaves the
    /// model unchanged.
    /// </summary>
    private void ChangeLabel()
    {
        var content = new EditOutputDialogContentViewModel
                      {
                          CustomLabel = Model.Output.CustomLabel,
                          UnitLabel = Model.Output.UnitLabel
                      };

        // Writes go to the object returned by GetPersistedOutput. The name is refreshed before the
        // step-wide cache refresh and update.
        void Ok()
        {
            Model = Parent.GetPersistedOutput(Model);
            Model.Output.CustomLabel = content.CustomLabel;
            Model.Output.UnitLabel = content.UnitLabel;
            UpdateOutputName();
            Parent.Parent.Step.SetIsModified();

            Parent.Parent.Step.OutputsCache.UpdateAllAndAvailableOutputs();
            Parent.Parent.Step.Update();
        }

        Parent.Parent.Step.DialogHost.ShowDialog(new MessageDialogViewModel(CALREFEN.Common.UI.MessageDialogStyle.WithNoneAndUserContent,
                                                                            "CalculationEditOutputDialogIcon",
                                                                            "Edit Output".Localize(),
                                                                            "Please enter the desired custom label or unit label here:".Localize(),
                                                                            content,
                                                                            new MessageDialogButtonViewModel("OK".Localize(), Ok, true, false, true),
                                                                            new MessageDialogButtonViewModel("Cancel".Localize(), false, true)));
    }


    public OutputForInputDetailsViewModel(OutputResultDefinition model, InputResultRowViewModel parent)
    {
        Parent = parent;
        Update(model);

        ChangeLabelCommand = new RelayCommand(ChangeLabel);
    }


    /// <summary>
    /// Also used to point an existing row at a new definition; it keeps OutputName in step with the
    /// model.
    /// </summary>
    public void Update(OutputResultDefinition model)
    {
        Model = model;
        UpdateOutputName();
    }
}
