namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Result that holds a trend of values over time.
    /// </summary>
    public interface ITrendResult : IResult<Trend>
    {
    }
}
