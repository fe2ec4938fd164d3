/*
 * Undo record for changing the grid size of a view. Redo removes items that would start outside
 * the new grid and shortens those that would overhang it, and undo restores the old size, the
 * spans and the removed items. What to change is worked out once, on the first Redo, and reused by
 * every later one.
 */
using System.Collections.Generic;
using System.Drawing;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class UndoableResizeGrid : UndoableEdit
    {
        private readonly int _columns;
        private readonly int _rows;

        private List<ViewItemSetting> _removedItemSettings;
        /// <summary>
        /// Original ColumnSpan and RowSpan of clipped items, stored as Width and Height of a Size.
        /// </summary>
        private Dictionary<ViewItemSetting, Size> _resizedItemSettings;
        private int _oldColumns;
        private int _oldRows;

        public UndoableResizeGrid(UndoManagerViewModel undoManager, ViewSetting model, int columns, int rows)
            : base(undoManager, model)
        {
            _columns = columns;
            _rows = rows;
            Hint = "ResultViewEditorUndoableResizeGridHint".ToLocalizableText();
        }

        /// <summary>
        /// Depends on the collections filled by an earlier Redo; spans are restored before the
        /// removed items are re-added.
        /// </summary>
        public override void Undo()
        {
            ClearSelection();

            Model.SizeX = _oldColumns;
            Model.SizeY = _oldRows;

            foreach (KeyValuePair<ViewItemSetting, Size> pair in _resizedItemSettings)
            {
                pair.Key.ColumnSpan = pair.Value.Width;
                pair.Key.RowSpan = pair.Value.Height;
            }

            AddItemSettings(_removedItemSettings);

            InvokeConfigurationModified();
        }

        public override void Redo()
        {
            // Captured on the first call only, before anything is changed, so later redos keep the
            // pre-resize spans and grid size.
            if (_removedItemSettings == null)
            {
                _removedItemSettings = new List<ViewItemSetting>();
                _resizedItemSettings = new Dictionary<ViewItemSetting, Size>();

                foreach (ViewItemSetting item in Model.ViewItemSettings)
                {
                    // Example for a new 4 by 3 grid: an item at column 4 is removed since 4 >= 4,
                    // while an item at column 2 with span 3 reaches 5 > 4 and is shortened to span
                    // 2.
                    if (item.Column >= _columns || item.Row >= _rows)
                        _removedItemSettings.Add(item);
                    else if (item.Column + item.ColumnSpan > _columns || item.Row + item.RowSpan > _rows)
                        _resizedItemSettings.Add(item, new Size(item.ColumnSpan, item.RowSpan));
                }

                _oldColumns = Model.SizeX;
                _oldRows = Model.SizeY;

            }

            foreach (ViewItemSetting item in _removedItemSettings)
                Model.ViewItemSettings.Remove(item);

            foreach (ViewItemSetting item in _resizedItemSettings.Keys)
            {
                if (item.Column + item.ColumnSpan > _columns)
                    item.ColumnSpan = _columns - item.Column;
                if (item.Row + item.RowSpan > _rows)
                    item.RowSpan = _rows - item.Row;
            }

            Model.SizeX = _columns;
            Model.SizeY = _rows;

            ClearSelection();
            InvokeConfigurationModified();
        }
    }
}
