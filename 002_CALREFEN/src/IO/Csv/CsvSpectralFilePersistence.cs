/*
 * Reads and writes spectra as delimited text in either column or row alignment, as set by the
 * inherited _csvFormatInfo. Reading first scans the file with GetRowAndCol to size the arrays and
 * detect a non-numeric unit row. It then fills _data with one array per series and pairs the
 * series into spectra by index. A column write that appends loads the existing file into _data,
 * _units and _offsetData, adds the new series and rewrites the whole file. Row writes append lines
 * directly to the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CALREFEN.Common.IO;
using MathNet.Numerics.LinearAlgebra;
using CALREFEN.Common.Extensions;

namespace CALREFEN.IO.Csv
{
    public class CsvSpectralFilePersistence : CsvFilePersistence, ISpectralFilePersistence, IDisposable
    {
        #region Fields

        /// <summary>
        /// Lines before RowOffset, kept so a column rewrite can reproduce them.
        /// </summary>
        private List<string> _offsetData;
        /// <summary>
        /// Set by Write; the write helpers read it to choose between appending and replacing.
        /// </summary>
        private bool _overwrite;
        private List<Common.Data.Spectrum> _spectra;
        /// <summary>
        /// One array per series: a column in column mode, a row in row mode.
        /// </summary>
        private List<double[]> _data = new List<double[]>();
        /// <summary>
        /// One unit per series, taken from the unit row or collected during a column write. It is
        /// used only when its count equals _data.Count.
        /// </summary>
        private List<string> _units = new List<string>();

        #endregion Fields

        #region Constructors

        public CsvSpectralFilePersistence()
            : base()
        { }

        #endregion Constructors

        #region Properties

        public SpectralFileType FileType => SpectralFileType.CSV;

        public IEnumerable<Common.Data.Spectrum> Spectra => _spectra;

        /// <summary>
        /// In row mode this is replaced by whether the appended-to file already has a unit row.
        /// </summary>
        public bool WriteUnitRow { get; set; } = true;

        public MetaDataSpectrumCollection MetaSpectra { get; private set; }

        public bool WriteUtf8WithBom { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads all spectra of a CSV file.
        /// </summary>
        /// <remarks/>
        /// <exception cref="ArgumentException"><see cref="CsvSpectralFilePersistence.Filename"/> is <c>null</c> or invalid.</exception>
        public override void Read()
        {
            if (_csvFormatInfo.SpectraAlignment == CsvSpectraAlignment.Column)
            {
                ReadColumnByColumn();
            }
            else if (_csvFormatInfo.SpectraAlignment == CsvSpectraAlignment.Row)
            {
                ReadRowByRow();
            }

            MetaSpectra = new MetaDataSpectrumCollection();
            _spectra = new List<Common.Data.Spectrum>();

            int wlIndex = _csvFormatInfo.WavelengthArrayIndex;
            int dataIndex = _csvFormatInfo.DataIndex;

            // Trace with WavelengthArrayIndex 0, DataIndex 1 and both increments 2 on four series.
            // dataIndex 1 keeps wlIndex 0. dataIndex 3 exceeds 0+2, so wlIndex becomes 2.
            // dataIndex 5 ends the loop. With WavelengthArrayIncrement 0, every data series pairs
            // with the same wavelength series.
            while (dataIndex < _data.Count)
            {
                if (dataIndex > wlIndex + _csvFormatInfo.WavelengthArrayIncrement)
                {
                    wlIndex += _csvFormatInfo.WavelengthArrayIncrement;
                }

                var s = new Common.Data.Spectrum(_data[dataIndex], _data[wlIndex]);
                _spectra.Add(s);

                var metadata = new Common.Data.SpectralMetaDataBase();
                // Units apply only when the unit row covered every series; otherwise the metadata
                // keeps its defaults.
                if (_units.Count == _data.Count)
                {
                    metadata.XType = _units[wlIndex];
                    metadata.YType = _units[dataIndex];
                    metadata.Normalization = metadata.YType.GetLabelType();
                }

                MetaSpectra.Add(new MetaDataSpectrum(s, metadata));

                dataIndex += _csvFormatInfo.DataIncrement;
            }
        }

        /// <summary>
        /// Writes <paramref name="spectrum"/>
        /// to <see cref="CsvSpectralFilePersistence.Filename"/>.
        /// </summary>
        /// <exception cref="ArgumentException"><see cref="CsvSpectralFilePersistence.Filename"/> is <c>null</c> or invalid.</exception>
        /// <exception cref="NotSupportedException">Missing CSV spectra alignment class.</exception>
        /// <remarks/>
        public void Write(MetaDataSpectrum spectrum, bool overwrite = false)
        {
            var spectra = new MetaDataSpectrumCollection { spectrum };

            this.Write(spectra, overwrite);
        }

        /// <summary>
        /// Writes <paramref name="spectra"/>
        /// to <see cref="CsvSpectralFilePersistence.Filename"/>.
        /// </summary>
        /// <exception cref="ArgumentException"><see cref="CsvSpectralFilePersistence.Filename"/> is <c>null</c> or invalid.</exception>
        /// <exception cref="NotSupportedException">Missing CSV spectra alignment class.</exception>
        /// <remarks/>
        public void Write(MetaDataSpectrumCollection spectra, bool overwrite = false)
        {
            _overwrite = overwrite;

            if (_csvFormatInfo.SpectraAlignment == CsvSpectraAlignment.Row)
            {
                WriteRowByRow(spectra);
            }
            else if (_csvFormatInfo.SpectraAlignment == CsvSpectraAlignment.Column)
            {
                WriteColumnByColumn(spectra);
            }
            else
            {
                throw new NotSupportedException($"No appropriate write function to write to CSV file {Filename}.");
            }
        }

        /// <summary>
        /// Appends one line per series, or replaces the file when overwriting. When the existing
        /// file already has numeric rows, the leading offset rows are not written again, and
        /// WriteUnitRow follows whether that file has a unit row.
        /// </summary>
        private void WriteRowByRow(MetaDataSpectrumCollection spectra)
        {
            var writeHeader = true;

            if (CalrefenFile.Exists(Filename) && new FileInfo(Filename).Length > 0L && _overwrite == false)
            {
                this.GetRowAndCol(out int rows, out int cols, out bool foundUnitRow);

                if (rows > 0 && cols > 0)
                {
                    writeHeader = false;
                    this.WriteUnitRow = foundUnitRow;
                }
            }
            else
            {
                _offsetData = new List<string>();
            }

            // Evaluated before the writer opens the file; a true result adds one empty line before
            // the new rows.
            var needsAdditionalLineBreak = this.NeedTrailingRN();

            StreamWriter sw = null;
            try
            {
                // Appends unless overwriting. ISO-8859-1 is used unless WriteUtf8WithBom is set.
                sw = CalrefenFile.OpenWriteText(Filename, openAppend: _overwrite == false, encoding: this.WriteUtf8WithBom ? new UTF8Encoding(true) : Encoding.GetEncoding("ISO-8859-1"));

                if (writeHeader == true && _csvFormatInfo.RowOffset > 0)
                {
                    for (var i = 0; i < _csvFormatInfo.RowOffset; i++)
                    {
                        AppendRow("", sw);
                    }
                }

                if (needsAdditionalLineBreak == true)
                {
                    sw.WriteLine("");
                }

                var isDataWritten = false;

                foreach (MetaDataSpectrum spectrum in spectra)
                {
                    var dataArray = (double[])spectrum.Spectrum;
                    var wlArray = (double[])spectrum.Spectrum.WavelengthArray;

                    // The order of the wavelength and data rows follows the relative order of the
                    // two indices. Equal indices write nothing and lead to the exception below.
                    if (_csvFormatInfo.WavelengthArrayIndex < _csvFormatInfo.DataIndex)
                    {
                        // The wavelength row is written when each spectrum has its own (positive
                        // increment) or when the file is being started.
                        if (_csvFormatInfo.WavelengthArrayIncrement > 0 | writeHeader == true)
                        {
                            this.AppendRow(wlArray, sw);
                        }

                        this.AppendRow(dataArray, sw);

                        isDataWritten = true;
                    }

                    if (_csvFormatInfo.WavelengthArrayIndex > _csvFormatInfo.DataIndex)
                    {
                        this.AppendRow(dataArray, sw);

                        if (_csvFormatInfo.WavelengthArrayIncrement > 0)
                        {
                            this.AppendRow(wlArray, sw);
                        }

                        isDataWritten = true;
                    }
                }

                // Thrown when the two indices are equal, and also when spectra is empty.
                if (isDataWritten == false)
                {
                    string msg = "Unexpected parameters for WavelengthArrayIndex and DataIndex.";

                    throw new ArgumentException(msg);
                }
            }
            finally
            {
                sw?.Close();
            }
        }

        /// <summary>
        /// Column mode cannot append rows in place. When adding to an existing non-empty file, it
        /// reads the file back, adds the new series after the existing ones and rewrites
        /// everything.
        /// </summary>
        private void WriteColumnByColumn(MetaDataSpectrumCollection spectra)
        {
            bool writeHeader = true;

            if (CalrefenFile.Exists(Filename) && new FileInfo(Filename).Length > 0L && _overwrite == false)
            {
                // Refills _data, _units and _offsetData from the file. If columns exist, a
                // wavelength column is added again only when each spectrum carries its own.
                ReadColumnByColumn();

                if (_data.Count > 0)
                {
                    writeHeader = false;
                }
            }
            else
            {
                // Overwriting or creating discards state from any earlier Read, so only the new
                // series are written.
                _offsetData = new List<string>();
                _data = new List<double[]>();
                _units = new List<string>();
            }

            var isDataWritten = false;

            foreach (MetaDataSpectrum spectrum in spectra)
            {
                var dataArray = spectrum.Spectrum.Data;
                var wlArray = (double[])spectrum.Spectrum.WavelengthArray;
                // Missing units default to x and y, so the unit row has no empty fields.
                var xUnit = string.IsNullOrWhiteSpace(spectrum.MetaDataBase.XType) ? "x" : spectrum.MetaDataBase.XType;
                var yUnit = string.IsNullOrWhiteSpace(spectrum.MetaDataBase.YType) ? "y" : spectrum.MetaDataBase.YType;

                if (_csvFormatInfo.WavelengthArrayIndex < _csvFormatInfo.DataIndex)
                {
                    if (_csvFormatInfo.WavelengthArrayIncrement > 0 | writeHeader == true)
                    {
                        _data.Add(wlArray);

                        if (this.WriteUnitRow)
                        {
                            _units.Add(xUnit);
                        }
                    }

                    // A spectrum may carry several data series; each one becomes its own column.
                    foreach (double[] dataValues in dataArray)
                    {
                        _data.Add(dataValues);

                        if (this.WriteUnitRow)
                        {
                            _units.Add(yUnit);
                        }
                    }

                    isDataWritten = true;
                }
                else
                {
                    // Reached when WavelengthArrayIndex is at or above DataIndex. Data columns
                    // come first, and the wavelength column follows only with a positive
                    // increment.
                    foreach (double[] dataValues in dataArray)
                    {
                        _data.Add(dataValues);

                        if (this.WriteUnitRow)
                        {
                            _units.Add(yUnit);
                        }
                    }

                    if (_csvFormatInfo.WavelengthArrayIncrement > 0)
                    {
                        _data.Add(wlArray);

                        if (this.WriteUnitRow)
                        {
                            _units.Add(xUnit);
                        }
                    }

                    isDataWritten = true;
                }
            }

            this.WriteFileColumnByColumn();

            // Both branches set isDataWritten, so it is false only for an empty collection.
            if (isDataWritten == false)
            {
                string msg = "Unexpected parameters for WavelengthArrayIndex and DataIndex.";

                throw new ArgumentException(msg);
            }
        }

        /// <summary>
        /// Always truncates the file. It then writes _offsetData, blank padding up to RowOffset, an
        /// optional unit row, and one line per value index.
        /// </summary>
        private void WriteFileColumnByColumn()
        {
            StreamWriter sw = null;
            try
            {
                sw = CalrefenFile.OpenWriteText(Filename, false, encoding: this.WriteUtf8WithBom ? new UTF8Encoding(true) : Encoding.GetEncoding("ISO-8859-1"));

                int rowOffset = 0;
                foreach (string rowContent in _offsetData)
                {
                    sw.WriteLine(rowContent);
                    ++rowOffset;
                }

                // Pads with empty lines when fewer than RowOffset lines were kept; for example, a
                // new file with RowOffset 2 gets two blank lines.
                for (int i = rowOffset; i < _csvFormatInfo.RowOffset; i++)
                {
                    sw.WriteLine();
                }

                // The unit row is written only when every column has a unit. For example,
                // appending with WriteUnitRow to a file that had no unit row gives fewer units
                // than columns, so the row is omitted.
                if (this.WriteUnitRow && _data.Count == _units.Count)
                {
                    var row = new StringBuilder();

                    for (int j = 0; j < _data.Count; ++j)
                    {
                        row.Append(this._units[j]);

                        if (j < _data.Count - 1)
                        {
                            row.Append(';');
                        }
                    }


                    sw.WriteLine(row);
                }


                // The row count comes from the first column, so every column needs at least that
                // many values. Example: columns {400, 500} and {0.1, 0.2} with units nm and counts
                // produce nm;counts, 400;0.1 and 500;0.2.
                for (var valueIdx = 0; valueIdx < _data[0].Length; valueIdx++)
                {
                    var row = new StringBuilder();

                    for (int i = 0; i < _data.Count; ++i)
                    {
                        row.AppendFormat(this._csvFormatInfo.ValueFormatInfo, "{0}", _data[i][valueIdx]);

                        if (i < _data.Count - 1)
                        {
                            row.Append(';');
                        }
                    }


                    sw.WriteLine(row);
                }
            }
            finally
            {
                sw?.Close();
            }
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Trimming", "IL2104:Assembly produces trim warnings", Justification = "<Pending>")]
        private void AppendRow(double[] array, StreamWriter sw)
        {
            var sb = new StringBuilder();
            foreach (var da in array)
            {
                sb.AppendFormat(_csvFormatInfo.ValueFormatInfo, "{0}{1}", da, Separators[0]);
            }

            sw.WriteLine(sb);
        }

        /// <summary>
        /// Loads each data row as one series. Lines before RowOffset go to _offsetData, empty lines
        /// are skipped, and the unit row found by GetRowAndCol is dropped. Every later row replaces
        /// the preallocated array at its index.
        /// </summary>
        private void ReadRowByRow()
        {
            GetRowAndCol(out int rows, out int cols, out bool foundUnitRow);

            _data = new List<double[]>(rows);
            for (int i = 0; i < rows; i++)
            {
                _data.Add(new double[cols]);
            }

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(Filename);
                int rowIdx = 0;
                _offsetData = new List<string>();

                while (!sr.EndOfStream)
                {
                    var row = sr.ReadLine();
                    if (rowIdx < _csvFormatInfo.RowOffset)
                    {
                        _offsetData.Add(row);
                        ++rowIdx;
                    }
                    else if (!string.IsNullOrEmpty(row))
                    {
                        if (foundUnitRow)
                        {
                            foundUnitRow = false;
                            // Continuing without advancing rowIdx keeps the first data row at
                            // index 0.
                            continue;
                        }

                        string[] rowContent = row.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
                        var rowDatas = StringToDouble(rowContent);
                        // rowIdx also counts offset lines, so subtracting RowOffset gives the data
                        // row index.
                        _data[rowIdx - _csvFormatInfo.RowOffset] = rowDatas;

                        ++rowIdx;
                    }
                }

            }
            finally
            {
                sr?.Close();
            }
        }

        /// <summary>
        /// Scans the file once to count numeric rows and their columns, and to detect one leading
        /// non-numeric unit row. Example: nm;counts, 400;10, 500;20 with RowOffset 0 gives rows 2,
        /// cols 2 and foundUnitRow true. It throws IOException for a line with fewer than two
        /// fields, a change in column count, or a non-numeric line that follows data or a unit row.
        /// </summary>
        private void GetRowAndCol(out int rows, out int cols, out bool foundUnitRow)
        {
            cols = 0;
            rows = 0;
            foundUnitRow = false;
            var sr = new StreamReader(Filename);
            var idx = 0;
            try
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    // idx is incremented inside the test, so it counts every line read, including
                    // skipped ones.
                    if (idx++ < _csvFormatInfo.RowOffset || string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }
                    string[] values = line.Split(Separators,
                                 StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length < 2)
                    {
                        throw new IOException("Unable to read CSV file. File should contain at least 2 columns.");
                    }

                    try
                    {
                        var doubles = StringToDouble(values);

                        if (rows == 0)
                        {
                            // The first numeric row fixes cols, replacing the field count taken
                            // from a unit row.
                            cols = doubles.Length;
                        }
                        else if (doubles.Length != cols)
                        {
                            throw new IOException($"Unable to read CSV file. Unexpected change of column count in row {idx + 1}.");
                        }

                        ++rows;
                    }
                    catch (Exception e)
                    {
                        // Only the first failing line before any numeric row is accepted as the
                        // unit row.
                        if (foundUnitRow || rows > 0)
                        {
                            throw new IOException($"Unable to read CSV file. Line {idx} should contain numbers only ({e.Message}).");
                        }

                        cols = values.Length;
                        foundUnitRow = true;
                    }
                }
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Loads the file transposed, one array per column. When GetRowAndCol found a unit row, the
        /// first non-empty line after the offset is stored as units.
        /// </summary>
        private void ReadColumnByColumn()
        {
            GetRowAndCol(out int rows, out int cols, out bool foundUnitRow);

            _data = new List<double[]>(cols);
            _units = new List<string>();
            for (int i = 0; i < cols; i++)
            {
                _data.Add(new double[rows]);
            }

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(Filename);
                var rowIdx = 0;
                var unitsCaptured = false;
                _offsetData = new List<string>();

                while (!sr.EndOfStream)
                {
                    var row = sr.ReadLine();
                    if (rowIdx < _csvFormatInfo.RowOffset)
                    {
                        _offsetData.Add(row);
                        ++rowIdx;
                    }
                    else if (!string.IsNullOrEmpty(row))
                    {
                        string[] rowContent = row.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
                        if (foundUnitRow && !unitsCaptured)
                        {
                            foreach (var entry in rowContent)
                            {
                                _units.Add(entry);
                            }
                            unitsCaptured = true;
                        }
                        else
                        {
                            var rowDatas = StringToDouble(rowContent);
                            for (var i = 0; i < rowDatas.Length; ++i)
                            {
                                // The unit row does not advance rowIdx, so data rows fill indices
                                // from 0 upward after RowOffset.
                                _data[i][rowIdx - _csvFormatInfo.RowOffset] = rowDatas[i];
                            }

                            ++rowIdx;
                        }
                    }
                }

            }
            finally
            {
                sr?.Close();
            }
        }

        /// <summary>
        /// Each method closes its readers and writers in a finally block, so nothing is left for
        /// Dispose to release.
        /// </summary>
        public void Dispose()
        { }
        #endregion Methods
    }
}
