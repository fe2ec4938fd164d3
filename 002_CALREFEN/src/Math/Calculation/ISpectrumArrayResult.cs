using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Result that holds several spectra.
    /// </summary>
    public interface ISpectrumArrayResult : IResult<SpectrumCollection>
    {
    }
}
