/*
 * Fill choices for a line graph; Unfilled has value 0, so it is the default.
 */
namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public enum LineGraphFillMode
    {
        Unfilled,
        FillYMin,
        FillYMax,
    }
}
