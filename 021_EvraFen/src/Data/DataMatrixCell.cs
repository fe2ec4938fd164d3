/*
 * Holds one untyped cell value, exposes it as text and as its runtime type, and wraps it in a
 * TableCell for table output.
 */
using System;

namespace EvraFen.Data
{
    public class DataMatrixCell
    {
        public object Value { get; set; }

        public string StringValue
        {
            get
            {
                return Value == null ? null : Value.ToString();
            }
            set
            {
                // The setter stores the string itself as Value, so GetValueType then reports
                // String.
                Value = value;
            }
        }

        public DataMatrixCell()
        {
        }

        public DataMatrixCell(object value)
        {
            Value = value;
        }

        public Type GetValueType()
        {
            return Value == null ? null : Value.GetType();
        }

        public TableCell GetTableCell()
        {
            return new TableCell (Value);
        }

        public override string ToString()
        {
            // A null value prints as empty text and an empty type; an int 5 prints as "5
            // (System.Int32)".
            return string.Format("{0} ({1})", StringValue, GetValueType());
        }
    }
}
