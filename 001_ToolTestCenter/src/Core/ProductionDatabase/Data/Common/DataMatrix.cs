/*
 * A generic table: a list of rows, each a list of cells. A cell wraps an untyped value and shows
 * it through ToString, which gives null for a null value.
 */
using System.Collections.Generic;

namespace Tool.TestCenter.Core.ProductionDatabase.Data.Common {
  public class DataMatrix : List<DataMatrixRow> {
  }

  public class DataMatrixRow : List<DataMatrixCell> {
  }

  public class DataMatrixCell {
    public object Value { get; set; }

    public DataMatrixCell(object value) => Value = value;

    public override string ToString() => Value?.ToString();
  }
}
