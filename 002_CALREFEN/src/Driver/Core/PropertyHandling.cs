namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Localization keys of the lamp property texts, taken by name.
    /// </summary>
    public static class PropertyHandling
    {
        public const string LampUnknown = "LampUnknown";
    }
}
