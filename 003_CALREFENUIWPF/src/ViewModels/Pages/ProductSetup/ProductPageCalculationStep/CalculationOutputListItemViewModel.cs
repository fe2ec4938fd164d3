/*
 * Presents one output of a calculation as an editable list row. It mirrors an
 * OutputResultDefinition and writes the user's changes to enable state, custom label and unit
 * label straight into that model. After each change it refreshes the step's outputs cache and logs
 * the change on the product definition. OutputName joins the shown label with the unit for
 * display. The edit dialog works on a separate content object and copies values back only on OK,
 * after which the row and the whole step are updated.
 */
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common.UI;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

public class CalculationOutputListItemViewModel : ListItemViewModelBase<CalculationOutputListViewModel, CalculationOutputListItemViewModel>
{
    private ResultType _resultType;
    private LazyLocalizationString _category;
    private bool _canChangeIsEnabled;
    private object _label;
    private object _outputName;

    /// <summary>
    /// Every value Update assigns here is read from the model, so the IsEnabled, CustomLabel and
    /// UnitLabel setters return early during construction and never reach List.Parent.
    /// </summary>
    public CalculationOutputListItemViewModel(OutputResultDefinition model, bool canChangeIsEnabled)
    {
        Update(model);
        CanChangeIsEnabled = canChangeIsEnabled;

        ChangeLabelCommand = new RelayCommand(OnChangeLabel);
    }

    #region Model & implementation

    public OutputResultDefinition Model { get; private set; }

    public ResultType ResultType
    {
        get => _resultType;
        set
        {
            if (value == _resultType)
                return;

            _resultType = value;
            OnPropertyChanged(nameof(ResultType));
        }
    }

    /// <summary>
    /// Set only by the constructor; Update(model) leaves it as it is, so a reused row keeps its
    /// first value.
    /// </summary>
    public bool CanChangeIsEnabled
    {
        get => _canChangeIsEnabled;
        private set
        {
            if (value == _canChangeIsEnabled)
                return;

            _canChangeIsEnabled = value;
            OnPropertyChanged(nameof(CanChangeIsEnabled));
        }
    }

    public bool IsEnabled
    {
        get => Model.IsEnabled;
        // Every real change marks the step modified, refreshes the outputs cache and logs under a
        // path of step header, details name, Outputs, result label and Enabled.
        set
        {
            if (value == IsEnabled)
                return;

            Model.IsEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));

            List.Parent.Step.SetIsModified();
            List.Parent.Step.OutputsCache.UpdateAllAndAvailableOutputs();

