/*
 * Edits one layer of a film layer definition in a maximized view, and recalculates that layer's
 * thickness result whenever an input changes. Each setter or handler writes its value into the
 * layer model at Parent.Layers.Model[Index], calls Parent.SetValue, and then runs Calculate.
 * Calculate feeds the spectrum in InputSpectrumChart and the parent's layer value to a new
 * FilmLayerThicknessCalculation, enabling only this layer's outputs. It then fills
 * OutputSpectrumChart, its axis bounds and annotations, and sets ResultText and ResultTolerance.
 * The input spectrum is stored as ExampleSpectrum on the first layer, so every layer view reads
 * and writes the same spectrum. The constructor copies the model limits first, reads the
 * calculation description, creates the commands and finally runs UpdateAll, because the command
 * predicates depend on the fields filled before them.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Film;
using CALREFEN.Math.Film.FFT;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;
using CALREFEN.UI.WPF.ViewModels.Result;
using CALREFEN.UI.WPF.Views;
using CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;
using CALREFEN.UI.WPF.Views.Result;
using CALREFEN.UI.WPF.Views.Theming;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class FilmLayerDefinitionMaximizedLayerViewModel : ViewModelBase
{
    /// <summary>
    /// Axis mode flags for the output chart. XAxisAll and XAxisAuto exclude each other, and Auto is
    /// on by default. The three Y flags behave like a radio group, with Intensity on by default.
    /// </summary>
    private bool _xAxisAll;
    private bool _xAxisAuto = true;
    private bool _yAxisIntensity = true;
    private bool _yAxisSignal;
    private bool _yAxisSnr;

    public FilmLayerDefinitionCollectionPropertyViewModel Parent { get; }

    public FilmLayerDefinition Model => Parent.Layers.Model[Index];

    public int Index { get; }

    #region InputSpectrumChart

    public SpectrumChartViewModelExt InputSpectrumChart { get; }

    #endregion

    #region OutputSpectrumChart

    public SpectrumChartViewModelExt OutputSpectrumChart { get; }

    /// <summary>
    /// Turning this on clears XAxisAuto. Turning it off can leave both X flags false. Calculate
    /// treats that case like this one and lets the chart pick its own X bounds, because it only
    /// fixes the bounds when XAxisAuto is set.
    /// </summary>
    public bool XAxisAll
    {
        get => _xAxisAll;
        set
        {
            if (value == _xAxisAll)
                return;
            _xAxisAll = value;
            OnPropertyChanged();

            if (_xAxisAll)
            {
                _xAxisAuto = false;
                OnPropertyChanged(nameof(XAxisAuto));
            }

            OutputSpectrumChart.IgnoreHomeBoundsChange = false;

            Calculate();
        }
    }

    /// <summary>
    /// Turning this on clears XAxisAll and makes Calculate set fixed X bounds around the thickness
    /// range and the detected peaks.
    /// </summary>
    public bool XAxisAuto
    {
        get => _xAxisAuto;
        set
        {
            if (value == _xAxisAuto)
                return;
            _xAxisAuto = value;
            OnPropertyChanged();

            if (_xAxisAuto)
            {
                _xAxisAll = false;
                OnPropertyChanged(nameof(XAxisAll));
            }

            OutputSpectrumChart.IgnoreHomeBoundsChange = false;

            Calculate();
        }
    }

    /// <summary>
    /// Setting any one Y flag true clears the other two. Setting one false clears nothing, so all
    /// three can end up false. Calculate then plots raw intensity but uses the signal-unit
    /// threshold box, as it does in Signal mode.
    /// </summary>
    public bool YAxisIntensity
    {
        get => _yAxisIntensity;
        set
        {
            if (value == _yAxisIntensity)
                return;
            _yAxisIntensity = value;
            OnPropertyChanged();

            if (_yAxisIntensity)
            {
                _yAxisSignal = false;
                OnPropertyChanged(nameof(YAxisSignal));

                _yAxisSnr = false;
                OnPropertyChanged(nameof(YAxisSnr));
            }

            // Each axis-mode change clears this chart flag before recalculating, as
            // ClearInputSpectrum also does.
            OutputSpectrumChart.IgnoreHomeBoundsChange = false;

            Calculate();
        }
    }

    /// <summary>
    /// Signal mode plots the per-point CalcSignal values instead of raw intensity.
    /// </summary>
    public bool YAxisSignal
    {
        get => _yAxisSignal;
        set
        {
            if (value == _yAxisSignal)
                return;
            _yAxisSignal = value;
            OnPropertyChanged();

            if (_yAxisSignal)
            {
                _yAxisIntensity = false;
                OnPropertyChanged(nameof(YAxisIntensity));

                _yAxisSnr = false;
                OnPropertyChanged(nameof(YAxisSnr));
            }

            OutputSpectrumChart.IgnoreHomeBoundsChange = false;

            Calculate();
        }
    }

    /// <summary>
    /// SNR mode converts the CalcSignal values to dB against the layer's noise. The threshold line
    /// and the Y minimum are then given in dB.
    /// </summary>
    public bool YAxisSnr
    {
        get => _yAxisSnr;
        set
        {
            if (value == _yAxisSnr)
                return;
            _yAxisSnr = value;
            OnPropertyChanged();

            if (_yAxisSnr)
            {
                _yAxisIntensity = false;
                OnPropertyChanged(nameof(YAxisIntensity));

                _yAxisSignal = false;
                OnPropertyChanged(nameof(YAxisSignal));
            }

            OutputSpectrumChart.IgnoreHomeBoundsChange = false;

            Calculate();
        }
    }

    #endregion

    #region Header

    public LazyLocalizationString Header
    {
        get => _header;
        private set
        {
            if (value == _header)
                return;
            _header = value;
            OnPropertyChanged();
        }
    }
    private LazyLocalizationString _header;

    /// <summary>
    /// Shows the layer number 1-based: Index 0 gives "Layer 1". The material part is empty when no
    /// material file is set.
    /// </summary>
    private void UpdateHeader()
    {
        Header = new LocalizableText("Layer {0} - Material: {1}", Index + 1, Model.InputMaterialFile != null ? Model.InputMaterialFile.Name : "");
    }

    #endregion

    #region SelectedMaterialHeader

    public LazyLocalizationString SelectedMaterialHeader
    {
        get => _selectedMaterialHeader;
        private set
        {
            if (value == _selectedMaterialHeader)
                return;
            _selectedMaterialHeader = value;
            OnPropertyChanged();
        }
    }
    private LazyLocalizationString _selectedMaterialHeader;

    /// <summary>
    /// Falls back to "..." when no material file has been chosen yet.
    /// </summary>
    private void UpdateSelectedMaterialHeader()
    {
        SelectedMaterialHeader = new LazyLocalizationString(Model.InputMaterialFile != null ? Model.InputMaterialFile.Name : "...");
    }

    #endregion

    #region LambdaFrom

    /// <summary>
    /// The value is clamped into the wavelength range of the current material file. For example,
    /// with limits 400..1000, setting 1200 stores 1000. The model always receives the sorted pair,
    /// so From may exceed To without inverting the model range. Assigning the current value is a
    /// no-op unless the limits have changed in the meantime.
    /// </summary>
    public double LambdaFrom
    {
        get => _lambdaFrom;
        set
        {
            var val = System.Math.Max(_lambdaMin, System.Math.Min(_lambdaMax, value));

            if (val == LambdaFrom)
                return;
            _lambdaFrom = val;

            Model.LowerWavelengthLimit = System.Math.Min(_lambdaFrom, _lambdaTo);
            Model.UpperWavelengthLimit = System.Math.Max(_lambdaFrom, _lambdaTo);
            Parent.SetValue();
            OnPropertyChanged();

            Calculate();
        }
    }
    private double _lambdaFrom;

    #endregion

    #region LambdaTo

    /// <summary>
    /// Mirror of LambdaFrom: the value is clamped to the same limits, and the sorted pair is
    /// written to the model's wavelength limits.
    /// </summary>
    public double LambdaTo
    {
        get => _lambdaTo;
        set
        {
            var val = System.Math.Max(_lambdaMin, System.Math.Min(_lambdaMax, value));

            if (val == LambdaTo)
                return;
            _lambdaTo = val;

            Model.LowerWavelengthLimit = System.Math.Min(_lambdaFrom, _lambdaTo);
            Model.UpperWavelengthLimit = System.Math.Max(_lambdaFrom, _lambdaTo);
            Parent.SetValue();
            OnPropertyChanged();

            Calculate();
        }
    }
    private double _lambdaTo;

    #endregion

    #region ThicknessFrom

    /// <summary>
    /// Unlike the wavelength setters, thickness values are not clamped. Only their order is
    /// normalized when they are written to the model's input limits.
    /// </summary>
    public double ThicknessFrom
    {
        get => _thicknessFrom;
        set
        {
            if (value == ThicknessFrom)
                return;
            _thicknessFrom = value;

            Model.InputLowerLimit = System.Math.Min(_thicknessFrom, _thicknessTo);
            Model.InputUpperLimit = System.Math.Max(_thicknessFrom, _thicknessTo);
            Parent.SetValue();
            OnPropertyChanged();

            Calculate();
        }
    }
    private double _thicknessFrom;

    #endregion

    #region ThicknessTo

    public double ThicknessTo
    {
        get => _thicknessTo;
        set
        {
            if (value == ThicknessTo)
                return;
            _thicknessTo = value;

            Model.InputLowerLimit = System.Math.Min(_thicknessFrom, _thicknessTo);
            Model.InputUpperLimit = System.Math.Max(_thicknessFrom, _thicknessTo);
            Parent.SetValue();
            OnPropertyChanged();

            Calculate();
        }
    }
    private double _thicknessTo;

    #endregion

    #region NumberOfPeak

    public SimpleListBoxViewModel NumberOfPeak { get; }

    /// <summary>
    /// Missing selections and non-integer values fall back to one peak.
    /// </summary>
    private void NumberOfPeak_SelectedItemChanged(object? sender, EventArgs e)
    {
        Model.NumberOfPeak = (NumberOfPeak.SelectedItem?.Value as int?) ?? 1;
        Parent.SetValue();

        Calculate();
    }

    #endregion

    #region PeakFilter

    public EnumViewModel<FilmLayerDefinitionPeakFilter> PeakFilter { get; }

    /// <summary>
    /// A null selection falls back to the enum's default value.
    /// </summary>
    private void PeakFilter_SelectedValueChanged(object? sender, EventArgs e)
    {
        Model.PeakFilter = PeakFilter.SelectedValue ?? default;
        Parent.SetValue();

        Calculate();
    }

    public bool IsSumPeak
    {
        get => Model.IsSumPeak;
        set
        {
            if (value == IsSumPeak)
                return;
            Model.IsSumPeak = value;
            Parent.SetValue();
            OnPropertyChanged();

            Calculate();
        }
    }

    /// <summary>
    /// The first layer (Index 0) never offers the sum peak option.
    /// </summary>
    public bool IsSumPeakOptionVisible => Index != 0;

    public ModelCheckResultViewModel SumPeakHelp { get; }

    #endregion

    #region SignalNoiseRatio

    public double SignalNoiseRatio
    {
        get => Model.InputSignalNoiseBehavior;
        set
        {
            if (value == SignalNoiseRatio)
                return;
            Model.InputSignalNoiseBehavior = value;
            Parent.SetValue();
            OnPropertyChanged();

            Calculate();
        }
    }

    #endregion

    #region ResultText

    public LazyLocalizationString ResultText
    {
        get => _resultText;
        set
        {
            if (value == _resultText)
                return;
            _resultText = value;
            OnPropertyChanged();
        }
    }
    private LazyLocalizationString _resultText;

    public ToleranceLevel ResultTolerance
    {
        get => _resultTolerance;
        set
        {
            if (value == _resultTolerance)
                return;
            _resultTolerance = value;
            OnPropertyChanged();
        }
    }
    private ToleranceLevel _resultTolerance;

    #endregion

    #region SelectMaterialCommand

    public RelayCommand SelectMaterialCommand { get; }

    /// <summary>
    /// Opens the material dialog. The chosen file comes back through OnMaterialSelected.
    /// </summary>
    private void SelectMaterial()
    {
        var dialogHost = Parent.List.Parent.DialogHost;
        dialogHost.ShowDialog(new FilmLayerDefinitionSelectMaterialDialogViewModel(OnMaterialSelected, dialogHost), DialogPriority.Default);
    }

    /// <summary>
    /// Replacing the material changes the valid wavelength range, so the headers, limits and result
    /// are all refreshed.
    /// </summary>
    private void OnMaterialSelected(NamedByteData materialFile)
    {
        Model.InputMaterialFile = materialFile;
        Parent.SetValue();
        UpdateAll();
    }

    /// <summary>
    /// The headers and limits are refreshed before the final Calculate. UpdateLambdaMinMaxLimits
    /// may already recalculate through the Lambda setters, but the last call makes sure a result is
    /// produced even when no limit changed.
    /// </summary>
    private void UpdateAll()
    {
        UpdateSelectedMaterialHeader();

        UpdateLambdaMinMaxLimits();

        UpdateHeader();

        Calculate();
    }

    /// <summary>
    /// Wavelength limits used for clamping. The range 0..10000 applies when there is no material
    /// file or when it cannot be read.
    /// </summary>
    private double _lambdaMin;
    private double _lambdaMax = 10000;

    private void UpdateLambdaMinMaxLimits()
    {
        if (Model.InputMaterialFile == null)
        {
            _lambdaMin = 0;
            _lambdaMax = 10000;
        }
        else
        {
            try
            {
                // Only the wavelength column of the material file is used here. Ceiling and Floor
                // keep the limits inside the file's data: values from 380.2 to 1049.7 give limits
                // 381..1049.
                CalrefenFft.ReadRefractiveIndexFile(Model.InputMaterialFile, out var lambdaValues, out _);

                _lambdaMin = System.Math.Ceiling(lambdaValues.Min());
                _lambdaMax = System.Math.Floor(lambdaValues.Max());
            }
            catch
            {
                _lambdaMin = 0;
                _lambdaMax = 10000;
            }
        }

        // The self-assignments re-clamp the stored values against the new limits. The setters act
        // only when the clamped value differs, which also writes it to the model and recalculates.
        LambdaFrom = LambdaFrom;
        LambdaTo = LambdaTo;

        // If clamping collapsed the range to one point, for example when both values lay above the
        // new maximum, the full range of the material is used instead.
        if (LambdaFrom == LambdaTo)
        {
            LambdaFrom = _lambdaMin;
            LambdaTo = _lambdaMax;
        }
    }

    #endregion

    #region SelectInputResultCommand

    public RelayCommand SelectInputResultCommand { get; }

    /// <summary>
    /// Result selection runs on the first input item. The callback re-reads the description and
    /// refreshes the command states.
    /// </summary>
    private void SelectInputResult()
    {
        Parent.List.Parent.CreateItemContext.Inputs.Items.First().SelectResult(OnAfterSelectedInputResultsChanged);
    }

    private void OnAfterSelectedInputResultsChanged()
    {
        UpdateFromDescription();

        UpdateCommands();
    }

    /// <summary>
    /// Offered only when the calculation has no bound Spectrum input and no spectrum is loaded yet.
    /// </summary>
    private bool CanSelectInputResult()
    {
        return !_isInputSet && InputSpectrumChart.CurrentSpectraSource == null;
    }

    #endregion

    #region MeasureInputSpectrumCommand

    public RelayCommand MeasureInputSpectrumCommand { get; }

    /// <summary>
    /// The null-forgiving names are guaranteed by CanMeasureInputSpectrum, which checks them first.
    /// The measured result is matched to the input channel by its result label.
    /// </summary>
    private void MeasureInputSpectrum()
    {
        var results = Parent.List.Parent.CreateItemContext.ControlProvider!.ExecuteSampleMeasurement(_processControllerName!, _measurementUnitName!);

        var spectrumResult = results.FirstOrDefault(x => x.Info.ResultLabel == _inputChannelName) as ISpectrumResult;
        // The matched spectrum is converted to the percent value type before display. If no result
        // carries that label, the chart is cleared instead.
        InputSpectrumChart.CurrentSpectraSource = spectrumResult != null ? new SpectrumResult(spectrumResult.Value.WithValuesConvertedToPercentType(), spectrumResult.Info) : null;

        // The spectrum is stored on the first layer so that all layers share one example spectrum.
        // A null source is stored as null.
        Parent.Layers.Model.First().ExampleSpectrum = (SpectrumResult)InputSpectrumChart.CurrentSpectraSource;
        Parent.SetValue();

        Calculate();
    }

    /// <summary>
    /// Requires a bound input, no loaded spectrum, a control provider and resolved controller and
    /// unit names. Only then is the provider asked whether it can measure.
    /// </summary>
    private bool CanMeasureInputSpectrum()
    {
        var controlProvider = Parent.List.Parent.CreateItemContext.ControlProvider;
        return _isInputSet && InputSpectrumChart.CurrentSpectraSource == null && controlProvider != null && _processControllerName != null && _measurementUnitName != null &&
               controlProvider.CanExecuteSampleMeasurement(_processControllerName, _measurementUnitName);
    }

    #endregion

    #region LoadInputSpectrumCommand

    public RelayCommand LoadInputSpectrumCommand { get; }

    /// <summary>
    /// Opens a spectra dialog over the file database. The chosen entry comes back through
    /// OnSpectrumSelected.
    /// </summary>
    private void LoadInputSpectrum()
    {
        var dialogHost = Parent.List.Parent.DialogHost;
        dialogHost.ShowDialog(
            new DisplaySpectraDialogViewModel("FftLoadSpectrumDialogCaption".ToLocalizableText(), dialogHost, OnSpectrumSelected, new FileDatabaseListItemViewModel(dialogHost)),
            DialogPriority.Default);
    }

    private bool CanLoadInputSpectrum()
    {
        return _isInputSet && InputSpectrumChart.CurrentSpectraSource == null;
    }

    /// <summary>
    /// Uses the item's full result, value and info, when present. Otherwise it wraps the bare
    /// Spectrum, which the code then expects to be set.
    /// </summary>
    private void OnSpectrumSelected(SpectraSourceListItemViewModelBase spectrumSource)
    {
        var val = spectrumSource.SpectrumResult != null
            ? new SpectrumResult(spectrumSource.SpectrumResult.Value, spectrumSource.SpectrumResult.Info)
            : new SpectrumResult(spectrumSource.Spectrum!);

        InputSpectrumChart.CurrentSpectraSource = val;

        Parent.Layers.Model.First().ExampleSpectrum = val;
        Parent.SetValue();

        Calculate();
    }

    #endregion

    #region ClearInputSpectrumCommand

    public RelayCommand ClearInputSpectrumCommand { get; }

    /// <summary>
    /// Clearing also empties the shared example spectrum on the first layer. Calculate then resets
    /// the output, since no input spectrum is left.
    /// </summary>
    private void ClearInputSpectrum()
    {
        InputSpectrumChart.CurrentSpectraSource = null;

        OutputSpectrumChart.IgnoreHomeBoundsChange = false;

        Parent.Layers.Model.First().ExampleSpectrum = null;
        Parent.SetValue();

        Calculate();
    }

    private bool CanClearInputSpectrum()
    {
        return InputSpectrumChart.CurrentSpectraSource != null;
    }

    #endregion

    public FilmLayerDefinitionMaximizedLayerViewModel(FilmLayerDefinitionCollectionPropertyViewModel parent, int index)
    {
        Parent = parent;
        Index = index;

        // The backing fields are seeded directly from the model, so that no setter writes back or
        // recalculates before the charts and commands exist.
        _lambdaFrom = Model.LowerWavelengthLimit;
        _lambdaTo = Model.UpperWavelengthLimit;
        _thicknessFrom = Model.InputLowerLimit;
        _thicknessTo = Model.InputUpperLimit;

        NumberOfPeak = new SimpleListBoxViewModel
        {
            Items = new UIObservableCollection<SimpleListBoxItemViewModel>
            {
                new() { Header = "FilmLayerDefinitionNumberOfPeak_One".ToLocalizableText(), Value = 1 },
                new() { Header = "FilmLayerDefinitionNumberOfPeak_Two".ToLocalizableText(), Value = 2 },
                new() { Header = "FilmLayerDefinitionNumberOfPeak_Three".ToLocalizableText(), Value = 3 }
            }
        };
        // Selects the item whose value matches the model, or the first item ("One") when the model
        // value is not 1, 2 or 3. The handler is attached afterwards, so this initial selection
        // does not reach it.
        NumberOfPeak.SelectedItem = NumberOfPeak.Items.FirstOrDefault(x => Equals(x.Value, Model.NumberOfPeak)) ?? NumberOfPeak.Items.First();
        NumberOfPeak.SelectedItemChanged += NumberOfPeak_SelectedItemChanged;

        PeakFilter = new EnumViewModel<FilmLayerDefinitionPeakFilter>
        {
            SelectedValue = Model.PeakFilter
        };
        PeakFilter.SelectedValueChanged += PeakFilter_SelectedValueChanged;

        SumPeakHelp = new ModelCheckResultViewModel(ModelCheckResult.Create("IsSumPeakHelp"), null);

        // The input chart starts with the spectrum already stored on the first layer, if any.
        InputSpectrumChart = new SpectrumChartViewModelExt
        {
            Theme = ThemeManager2.CreateIndividualTheme("FilmLayerDefinitionInputSpectrumViewModel"),
            CurrentSpectraSource = parent.Layers.Model.First().ExampleSpectrum
        };

        // The output chart sets its own axis labels: the X axis shows optical thickness in µm, and
        // the Y label is left blank.
        OutputSpectrumChart = new SpectrumChartViewModelExt
        {
            Theme = ThemeManager2.CreateIndividualTheme("FilmLayerDefinitionOutputSpectrumViewModel"),
            AutoTitleEnabled = false,
            AutoAxisLabelsEnabled = false,
            XLabel = "Optical Thickness [µm]".ToLocalizableText(),
            YLabel = new LazyLocalizationString(" ")
        };
        // Adds a top margin of 20 to the output graph area.
        OutputSpectrumChart.Theme.AddEntry(new ThemeEntry("Spectrum.GraphsMargin")
        {
            Value = new Thickness(0, 20, 0, 0)
        });

        // Must run before the commands are built, because their Can predicates read _isInputSet
        // and the measurement names set here.
        UpdateFromDescription();

        SelectMaterialCommand = new RelayCommand(SelectMaterial);
        SelectInputResultCommand = new RelayCommand(SelectInputResult, CanSelectInputResult);
        MeasureInputSpectrumCommand = new RelayCommand(MeasureInputSpectrum, CanMeasureInputSpectrum);
        LoadInputSpectrumCommand = new RelayCommand(LoadInputSpectrum, CanLoadInputSpectrum);
        ClearInputSpectrumCommand = new RelayCommand(ClearInputSpectrum, CanClearInputSpectrum);

        // Runs last, because Calculate ends with UpdateCommands, which needs the commands created
        // above.
        UpdateAll();
    }

    /// <summary>
    /// Filled by UpdateFromDescription from the calculation description and the equipment
    /// configuration.
    /// </summary>
    private object? _alphaInGradValue;
    private bool _isInputSet;
    private string? _processControllerName;
    private string? _inputChannelName;
    private string? _measurementUnitName;

    /// <summary>
    /// A present Alpha option overwrites the cached value; an absent one leaves the previous value
    /// in place. _isInputSet is true only when the Spectrum input has an Output bound.
    /// </summary>
    private void UpdateFromDescription()
    {
        var createItemContext = Parent.List.Parent.CreateItemContext;
        var calculationDescription = createItemContext.CalculationDescription;
        var alphaInGradOption = calculationDescription?.Options["Alpha"];
        if (alphaInGradOption != null)
        {
            _alphaInGradValue = alphaInGradOption.Value;
        }

        var inputResultDefinition = calculationDescription?.Inputs["Spectrum"];
        _isInputSet = inputResultDefinition?.Output != null;

        // The measurement names are resolved only in process mode and only for a bound input.
        // Otherwise they keep their previous values, which start as null.
        if (UserInterface.IsInProcess)
        {
            if (inputResultDefinition?.Output != null)
            {
                _processControllerName = createItemContext.ProductDescription.MeasurementSystem;
                _inputChannelName = inputResultDefinition.Output.ResultLabel;
                // Finds the equipment group named like the measurement system, then the spectral
                // unit with a channel labeled like the input. Its SourceName becomes the unit
                // name, and any miss along the chain yields null.
                _measurementUnitName = createItemContext.ConfigurationProvider!.GetSystemEquipmentParameter().Groups.FirstOrDefault(x => x.Name == _processControllerName)
                    ?.UnitParameters.OfType<CALREFEN.Driver.Data.SpectralUnitParameter>().FirstOrDefault(x => x.SpectralChannelParameters.Any(y => y.Name == _inputChannelName))?.SourceName;
            }
        }
    }

    /// <summary>
    /// Called after every edit. It always redraws the wavelength region on the input chart,
    /// computes the output only when both a spectrum and a material exist, and ends by refreshing
    /// the command states.
    /// </summary>
    private void Calculate()
    {
        try
        {
            // Shades the model's wavelength limits from 0 to 1 on the input chart, drawn below the
            // spectrum.
            var annotations = new List<ChartAnnotationBase>
            {
                new AreaAnnotation(Model.LowerWavelengthLimit, 0, Model.UpperWavelengthLimit, 1, false, true, "RegionOfInterestFillColor", Colors.Transparent)
                {
                    BelowChart = true
                }
            };
            InputSpectrumChart.Annotations = annotations;

            var inputSpectrum = InputSpectrumChart.CurrentSpectraSource as ISpectrumResult;
            // Without a spectrum or a material nothing is computed. The output is cleared, and the
            // result is shown as Success with no text.
            if (inputSpectrum == null || Model.InputMaterialFile == null)
            {
                OutputSpectrumChart.CurrentSpectraSource = null;
                OutputSpectrumChart.Annotations = null;
                ResultText = null;
                ResultTolerance = ToleranceLevel.Success;
            }
            else
            {
                // Both local functions capture noise, which is assigned only after the calculation
                // has run. SnrToSignal inverts 20·log10: with noise 0.5, a value of 20 dB gives
                // 10^1·0.5 = 5.
                double noise = default;
                double SignalToSnr(double x) => CalrefenFft.CalcSnRatioInDb(x, noise);
                double SnrToSignal(double x) => System.Math.Pow(10, x / 20.0) * noise;

                #region Calculate

                {
                    // A new calculation object is set up for each call. Its description receives
                    // the parent's full layer value, the cached Alpha when present, and the
                    // spectrum's info as input.
                    var flc = new FilmLayerThicknessCalculation();
                    flc.Init();

                    var description = flc.GetDescription();
                    description.Options["Layers"].Value = Parent.Value;
                    if (_alphaInGradValue != null)
                    {
                        description.Options["Alpha"].Value = _alphaInGradValue;
                    }

                    description.Inputs["Spectrum"].Output = inputSpectrum.Info;
                    flc.SetDescription(description);

                    // The description is read again, so the outputs enabled below come from the
                    // description after the layer and input options were applied.
                    description = flc.GetDescription();

                    // Enables only the outputs at this layer's position. For Index 1 only the
                    // second spectrum and second double output stay on, so the FirstOrDefault
                    // calls below pick this layer's results.
                    var outputs = description.Outputs.Where(x => x.OutputType == ResultType.Spectrum).ToList();
                    for (var i = 0; i < outputs.Count; i++)
                    {
                        outputs[i].IsEnabled = i == Index;
                    }

                    var doubleResults = description.Outputs.Where(x => x.OutputType == ResultType.Double).ToList();
                    for (var i = 0; i < doubleResults.Count; i++)
                    {
                        doubleResults[i].IsEnabled = i == Index;
                    }

                    flc.SetDescription(description);
                    var results = flc.Calculate(new ResultCollection(new[] { inputSpectrum }), CancellationToken.None);
                    flc.DeInit();
                    // The noise of this layer is taken from the finished calculation and is used
                    // by both conversion functions from here on.
                    noise = flc.LastCalculatedNoise[Index];

                    var spectrumResult = results.OfType<ISpectrumResult>().FirstOrDefault();
                    // An empty array stands for "no spectrum result" and skips the plot and the
                    // axis logic.
                    var lambdaArray = spectrumResult?.Value?.WavelengthArray?.GetLine(0) ?? Array.Empty<double>();

                    if (lambdaArray.Length != 0)
                    {
                        // signalNoiseData holds CalcSignal for every point and is kept unchanged.
                        // The automatic X bounds use it in Intensity and Signal modes.
                        var signalData = ((SpectralArgument)spectrumResult.Value).GetLine(0);
                        var signalNoiseData = new double[signalData.Length];
                        for (var i = 0; i < signalData.Length; i++)
                        {
                            signalNoiseData[i] = CalrefenFft.CalcSignal(signalData, i);
                        }

                        // In Signal and SNR modes the plotted line is replaced in place with the
                        // CalcSignal values. SNR mode then converts each value to dB.
                        if (YAxisSnr || YAxisSignal)
                        {
                            for (var i = 0; i < signalData.Length; i++)
                            {
                                signalData[i] = signalNoiseData[i];
                            }
                        }

                        if (YAxisSnr)
                        {
                            for (var i = 0; i < signalData.Length; i++)
                            {
                                signalData[i] = SignalToSnr(signalData[i]);
                            }
                        }

                        OutputSpectrumChart.CurrentSpectraSource = spectrumResult;
                        OutputSpectrumChart.YMinAuto = false;
                        // The Y axis starts at 0. In SNR mode it starts at the threshold when that
                        // is negative: a threshold of -3 gives a minimum of -3.
                        OutputSpectrumChart.YMin = YAxisSnr ? System.Math.Min(SignalNoiseRatio, 0) : 0;

                        // The X bounds cover the thickness limits, the span where SNR reaches the
                        // threshold, and all detected peaks. They are padded by 1 µm and kept
                        // within 0 and the last X value.
                        if (XAxisAuto)
                        {
                            var snrValues = YAxisSnr ? signalData : signalNoiseData.Select(SignalToSnr).ToArray();

                            var minThickness = System.Math.Min(ThicknessFrom, ThicknessTo);
                            var maxThickness = System.Math.Max(ThicknessFrom, ThicknessTo);

                            // Counts the leading points below the threshold to find the first
                            // point at or above it. For SNR [1,2,8,9,3] and threshold 5 the count
                            // is 2, which gives lambdaArray[2]. If all points are below, the index
                            // is capped at the last point.
                            var lastLambdaSnrNull = lambdaArray[System.Math.Min(lambdaArray.Length - 1, snrValues.TakeWhile(x => x < SignalNoiseRatio).Count())];
                            // DefaultIfEmpty makes a layer without peaks fall back to the
                            // thickness limit instead of throwing.
                            var minPeakPos = flc.LastCalculatedPeakPositions[Index].DefaultIfEmpty(minThickness).Min();
                            var minThick = new[] { minThickness, lastLambdaSnrNull, minPeakPos }.Min();

                            // Reverses the values and drops the trailing points below the
                            // threshold; the remaining count minus one is the last point at or
                            // above it. With [1,2,8,9,3] this leaves 4, which gives
                            // lambdaArray[3]. If no point reaches the threshold, the index becomes
                            // 0.
                            var lastLambdaSnrNulr = lambdaArray[System.Math.Max(0, snrValues.Reverse().SkipWhile(x => x < SignalNoiseRatio).Count() - 1)];
                            var maxPeakPos = flc.LastCalculatedPeakPositions[Index].DefaultIfEmpty(maxThickness).Max();
                            var maxThick = new[] { maxThickness, lastLambdaSnrNulr, maxPeakPos }.Max();

                            OutputSpectrumChart.XMinAuto = false;
                            // For example, a minimum of 2.3 gives XMin 1.3, and a maximum of 8
                            // gives XMax 9 unless the last X value is smaller.
                            OutputSpectrumChart.XMin = System.Math.Max(0, minThick - 1.0);
                            OutputSpectrumChart.XMaxAuto = false;
                            OutputSpectrumChart.XMax = System.Math.Min(lambdaArray.Last(), maxThick + 1.0);
                        }
                        else
                        {
                            OutputSpectrumChart.XMinAuto = true;
                            OutputSpectrumChart.XMaxAuto = true;
                        }
                    }

                    var resultDouble = results.OfType<IDoubleResult>().FirstOrDefault();

                    var annotations2 = new List<ChartAnnotationBase>();

                    // The threshold stays in dB for SNR mode and is converted to signal units for
                    // the other modes.
                    var snr = SignalNoiseRatio;
                    if (!YAxisSnr)
                    {
                        snr = SnrToSignal(snr);
                    }

                    // In Intensity mode the thickness range is shaded from 0 to 1. Otherwise it is
                    // shaded from the threshold up to 10000, marking where peaks pass the
                    // threshold.
                    if (YAxisIntensity)
                        annotations2.Add(new AreaAnnotation(Model.InputLowerLimit, 0, Model.InputUpperLimit, 1, false, true, "RegionOfInterestFillColor", Colors.Transparent)
                        {
                            BelowChart = true
                        });
                    else
                        annotations2.Add(new AreaAnnotation(Model.InputLowerLimit, snr, Model.InputUpperLimit, 10000, false, false, "RegionOfInterestFillColor", Colors.Transparent)
                        {
                            BelowChart = true
                        });
                    // A horizontal line at the threshold. It is drawn below the chart only in
                    // Intensity mode.
                    annotations2.Add(new YAxisAnnotation(null, snr, "SnapshotColor", "YAxisAnnotationLineThickness", "YAxisAnnotationLabelBackgroundColor", "YAxisAnnotationLabelColor",
                        "YAxisAnnotationLabelFontSize")
                    {
                        BelowChart = YAxisIntensity
                    });

                    if (resultDouble != null)
                    {
                        // An Undefined error level counts as an invalid result. The text then
                        // reports the reason, with the SNR value when the peak fell below the
                        // threshold, and the tolerance becomes Error.
                        if (resultDouble.Error != ToleranceLevel.Undefined)
                        {
                            // In sum peak mode the text also shows the position of the chosen
                            // peak.
                            ResultText = !IsSumPeak
                                ? new LocalizableText("Fft Calculated thickness is: {0}. Signal noise ration is: {1}.",
                                    flc.LastCalculatedThickness[Index], flc.LastCalculatedSignalNoiseRatio[Index])
                                : new LocalizableText("Fft Calculated thickness is: {0}. Signal noise ration is: {1}. Peak position is: {2}.",
                                    flc.LastCalculatedThickness[Index], flc.LastCalculatedSignalNoiseRatio[Index], flc.LastCalculatedPeakPosition[Index]);
                            ResultTolerance = resultDouble.Error;
                        }
                        else
                        {
                            ResultText = resultDouble.InvalidOrUnsafeReason == InvalidOrUnsafeReasonFromCalculation.FftPeakSignalNoiseRatioBelowThreshold ? new LocalizableText("Fft Calculated thickness is invalid. Signal noise ratio is: {0}.", flc.LastCalculatedSignalNoiseRatio[Index]) : resultDouble.InvalidOrUnsafeReason.ToLocalizableText();
                            ResultTolerance = ToleranceLevel.Error;
                        }

                        // The chosen peak, the one equal to LastCalculatedPeakPosition, is marked
                        // in pink with µm and dB labels. These markers are collected separately
                        // and appended after the gray markers of the other peaks.
                        var anno3 = new List<ChartAnnotationBase>();
                        for (var i = 0; i < flc.LastCalculatedPeakPositions[Index].Length; i++)
                        {
                            var peakPos = flc.LastCalculatedPeakPositions[Index][i];
                            var peakSignalNoiseRatio = flc.LastCalculatedSignalNoiseRatios[Index][i];
                            var peakSignal = flc.LastCalculatedSignals[Index][i];

                            if (YAxisSnr)
                            {
                                peakSignal = SignalToSnr(peakSignal);
                            }

                            if (peakPos == flc.LastCalculatedPeakPosition[Index])
                            {
                                anno3.Add(new XAxisAnnotation(new LocalizableText(false, "{0:N2} µm", peakPos), peakPos, null, "XAxisAnnotationLineThickness", null,
                                    "XAxisAnnotationLabelColor", "XAxisAnnotationLabelFontSize")
                                {
                                    LineColor = Colors.DeepPink,
                                    LabelBackgroundColor = Colors.DeepPink
                                });
                                anno3.Add(new XAxisAnnotation(new LocalizableText(false, "{0:N1} db", peakSignalNoiseRatio), peakPos, null, "XAxisAnnotationLineThickness", null,
                                    "XAxisAnnotationLabelColor", "XAxisAnnotationLabelFontSize")
                                {
                                    LineColor = Colors.DeepPink,
                                    LabelBackgroundColor = Colors.DeepPink,
                                    LabelInside = true
                                });
                            }
                            else
                            {
                                annotations2.Add(new XAxisAnnotation(new LocalizableText(false, "{0:N2} µm", peakPos), peakPos, null, "XAxisAnnotationLineThickness", null,
                                    "XAxisAnnotationLabelColor", "XAxisAnnotationLabelFontSize")
                                {
                                    LineColor = Colors.Gray,
                                    LabelBackgroundColor = Colors.Gray
                                });
                                annotations2.Add(new XAxisAnnotation(new LocalizableText(false, "{0:N1} db", peakSignalNoiseRatio), peakPos, null, "XAxisAnnotationLineThickness", null,
                                    "XAxisAnnotationLabelColor", "XAxisAnnotationLabelFontSize")
                                {
                                    LineColor = Colors.Gray,
                                    LabelBackgroundColor = Colors.Gray,
                                    LabelInside = true
                                });
                            }
                        }

                        annotations2.AddRange(anno3);
                    }
                    else
                    {
                        // No double result for this layer means no result text, and the state is
                        // shown as Success.
                        ResultText = null;
                        ResultTolerance = ToleranceLevel.Success;
                    }

                    OutputSpectrumChart.Annotations = annotations2;
                }
                #endregion
            }
        }
        catch (Exception ex)
        {
            // Any failure in the calculation clears the output chart and shows the exception's
            // message with Error tolerance.
            OutputSpectrumChart.CurrentSpectraSource = null;
            OutputSpectrumChart.Annotations = null;
            ResultText = ex.GetLazyLocalizableMessage();
            ResultTolerance = ToleranceLevel.Error;
        }

        // Runs on every path, so command availability follows the spectrum that was just loaded or
        // cleared.
        UpdateCommands();
    }
}
