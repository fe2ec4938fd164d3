/*
 * Implements the 2D renderer with a System.Drawing Graphics bound to a caller-supplied Bitmap.
 * Each draw, measure, clip and transform call first increments a counter in UsageInfo, then
 * resolves its pens, brushes, fonts and formats through the GdiObjectCache and forwards to
 * Graphics. BeginFrame must run before any of these calls, because they dereference UsageInfo.
 * EndFrame disposes all cached GDI+ objects, so each lives for a single frame. Dispose releases
 * the cache and the Graphics but leaves the Bitmap to its owner.
 */
namespace Callania.Rendering.Wpf.Gdi;

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using Base;
using Base.Extensions;
using Base.Path;
using WpfBrush = Callania.Rendering.Wpf.Base.Brush;
using WpfFont = Callania.Rendering.Wpf.Base.Font;
using WpfTextFormat = Callania.Rendering.Wpf.Base.TextFormat;
using WpfPen = Callania.Rendering.Wpf.Base.Pen;
using WpfPath = Callania.Rendering.Wpf.Base.Path.Path;
using Matrix = System.Windows.Media.Matrix;
using Size = System.Windows.Size;
using Point = System.Windows.Point;

/// <summary>
/// System.Drawing 2D renderer
/// </summary>
public class GdiRenderer2D : IRenderer2D
{
    public GdiRenderer2D(Bitmap bitmap, Size viewportSize, bool alwaysFlattenPaths)
    {
        AlwaysFlattenPaths = alwaysFlattenPaths;

        Bitmap = bitmap;
        ViewportSize = viewportSize;
        // Graphics draws straight into the bitmap's pixels; antialiasing starts on and can be
        // changed through AntialiasingEnabled.
        Graphics = Graphics.FromImage(bitmap);
        Graphics.SmoothingMode = SmoothingMode.AntiAlias;

        Cache = new GdiObjectCache();
    }

    public Bitmap Bitmap { get; }

    public Size ViewportSize { get; }

    /// <summary>
    /// Read by DrawPath and FillPath and fixed for the renderer's lifetime.
    /// </summary>
    public bool AlwaysFlattenPaths { get; }
    public Graphics Graphics { get; }
    public GdiObjectCache Cache { get; }

    public Renderer2DUsageInfo? UsageInfo { get; set; }

    public void BeginFrame()
    {
        // An existing UsageInfo is kept, so its counts accumulate across frames; a fresh one is
        // created only when the property is null.
        if (UsageInfo != null)
        {
            return;
        }

        UsageInfo = new Renderer2DUsageInfo();
    }

    public void EndFrame()
    {
        // Disposes and drops every pen, brush, font and format converted during the frame; the
        // next frame converts them again on first use.
        Cache.Clear();
    }

    public bool AntialiasingEnabled
    {
        get => Graphics.SmoothingMode == SmoothingMode.AntiAlias;
        // Any mode other than AntiAlias, such as HighQuality, reads back as false.
        set => Graphics.SmoothingMode = value ? SmoothingMode.AntiAlias : SmoothingMode.None;
    }
    
    public System.Windows.Media.TextRenderingMode TextRenderingMode
    {
        get => Graphics.TextRenderingHint.ToWpf();
        set => Graphics.TextRenderingHint = value.ToGdi();
    }

    private Matrix _renderTransform;
    public Matrix RenderTransform
    {
        get => _renderTransform;
        set
        {
            // Assigning an equal matrix neither counts a call nor touches Graphics.Transform.
            if (value == _renderTransform)
            {
                return;
            }

            UsageInfo.SetRenderTransformCalls++;
            _renderTransform = value;
            // The new transform applies to every later draw on this Graphics.
            Graphics.Transform = _renderTransform.ToGdi();
        }
    }

    public void Clear(System.Windows.Media.Color color)
    {
        UsageInfo.ClearCalls++;

        Graphics.Clear(color.ToGdi());
    }

    public void DrawLine(WpfPen pen, Point p1, Point p2)
    {
        UsageInfo.DrawLineCalls++;

        // Cache[pen] builds the GDI+ pen on its first use in a frame and reuses it for the rest of
        // that frame.
        Graphics.DrawLine(Cache[pen], p1.ToGdi(), p2.ToGdi());
    }

    public void DrawLine(WpfPen pen, System.Drawing.PointF p1, System.Drawing.PointF p2)
    {
        UsageInfo.DrawLineCalls++;

        Graphics.DrawLine(Cache[pen], p1, p2);
    }

    public void DrawLine(WpfPen pen, double x1, double y1, double x2, double y2)
    {
        UsageInfo.DrawLineCalls++;

        Graphics.DrawLine(Cache[pen], (float)x1, (float)y1, (float)x2, (float)y2);
    }

    public void DrawLine(WpfPen pen, float x1, float y1, float x2, float y2)
    {
        UsageInfo.DrawLineCalls++;

        Graphics.DrawLine(Cache[pen], x1, y1, x2, y2);
    }

    public void DrawPolyline(WpfPen pen, IList<Point> points)
    {
        UsageInfo.DrawPolylineCalls++;
        // The point count is added to a running total across calls.
        UsageInfo.DrawPolylinePoints += points.Count;

        Graphics.DrawLines(Cache[pen], points.ToGdi());
    }

    public void DrawPolyline(WpfPen pen, IList<System.Drawing.PointF> points)
    {
        UsageInfo.DrawPolylineCalls++;
        UsageInfo.DrawPolylinePoints += points.Count;

        // An array is passed through as is; any other list is first copied into a new array.
        var gdiPoints = points as System.Drawing.PointF[] ?? points.ToArray();

        Graphics.DrawLines(Cache[pen], gdiPoints);
    }

