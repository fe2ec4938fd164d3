/*
 * Edits glass detection settings through separate clamped fields and rebuilds the whole settings
 * object on every field change. With a wavelength array the object is the spectral variant, which
 * adds a monitored pixel and a pixel average. Without one it is the basic variant, and the pixel
 * cannot be set. MonitoredWavelength converts between pixel index and wavelength using the first
 * row of the array. OnValueChanged goes the other way, copying an incoming settings object into
 * the backing fields without rebuilding it.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

using Math = System.Math;

/// <summary>
/// View model for the <see cref="IPropertyListItemViewModel"/> class.
/// </summary>
public class GlassDetectionSettingsPropertyViewModel : PropertyListItemViewModel
{
    /// <summary>
    /// Gets the settings value.
    /// </summary>
    public BasicGlassDetectionSettings Settings
    {
        // A Value of any other type reads as null. The spectral variant is returned too, since it
        // is a BasicGlassDetectionSettings.
        get => Value as BasicGlassDetectionSettings;
        set => Value = value as BasicGlassDetectionSettings;
    }

    /// <summary>
    /// Builds a fresh object from the current field values rather than mutating the existing one,
    /// so each field setter can call it after storing its own field.
    /// </summary>
    private void UpdateSettings()
    {
        if (IsSpectralGlassDetection)
        {
            Settings = new SpectralGlassDetectionSettings
            {
                OptoLevelDiffInPercent = GapReferences,
                OptoMeasBoxHeightInPercent = MeasureBoxHeight,
                OptoMeasBoxWidth = MeasureBoxWidth,
                OptoMonitorPixel = MonitoredPixel,
                OptoPixelAverage = PixelAverage
            };
        }
        else
        {
            Settings = new BasicGlassDetectionSettings
            {
                OptoLevelDiffInPercent = GapReferences,
                OptoMeasBoxHeightInPercent = MeasureBoxHeight,
                OptoMeasBoxWidth = MeasureBoxWidth
            };
        }
    }
    
    /// <summary>
    /// Gets the spectral wavelength array.
    /// </summary>
    public ISpectralArgument WavelengthArray { get; private set; }
    
    /// <summary>
    /// Gets or sets the monitored wavelength.
    /// </summary>
    public double MonitoredWavelength
    {
        get
        {
            if (WavelengthArray == null)
            {
                return double.NaN;
            }

            // Only the first row of the array's Data is used as the pixel-to-wavelength table.
            var wavelengths = WavelengthArray.Data?.FirstOrDefault();
            if (wavelengths == null || MonitoredPixel >= wavelengths.Length)
            {
                return double.NaN;
            }

            return wavelengths[MonitoredPixel];
        }
        set
        {
            if (value == MonitoredWavelength)
            {
                return;
            }

            var wavelengths = WavelengthArray?.Data?.FirstOrDefault();
            if (wavelengths == null)
            {
                return;
            }
            
            // Array.BinarySearch needs the wavelengths sorted ascending. A negative result is the
            // bitwise complement of the index of the first larger element.
            var idx = Array.BinarySearch(wavelengths, value);
            if (idx >= 0)
            {
                MonitoredPixel = (ushort)idx;
                return;
            }
            // A value below the first wavelength maps to pixel 0, and one above the last maps to
            // the last pixel.
            if (~idx == 0)
            {
                MonitoredPixel = 0;
                return;
            }
            if(~idx == wavelengths.Length)
            {
                MonitoredPixel = (ushort)(wavelengths.Length - 1);
                return;
            }

            var u = wavelengths[~idx];
            var l = wavelengths[~idx - 1];
            
            // Picks the nearer neighbour, and the lower pixel on a tie. Example: with wavelengths
            // 400, 410, 420 and value 407, the search gives ~1, so u is 410 and l is 400; 3 < 7
            // selects pixel 1, while 405 ties at 5 and selects pixel 0.
            MonitoredPixel = (ushort)(u - value < value - l ? ~idx : ~idx - 1);
        }
    }

    private string _monitoredWavelengthDescription;
    
    /// <summary>
    /// Gets the monitored wavelength description.
    /// </summary>
    public string MonitoredWavelengthDescription
    {
        get => _monitoredWavelengthDescription;
        private set
        {
            if (value == _monitoredWavelengthDescription)
            {
                return;
            }

            _monitoredWavelengthDescription = value;
            OnPropertyChanged();
        }
    }

    private void UpdateMonitoredWavelengthDescription()
    {
        // The localized format string receives the pixel number as {0}.
        MonitoredWavelengthDescription = string.Format("nm = pixel {0}".Localize(), MonitoredPixel);
    }

    private ushort _monitoredPixel;

    /// <summary>
    /// Sets the monitored pixel.
    /// </summary>
    public ushort MonitoredPixel
    {
        get => _monitoredPixel;
        set
        {
            if (value == _monitoredPixel)
            {
                return;
            }

            // Without a wavelength array or its data the pixel is never changed, so basic settings
            // keep it at its current value.
            if (WavelengthArray == null)
            {
                return;
            }

            var wavelengths = WavelengthArray.Data?.FirstOrDefault();
            if (wavelengths == null)
            {
                return;
            }

            // Clamps into the valid index range: with 256 wavelengths, 300 becomes 255, and an
            // empty row gives 0.
            var v = (ushort)Math.Max(0, Math.Min(wavelengths.Length - 1, value));
            // The second comparison catches a clamped value equal to the current one, which would
            // otherwise rebuild the settings for nothing.
            if (v == _monitoredPixel)
            {
                return;
            }

            _monitoredPixel = v;
            UpdateSettings();
            
            OnPropertyChanged();
            // The wavelength and the description derive from the pixel, so they are refreshed
            // together with it.
            OnPropertyChanged(nameof(MonitoredWavelength));
            UpdateMonitoredWavelengthDescription();
        }
    }

    private ushort _pixelAverage;

    /// <summary>
    /// Gets or sets the pixel average.
    /// </summary>
    public ushort PixelAverage
    {
        get => _pixelAverage;
        set
        {
            if (value == _pixelAverage)
            {
                return;
            }

            // Clamped to 0 through 3. It is stored in basic mode as well, but only the spectral
            // variant carries it into the settings.
            var v = (ushort)Math.Max(0, Math.Min(3, (int)value));
            if (v == _pixelAverage)
            {
                return;
            }

            _pixelAverage = v;
            
            UpdateSettings();
            OnPropertyChanged();
        }
    }

    private ushort _measureBoxWidth;

    /// <summary>
    /// Gets or sets the measure box width.
    /// </summary>
    public ushort MeasureBoxWidth
    {
        get => _measureBoxWidth;
        set
        {
            if (value == _measureBoxWidth)
            {
                return;
            }

            // Width is clamped to 1 through 20, so 0 becomes 1 and 25 becomes 20.
            var v = (ushort)Math.Max(1, Math.Min(20, (int)value));
            if (v == _measureBoxWidth)
            {
                return;
            }

            _measureBoxWidth = v;
            
            UpdateSettings();
            OnPropertyChanged();
        }
    }
    
    private float _measureBoxHeight;

    /// <summary>
    /// Gets or sets the measure box height in percent.
    /// </summary>
    public float MeasureBoxHeight
    {
        get => _measureBoxHeight;
        set
        {
            if (value == _measureBoxHeight)
            {
                return;
            }

            // Clamped to the percentage range 0 to 100.
            var v = (float)Math.Max(0, Math.Min(100, value));
            if (v == _measureBoxHeight)
            {
                return;
            }

            _measureBoxHeight = v;
            
            UpdateSettings();
            OnPropertyChanged();
        }
    }
    
    private float _gapReferences;

    /// <summary>
    /// Gets or sets the dead zone in percent.
    /// </summary>
    public float GapReferences
    {
        get => _gapReferences;
        set
        {
            if (value == _gapReferences)
            {
                return;
            }

            // Also clamped to 0 to 100 percent.
            var v = (float)Math.Max(0, Math.Min(100, value));
            if (v == GapReferences)
            {
                return;
            }

            _gapReferences = v;
            
            UpdateSettings();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets a value indicating whether this glass detection settings is spectral or not.
    /// </summary>
    public bool IsSpectralGlassDetection => WavelengthArray != null;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="GlassDetectionSettingsPropertyViewModel"/> class.
    /// </summary>
    /// <param name="model">The property model.</param>
    /// <param name="wavelengthArray">The spectral wavelength array.</param>
    public GlassDetectionSettingsPropertyViewModel(IProperty model, ISpectralArgument wavelengthArray) : base(model, false)
    {
        // Assigned before Update runs, so that IsSpectralGlassDetection already reports the
        // spectral mode during that call.
        WavelengthArray = wavelengthArray;
        Update(model, false);
    }

    /// <summary>
    /// For the basic (non-spectral) settings, which have no wavelength array.
    /// </summary>
    /// <param name="model">The property model.</param>
    public GlassDetectionSettingsPropertyViewModel(IProperty model) : this(model, null)
    {
    }

    /// <inheritdoc />
    protected override void OnValueChanged()
    {
        // A null or non-settings Value leaves the fields unchanged.
        if(Settings == null)
        {
            return;
        }

        // Backing fields are written directly, skipping the setters, so incoming values are
        // neither clamped nor turned into another settings rebuild. Notifications go out only for
        // fields that differ.
        if (Settings.OptoLevelDiffInPercent != _gapReferences)
        {
            _gapReferences = Settings.OptoLevelDiffInPercent;
            OnPropertyChanged(nameof(GapReferences));
        }
        if (Settings.OptoMeasBoxHeightInPercent != _measureBoxHeight)
        {
            _measureBoxHeight = Settings.OptoMeasBoxHeightInPercent;
            OnPropertyChanged(nameof(MeasureBoxHeight));
        }
        if (Settings.OptoMeasBoxWidth != _measureBoxWidth)
        {
            _measureBoxWidth = Settings.OptoMeasBoxWidth;
            OnPropertyChanged(nameof(MeasureBoxWidth));
        }

        // Pixel fields are copied only when the value is the spectral variant and this view model
        // also has a wavelength array.
        if (Settings is SpectralGlassDetectionSettings spectralSettings && IsSpectralGlassDetection)
        {
            if (spectralSettings.OptoMonitorPixel != _monitoredPixel)
            {
                _monitoredPixel = spectralSettings.OptoMonitorPixel;
                
                OnPropertyChanged(nameof(MonitoredPixel));
                OnPropertyChanged(nameof(MonitoredWavelength));
                UpdateMonitoredWavelengthDescription();
            }
            if (spectralSettings.OptoPixelAverage != _pixelAverage)
            {
                _pixelAverage = spectralSettings.OptoPixelAverage;
                
                OnPropertyChanged(nameof(PixelAverage));
            }
        }
    }

    /// <inheritdoc />
    public override void Localize()
    {
        base.Localize();
        // Re-formats the description so it uses the newly localized text.
        UpdateMonitoredWavelengthDescription();
    }
}
