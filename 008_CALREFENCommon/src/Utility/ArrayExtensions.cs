namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Helpers on arrays that callers use as static methods.
    /// </summary>
    public static class ArrayExtensions
    {
    }
}
