/*
 * Callbacks that an interaction item implements to handle left-button press, release and double
 * click and to take part in drag and drop. CanStartDrag returns the allowed effects and the
 * payload through out parameters. Each callback receives the calling manager as sender.
 */
using System.Windows;

namespace CALREFEN.UI.WPF.Base;

public interface ILeftButtonInteractionItem : IInteractionItem
{
    void OnLeftButtonDown(IInteractionManager sender, IInteractionItem[] items, Point position);
    void OnLeftButtonUp(IInteractionManager sender, IInteractionItem[] items, Point position);
    void OnLeftButtonDoubleClick(IInteractionManager sender, IInteractionItem[] items, Point position);
    bool CanStartDrag(IInteractionManager sender, out DragDropEffects allowedResults, out object data);
    bool OnDragMove(IInteractionManager sender, IInteractionItem[] items, IInteractionItem[] surroundingItems, Point position, object data, DragDropEffects requestedResult);
    void OnDrop(IInteractionManager sender, DragDropEffects result, object data);
    void OnDragTimeout(IInteractionManager sender, int timeoutCount);
}
