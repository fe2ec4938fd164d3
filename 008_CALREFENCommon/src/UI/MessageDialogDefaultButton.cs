namespace CALREFEN.Common.UI
{
    /// <summary>
    /// Index of the button a message dialog preselects, as passed to a message box.
    /// </summary>
    public static class MessageDialogDefaultButton
    {
        public const int First = 0;
        public const int Second = 1;
        public const int Third = 2;
    }

    /// <summary>
    /// Index of the button that closed a message dialog, as a message box returns it.
    /// </summary>
    public static class MessageDialogResult
    {
        public const int Affirmative = 0;
        public const int OK = Affirmative;
        public const int Negative = 1;
        public const int Cancel = -1;
    }
}
