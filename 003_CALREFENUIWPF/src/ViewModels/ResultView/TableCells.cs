/*
 * Holds one list of table cells and derives the grid size from it. Replacing the list recomputes
 * `Columns` and `Rows` from the furthest cell end.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class TableCells : ViewModelBase
    {
        int _columns;
        public int Columns
        {
            get => _columns;
            set
            {
                if (value == _columns)
                    return;
                _columns = value;
                OnPropertyChanged();
            }
        }

        int _rows;
        public int Rows
        {
            get => _rows;
            set
            {
                if (value == _rows)
                    return;
                _rows = value;
                OnPropertyChanged();
            }
        }

        List<TableCellViewModel> _items;
        public List<TableCellViewModel> Items
        {
            get => _items;
            set
            {
                // Assigning the same list reference does not notify or recompute.
                if (value == _items)
                    return;
                _items = value;
                OnPropertyChanged();
                UpdateRowsAndColumns();
            }
        }

        /// <summary>
        /// Cells in column 0 and column 1, each with span 1, give `Columns` 2; a null or empty list
        /// gives 1. Changes made inside the list do not trigger this; call it directly or assign a
        /// new list.
        /// </summary>
        public void UpdateRowsAndColumns()
        {
            Columns = _items is { Count: > 0 } ? _items.Max(x => x.Column + x.ColumnSpan) : 1;
            Rows = _items is { Count: > 0 } ? _items.Max(x => x.Row + x.RowSpan) : 1;
        }
    }
}
