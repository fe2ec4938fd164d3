using System;
using System.Windows;
using System.Windows.Media;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Common.Extensions;
using Abt.Controls.SciChart.Numerics;
using Abt.Controls.SciChart.Rendering.Common;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries.Areas;
using Abt.Controls.SciChart.Model.DataSeries;

namespace CALREFEN.UI.WPF.ResultView
{
  using Math = System.Math;

  /// <summary>
  /// Defines a series which appears as a fast columns chart, drawing falling columns with separate colors.
  /// </summary>
  public class FastColumnRenderableSeriesExt : FastColumnRenderableSeries
  {

    /// <summary>
    /// Changing either colour invalidates the parent surface so the chart redraws.
    /// </summary>
    public static readonly DependencyProperty NegativeColorProperty = DependencyProperty.Register("NegativeColor", typeof(Color), typeof(FastColumnRenderableSeriesExt), new PropertyMetadata(default(Color), OnInvalidateParentSurface));
    public static readonly DependencyProperty NegativeFillColorProperty = DependencyProperty.Register("NegativeFillColor", typeof (Color), typeof (FastColumnRenderableSeriesExt), new PropertyMetadata(default(Color), OnInvalidateParentSurface));

    private IBrush2D _fillBrush;
    private double[] _precalculatedPoints;

    /// <summary>
    /// Specifies the stroke Color of falling columns in a <see cref="FastColumnRenderableSeriesExt"/>
    /// </summary>
    public Color NegativeColor
    {
      get { return (Color)GetValue(NegativeColorProperty); }
      set { SetValue(NegativeColorProperty, value); }
    }

    /// <summary>
    /// Specifies the Fill Color of falling columns in a <see cref="FastColumnRenderableSeriesExt"/>
    /// </summary>
    public Color NegativeFillColor
    {
      get { return (Color) GetValue(NegativeFillColorProperty); }
      set { SetValue(NegativeFillColorProperty, value); }
    }
    
    /// <summary>
    /// Creates an instance of the <see cref="FastColumnRenderableSeriesExt"/>
    /// </summary>
    public FastColumnRenderableSeriesExt()
    {
      // This causes the control to use the style of the base type
      DefaultStyleKey = typeof (FastColumnRenderableSeries);

      // Max resampling keeps peak values when there are more points than pixels.
      this.SetCurrentValue(ResamplingModeProperty, Abt.Controls.SciChart.Numerics.ResamplingMode.Max);
    }
    
    /// <summary>
    /// Narrows the base hit result to the column body, so a hit requires the cursor to be inside
    /// the column and not merely near its X.
    /// </summary>
    public override HitTestInfo HitTest(Point rawPoint, double hitTestRadius, bool interpolate = false)
    {
      HitTestInfo nearestPoint = HitTestInfo.Empty;
      if (IsVisible)
      {
        // 1 - Find closest point by X using hitTestRadius.
        nearestPoint = base.HitTest(rawPoint, hitTestRadius, interpolate);

        // 2 - Test if the cursor is within the ranges of column body
        nearestPoint = HitTestSeriesWithBody(rawPoint, nearestPoint, hitTestRadius);
      }

      return nearestPoint;
    }

    protected override HitTestInfo HitTestInternal(Point rawPoint, double hitTestRadius, bool interpolate)
    {
      HitTestInfo nearestPoint = HitTestInfo.Empty;
      if (IsVisible)
      {
        nearestPoint = NearestHitResult(rawPoint, GetHitTestRadiusConsideringPointMarkerSize(hitTestRadius), SearchMode.Nearest);
      }
      return nearestPoint;
    }

    protected override double GetSeriesBodyWidth(HitTestInfo nearestHitPoint)
    {
      double dataPointCoord = CurrentRenderPassData.IsVerticalChart 
        ? nearestHitPoint.HitTestPoint.Y 
        : nearestHitPoint.HitTestPoint.X;
      return GetColumnWidth(nearestHitPoint.DataSeriesIndex, dataPointCoord);
    }

