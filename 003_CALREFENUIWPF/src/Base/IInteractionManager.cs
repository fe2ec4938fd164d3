/*
 * Contract for getting an item's bounds and setting or clearing a drag feedback rectangle.
 */
using System.Windows;

namespace CALREFEN.UI.WPF.Base;

public interface IInteractionManager
{
    Rect GetBounds(IInteractionItem item);
    void SetDragFeedback(Rect? rect);
    void ClearDragFeedback();
}
