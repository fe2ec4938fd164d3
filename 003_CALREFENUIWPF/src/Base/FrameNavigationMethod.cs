/*
 * Lists the ways a frame can navigate: Navigate or GoBack.
 */
namespace CALREFEN.UI.WPF.Base;

public enum FrameNavigationMethod
{
    Navigate,
    GoBack,
}