    /// <summary>
    /// Uses the base minimum width unless a previous point exists and widths are not uniform. The
    /// test prevDataPoint &gt; 0 requires index 2 or higher. The result is truncated to whole
    /// pixels.
    /// </summary>
    private int GetColumnWidth(int dataPointIndex, double dataPointXCoord)
    {
      double columnWidth = _minColumnWidth;

      // Value based width
      int prevDataPoint = dataPointIndex - 1;
      if (prevDataPoint > 0 && !UseUniformWidth)
      {
        var x1Data = (IComparable) this.DataSeries.YValues[prevDataPoint];
        // The previous X is used only if its Y value maps to a coordinate that is not NaN.
        if (!Double.IsNaN(this.CurrentRenderPassData.YCoordinateCalculator.GetCoordinate(x1Data.ToDouble())))
        {
          var x1 = !this.XAxis.IsCategoryAxis ? (IComparable)this.DataSeries.XValues[prevDataPoint] : prevDataPoint;
          var prevColumnCoord = this.CurrentRenderPassData.XCoordinateCalculator.GetCoordinate(x1.ToDouble());
          columnWidth = Math.Abs((dataPointXCoord - prevColumnCoord) * DataPointWidth);
        }
      }

      return (int)columnWidth;
    }

    protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
    {
      IPointSeries renderableSeriesPoints = CurrentRenderPassData.PointSeries;
      int setCount = renderableSeriesPoints.Count;

      double columnWidthPixels = GetColumnWidth(renderableSeriesPoints, renderPassData);
      if (setCount == 1)
      {
        var xCalc = renderPassData.XCoordinateCalculator;
        // A single point has no neighbour to measure against, so the width comes from one X unit
        // at that point times DataPointWidth.
        columnWidthPixels = (int)(Math.Abs(xCalc.GetCoordinate(renderableSeriesPoints[0].X - 1) - xCalc.GetCoordinate(renderableSeriesPoints[0].X)) * DataPointWidth);
      }

      int zeroY = (int)GetYZeroCoord();

      using (PenManager penManager = new PenManager(renderContext, AntiAliasing, StrokeThickness, Opacity))
      {
        // create fill brush to pass it further to DrawColumn
        if (FillBrush is SolidColorBrush)
        {
          _fillBrush = renderContext.CreateBrush(((SolidColorBrush)FillBrush).Color, Opacity);
        }
        else
        {
          _fillBrush = renderContext.CreateBrush(FillBrush, Opacity, FillBrushMappingMode);
        }
        IBrush2D negativeFillBrush = renderContext.CreateBrush(NegativeFillColor, Opacity);

        // Caching is turned on only for the column and line drawing and turned off again before
        // the pen manager is disposed.
        renderContext.SetPrimitvesCachingEnabled(true);
        // At 1 pixel or less a column has no visible body, so each point is drawn as a line.
        if (columnWidthPixels > 1)
        {
          // Draw thick columns
          DrawAsColumns(renderContext, renderableSeriesPoints, setCount, zeroY, renderPassData, columnWidthPixels, _fillBrush, negativeFillBrush, PaletteProvider, penManager);
        }
        else
        {
          // Draw as lines
          DrawAsLines(renderContext, renderableSeriesPoints, setCount, zeroY, renderPassData, PaletteProvider, penManager);
        }
        renderContext.SetPrimitvesCachingEnabled(false);
      }
    }

