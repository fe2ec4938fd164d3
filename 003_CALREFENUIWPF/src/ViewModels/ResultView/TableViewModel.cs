/*
 * Groups a table's theme and source model with its three cell collections: column headers, row
 * headers and content. The collections are created in the constructor, and their setters are
 * private.
 */
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class TableViewModel : ViewModelBase
    {
        public Theme3Base Theme { get; set; }

        public object Model { get; set; }

        public TableCells ColumnHeader { get; private set; }
        public TableCells RowHeader { get; private set; }
        public TableCells Content { get; private set; }

        public TableViewModel()
        {
            ColumnHeader = new TableCells();
            RowHeader = new TableCells();
            Content = new TableCells();
        }
    }
}
