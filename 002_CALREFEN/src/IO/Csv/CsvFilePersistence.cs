using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CALREFEN.Common.IO;

namespace CALREFEN.IO.Csv
{
  public class CsvFilePersistence
  {
    protected CsvFormatInfo _csvFormatInfo = new CsvFormatInfo();
    private List<List<string>> _cells;
    private string _filename = "";

    public CsvFormatInfo CsvFormatInfo
    {
      get
      {
        return _csvFormatInfo;
      }
      set
      {
        _csvFormatInfo = value;
      }
    }

    public List<string> Lines { get; protected set; }
    public char[] Separators { get; protected set; }

    public List<List<string>> Cells
    {
      get
      {
        return _cells;
      }
      protected set
      {
        _cells = value;
      }
    }

    public List<List<double>> ToDoubleList { get { return GetCellsAsDoubleList(); } }
    public double[][] ToDoubleArray { get { return GetCellsAsDoubleArray(); } }

    /// <summary>
    /// Throws when the row or column is out of range or the cell cannot be parsed; HasValue can
    /// check the bounds first.
    /// </summary>
    public double GetDoubleValue(int row, int column)
    {
      return StringToDouble(Cells[row][column]);
    }

    public int RowCount
    {
      get
      {
        return Cells.Count;
      }
    }

    public int MinColumnCount
    {
      get
      {
        // Enumerable.Min throws InvalidOperationException when Cells has no rows, for example
        // before Read, and MaxColumnCount behaves the same.
        return Cells.Select(c => c.Count).Min();
      }
    }

    public int MaxColumnCount
    {
      get
      {
        return Cells.Select(c => c.Count).Max();
      }
    }

    public bool HasValue(int row, int column)
    {
      if (Cells.Count <= row)
        return false;

      // Only bounds are checked, so an empty cell from ";;" still counts as a value.
      return Cells[row].Count > column;
    }


    public string Filename
    {
      get
      {
        return _filename;
      }
      set
      {
        _filename = value;
      }
    }

    public CsvFilePersistence(string fileName) : this()
    {
      _filename = fileName;
    }

    protected CsvFilePersistence()
    {
      // Comma is not a separator, which leaves it free to act as the group separator set below.
      Separators = new[] { ';', '\t' };

      _csvFormatInfo.ValueFormatInfo.NumberDecimalSeparator = ".";
      _csvFormatInfo.ValueFormatInfo.NumberGroupSeparator = ",";

      Cells = new List<List<string>>();
      Lines = new List<string>();
    }

    /// <summary>
    /// True only when the file exists, is not empty and its last two characters are not CR LF; a
    /// file ending in "1;2" returns true.
    /// </summary>
    protected bool NeedTrailingRN()
    {
      if (!CalrefenFile.Exists(Filename))
        return false;

      using (StreamReader sr = new StreamReader(Filename))
      {
        if(sr.BaseStream.Length == 0)
          return false;

        var buffer = new char[2];
        sr.BaseStream.Seek(-2, SeekOrigin.End);
        sr.Read(buffer, 0, 2);

        if (buffer[0] == '\r' && buffer[1] == '\n')
          return false;

        return true;
      }
    }

    protected static void AppendRow(string line, StreamWriter sw)
    {
      sw.WriteLine(line);
    }

    protected int GetRowCount()
    {
      var r = new StreamReader(Filename);

      var result = 0;
      var lineNumber = 0;

      try
      {
        while (!r.EndOfStream)
        {
          var l = r.ReadLine();
          // The comparison uses the count before the increment, so with RowOffset 2 the lines at
          // index 0 and 1 are skipped; blank lines past the offset are dropped and not counted.
          if (lineNumber++ < _csvFormatInfo.RowOffset || string.IsNullOrWhiteSpace(l))
            continue;
          
          result++;
        }
      }
      finally
      {
        r.Close();
      }
      return result;
    }