    public void DrawRect(WpfPen pen, Rect rect)
    {
        UsageInfo.DrawRectCalls++;

        // Doubles are narrowed to float, the precision that GDI+ takes.
        Graphics.DrawRectangle(Cache[pen], (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
    }

    public void DrawRect(WpfPen pen, System.Drawing.RectangleF rect)
    {
        UsageInfo.DrawRectCalls++;

        Graphics.DrawRectangle(Cache[pen], rect.X, rect.Y, rect.Width, rect.Height);
    }

    public void FillRect(WpfBrush brush, Rect rect)
    {
        UsageInfo.FillRectCalls++;

        Graphics.FillRectangle(Cache[brush], (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
    }

    public void FillRect(WpfBrush brush, System.Drawing.RectangleF rect)
    {
        UsageInfo.FillRectCalls++;

        Graphics.FillRectangle(Cache[brush], rect.X, rect.Y, rect.Width, rect.Height);
    }

    public void DrawEllipse(WpfPen pen, Rect rect)
    {
        UsageInfo.DrawEllipseCalls++;

        Graphics.DrawEllipse(Cache[pen], (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
    }

    public void DrawEllipse(WpfPen pen, System.Drawing.RectangleF rect)
    {
        UsageInfo.DrawEllipseCalls++;

        Graphics.DrawEllipse(Cache[pen], rect.X, rect.Y, rect.Width, rect.Height);
    }

    public void FillEllipse(WpfBrush brush, Rect rect)
    {
        UsageInfo.FillEllipseCalls++;

        Graphics.FillEllipse(Cache[brush], (float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
    }

    public void FillEllipse(WpfBrush brush, System.Drawing.RectangleF rect)
    {
        UsageInfo.FillEllipseCalls++;

        Graphics.FillEllipse(Cache[brush], rect.X, rect.Y, rect.Width, rect.Height);
    }

    public void DrawPath(WpfPen pen, WpfPath path)
    {
        UsageInfo.DrawPathCalls++;

        // The GDI+ path is built for each call and disposed on return, so paths are never cached.
        using var gdiPath = path.ToGdi(true);

        if (AlwaysFlattenPaths)
        {
            // Flatten replaces curves with line segments before drawing.
            gdiPath.Flatten();
        }

        Graphics.DrawPath(Cache[pen], gdiPath);
    }

    public void FillPath(WpfBrush brush, WpfPath path)
    {
        UsageInfo.FillPathCalls++;

        using var gdiPath = path.ToGdi(false);

        if (AlwaysFlattenPaths)
        {
            gdiPath.Flatten();
        }

        Graphics.FillPath(Cache[brush], gdiPath);
    }

    public void DrawText(WpfBrush brush, Point p, string text, WpfFont font, WpfTextFormat? textFormat = null)
    {
        UsageInfo.DrawTextCalls++;

        // A null text format passes a null StringFormat, so GDI+ uses its default layout.
        Graphics.DrawString(text, Cache[font], Cache[brush], (float)p.X, (float)p.Y,
            textFormat != null ? Cache[textFormat] : null);
    }

    public void DrawText(WpfBrush brush, System.Drawing.PointF p, string text, WpfFont font, WpfTextFormat? textFormat = null)
    {
        UsageInfo.DrawTextCalls++;

        Graphics.DrawString(text, Cache[font], Cache[brush], p, textFormat != null ? Cache[textFormat] : null);
    }

    public void DrawText(WpfBrush brush, Rect rect, string text, WpfFont font, WpfTextFormat? textFormat = null)
    {
        UsageInfo.DrawTextCalls++;

        Graphics.DrawString(text, Cache[font], Cache[brush], rect.ToGdi(), textFormat != null ? Cache[textFormat] : null);
    }
    
    public void DrawText(WpfBrush brush, System.Drawing.RectangleF rect, string text, WpfFont font, WpfTextFormat? textFormat = null)
    {
        UsageInfo.DrawTextCalls++;

        Graphics.DrawString(text, Cache[font], Cache[brush], rect, textFormat != null ? Cache[textFormat] : null);
    }

    public Size MeasureText(string text, WpfFont font, WpfTextFormat? textFormat = null)
    {
        UsageInfo.MeasureTextCalls++;

        // With an origin point, the text is measured without wrapping; the overload below wraps it
        // to the rectangle's size.
        return Graphics.MeasureString(text, Cache[font], default(PointF), textFormat != null ? Cache[textFormat] : null).ToWpf();
    }
    
    public Size MeasureText(Rect rect, string text, WpfFont font, WpfTextFormat? textFormat = null)
    {
        UsageInfo.MeasureTextCalls++;

        return Graphics.MeasureString(text, Cache[font], rect.ToGdi().Size, textFormat != null ? Cache[textFormat] : null).ToWpf();
    }

    public void SetClip(Rect rect)
    {
        UsageInfo.SetClipCalls++;

        // Each SetClip replaces the previous clip rather than intersecting with it; ResetClip
        // removes the clip.
        Graphics.SetClip(rect.ToGdi());
    }
    
    public void SetClip(System.Drawing.RectangleF rect)
    {
        UsageInfo.SetClipCalls++;

        Graphics.SetClip(rect);
    }
    
    public void ResetClip()
    {
        UsageInfo.ResetClipCalls++;

        Graphics.ResetClip();
    }

    public void Dispose()
    {
        // Releases the cached GDI+ objects and the Graphics; the Bitmap stays with whoever passed
        // it in.
        Cache.Dispose();
        Graphics.Dispose();
    }
}
