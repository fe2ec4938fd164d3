namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Localization keys of property texts (lamp type, averaging), taken by name.
    /// </summary>
    public static class PropertyHandling
    {
        public const string LampUnknown = "LampUnknown";

        public const string AverageMeasParameter = "AverageMeasParameter";
    }
}
