namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Result that holds a text.
    /// </summary>
    public interface IStringResult : IResult<string>
    {
    }
}