    private void DrawAsColumns(IRenderContext2D renderContext, IPointSeries points, int setCount, int zeroY, IRenderPassData renderPassData, double columnWidthPixels, IBrush2D fillBrush, IBrush2D fillBrush2, IPaletteProvider paletteProvider, PenManager penManager)
    {
      var pen = penManager.GetPen(SeriesColor);
      var pen2 = penManager.GetPen(NegativeColor);

      bool isVertical = renderPassData.IsVerticalChart;
      double angle = GetChartRotationAngle(renderPassData);

      double prevCenter = double.NaN;
      double columnCenterX, columnTop, columnBottom;

      // Updating _minColumnWidth based on the data points density (difference between adjacent points)
      int expectedSetSize = points.Count * 5; // we need 5 array entities per point
      int insertIndex = 0;

      if (_precalculatedPoints == null || _precalculatedPoints.Length != expectedSetSize)
      {
        // (Re)creating array
        _precalculatedPoints = new double[expectedSetSize];
      }
      double dataPointWidth = DataPointWidth;

      _minColumnWidth = columnWidthPixels;
      for (int i = 0; i < setCount; i++)
      {
        if (!GetColumnCenterTopAndBottom(i, renderPassData, zeroY, out columnCenterX, out columnTop, out columnBottom))
        {
          prevCenter = double.NaN;
          continue;
        }

        double halfColumnWidthPixels = columnWidthPixels;
        // The first point after a gap has no previous centre, so its width comes from the next
        // point, provided that point has a Y value.
        if (double.IsNaN(prevCenter))
        {
          // We can get inaccurate width if the point is the first one and the following point isn't drawn (is too close).
          // In this case we're looking for the nearest valid point to take columnWidth as distance*this.DataPointWidth.
          int p = i + 1;
          if (p < setCount && !double.IsNaN(points[p].Y))
          {
            halfColumnWidthPixels = (renderPassData.XCoordinateCalculator.GetCoordinate(points[p].X) - columnCenterX) * dataPointWidth;
          }
        }
        else
        {
          // Based on current point and previous one
          halfColumnWidthPixels = (columnCenterX - prevCenter) * dataPointWidth;
        }

        // Updating minimal column width, if applicable
        if (halfColumnWidthPixels < _minColumnWidth)
          _minColumnWidth = halfColumnWidthPixels;

        prevCenter = columnCenterX;

        // Cheching for possible overflows (for better precision and stability/ to avoid fillrect errors)
        halfColumnWidthPixels /= 2;
        // Points that would overflow an int pixel are skipped, so the buffer can hold fewer
        // entries than there are points.
        if (columnCenterX + halfColumnWidthPixels > int.MaxValue || columnTop > int.MaxValue) // As columnBottom is less than columnTop, there's no need in checking it too
        {
          continue;
        }

        // Updating cached points array
        _precalculatedPoints[insertIndex++] = i;
        _precalculatedPoints[insertIndex++] = columnCenterX;
        _precalculatedPoints[insertIndex++] = columnTop;
        _precalculatedPoints[insertIndex++] = columnBottom;
        _precalculatedPoints[insertIndex++] = halfColumnWidthPixels;
      }

      // With the new _minColumnWidth left and right boundaries need to be recalculated
      double columnWidth2 = _minColumnWidth/2;

      double left;
      double right;
      bool useUniformWidth = UseUniformWidth;
      // Each buffered entry starts with the index of its point, so the palette is queried for
      // the point whose column is drawn.
      for (int i = 0, j = 0; i < setCount && j < insertIndex; i++, j++)
      {
        IPoint point = points[(int)_precalculatedPoints[j++]];

        //we do that in GetColumnCenterTopAndBottom. However, part of that calculations might be heavy, which is why we do it manually
        columnCenterX = _precalculatedPoints[j++];
        columnTop = _precalculatedPoints[j++];
        columnBottom = _precalculatedPoints[j++];

        // With uniform width, every column uses half of the smallest width found in the first
        // pass.
        if (!useUniformWidth)
        {
          // this is important for desnity based column widths - left and right sizes should not be equal
          columnWidth2 = _precalculatedPoints[j];
        }

        // Draw Columns
        right = columnCenterX + columnWidth2;
        left = columnCenterX - columnWidth2;

        // Update the left, right, top, bottom for vertical chart
        var columnRight = (int) right;
        var columnLeft = (int) left;
        var top = (int) columnTop;
        var bottom = (int) columnBottom;
        
        // Top at or above bottom in pixel space (Y grows downward) is a rising column; anything
        // else uses the negative pen and fill.
        var penToUse = top <= bottom ? pen : pen2; 
        var brushToUse = top <= bottom ? fillBrush : fillBrush2; 

        if (paletteProvider != null)
        {
          var overriddenColor = paletteProvider.GetColor(this, point.X, point.Y);

          if (overriddenColor != null)
          {
            IPen2D pen3 = penManager.GetPen(overriddenColor.Value);
            using (IBrush2D fillBrush3 = renderContext.CreateBrush(overriddenColor.Value, 1.0))
            {
              renderContext.FillRectangle(fillBrush3, TransformPoint(new Point(columnLeft, top), isVertical), TransformPoint(new Point(columnRight, bottom), isVertical), angle);
              renderContext.DrawQuad(pen3, TransformPoint(new Point(columnLeft, top), isVertical), TransformPoint(new Point(columnRight, bottom), isVertical));
            }
            continue;
          }
        }

        renderContext.FillRectangle(brushToUse, TransformPoint(new Point(columnLeft, top), isVertical), TransformPoint(new Point(columnRight, bottom), isVertical), angle);
        renderContext.DrawQuad(penToUse, TransformPoint(new Point(columnLeft, top), isVertical), TransformPoint(new Point(columnRight, bottom), isVertical));
      }
    }

