/*
 * Reads and writes spectra as delimited text, with each spectrum's intensities and wavelengths
 * stored as rows or as columns, chosen by the SpectraAlignment of the inherited CSV format
 * settings. Reading fills the shared _data buffer with one numeric array per row or column, keeps
 * the lines before RowOffset in _offsetData, and MapData pairs data and wavelength arrays into
 * spectra using the index and increment settings. Row writing appends lines to the file directly.
 * Column writing first reads any existing content back into _data and _offsetData, adds the new
 * arrays, and rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Common.Data;

namespace CALREFEN.IO.CSV
{
  public class CSVSpectralFilePersistence : CSVFilePersistence, ISpectralFilePersistence, IDisposable
  {
    /// <summary>
    /// Numeric arrays, one per row or column, shared by the read methods and the column writer;
    /// each read replaces it.
    /// </summary>
    private List<double[]> _data = new List<double[]>();
    /// <summary>
    /// Non-empty lines found before RowOffset on the last read, each ending in "\n"; the column
    /// writer writes them back at the top of the file.
    /// </summary>
    private string _offsetData;
    /// <summary>
    /// Set by Write before either writer runs; both consult it to choose between appending and
    /// replacing.
    /// </summary>
    private bool _overwrite;

    #region ISpectralFilePersistence Members

    public SpectralFileType FileType
    {
      get { return SpectralFileType.CSV; }
    }

    public MetaDataSpectrumCollection Read()
    {
      MetaDataSpectrumCollection data;
      if (_csvFormatInfo.SpectraAlignment == CSVSpectraAlignment.Column)
      {
        // Column layout: each column of the file becomes one array in _data.
        ReadColumnByColumn(out data);
        return data;
      }
      if (_csvFormatInfo.SpectraAlignment == CSVSpectraAlignment.Row)
      {
        ReadRowByRow(out data);
        return data;
      }
      throw new NotSupportedException("No appropriate read function to read CSV file " + Filename + ".");
    }

    public void Write(MetaDataSpectrum spectrum, bool overwrite = false)
    {
      var spectra = new MetaDataSpectrumCollection {spectrum};
      Write(spectra, overwrite);
    }

    public void Write(MetaDataSpectrumCollection spectra, bool overwrite = false)
    {
      // Both Write overloads end here, so the flag is set before the chosen writer runs.
      _overwrite = overwrite;
      if (_csvFormatInfo.SpectraAlignment == CSVSpectraAlignment.Row)
      {
        WriteRowByRow(spectra);
      }
      else if (_csvFormatInfo.SpectraAlignment == CSVSpectraAlignment.Column)
      {
        WriteColumnByColumn(spectra);
      }
      else
      {
        throw new NotSupportedException("No appropriate write function to write to CSV file " + Filename + ".");
      }
    }

    private void WriteRowByRow(MetaDataSpectrumCollection spectra)
    {
      var writeWavelengthArray = true;
      // Appending to an existing file that already holds rows and columns: the wavelength row is
      // skipped when WavelengthArrayIncrement is 0, and no blank offset rows are written.
      if (File.Exists(Filename) && new FileInfo(Filename).Length > 0 && !_overwrite && GetColCount() > 0 &&
          GetRowCount() > 0)
      {
        writeWavelengthArray = false;
      }
      var needsTrailingRow = NeedTrailingRN();
      StreamWriter sw = null;
      try
      {
        // The second argument is the append flag, so existing content is kept unless overwrite was
        // requested.
        sw = new StreamWriter(Filename, !_overwrite);
        if (writeWavelengthArray && _csvFormatInfo.RowOffset > 0)
        {
          for (var i = 0; i < _csvFormatInfo.RowOffset; i++)
          {
            // Each offset row is written as an empty line.
            AppendRow("", sw);
          }
        }
        if (needsTrailingRow)
        {
          sw.WriteLine("");
        }
        var checkWriteSpectrum = false;
        foreach (var spectrum in spectra)
        {
          var data = (double[]) spectrum.Spectrum;
          var wlArray = (double[]) spectrum.Spectrum.WavelengthArray;
          // The relative order of the two indexes decides whether the wavelength row comes before
          // or after the data row; with equal indexes nothing is written for any spectrum and the
          // exception below is thrown.
          if (_csvFormatInfo.WavelengthArrayIndex < _csvFormatInfo.DataIndex)
          {
            // write wl array before data array <==> WavelengthArrayIndex < DataIndex
            if (_csvFormatInfo.WavelengthArrayIncrement > 0 | writeWavelengthArray)
            {
              AppendRow(wlArray, sw);
            }
            AppendRow(data, sw);
            checkWriteSpectrum = true;
          }
          if (_csvFormatInfo.WavelengthArrayIndex > _csvFormatInfo.DataIndex)
          {
            // write data array before wl array <==> WavelengthArrayIndex > DataIndex
            AppendRow(data, sw);
            if (_csvFormatInfo.WavelengthArrayIncrement > 0)
            {
              AppendRow(wlArray, sw);
            }
            checkWriteSpectrum = true;
          }
        }
        // Raised inside the try, so the writer is still closed by the finally block.
        if (!checkWriteSpectrum)
        {
          throw new ArgumentException(
            "Unexpected parameters for WavelengthArrayIndex and DataIndex.");
        }
      }
      finally
      {
        if (sw != null)
        {
          sw.Close();
        }
      }
    }

    private void WriteColumnByColumn(MetaDataSpectrumCollection spectra)
    {
      var writeWavelengthArray = true;
      _data = new List<double[]>();
      _offsetData = "";
      // Reading the existing file fills _data and _offsetData, so the new columns are added after
      // the old ones and the header lines are kept.
      if (File.Exists(Filename) && new FileInfo(Filename).Length > 0 && !_overwrite)
      {
        // check whether there is something to append in or it only needs to be overwritten
        MetaDataSpectrumCollection data;
        ReadColumnByColumn(out data);
        if (_data.Count > 0)
        {
          writeWavelengthArray = false;
        }
      }
      var checkWriteSpectrum = false;
      foreach (var spectrum in spectra)
      {
        var data = (double[]) spectrum.Spectrum;
        var wlArray = (double[]) spectrum.Spectrum.WavelengthArray;
        if (_csvFormatInfo.WavelengthArrayIndex < _csvFormatInfo.DataIndex)
        {
          // write wl array before data array <==> WavelengthArrayIndex < DataIndex
          if (_csvFormatInfo.WavelengthArrayIncrement > 0 | writeWavelengthArray)
          {
            _data.Add(wlArray);
          }
          _data.Add(data);
          checkWriteSpectrum = true;
        }
        if (_csvFormatInfo.WavelengthArrayIndex > _csvFormatInfo.DataIndex)
        {
          // write data array before wl array <==> WavelengthArrayIndex > DataIndex
          _data.Add(data);
          if (_csvFormatInfo.WavelengthArrayIncrement > 0)
          {
            _data.Add(wlArray);
          }
          checkWriteSpectrum = true;
        }
      }
      // The file is rewritten before the index check, so it is replaced even when the check then
      // throws.
      WriteFileColumnByColumn();
      if (!checkWriteSpectrum)
      {
        throw new ArgumentException(
          "Unexpected parameters for WavelengthArrayIndex and DataIndex.");
      }
    }

    private void WriteFileColumnByColumn()
    {
      StreamWriter sw = null;
      try
      {
        // Opened without the append flag, so the file is replaced by the header plus every column
        // in _data.
        sw = new StreamWriter(Filename);
        sw.Write(_offsetData);
        // The row count comes from the first column. Example: _data = [[400, 500], [0.1, 0.2]]
        // gives the lines "400;0.1" and "500;0.2", each value formatted with ValueFormatInfo.
        for (var j = 0; j < _data[0].Length; j++)
        {
          var textLine = "";
          for (var i = 0; i < _data.Count; i++)
          {
            textLine += _data[i][j].ToString(_csvFormatInfo.ValueFormatInfo);
            if (i < _data.Count - 1)
            {
              textLine += ";";
            }
          }
          sw.WriteLine(textLine);
        }
      }
      finally
      {
        if (sw != null)
        {
          sw.Close();
        }
      }
    }

    private void AppendRow(double[] array, StreamWriter sw)
    {
      var textLine = "";
      foreach (var d in array)
      {
        // The first separator follows every value, including the last, so each written row ends
        // with a separator.
        textLine += d.ToString(_csvFormatInfo.ValueFormatInfo) + Separators[0];
      }
      sw.WriteLine(textLine);
    }

    private void ReadRowByRow(out MetaDataSpectrumCollection spectra)
    {
      var rows = GetRowCount();
      var cols = GetColCount();
      // Buffer starts as one zero-filled array per counted row; each data line then replaces its
      // array with the parsed values, whose length follows that line.
      _data = new List<double[]>(rows);
      for (var i = 0; i < rows; i++)
      {
        _data.Add(new double[cols]);
      }
      StreamReader sr = null;
      try
      {
        sr = new StreamReader(Filename);
        var row = 0;
        _offsetData = "";
        while (!sr.EndOfStream)
        {
          var t = sr.ReadLine();
          // The row counter also counts empty lines, so blank lines before the offset still use up
          // offset rows, while blank lines after it leave their zero-filled slot unchanged.
          if (!string.IsNullOrEmpty(t) && row >= _csvFormatInfo.RowOffset)
          {
            var splittext = t.Split(Separators);
            var data = StringToDouble(splittext);
            _data[row - _csvFormatInfo.RowOffset] = data;
          }
          if (!string.IsNullOrEmpty(t) && row < _csvFormatInfo.RowOffset)
          {
            _offsetData += t + "\n";
          }
          row++;
        }
        spectra = MapData();
      }
      finally
      {
        if (sr != null)
        {
          sr.Close();
        }
      }
    }

    /// <summary>
    /// Pairs arrays by walking two indexes through _data. Example: DataIndex 1,
    /// WavelengthArrayIndex 0, DataIncrement 1, WavelengthArrayIncrement 0 and four arrays give
    /// three spectra from arrays 1, 2 and 3, all sharing array 0 as wavelengths.
    /// </summary>
    private MetaDataSpectrumCollection MapData()
    {
      var spectra = new MetaDataSpectrumCollection();
      var dataArrayIdx = _csvFormatInfo.DataIndex;
      var wavelengthArrayIdx = _csvFormatInfo.WavelengthArrayIndex;
      var i = dataArrayIdx;
      // Only the data index is checked against the array count; i moves in step with dataArrayIdx.
      while (i < _data.Count)
      {
        spectra.Add(new MetaDataSpectrum(new Spectrum(_data[dataArrayIdx],
          _data[wavelengthArrayIdx]), new SpectralMetaDataBase()));
        wavelengthArrayIdx += _csvFormatInfo.WavelengthArrayIncrement;
        dataArrayIdx += _csvFormatInfo.DataIncrement;
        i += _csvFormatInfo.DataIncrement;
      }
      return spectra;
    }

    private void ReadColumnByColumn(out MetaDataSpectrumCollection spectra)
    {
      var rows = GetRowCount();
      var cols = GetColCount();
      // One array per counted column, each sized to the counted rows; a parsed line's values are
      // spread across the column arrays at index row minus RowOffset.
      _data = new List<double[]>(cols);
      for (var i = 0; i < cols; i++)
      {
        _data.Add(new double[rows]);
      }
      var sr = new StreamReader(Filename);
      var row = 0;
      _offsetData = "";
      while (!sr.EndOfStream)
      {
        var t = sr.ReadLine();
        if (!string.IsNullOrEmpty(t) && row >= _csvFormatInfo.RowOffset)
        {
          var splittext = t.Split(Separators);
          var data = StringToDouble(splittext);
          for (var i = 0; i < data.Length; i++)
          {
            _data[i][row - _csvFormatInfo.RowOffset] = data[i];
          }
        }
        if (!string.IsNullOrEmpty(t) && row < _csvFormatInfo.RowOffset)
        {
          _offsetData += t + "\n";
        }
        row++;
      }
      sr.Close();
      spectra = MapData();
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Holds no resources of its own; readers and writers are opened within each read or write
    /// call.
    /// </summary>
    public void Dispose()
    {
    }

    #endregion
  }
}
