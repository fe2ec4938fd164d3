using System.Globalization;

namespace CALREFEN.IO.CSV
{
  public class CSVFormatInfo
  {
    private int _rowOffset;
    private NumberFormatInfo _valueFormatInfo;
    private int _wlArrayIncrement;
    private int _wlArrayIndex;
    /// <summary>
    /// Column is the default alignment; Read and Write throw NotSupportedException for any
    /// alignment other than Row or Column.
    /// </summary>
    private CSVSpectraAlignment _alignment = CSVSpectraAlignment.Column;
    /// <summary>
    /// With the default increment of 1 and index 1, MapData reads every line from index 1 on as
    /// data, each sharing line 0 as wavelengths.
    /// </summary>
    private int _dataIncrement = 1;
    private int _dataIndex = 1;
    private char _commentChar = '#';

    public CSVFormatInfo()
    {
      // Cloned so the separator changes below do not alter the current culture's shared number
      // format.
      ValueFormatInfo = (NumberFormatInfo) CultureInfo.CurrentCulture.NumberFormat.Clone();
      // Values are always written with '.' and no grouping, whatever the current culture uses.
      ValueFormatInfo.NumberDecimalSeparator = ".";
      ValueFormatInfo.NumberGroupSeparator = "";
    }

    public char CommentChar
    {
      get { return _commentChar; }
      set { _commentChar = value; }
    }

    public NumberFormatInfo ValueFormatInfo
    {
      get { return _valueFormatInfo; }
      set { _valueFormatInfo = value; }
    }

    public CSVSpectraAlignment SpectraAlignment
    {
      get { return _alignment; }
      set { _alignment = value; }
    }

    /// <summary>
    /// the single columns or rows referring to 1,2,... X (space to incorporate wavelength arrays)
    /// </summary>
    public int DataIndex
    {
      get { return _dataIndex; }
      set { _dataIndex = value; }
    }

    /// <summary>
    /// the single columns or rows referring to 1,2,... Y
    /// </summary>
    public int WavelengthArrayIndex
    {
      get { return _wlArrayIndex; }
      set { _wlArrayIndex = value; }
    }

    /// <summary>
    /// how many columns or rows for X only or X (incorporate wavelength arrays)
    /// </summary>
    public int DataIncrement
    {
      get { return _dataIncrement; }
      set { _dataIncrement = value; }
    }

    /// <summary>
    /// how many rows or columns for Y
    /// </summary>
    public int WavelengthArrayIncrement
    {
      get { return _wlArrayIncrement; }
      set { _wlArrayIncrement = value; }
    }

    /// <summary>
    /// Number of leading lines treated as header; on read they are kept verbatim and rewritten
    /// before the data in column mode.
    /// </summary>
    public int RowOffset
    {
      get { return _rowOffset; }
      set { _rowOffset = value; }
    }
  }
}