    protected override bool GetColumnCenterTopAndBottom(int dataPointIndex, IRenderPassData renderPassData, int zeroY, out double xCenter, out double yTop, out double yBottom)
    {
      xCenter = 0;
      yTop = 0;
      yBottom = 0;
      XyyPointSeries xyySeries = (XyyPointSeries) renderPassData.PointSeries;
      IPoint dataPoint = xyySeries[dataPointIndex];
      double y2 = xyySeries.Y1Points[dataPointIndex].Y;

      // Requires both Y values to be present and not equal, so a zero-height column is neither
      // drawn nor counted.
      bool drawnSuccessfully = !double.IsNaN(dataPoint.Y) && !double.IsNaN(y2) && Math.Abs(dataPoint.Y - y2) >= double.Epsilon;


      if (drawnSuccessfully)
      {
        xCenter = renderPassData.XCoordinateCalculator.GetCoordinate(dataPoint.X);
        yTop = renderPassData.YCoordinateCalculator.GetCoordinate(dataPoint.Y);
        yBottom = renderPassData.YCoordinateCalculator.GetCoordinate(y2);
      }

      return drawnSuccessfully;
    }

    private void DrawAsLines(IRenderContext2D renderContext, IPointSeries points, int setCount, int zeroY, IRenderPassData renderPassData, IPaletteProvider paletteProvider, PenManager penManager)
    {
      var pen = penManager.GetPen(SeriesColor);
      var pen2 = penManager.GetPen(NegativeColor);

      // In line mode, the stroke thickness serves as the minimum column width for hit testing.
      _minColumnWidth = pen.StrokeThickness;

      bool isVertical = renderPassData.IsVerticalChart;
      for (int i = 0; i < setCount; i++)
      {
        IPoint point = points[i];

        double columnCenterX, columnTop, columnBottom;
        if (!GetColumnCenterTopAndBottom(i, renderPassData, zeroY, out columnCenterX, out columnTop, out columnBottom))
          continue;

        int columnCenter = (int)columnCenterX;
        int top = (int)columnTop;
        int bottom = (int)columnBottom;

        var penToUse = top <= bottom ? pen : pen2;

        if (paletteProvider != null)
        {
          var overriddenColor = paletteProvider.GetColor(this, point.X, point.Y);

          if (overriddenColor != null)
          {
            using (IPen2D overridePen = penManager.GetPen(overriddenColor.Value))
            {
              renderContext.DrawLine(overridePen, TransformPoint(new Point(columnCenter, top), isVertical), TransformPoint(new Point(columnCenter, bottom), isVertical));
            }
            continue;
          }
        }

        renderContext.DrawLine(penToUse, TransformPoint(new Point(columnCenter, top), isVertical), TransformPoint(new Point(columnCenter, bottom), isVertical));
      }
    }
  }
}
