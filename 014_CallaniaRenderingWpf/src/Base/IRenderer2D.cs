/*
 * Drawing contract a 2D backend implements: frame bracketing, antialiasing, text-rendering and
 * transform state, clearing, lines, polylines, rectangles, ellipses, paths, text drawing and
 * measuring, and rectangular clipping. Most operations are overloaded for WPF double-based points
 * and rectangles and for System.Drawing float-based ones, so callers need not convert. WinRect and
 * WinRectF alias the same System.Windows.Rect type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Callania.Rendering.Wpf.Base.Path;
using Callania.Rendering.Wpf.Base.Extensions;
using WinRect = System.Windows.Rect;
using WinMatrix = System.Windows.Media.Matrix;
using WinPoint = System.Windows.Point;
using WinRectF = System.Windows.Rect;
using WinSize = System.Windows.Size;
using WinColor = System.Windows.Media.Color;
using WinTextRenderingMode = System.Windows.Media.TextRenderingMode;

namespace Callania.Rendering.Wpf.Base;

public interface IRenderer2D : IDisposable
{
    public Renderer2DUsageInfo UsageInfo { get; set; }

    public void BeginFrame();

    public void EndFrame();

    #region State

    public bool AntialiasingEnabled { get; set; }

    public WinTextRenderingMode TextRenderingMode { get; set; }

    public WinMatrix RenderTransform { get; set; }

    #endregion

    #region Canvas

    public void Clear(WinColor color);

    #endregion

    #region Primitives

    // lines

    public void DrawLine(Pen pen, WinPoint p1, WinPoint p2);

    public void DrawLine(Pen pen, PointF p1, PointF p2);

    /// <summary>
    /// Coordinate overloads for double and float values, matching the point overloads above.
    /// </summary>
    public void DrawLine(Pen pen, double x1, double y1, double x2, double y2);

    public void DrawLine(Pen pen, float x1, float y1, float x2, float y2);

    public void DrawPolyline(Pen pen, IList<WinPoint> points);

    public void DrawPolyline(Pen pen, IList<PointF> points);

    // rectangles

    public void DrawRect(Pen pen, WinRectF rect);

    public void DrawRect(Pen pen, RectangleF rect);

    public void FillRect(Brush brush, WinRectF rect);

    public void FillRect(Brush brush, RectangleF rect);

    // ellipses

    public void DrawEllipse(Pen pen, WinRectF rect);

    public void DrawEllipse(Pen pen, RectangleF rect);

    public void FillEllipse(Brush brush, WinRectF rect);

    public void FillEllipse(Brush brush, RectangleF rect);

    // paths

    public void DrawPath(Pen pen, Path.Path path);

    /// <summary>
    /// The type is written Path.Path because a bare Path here names the
    /// Callania.Rendering.Wpf.Base.Path namespace.
    /// </summary>
    public void FillPath(Brush brush, Path.Path path);

    #endregion

    #region Text

    /// <summary>
    /// The optional textFormat defaults to null in each text overload.
    /// </summary>
    public void DrawText(Brush brush, WinPoint p, string text, Font font, TextFormat textFormat = null);

    public void DrawText(Brush brush, PointF p, string text, Font font, TextFormat textFormat = null);

    public void DrawText(Brush brush, WinRect rect, string text, Font font, TextFormat textFormat = null);

    public void DrawText(Brush brush, RectangleF rect, string text, Font font, TextFormat textFormat = null);

    /// <summary>
    /// Returns the text's size as a WPF Size; the second overload also takes a layout rectangle.
    /// </summary>
    public WinSize MeasureText(string text, Font font, TextFormat textFormat = null);

    public WinSize MeasureText(WinRect rect, string text, Font font, TextFormat textFormat = null);

    #endregion

    #region Clipping

    /// <summary>
    /// Clipping is set from a rectangle in either coordinate type and removed with ResetClip.
    /// </summary>
    public void SetClip(WinRect rect);

    public void SetClip(RectangleF rect);

    public void ResetClip();

    #endregion
}
