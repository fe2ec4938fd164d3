namespace Tool.TestCenter.Core.ExcelFile
{
    /// <summary>
    /// Base of the Excel file adapters: the lengths of the three dash-separated parts of a 13-digit
    /// material number as the Excel files write it, for example 000000-0123-456.
    /// </summary>
    public abstract class ExcelFileAdapterBase
    {
        public const int LengthMaterialNoFirstPart = 6;
        public const int LengthMaterialNoMiddlePart = 4;
        public const int LengthMaterialNoLastPart = 3;
    }
}