            List.Parent.Step.ProductDefinition.LogSimplePropertyChange(new string[]
            {
                (string)List.Parent.Step.HeaderKey.ToLocalizableText(), List.Parent.Name, (string)"Outputs".ToLocalizableText(),
                Model.Output.ResultLabel, (string)"Enabled".ToLocalizableText()
            }, IsEnabled);
        }
    }

    public object Label
    {
        get => _label;
        // Only Update assigns this; each new label rebuilds OutputName so the display text follows
        // it.
        private set
        {
            if (value == Label)
                return;

            _label = value;
            OnPropertyChanged(nameof(Label));
            UpdateOutputName();
        }
    }

    public string CustomLabel
    {
        get => Model.Output.CustomLabel;
        // Writes straight into the model; marking the step modified is left to the dialog's OK
        // handler.
        set
        {
            if (value == CustomLabel)
                return;

            Model.Output.CustomLabel = value;
            UpdateOutputName();
            List.Parent.Step.OutputsCache.UpdateAllAndAvailableOutputs();

            List.Parent.Step.ProductDefinition.LogSimplePropertyChange(new string[]
            {
                (string)List.Parent.Step.HeaderKey.ToLocalizableText(), List.Parent.Name, (string)"Outputs".ToLocalizableText(),
                Model.Output.ResultLabel, (string)"Custom Label".ToLocalizableText()
            }, CustomLabel);
        }
    }

    public string UnitLabel
    {
        get => Model.Output.UnitLabel;
        // OutputName is not rebuilt here; the Update call in OnOkClick does that after both labels
        // are written.
        set
        {
            if (value == UnitLabel)
                return;

            Model.Output.UnitLabel = value;
            List.Parent.Step.OutputsCache.UpdateAllAndAvailableOutputs();

            List.Parent.Step.ProductDefinition.LogSimplePropertyChange(new string[]
            {
                (string)List.Parent.Step.HeaderKey.ToLocalizableText(), List.Parent.Name, (string)"Outputs".ToLocalizableText(),
                Model.Output.ResultLabel, (string)"Unit Label".ToLocalizableText()
            }, UnitLabel);
        }
    }

    public LazyLocalizationString Category
    {
        get => _category;
        private set
        {
            if (value == _category)
                return;

            _category = value;
            OnPropertyChanged(nameof(Category));
        }
    }

    public object OutputName
    {
        get => _outputName;
        private set
        {
            if (value == _outputName)
                return;

            _outputName = value;
            OnPropertyChanged(nameof(OutputName));
        }
    }

    /// <summary>
    /// A non-empty custom label replaces Label, and a non-empty unit is appended in brackets.
    /// Custom label Flow with unit l/min gives Flow [l/min], and with no custom label and no unit
    /// the result is Label unchanged.
    /// </summary>
    private void UpdateOutputName()
    {
        if (string.IsNullOrEmpty(UnitLabel))
        {
            OutputName = string.IsNullOrEmpty(CustomLabel) ? Label : CustomLabel;
            return;
        }

        OutputName = new LocalizableText(false, "{0} [{1}]", string.IsNullOrEmpty(CustomLabel) ? Label : CustomLabel, UnitLabel);
    }

    #endregion
    #region Command ChangeLabel

    public ICommand ChangeLabelCommand { get; private set; }

    private void OnChangeLabel()
    {
        // The dialog edits copies, so Cancel leaves the model and this row untouched.
        var content = new EditOutputDialogContentViewModel
        {
            CustomLabel = CustomLabel,
            UnitLabel = UnitLabel
        };
        var m = new MessageDialogViewModel
        (
            MessageDialogStyle.Cancel,
            "CalculationEditOutputDialogIcon",
            "Edit Output".Localize(),
            "Please enter the desired custom label or unit label here:".Localize(),
            content,
            new MessageDialogButtonViewModel("OK".Localize(), OnOkClick, true),
            new MessageDialogButtonViewModel("Cancel".Localize(), false, true)
        );
        List.Parent.Step.DialogHost.ShowDialog(m);
        return;

        // The setters write and log each label, and Update re-reads the model to rebuild
        // OutputName. Only then is the step marked modified, the cache refreshed and the step
        // updated.
        void OnOkClick()
        {
            CustomLabel = content.CustomLabel;
            UnitLabel = content.UnitLabel;
            Update();

            List.Parent.Step.SetIsModified();
            List.Parent.Step.OutputsCache.UpdateAllAndAvailableOutputs();
            List.Parent.Step.Update();
        }
    }

    #endregion
    #region Update

    public void Update()
    {
        IsEnabled = Model.IsEnabled;
        // Encoded result labels become localizable text so they follow the language; plain ones
        // are shown as they are.
        Label = !Model.Output.ResultLabel.IsEncodedLocalizableText()
            ? (object)Model.Output.ResultLabel
            : Model.Output.ResultLabel.ToLocalizableText();
        Category = new LazyLocalizationString(Model.Output.ResultCategory);
        CustomLabel = Model.Output.CustomLabel;
        UnitLabel = Model.Output.UnitLabel;
        ResultType = Model.OutputType;
        // Needed even when Label did not change, since the custom or unit label may have.
        UpdateOutputName();
    }

    public void Update(OutputResultDefinition model)
    {
        Model = model;
        // Swaps the backing model, then re-reads every property from it.
        Update();
    }

    #endregion
}
