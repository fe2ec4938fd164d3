/*
 * Choices for ordering popup list entries: Natural or LocalizedHeader.
 */
namespace CALREFEN.UI.WPF.Base;

public enum PopupListSortOrder
{
    Natural,
    LocalizedHeader
}