    protected int GetColCount()
    {
      var r = new StreamReader(Filename);

      var columnCount = -1;
      var lineNumber = 0;

      try
      {
        while (!r.EndOfStream)
        {
          var l = r.ReadLine();
          if (lineNumber++ < _csvFormatInfo.RowOffset || string.IsNullOrWhiteSpace(l))
            continue;
          // Every cell is parsed, so one non-numeric value ends the count with a FormatException,
          // and empty cells are left out of the width.
          var currentValues = l.Split(Separators);
          var doubleValues = StringToDouble(currentValues);
          if (columnCount == -1)
            columnCount = doubleValues.Length;

          if (doubleValues.Length != columnCount)
            throw new IOException("Unable to read CSV file. Unexpected change of column count in row " + (lineNumber + 1) +
                                  ".");

          if (doubleValues.Length < 2)
            throw new IOException("Unable to read CSV file. File should contain at least 2 columns.");
        }
      }
      finally
      {
        r.Close();
      }

      return columnCount;
    }

    /// <summary>
    /// The result has one slot per non-empty entry: "1;2;" splits into three entries and gives a
    /// two-element array.
    /// </summary>
    protected double[] StringToDouble(string[] values)
    {
      var count = 0;
      for (var i = 0; i < values.Length; i++)
      {
        if (!string.IsNullOrEmpty(values[i]))
          count++;
      }

      var doubleValues = new double[count];
      for (var i = 0; i < count; i++)
      {
        if (string.IsNullOrEmpty(values[i]))
          continue;

        var style = NumberStyles.Float;
        if (!double.TryParse(values[i], style, _csvFormatInfo.ValueFormatInfo, out doubleValues[i]))
          throw new FormatException("Unable to read CSV file. Could not parse value " + values[i] + " to double.");
      }

      return doubleValues;
    }

    public virtual void Read()
    {
      using (var r = new StreamReader(Filename))
      {
        var lineNumber = 0;
        // GetRowCount reads the file a second time just to size the list.
        Lines = new List<string>(GetRowCount());

        while (!r.EndOfStream)
        {
          var l = r.ReadLine();
          if (lineNumber++ < _csvFormatInfo.RowOffset || string.IsNullOrWhiteSpace(l))
            continue;

          Lines.Add(l);
        }
      }

      LoadCells();
    }

    private void LoadCells()
    {
      Cells.Clear();
      foreach (var line in Lines)
      {
        // Split keeps empty entries, so a row here can be wider than the width GetColCount reports
        // for the same line.
        var row = new List<string>(line.Split(Separators));
        Cells.Add(row);
      }
    }

    /// <summary>
    /// Returns the index of the first line that is neither blank nor starts with CommentChar; a
    /// comment line, a blank line and then data give 2, and a file with no such line gives its line
    /// count.
    /// </summary>
    public int FindRowOffset()
    {
      using (var r = new StreamReader(Filename))
      {
        var i = 0;
        while (!r.EndOfStream)
        {
          var l = r.ReadLine();
          if (String.IsNullOrWhiteSpace(l) || l[0] == _csvFormatInfo.CommentChar)
          {
            i++;
            continue;
          }
          return i;
        }
        return i;
      }
    }

    private List<List<double>> GetCellsAsDoubleList()
    {
      var result = new List<List<double>>(Cells.Capacity);
      foreach (var s in Cells)
      {
        var val = new List<double>(s.Capacity);
        result.Add(val);
        foreach (var valStr in s)
        {
          // Blank cells become NaN instead of throwing, so gaps survive the conversion.
          var d = string.IsNullOrWhiteSpace(valStr) ? double.NaN : StringToDouble(valStr);
          val.Add(d);
        }
      }
      return result;
    }

    private double[][] GetCellsAsDoubleArray()
    {
      var doubleCells = GetCellsAsDoubleList();
      // Each row is cut to the narrowest row's width so the result is rectangular: rows of 3 and 2
      // cells both yield 2 doubles.
      var double2Darray = new double[this.RowCount][];
      for (int row = 0; row < doubleCells.Count; row++)
      {
        var rowColumns = doubleCells[row];
        var doubleRow = new double[this.MinColumnCount];
        rowColumns.CopyTo(0, doubleRow, 0, this.MinColumnCount);
        double2Darray[row] = doubleRow;
      }
      return double2Darray;
    }

    private double StringToDouble(string valueString)
    {
      return Convert.ToDouble(valueString, CsvFormatInfo.ValueFormatInfo);
    }
  }
}
