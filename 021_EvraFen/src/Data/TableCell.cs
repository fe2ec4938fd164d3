/*
 * A table cell that adds nothing to DataMatrixCell beyond its two constructors.
 */
namespace EvraFen.Data {
    public class TableCell : DataMatrixCell {
        public TableCell() { }

        public TableCell(object value) : base(value) { }
    }
}
