/*
 * A plain chart point with an optional Y and no change notification. Position treats a missing Y
 * as 0, so (2, null) is placed at (2, 0).
 */
using System.Windows;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class PointViewModel
{
    public Point Position => new(X, Y ?? 0);
    public double X { get; set; }
    public double? Y { get; set; }

    public PointViewModel()
    {

    }

    public PointViewModel(Point point)
    {
        X = point.X;
        Y = point.Y;
    }

    public PointViewModel(double x, double? y)
    {
        X = x;
        Y = y;
    }

    public override string ToString()
    {
        return $"{X},{Y}";
    }
}
