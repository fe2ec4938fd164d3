namespace CALREFEN.Common.UI
{
    /// <summary>
    /// Index of the button a message dialog preselects.
    /// </summary>
    public static class MessageDialogDefaultButton
    {
        /// <summary>
        /// The first button.
        /// </summary>
        public const int First = 0;
    }
}
