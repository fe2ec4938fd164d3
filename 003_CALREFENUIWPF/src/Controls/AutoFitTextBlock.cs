/*
 * Draws Text scaled to fill the control. The text is measured at a fixed size of 99 and scaled by
 * the smaller of the width and height ratios. It is then centred vertically and placed
 * horizontally by TextAlignment. When a Roboto family is in use and the text must grow, glyph
 * outlines are filled instead, using a cached System.Drawing family from GetRobotoFont converted
 * by ConvertToPathGeometry.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using CALREFEN.Common.Logging;
using Point = System.Windows.Point;

namespace CALREFEN.UI.WPF.Controls;

public class AutoFitTextBlock : ContentControl
{
  public static readonly DependencyProperty TextProperty =
    DependencyProperty.Register("Text", typeof(string), typeof(AutoFitTextBlock),
      new FrameworkPropertyMetadata
      (null, FrameworkPropertyMetadataOptions.AffectsRender));

  public static readonly DependencyProperty TextAlignmentProperty =
    DependencyProperty.Register("TextAlignment", typeof(System.Windows.TextAlignment),
      typeof(AutoFitTextBlock),
      new PropertyMetadata(TextAlignment.Left));

  public static readonly DependencyProperty StrikethroughProperty =
    DependencyProperty.Register("Strikethrough", typeof(bool), typeof(AutoFitTextBlock),
      new PropertyMetadata(false));

  public string Text
  {
    get => (string)GetValue(TextProperty);
    set => SetValue(TextProperty, value);
  }

  public System.Windows.TextAlignment TextAlignment
  {
    get => (System.Windows.TextAlignment)GetValue(TextAlignmentProperty);
    set => SetValue(TextAlignmentProperty, value);
  }

  public bool Strikethrough
  {
    get => (bool)GetValue(StrikethroughProperty);
    set => SetValue(StrikethroughProperty, value);
  }

  protected override void OnRender(DrawingContext drawingContext)
  {
    // Nothing is drawn while Text is null or before layout gives a size, since a zero size makes
    // the ratio zero.
    if (Text == null || ActualWidth == 0 || ActualHeight == 0)
      return;

    Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
    // Size 99 only fixes the proportions; the drawn size comes from the scale below.
    FormattedText formattedText = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 99, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);

    if (Strikethrough)
    {
      formattedText.SetTextDecorations(new TextDecorationCollection { TextDecorations.Strikethrough });
    }

    // Zero width or height, as empty text gives, would divide by zero below.
    if (formattedText.Width == 0 || formattedText.Height == 0)
      return;

    double ratioX = ActualWidth / formattedText.Width;
    double ratioY = ActualHeight / formattedText.Height;
    // Example: a 200 by 50 control and text measuring 300 by 100 give ratios 0.667 and 0.5, so
    // ratio 0.5 and the text draws 150 by 50.
    double ratio = System.Math.Min(ratioX, ratioY);

    // The outline path is used only when enlarging; otherwise, or if no Roboto family is found,
    // the scaled FormattedText below is drawn.
    if (FontFamily.Source != null && FontFamily.Source.EndsWith("Roboto") && ratio > 1)
    {
      System.Drawing.FontFamily robotoFont = GetRobotoFont();

      if (robotoFont != null)
      {
        System.Drawing.Drawing2D.GraphicsPath grPath = new System.Drawing.Drawing2D.GraphicsPath();
        grPath.AddString(Text, robotoFont, (int)(Strikethrough ? System.Drawing.FontStyle.Strikeout : System.Drawing.FontStyle.Regular), (float)(99 * ratio), new System.Drawing.PointF(), new StringFormat());

        PathGeometry pg = ConvertToPathGeometry(grPath, false);

        double goodWidth = formattedText.Width * ratio;
        // resizingFactor makes the outline's bounds plus the scaled overhangs match the width the
        // FormattedText would have at this ratio.
        double resizingFactor = goodWidth / (pg.Bounds.Width + (formattedText.OverhangLeading + formattedText.OverhangTrailing) * ratio);

        pg.Transform = new TranslateTransform((-pg.Bounds.Left + formattedText.OverhangLeading * ratio) * resizingFactor, (ActualHeight - formattedText.Height * ratio * resizingFactor) / 2);
        pg.Freeze();

        drawingContext.PushTransform(new ScaleTransform(resizingFactor, resizingFactor));
        drawingContext.DrawGeometry(Foreground, null, pg);
        drawingContext.Pop();
        return;
      }
    }

    drawingContext.PushTransform(new ScaleTransform(ratio, ratio));
    double leftMargin = 0;
    // Offsets are given inside the scale transform, so pixel gaps are divided by ratio; in the
    // example, Center gives (200 - 150) / 2 / 0.5 = 50 units, 25 pixels on screen.
    switch (TextAlignment)
    {
      case System.Windows.TextAlignment.Right:
        leftMargin = ((ActualWidth - formattedText.Width * ratio) / ratio);
        break;
      case System.Windows.TextAlignment.Center:
        leftMargin = ((ActualWidth - formattedText.Width * ratio) / 2 / ratio);
        break;
      default:
        leftMargin = 0;
        break;
    }

    drawingContext.DrawText(formattedText, new Point(leftMargin, (ActualHeight - formattedText.Height * ratio) / 2 / ratio));
    drawingContext.Pop();
  }

  /// <summary>
  /// Shared by all instances: _robotoFont caches the family from the first lookup and _noRoboto
  /// records that none was found, so later calls skip the search.
  /// </summary>
  private static System.Drawing.FontFamily? _robotoFont;
  private static bool _noRoboto;

  /// <summary>
  /// Searches installed families for one named Roboto, then the font file embedded as an
  /// application resource.
  /// </summary>
  private static System.Drawing.FontFamily? GetRobotoFont()
  {
    if (_noRoboto)
      return null;

    if (_robotoFont == null)
    {
      _robotoFont = System.Drawing.FontFamily.Families.FirstOrDefault(x => x.Name == "Roboto");
      if (_robotoFont == null)
      {
        // Try to load the font from the application resource
        StreamResourceInfo resourceStream = System.Windows.Application.GetResourceStream(new Uri("/CALREFEN.UI.WPF;component/Resources/Fonts/Roboto/Roboto-Regular.ttf", UriKind.Relative));

        if (resourceStream != null)
        {
          using (MemoryStream ms = new MemoryStream())
          {
            resourceStream.Stream.CopyTo(ms);
            byte[] fontData = ms.ToArray();
            IntPtr fontDataPtr = Marshal.AllocHGlobal(fontData.Length);
            Marshal.Copy(fontData, 0, fontDataPtr, fontData.Length);

            PrivateFontCollection privateFonts = new PrivateFontCollection();
            privateFonts.AddMemoryFont(fontDataPtr, fontData.Length);
            // The memory stays allocated while the family is kept for later use; it is released
            // only when no family was found.
            _robotoFont = privateFonts.Families.FirstOrDefault();
            if (_robotoFont == null)
              Marshal.FreeHGlobal(fontDataPtr);
          }
        }
      }

      _noRoboto = _robotoFont == null;
    }

    return _robotoFont;
  }

  /// <summary>
  /// Each GDI+ subpath becomes one PathFigure from its first point, and each run of same-type
  /// points becomes line or Bezier segments; stroked sets their IsStroked flag.
  /// </summary>
  private static PathGeometry ConvertToPathGeometry(GraphicsPath graphicsPath, bool stroked)
  {
    PathGeometry pathGeometry = new PathGeometry();
    var graphicsPathIterator = new GraphicsPathIterator(graphicsPath);
    graphicsPathIterator.Rewind();

    int startIndex, endIndex;
    bool isClosed;

    var pathPoints = graphicsPath.PathPoints;

    while (graphicsPathIterator.NextSubpath(out startIndex, out endIndex, out isClosed) > 0)
    {
      var pathFigure = new PathFigure { StartPoint = ConvertToPoint(pathPoints[startIndex]), IsClosed = isClosed };
      byte type;
      while (graphicsPathIterator.NextPathType(out type, out startIndex, out endIndex) > 0)
      {
        // The low three bits hold the point type; higher bits carry flags such as the close
        // marker, already read as isClosed.
        var pathPointType = (PathPointType)(type & 0x07);
        switch (pathPointType)
        {
          case PathPointType.Line:
            // The run's first point is where the figure already stands, so only the points after
            // it are added.
            pathFigure.Segments.Add(new PolyLineSegment(pathPoints.Skip(startIndex + 1).Take(endIndex - startIndex).Select(ConvertToPoint), stroked));
            break;
          case PathPointType.Bezier:
            // Each cubic Bezier takes three points after the current one, two control points and
            // the end, hence the step of 3.
            for (int index = startIndex + 1; index <= endIndex; index += 3)
            {
              pathFigure.Segments.Add(new BezierSegment(ConvertToPoint(pathPoints[index]), ConvertToPoint(pathPoints[index + 1]), ConvertToPoint(pathPoints[index + 2]), stroked));
            }

            break;
          default:
            Logger.Warning($"Path '{type}' type not supported yet.");
            break;
        }
      }

      pathGeometry.Figures.Add(pathFigure);
    }

    return pathGeometry;
  }

  private static Point ConvertToPoint(PointF pointF)
  {
    return new Point(pointF.X, pointF.Y);
  }
}
