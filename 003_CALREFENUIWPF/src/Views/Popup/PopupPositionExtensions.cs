/*
 * Adds a test that is true for just four PopupPosition values: CenterRelative, LeftOfMouse,
 * RightOfMouse and AboveAnchor.
 */
namespace CALREFEN.UI.WPF.Views.Popup;

public static class PopupPositionExtensions
{
    public static bool OverlapsAnchor(this PopupPosition m) => m is PopupPosition.CenterRelative or
        PopupPosition.LeftOfMouse or PopupPosition.RightOfMouse or PopupPosition.AboveAnchor;
}
