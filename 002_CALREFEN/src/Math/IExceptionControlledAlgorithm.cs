namespace CALREFEN.Math
{
    /// <summary>
    /// An algorithm whose caller can ask it to suppress exceptions.
    /// </summary>
    public interface IExceptionControlledAlgorithm : IAlgorithm, ICanSuppressExceptions
    {
    }
}
