using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Rendering.Common;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using System.Windows;

namespace CALREFEN.UI.WPF.ResultView
{
    /// <summary>
    /// Displays a series of data points as vertical lines
    /// where the X Values is the independent axis value,
    /// and the lines span from Y1 to Y2 as fractions
    /// of the surface height.
    /// </summary>
    public class VerticalLinesRenderableSeries : CustomRenderableSeries
    {
        /// <summary>
        /// A change to either bound invalidates the parent surface, so the lines are redrawn at the
        /// new height fraction.
        /// </summary>
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(VerticalLinesRenderableSeries), new PropertyMetadata(0.0, OnInvalidateParentSurface));
        /// <summary>
        /// The defaults 0 and 1 make each line span the full surface height.
        /// </summary>
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(VerticalLinesRenderableSeries), new PropertyMetadata(1.0, OnInvalidateParentSurface));

        /// <summary>
        /// Gets or sets the Y1 . <see cref="T:System.Double"/> value that is used for the top of the vertical lines.
        /// </summary>
        /// <value>The Y1 value.</value>
        /// <remarks>A DependencyProperty backing for <see cref="Y1"/></remarks>
        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        /// <summary>
        /// Gets or sets the Y2 . <see cref="T:System.Double"/> value that is used for the bottom of the vertical lines.
        /// </summary>
        /// <value>The Y2 value.</value>
        /// <remarks>A DependencyProperty backing for <see cref="Y2"/></remarks>
        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        /// <summary>
        /// Draws the VerticalLinesRenderableSeries into the specified RenderContext
        /// </summary>
        /// <param name="renderContext">The render context.</param>
        /// <param name="renderPassData">The render pass data used to draw this series</param>
        protected override void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            var isVerticalChart = renderPassData.IsVerticalChart;
            // Points come from CurrentRenderPassData, while the X mapping comes from the
            // renderPassData parameter.
            var _points = this.CurrentRenderPassData.PointSeries;

            var count = _points.Count;
            float xCoord;

            // Y1 and Y2 are fractions of the render surface height, not data values. The surface
            // must exist when Draw runs.
            double Height = ((ISciChartSurfaceBase)this.GetParentSurface()).RenderSurface.ActualHeight;
            // Example: with Y1=0.25 and Height=400, the line starts at pixel 100. Values outside 0
            // to 1 place the ends beyond the surface edges.
            var _yCoord = (float)(this.Y1 * Height);
            var _y2Coord = (float)(this.Y2 * Height);

            // The pen manager is disposed after the loop, so its pen must not be used after this
            // block ends.
            using (var penManager = new PenManager(renderContext, this.AntiAliasing, this.StrokeThickness, this.Opacity))
            {
                var pen = penManager.GetPen(this.SeriesColor);

                for (var i = 0; i < count; i++)
                {
                    // Get each point x value
                    var curPoint = _points[i];
                    // Only X is mapped through the axis, so the Y value of each point is ignored.
                    xCoord = (float)renderPassData.XCoordinateCalculator.GetCoordinate(curPoint.X);

                    // Draw vertical line
                    renderContext.DrawLine(pen, TransformPoint(new Point(xCoord, _yCoord), isVerticalChart), TransformPoint(new Point(xCoord, _y2Coord), isVerticalChart));
                }
            }
        }
    }
}
