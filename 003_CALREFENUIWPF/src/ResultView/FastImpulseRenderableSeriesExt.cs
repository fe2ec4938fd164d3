/*
 * Draws each point as a vertical impulse line from its value to a per-point baseline, picking the
 * pen by which side of the baseline the value falls on. NegativeColor joins SeriesColor as a
 * second stroke colour, and changing it redraws the parent surface. During drawing, a palette
 * provider colour, when one is given for a point, replaces both.
 */
namespace CALREFEN.UI.WPF.ResultView;

using System;
using System.Windows;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Rendering.Common;
using Abt.Controls.SciChart.Model.DataSeries;
using System.Windows.Media;

[Serializable]
public class FastImpulseRenderableSeriesExt
  : FastImpulseRenderableSeries
{
  // Dependency property and the CLR wrapper

  public static readonly DependencyProperty NegativeColorProperty =
    DependencyProperty.Register("NegativeColor", typeof(Color), typeof(FastImpulseRenderableSeriesExt),
      new PropertyMetadata(default(Color), OnInvalidateParentSurface));

  public Color NegativeColor {
    get => (Color)GetValue(NegativeColorProperty);
    set => SetValue(NegativeColorProperty, value);
  }

  // The main core drawing logic

  protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData) {
    // For vertical charts, each pair of screen points passes through TransformPoint so the same
    // X/Y maths serves both orientations.
    bool vertical = renderPassData.IsVerticalChart;

    // Get PointSeries and min/max indices for culling
    XyyPointSeries pointSeries = CurrentRenderPassData.PointSeries as XyyPointSeries;
    int count = pointSeries.Count;
    float x1, y1;

    // Converts FastImpulseRenderableSeriesExt colors and thickness into IPen2D with given antiAliasing, opacity & thickness
    IPaletteProvider pp = PaletteProvider;
    // Pens from GetPen are owned by this manager and released together in the finally block.
    var penProvider = new PenManager(renderContext, AntiAliasing, StrokeThickness, Opacity);
    try {
      // Note: IPens are disposed by the pen manager above
      IPen2D pen = penProvider.GetPen(SeriesColor);
      IPen2D negativePen = penProvider.GetPen(NegativeColor);

      for (int i = 0; i < count; i++) {
        IPoint dataPoint = pointSeries[i];
        // The baseline is converted to pixels once per point, before the NaN check, because both
        // pen choice and line end depend on it.
        float segmentBaseline = (float)renderPassData.YCoordinateCalculator.GetCoordinate(pointSeries.Y1Points[i].Y);

        if (!double.IsNaN(dataPoint.Y)) {
          x1 = (float)renderPassData.XCoordinateCalculator.GetCoordinate(dataPoint.X);
          y1 = (float)renderPassData.YCoordinateCalculator.GetCoordinate(dataPoint.Y);
          // Screen Y grows downward, so y1 <= baseline means the value lies on or above it. For
          // example, baseline pixel 200 and value pixel 150 choose SeriesColor, while pixel 250
          // chooses NegativeColor.
          IPen2D currentPen = y1 <= segmentBaseline ? pen : negativePen; //in wpf, co-ordinate y start from the zero (top) position

          if (pp != null) {
            Color? clr = pp.GetColor(this, dataPoint.X, dataPoint.Y);
            if (clr != null) {
              IPen2D paletteProvidedPen = penProvider.GetPen(clr.Value);
              renderContext.DrawLine(paletteProvidedPen,
                  TransformPoint(new Point(x1, y1), vertical),
                  TransformPoint(new Point(x1, segmentBaseline), vertical));
              // Skips the default draw below so the point is not drawn twice.
              continue;
            }
          }

          renderContext.DrawLine(currentPen, 
              TransformPoint(new Point(x1, y1), vertical), 
              TransformPoint(new Point(x1, segmentBaseline), vertical));
        }
      }
    }
    finally {
      penProvider?.Dispose();
    }
  }
}
