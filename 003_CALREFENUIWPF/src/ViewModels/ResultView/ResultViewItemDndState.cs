/*
 * Drag-and-drop states of a result view item; None has value 0, so it is the default.
 */
namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public enum ResultViewItemDndState
    {
        None,
        Dragging,
        ValidTarget,
        ActualTarget
    }
}
