/*
 * Undo record for dropping one view item onto another item or into a rectangle of the grid. Both
 * directions replay the drop through the first editor that shows the model, and do nothing when no
 * editor does.
 */
using System.Linq;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class UndoableMove : UndoableEdit
    {
        public ViewItemSetting Item1 { get; }
        public ViewItemSetting Item2 { get; }
        public Int32Rect? Item1Rect { get; }
        public Int32Rect? OldItem1Rect { get; }
        /// <summary>
        /// Must be created before Item1 moves, because the old rectangle is read from Item1's
        /// current Column, Row, ColumnSpan and RowSpan; without a target rectangle OldItem1Rect
        /// stays null. hintName completes the key, so "Move" gives
        /// "ResultViewEditorUndoableMoveHint".
        /// </summary>
        public UndoableMove(UndoManagerViewModel undoManager, ViewSetting model, ViewItemSetting item1, ViewItemSetting item2, Int32Rect? item1Rect, string hintName)
            : base(undoManager, model)
        {
            Item1 = item1;
            Item2 = item2;
            Item1Rect = item1Rect;

            if (Item1Rect!=null)
            {
                OldItem1Rect = new Int32Rect(Item1.Column, Item1.Row, Item1.ColumnSpan, Item1.RowSpan);
            }

            Hint = ("ResultViewEditorUndoable" + hintName + "Hint").ToLocalizableText();
        }

        public override void Undo()
        {
            ResultViewEditorViewModel view = UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model).FirstOrDefault();

            if (view != null)
            {
                // Items are matched to their settings by reference among the non-empty items, and
                // a missing one reaches DropItem as null.
                ResultViewItemViewModel item1 = view.View.NonEmptyItems.FirstOrDefault(x => x.Model == Item1);
                ResultViewItemViewModel item2 = view.View.NonEmptyItems.FirstOrDefault(x => x.Model == Item2);

                view.DropItem(item1, item2, OldItem1Rect);
            }
        }

        public override void Redo()
        {
            ResultViewEditorViewModel view = UndoManager.EditorsProvider.GetResultViewEditorsByModel(Model).FirstOrDefault();

            if (view != null)
            {
                ResultViewItemViewModel item1 = view.View.NonEmptyItems.First(x => x.Model == Item1);
                ResultViewItemViewModel item2 = view.View.NonEmptyItems.FirstOrDefault(x => x.Model == Item2);

                view.DropItem(item1, item2, Item1Rect);
            }
        }


    }
}
