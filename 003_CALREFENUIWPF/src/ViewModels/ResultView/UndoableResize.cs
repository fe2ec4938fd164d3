using System.Linq;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Undoable resize of one tile: Redo places it in NewRect, Undo back in the bounds it had when
    /// the edit was built.
    /// </summary>
    public class UndoableResize : UndoableEdit
    {
        public ViewItemSetting ItemSetting { get; }
        public Int32Rect OldRect { get; }
        public Int32Rect NewRect { get; }

        public UndoableResize(UndoManagerViewModel undoManager, ViewSetting model, ViewItemSetting itemSetting, Int32Rect newRect)
            : base(undoManager, model)
        {
            ItemSetting = itemSetting;
            OldRect = new Int32Rect(itemSetting.Column, itemSetting.Row, itemSetting.ColumnSpan, itemSetting.RowSpan);
            NewRect = newRect;
            Hint = "ResultViewEditorUndoableResizeHint".ToLocalizableText();
        }

        public override void Undo()
        {
            Place(OldRect);
        }

        public override void Redo()
        {
            Place(NewRect);
        }

        private void Place(Int32Rect rect)
        {
            // As for a move, the first editor on the model carries the change out.
            ResultViewEditorViewModel view = UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model).FirstOrDefault();
            ResultViewItemViewModel item = view?.View.NonEmptyItems.FirstOrDefault(x => x.Model == ItemSetting);

            if (item != null)
                view.DropItem(item, null, rect);
        }
    }
}
