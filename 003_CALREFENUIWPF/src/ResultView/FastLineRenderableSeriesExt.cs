/*
 * Optionally stretches a line series horizontally to both edges of the render surface, holding the
 * first and last Y values flat. When ExtendToInfinity is off, or no edge lies beyond the data,
 * drawing falls through unchanged to the base line series. Otherwise the points are copied, with
 * up to two added end points, into LeftRightExtendedPointSeries. A new render pass built from that
 * series is drawn in place of the original.
 */
namespace CALREFEN.UI.WPF.ResultView;

using System;
using System.Windows;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Exceptions;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Rendering.Common;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

[Serializable]
public class FastLineRenderableSeriesExt
  : FastLineRenderableSeries
{
  // Dependency property and the CLR wrapper

  public static readonly DependencyProperty ExtendToInfinityProperty =
    DependencyProperty.Register("ExtendToInfinity", typeof(bool), typeof(FastLineRenderableSeriesExt), new PropertyMetadata(false, OnInvalidateParentSurface));
  public bool ExtendToInfinity {
    get => (bool)GetValue(ExtendToInfinityProperty);
    set => SetValue(ExtendToInfinityProperty, value);
  }

  // The main core drawing logic

  protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData) {
    if (!ExtendToInfinity) {
      base.InternalDraw(renderContext, renderPassData);
      return;
    }
    var series = renderPassData.PointSeries;

    if (series.Count == 0) {
      // Can't extend an empty list.
      return;
    }

    // Taken as the first and last items in stored order, which assumes the points arrive sorted by
    // X.
    var psLeft = series[0];
    var psRight = series[series.Count - 1];

    // On a flipped axis, pixel 0 shows the largest X value, so the ends are swapped to match the
    // screen sides.
    if (XAxis.FlipCoordinates) {
      // Swap so that the left point is always smaller in value.
      (psLeft, psRight) = (psRight, psLeft);
    }

    Point2D? leftExtension = null;
    Point2D? rightExtension = null;

    // Converts pixel 0 back to a data X value. An extension is added only if that edge lies
    // outside the outermost point, so a line already reaching the edge gets none.
    double left = renderPassData.XCoordinateCalculator.GetDataValue(0);
    if ((!XAxis.FlipCoordinates && left < psLeft.X) || (XAxis.FlipCoordinates && left > psLeft.X)) {
      leftExtension = new Point2D(left, psLeft.Y);
    }

    // The surface's full pixel width maps to the data X at its right edge.
    double width = GetParentSurface().RenderSurface.ActualWidth;
    double right = renderPassData.XCoordinateCalculator.GetDataValue(width);
    if ((!XAxis.FlipCoordinates && right > psRight.X) || (XAxis.FlipCoordinates && right < psRight.X)) {
      rightExtension = new Point2D(right, psRight.Y);
    }

    if (leftExtension.HasValue || rightExtension.HasValue) {
      // Make the extended series.
      LeftRightExtendedPointSeries seriesExtended = new LeftRightExtendedPointSeries(series, leftExtension, rightExtension);
      // The index range keeps the original start but counts to the extended length so the added
      // points are included.
      RenderPassData extendedRenderPassData = new RenderPassData(
          new IndexRange(renderPassData.PointRange.Min, seriesExtended.Count),
          renderPassData.XCoordinateCalculator,
          renderPassData.YCoordinateCalculator,
          seriesExtended, renderPassData.TransformationStrategy);

      // Draw with the new data size.
      CurrentRenderPassData = extendedRenderPassData;
      // CurrentRenderPassData is swapped in before the base draw and restored afterward, so
      // anything reading it during this draw sees the extended points.
      base.InternalDraw(renderContext, extendedRenderPassData);

      CurrentRenderPassData = renderPassData;
    }
    else {
      // No changes needed.
      base.InternalDraw(renderContext, renderPassData);
    }
  }
}

/// <summary>
/// An <see cref="IPointSeries"/> with left and right point extensions.
/// </summary>
internal class LeftRightExtendedPointSeries
  : Point2DSeries
{
  /// <summary>
  /// Points are added in order: left extension, then all original points, then right extension.
  /// With 10 points and both extensions, the capacity and count are both 12.
  /// </summary>
  public LeftRightExtendedPointSeries(IPointSeries series, Point2D? leftExtension, Point2D? rightExtension)
      : base(series.Count + (leftExtension.HasValue ? 1 : 0) + (rightExtension.HasValue  ? 1 : 0))
  {
    if (leftExtension.HasValue) {
      Add(leftExtension.Value);
    }
    for (int i = 0; i < series.Count; ++i) {
      Add((Point2D)series[i]);
    }
    if (rightExtension.HasValue) {
      Add(rightExtension.Value);
    }
  }
}
