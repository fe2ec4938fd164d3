/*
 * Drives a spectrum picker in three levels. Choosing a database swaps the active spectra source
 * list, choosing a source updates the selected spectrum, and that spectrum feeds a chart preview
 * and an optional metadata panel. Each assignment of SpectraSources moves both event subscriptions
 * from the old list to the new one and then re-reads the selection, so the selected spectrum
 * follows the current list. Selection changes, and double-clicks on the selected source, are
 * raised again as SelectedSpectrumChanged and SelectedSpectrumDoubleClicked.
 */
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Theming;
using CALREFEN.UI.WPF.ViewModels.Result;
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.Base;

public class SelectSpectrumViewModel : ViewModelBase
{
    private SpectraSourceListViewModel _spectraSources;
    private Spectrum _selectedSpectrum;
    /// <summary>
    /// Set just before SelectedSpectrum in OnSpectraSourcesSelectedItemChanged, so the preview can
    /// show the full result instead of the bare spectrum when a result exists.
    /// </summary>
    private ISpectrumResult _selectedSpectrumResult;

    public SpectraDatabaseListViewModel SpectraDatabases { get; }

    public SpectraSourceListViewModel SpectraSources
    {
        get => _spectraSources;
        set
        {
            if (ReferenceEquals(value, _spectraSources))
            {
                return;
            }

            // Unsubscribing from the old list stops its events from changing this selection after
            // it has been replaced.
            if (_spectraSources is not null)
            {
                _spectraSources.SelectedItemChanged -= OnSpectraSourcesSelectedItemChanged;
                _spectraSources.ItemDoubleClicked -= OnSpectraSourcesItemDoubleClicked;
            }

            _spectraSources = value;
            OnPropertyChanged(nameof(SpectraSources));

            if (_spectraSources is not null)
            {
                _spectraSources.SelectedItemChanged += OnSpectraSourcesSelectedItemChanged;
                _spectraSources.ItemDoubleClicked += OnSpectraSourcesItemDoubleClicked;
            }

            // The handler ignores its arguments, so nulls are fine. This call picks up the new
            // list's selection, or passes null spectra on when the list is null.
            OnSpectraSourcesSelectedItemChanged(null, null);
        }
    }

    public SpectrumChartViewModelExt Preview { get; }

    public Spectrum SelectedSpectrum
    {
        get => _selectedSpectrum;
        set
        {
            if (value == _selectedSpectrum)
            {
                return;
            }

            _selectedSpectrum = value;
            OnPropertyChanged(nameof(SelectedSpectrum));

            InvokeSelectedSpectrumChanged();

            // The preview prefers the result object and falls back to the spectrum; when both are
            // null it receives null.
            Preview.CurrentSpectraSource = _selectedSpectrumResult ?? (object)_selectedSpectrum;
            // Whenever the label is missing or empty, a single-space label is set again, the same
            // as the constructor's initial value.
            if (string.IsNullOrEmpty(Preview.YLabel?.ToString()))
            {
                Preview.YLabel = new LazyLocalizationString(" ");
            }

            // Metadata appears only for spectra with ExtendedInfo; otherwise MetaInfo is null. The
            // wrapper is an info-type check result whose Details show the information tree.
            MetaInfo = _selectedSpectrum?.ExtendedInfo == null
                ? null
                : new ModelCheckResultViewModel(ModelCheckResult.Create(null, null, true, ModelCheckResultType.Info, null))
                {
                    Details = new ViewModels.Controls.SpectrumInformationTreeViewModel(_selectedSpectrum.ExtendedInfo)
                };

            // MetaInfo has a private auto setter, so its change is announced here by hand.
            OnPropertyChanged(nameof(MetaInfo));
        }
    }

    public ModelCheckResultViewModel MetaInfo { get; private set; }

    public event EventHandler SelectedSpectrumChanged;

    private void InvokeSelectedSpectrumChanged()
    {
        SelectedSpectrumChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler SelectedSpectrumDoubleClicked;

    private void InvokeSelectedSpectrumDoubleClicked()
    {
        SelectedSpectrumDoubleClicked?.Invoke(this, EventArgs.Empty);
    }

    public SelectSpectrumViewModel()
    {
        SpectraDatabases = new SpectraDatabaseListViewModel();
        SpectraDatabases.SelectedItemChanged += OnSpectraDatabasesSelectedItemChanged;

        // The preview uses its own theme named after this type and new axis scales, with automatic
        // titles turned off.
        Preview = new SpectrumChartViewModelExt
        {
            AutoTitleEnabled = false,
            XAxisScale = new AxisScale(),
            YAxisScale = new AxisScale(),
            Theme = ThemeManager2.CreateIndividualTheme(nameof(SelectSpectrumViewModel), null),
            YLabel = new LazyLocalizationString(" ")
        };
    }

    private void OnSpectraDatabasesSelectedItemChanged(object sender, EventArgs e)
    {
        // When no database is selected the source list is null, and the SpectraSources setter then
        // clears the selected spectrum.
        SpectraSources = SpectraDatabases.SelectedItem?.SpectraSources
            ;
    }

    private void OnSpectraSourcesSelectedItemChanged(object sender, EventArgs e)
    {
        _selectedSpectrumResult = SpectraSources?.SelectedItem?.SpectrumResult
            ;
        SelectedSpectrum = SpectraSources?.SelectedItem?.Spectrum
            ;
    }

    private void OnSpectraSourcesItemDoubleClicked(SpectraSourceListItemViewModelBase item)
    {
        // Only a double-click on the currently selected item counts; double-clicks on other items
        // are ignored.
        if (SpectraSources is not null && item == SpectraSources.SelectedItem)
        {
            InvokeSelectedSpectrumDoubleClicked();
        }
    }

    public void UpdateTimeStamps()
    {
        // Forwards the call to every database entry.
        SpectraDatabases.Items.ForEach(x => x.UpdateTimeStamps());
    }
}
