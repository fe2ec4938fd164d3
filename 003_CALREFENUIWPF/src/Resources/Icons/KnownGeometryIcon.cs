/*
 * Named geometry icons; None comes first, so it is the default zero value.
 */
namespace CALREFEN.UI.WPF.Resources.Icons;

public enum KnownGeometryIcon
{
    None,

    Add,
    AddHollow,
    Checked,
    Unchecked,
    Indeterminate,
    Home,
}
