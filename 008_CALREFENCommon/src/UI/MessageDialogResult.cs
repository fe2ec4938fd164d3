namespace CALREFEN.Common.UI
{
    /// <summary>
    /// Button indexes a message dialog returns (the index of the pressed button in the order the labels were given).
    /// </summary>
    public static class MessageDialogResult
    {
        /// <summary>
        /// The first button (e.g. Yes or OK) was pressed.
        /// </summary>
        public const int Affirmative = 0;
    }
}
