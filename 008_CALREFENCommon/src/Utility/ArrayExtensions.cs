namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Helpers on arrays that callers use as static methods.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Reverses the elements of every inner array in place; the order of the inner arrays stays.
        /// </summary>
        public static void Reverse(double[][] arrays)
        {
            if (arrays == null)
            {
                return;
            }

            foreach (var array in arrays)
            {
                if (array != null)
                {
                    System.Array.Reverse(array);
                }
            }
        }
    }
}
