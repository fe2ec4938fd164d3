/*
 * Each instance is one selectable spectrum row in a measurement result list, holding the spectral
 * channel data, its owning composable and the parent list. Selection is shared with the parent:
 * setting IsSelected writes the parent's SelectedSpectrum, and that setter sets IsSelected back on
 * the row, so either side can start a selection change. Export asks for a target file on the UI
 * dispatcher, then wraps the spectrum in a SpectrumResult and hands it to ResultWriter. The folder
 * last chosen is kept in application settings, so every row starts its save dialog in the same
 * place.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.IO;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.InformedMath;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Helpers;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.UI.Base;
using CALREFEN.UI.UIRequirements;
using CALREFEN.UI.WPF;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Result;
using Float32 = System.Single;
using Thread = System.Threading.Thread;

namespace CALREFEN.GalmeDor.ViewModels;
public class MeasurementResultListSpectrumViewModel : ControlledUpdateFrequencyViewModelBase
{
    #region Initialization

    /// <summary>
    /// The list reference must be in place before any selection, because the IsSelected setter
    /// writes straight into List.SelectedSpectrum.
    /// </summary>
    public MeasurementResultListSpectrumViewModel(string text, ObservableComposable composable, int index, SpectralChannelData data, MeasurementResultListViewModel list)
    {
        List = list;

        _text = text;
        Composable = composable;
        Index = index;
        Data = data;

        SelectCommand = new AsyncCommandSimple(Select);
        ExportCommand = new RelayCommand(Export, ExportCanExecute);
    }

    #endregion
    
    #region Properties

    public MeasurementResultListViewModel List { get; }

    bool _isSelected;
    /// <summary>
    /// When B is selected while A is selected, A's setter pushes null into the list first and then
    /// the list selects B, so the list's SelectedSpectrum changes twice, to null and then to B. The
    /// reentry ends because each setter returns early once the value already matches.
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            if (value == _isSelected)
                return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
            List.SelectedSpectrum = _isSelected ? this : null;
        }
    }
    
    #endregion

    #region ItemData

    string _text;
    public string Text
    {
        get
        {
            return _text;
        }
        set
        {
            if (value == _text)
                return;
            _text = value;
            OnPropertyChangedFrequencyLimited(nameof(Text), uint.MaxValue);
        }
    }

    public ObservableComposable Composable { get; }
    public int Index { get; private set; }

    public ICommand SelectCommand { get; private set; }

    private void Select()
    {
        IsSelected = true;
    }

    public ICommand ExportCommand { get; private set; }

    /// <summary>
    /// Runs as a RelayCommand and is offered only when ExportCanExecute reports a measurement unit.
    /// The cast below relies on the composable being an ISpectralMeasurementUnit.
    /// </summary>
    private void Export()
    {
        ISpectralMeasurementUnit measurementUnit = (ISpectralMeasurementUnit)Composable.Composable;
        // The default name is the unit name, a space, the data timestamp as
        // year_month_day_hour_minute_second_millisecond, then the string returned by
        // ChannelDataHelper for this unit and data.
        string defaultFileName = string.Format("{1} {0:yyyy'_'MM'_'dd'_'HH'_'mm'_'ss'_'fff}{2}",
                                               Data.TimeStamp,
                                               measurementUnit.Name,
                                               ChannelDataHelper.GetStringForChannelDataExtension(measurementUnit, Data));

        // Characters that are not allowed in a path, which the unit name may contain, are replaced
        // by underscores.
        defaultFileName = FileSystemUtility.RemoveInvalidFilePathCharacters(defaultFileName, "_");

        string filter;
        filter  = "Aspect Files|*.dat";
        filter += "|Grams Files|*.spc";
        filter += "|CSV Files|*.csv";
        filter += "|Sequential Aspect Files|*.sdat";
        filter += "|All Files|*.*";
        System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
        {
            Title = "Export Spectrum".Localize(),
            FileName = defaultFileName,
            DefaultExt = ".dat",
            Filter = filter,
            InitialDirectory = ExplicitExportSpectrumDirectory
        };

        // Cancel is the starting value, so any result other than OK, including a dialog that never
        // sets it, leaves the export undone.
        System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.Cancel;
        // The dialog is shown through the WPF dispatcher, so it runs on the UI thread even when
        // Export is called from elsewhere.
        Application.Current.Dispatcher.Invoke(() => dialogResult = saveFileDialog.ShowDialog());
     
        if (dialogResult != System.Windows.Forms.DialogResult.OK)
            return;

        ExplicitExportSpectrumDirectory = Path.GetDirectoryName(saveFileDialog.FileName);

        Spectrum spectrum = Data.Data;
        // The device serial is written into the spectrum object held by Data, but only when
        // extended info exists.
        if (spectrum.ExtendedInfo != null)
            spectrum.ExtendedInfo.DeviceSerial = measurementUnit.DeviceSerial;
        SpectrumResult result = new(spectrum);
        result.SetTimeStamp(spectrum.TimeStamp);

        
        // The file format comes from the extension of the chosen name, not from the filter picked
        // in the dialog. A name typed with ".csv" is written as CSV even if the Aspect filter is
        // selected.
        SpectralFileType fileType = saveFileDialog.FileName.ToSpectralFileType();
        ResultWriter.ExportSpectrum(result, saveFileDialog.FileName, fileType);
    }

    private bool ExportCanExecute()
    {
        return Composable.AsMeasurementUnit != null;
    }

    /// <summary>
    /// Backed directly by application settings rather than a field, and saved to disk on every
    /// change, so the folder persists between rows and sessions.
    /// </summary>
    public string ExplicitExportSpectrumDirectory
    {
        get
        {
          return Settings.Default.ExplicitExportSpectrumDirectory;
        }
        set
        {
            if (value == ExplicitExportSpectrumDirectory)
                return;
            Settings.Default.ExplicitExportSpectrumDirectory = value;
            Settings.Default.Save();
            OnPropertyChanged(nameof(ExplicitExportSpectrumDirectory));
        }
    }

    public SpectralChannelData Data { get; set; }
    #endregion
}
