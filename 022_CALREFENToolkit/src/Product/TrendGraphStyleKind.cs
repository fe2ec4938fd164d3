/*
 * Graph style of a trend: line, column, stem, band, grouped or stacked columns.
 */
using System.ComponentModel;

namespace CALREFEN.Toolkit.Product
{
    public enum TrendGraphStyleKind
    {
        [Description("TrendGraphStyleKind_Line")]
        Line,
        [Description("TrendGraphStyleKind_Column")]
        Column,
        [Description("TrendGraphStyleKind_Stem")]
        Stem,
        [Description("TrendGraphStyleKind_Band")]
        Band,
        Impulse = Stem,
        /// <summary>
        /// The explicit 4 matters. Without it ColumnGroup would follow Impulse, which is 2, become
        /// 3 and collide with Band.
        /// </summary>
        [Description("TrendGraphStyleKind_ColumnGroup")]
        ColumnGroup = 4,
        [Description("TrendGraphStyleKind_ColumnStacked")]
        ColumnStacked = 5,
        // The result view items name these kinds so.
        ValuesLines = Line,
        Columns = Column,
        Impulses = Stem,
        MinMaxBand = Band,
    }
}
