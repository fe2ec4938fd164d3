namespace CALREFEN.Babel
{
    /// <summary>
    /// Category names that properties are grouped under, as keys the dictionaries translate.
    /// </summary>
    public static class CategoryNames
    {
        public const string General = "General";
        public const string Application = "Application";
        public const string ResultProcessingService = "ResultProcessingService";
    }
}
