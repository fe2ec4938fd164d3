namespace CALREFEN.IO.CSV
{
    /// <summary>
    /// Indicates the alignment of data. Rows means that multiple spectra are besides being columns besides.
    /// </summary>
    public enum CSVSpectraAlignment
    {
        /// <summary>
        /// Row is 0 and Column is 1, so reordering changes the values.
        /// </summary>
        Row,
        Column
    }
}
