namespace CALREFEN.UI.WPF.ViewModels
{
    /// <summary>
    /// Symbols a message dialog shows, given as icon resource keys like the other string symbols callers pass.
    /// </summary>
    public static class CommonSymbols
    {
        /// <summary>
        /// Symbols that denote the outcome a dialog reports.
        /// </summary>
        public static class Denoter
        {
            public static readonly object AcknowledgeIcon = "AcknowledgeIcon";
            public static readonly object WarningIcon = "WarningIcon";
            public static readonly object ErrorIcon = "ErrorIcon";
        }
    }
}
