/*
 * A spectra source list entry backed by a spectrum result. The spectrum comes from the result's
 * Value, the base receives the result's name and timestamp, and Source falls back to the spectrum
 * when no source object is given.
 */
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Base;

public class ResultSpectraSourceListItemViewModel : SpectraSourceListItemViewModelBase
{
    private readonly ISpectrumResult _result;
    private readonly object _source;

    public override Spectrum Spectrum => _result.Value;

    public override object Source => _source ?? Spectrum;

    public override ISpectrumResult SpectrumResult => _result;
    public override LazyLocalizationString SaveNamePostFix { get; }

    public ResultSpectraSourceListItemViewModel(ISpectrumResult result, LazyLocalizationString saveNamePostFix = null, object source = null) : base(result.Info.GetResultName(), result.TimeStamp)
    {
        _result = result;
        SaveNamePostFix = saveNamePostFix;
        _source = source;
    }
}
