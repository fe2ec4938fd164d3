namespace Tool.TestCenter.ViewModel
{
    /// <summary>
    /// Text keys of the view models. Each member gives its own name, the key that
    /// <c>Localize()</c> and <see cref="CALREFEN.Babel.LocalizableText"/> look up.
    /// </summary>
    public static class Localization
    {
        /// <summary>Production order {0} not found.</summary>
        public static string ScanProductionOrderId_ErrorMessage => nameof(ScanProductionOrderId_ErrorMessage);

        /// <summary>The protocol check is running.</summary>
        public static string TcTaskProtocolCheck_ProtoclCheckInProgress => nameof(TcTaskProtocolCheck_ProtoclCheckInProgress);

        /// <summary>The protocol check has finished.</summary>
        public static string TcTaskProtocolCheck_ProtoclCheckFinished => nameof(TcTaskProtocolCheck_ProtoclCheckFinished);
    }
}
