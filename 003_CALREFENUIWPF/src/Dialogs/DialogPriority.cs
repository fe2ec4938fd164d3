/*
 * Dialog priority levels from -2 to 2; Normal is an alias of Default.
 */
namespace CALREFEN.UI.WPF.Dialogs;

public enum DialogPriority
{
    Lowest = -2,
    Low = -1,
    Default = 0,
    Normal = Default,
    High = 1,
    Highest = 2,
}
