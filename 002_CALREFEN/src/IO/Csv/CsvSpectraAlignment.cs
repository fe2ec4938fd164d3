namespace CALREFEN.IO.Csv
{
    /// <summary>
    ///     The alignment of the CSV file spectra. <see cref="Row" /> is preferred.
    /// </summary>
    public enum CsvSpectraAlignment
    {
        /// <summary>
        ///     The spectra are in rows.
        /// </summary>
        Row,

        /// <summary>
        ///     The spectra are columns.
        /// </summary>
        Column
    }
}
