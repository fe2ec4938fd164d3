namespace CALREFEN.Composables
{
    /// <summary>
    /// Common categories of composables, named by the kind they are registered under.
    /// </summary>
    public static class ComposableCommonCategory
    {
        /// <summary>
        /// A function of an IO interface.
        /// </summary>
        public const ComposableKind Function = ComposableKind.IOFunction;
    }
}
