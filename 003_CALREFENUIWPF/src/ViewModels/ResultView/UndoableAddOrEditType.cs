/*
 * Kinds of undoable operations; Add has value 0, so it is the default.
 */
namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public enum UndoableAddOrEditType
    {
        Add,
        Edit,
        ChangeViewItemType,
        Replace
    }
}
