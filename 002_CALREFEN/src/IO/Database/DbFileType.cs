namespace CALREFEN.IO.Database
{
    public enum DbFileType : int
    {
        /// <summary>
        /// Zero is Rows, so an unset value means data rows, not Unknown.
        /// </summary>
        Rows = 0,
        Log = 1,
        Unknown = 2,
        // The data rows of a database.
        Data = Rows
    }
}
