using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.ResultView;

/// <summary>
/// The grid of a result view's cells; the resize thumb redraws it while a tile's new bounds are
/// being chosen.
/// </summary>
public class ResultViewViewGrid : Grid
{
}
