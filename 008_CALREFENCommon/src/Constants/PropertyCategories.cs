namespace CALREFEN.Common.Constants
{
    /// <summary>
    /// Category names that composable properties are grouped under in the property editors.
    /// </summary>
    public static class PropertyCategories
    {
        public const string General = "General";
        public const string HardwareReference = "Hardware Reference";
        public const string AdvancedSettings = "Advanced Settings";
    }

    /// <summary>
    /// The same category names, under the name some drivers use.
    /// </summary>
    public static class PropertyCategory
    {
        public const string General = PropertyCategories.General;
        public const string AdvancedSettings = PropertyCategories.AdvancedSettings;
    }
}
