using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Result that holds a single spectrum.
    /// </summary>
    public interface ISpectrumResult : IResult<Spectrum>
    {
    }
}
