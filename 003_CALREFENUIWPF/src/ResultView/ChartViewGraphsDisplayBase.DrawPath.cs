using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.ResultView
{
    public abstract partial class ChartViewGraphsDisplayBase
    {
        /// <summary>
        /// Draws one segment of a line graph: the data points are mapped to pixels by transform, the
        /// area toward the window's lower or upper edge is filled as the graph's FillMode asks, and
        /// the line is stroked. The points are emptied, so the next segment starts after the gap.
        /// </summary>
        private void DrawPath(DrawingContext drawingContext, List<Point> points, Transform transform, LineGraphViewModel line, Rect windowBounds)
        {
            var pixels = points.Select(p => transform.Transform(p)).ToList();
            points.Clear();
            if (pixels.Count < 2)
            {
                return;
            }

            if (line.FillMode != LineGraphFillMode.Unfilled)
            {
                var edge = line.FillMode == LineGraphFillMode.FillYMin ? windowBounds.Bottom : windowBounds.Top;
                var area = new StreamGeometry();
                using (var context = area.Open())
                {
                    context.BeginFigure(new Point(pixels[0].X, edge), true, true);
                    context.PolyLineTo(pixels, false, false);
                    context.LineTo(new Point(pixels[pixels.Count - 1].X, edge), false, false);
                }
                area.Freeze();
                drawingContext.DrawGeometry(new SolidColorBrush(line.EffectiveFillColor), null, area);
            }

            var stroke = new StreamGeometry();
            using (var context = stroke.Open())
            {
                context.BeginFigure(pixels[0], false, false);
                context.PolyLineTo(pixels.Skip(1).ToList(), true, true);
            }
            stroke.Freeze();
            var pen = new Pen(new SolidColorBrush(line.EffectiveStrokeColor), line.StrokeThickness) { DashStyle = ToDashStyle(line.StrokeStyle) };
            drawingContext.DrawGeometry(null, pen, stroke);
        }

        private static DashStyle ToDashStyle(StrokeStyle strokeStyle)
        {
            switch (strokeStyle)
            {
                case StrokeStyle.Dotted:
                    return DashStyles.Dot;
                case StrokeStyle.Slashed:
                case StrokeStyle.MediumDash:
                    return DashStyles.Dash;
                case StrokeStyle.SlashDotted:
                    return DashStyles.DashDot;
                default:
                    return DashStyles.Solid;
            }
        }
    }
}
