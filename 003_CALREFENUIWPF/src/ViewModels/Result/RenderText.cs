using System.Drawing.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static System.Windows.TextAlignment;

using Brush = System.Windows.Media.Brush;
using Pen = System.Windows.Media.Pen;
using Size = System.Windows.Size;

namespace CALREFEN.UI.WPF.ViewModels.Result;

using Math = System.Math;

/// <summary>
/// A single line of text, laid out once at construction; its rectangles are then used to drop
/// labels that would overlap others.
/// </summary>
public class RenderText
{
    /// <summary>
    /// Constructor will pre-render the given text on graph and calculate a collision rect.
    /// </summary>
    /// <param name="x">X position in pixels</param>
    /// <param name="y">Y position in pixels</param>
    /// <param name="fontSize">Font size in pixels.</param>
    /// <param name="margin">Space of the given background in pixels surrounding the text to avoid collision with other text. Not drawn.</param>
    /// <param name="padding">The space of the given background around the text. This is drawn on the canvas.Total space occupied is margin + padding.</param>
    /// <param name="background">Background color to render the text rect with. Leave null for no background.</param>
    public RenderText(
        Typeface typeFace,
        FlowDirection flowDirection,
        string text,
        double fontSize,
        double x,
        double y,
        Thickness margin,
        Thickness padding,
        Brush foreground,
        Brush background,
        TextAlignment textAlignment,
        VerticalAlignment verticalAlignment,
        double maxWidth)
    {
        X = x;
        Y = y;
        Background = background;

        FormattedText = new FormattedText(
            text,
            CultureInfo.CurrentCulture,
            flowDirection,
            typeFace,
            fontSize,
            foreground,
            null,
            TextFormattingMode.Display)
        {
            TextAlignment = textAlignment,
            MaxLineCount = 1,
            Trimming = TextTrimming.CharacterEllipsis
        };

        // Allow text to overhang trailing whitespace
        var contentW = FormattedText.WidthIncludingTrailingWhitespace;

        // Text is limited to one line, so this height is a single line.
        var contentH = FormattedText.Height;

        // Width left for text once both margins and paddings are taken off; with maxWidth 100,
        // margins 2 and paddings 3 it is 90.
        var maxTextWidth = maxWidth - margin.Left - margin.Right - padding.Left - padding.Right;

        // Text wider than the room left is cut off with an ellipsis; shorter text keeps its own
        // width, so the rectangles fit the text.
        FormattedText.MaxTextWidth = Math.Min(maxTextWidth, contentW);

        // Right alignment ends the text padding plus margin to the left of x; any other alignment
        // centres the text on x, with no padding or margin taken into account.
        var renderX = textAlignment == Right ?
            x - padding.Right - margin.Right - FormattedText.MaxTextWidth :
            x - FormattedText.MaxTextWidth / 2d;

        // Bottom puts the text above y, Top below y, and anything else centres it vertically on y.
        var renderY = verticalAlignment switch 
        {
            VerticalAlignment.Bottom =>
                y - contentH - padding.Bottom - margin.Bottom,
            VerticalAlignment.Top =>
                y + padding.Top + margin.Top,
            _ =>
                y - contentH / 2d
        };

        TextPos = new(renderX, renderY);

        // DrawRect is the painted background: the text plus padding.
        DrawRect = new Rect(TextPos.X - padding.Left, TextPos.Y - padding.Top,
            FormattedText.MaxTextWidth + padding.Left + padding.Right,
            contentH + padding.Top + padding.Bottom);

        // SpacingRect adds the margin around DrawRect; it is only used for collision tests and
        // never drawn.
        SpacingRect = new Rect(DrawRect.Left - margin.Left, DrawRect.Top - margin.Top,
            DrawRect.Width + margin.Left + margin.Right,
            DrawRect.Height + margin.Top + margin.Bottom);
    }

    public double X { get; private set; }

    public double Y { get; private set; }

    private Brush Background { get; }

    private FormattedText FormattedText { get; }

    private Point TextPos { get; set; }

    public Rect DrawRect { get; private set; }

    public Rect SpacingRect { get; private set; }

    public void MoveTo(double x, double y)
    {
        // Goes through MoveBy so the text position and both rectangles move together with X and Y.
        MoveBy(x - X, y - Y);
    }

    public void MoveBy(double dx, double dy)
    {
        X += dx;
        Y += dy;

        TextPos = Point.Add(TextPos, new(dx, dy));
        DrawRect = Rect.Offset(DrawRect, dx, dy);
        SpacingRect = Rect.Offset(SpacingRect, dx, dy);
    }

    public void Render(DrawingContext dc)
    {
        // Guidelines on the edges of the background snap it to whole device pixels, so the edges
        // stay sharp.
        var guides = new GuidelineSet(new[] { DrawRect.Left, DrawRect.Right },
            new[] { DrawRect.Top, DrawRect.Bottom });

        dc.PushGuidelineSet(guides);

        if (Background != null)
        {
            dc.DrawRectangle(Background, null, DrawRect);
        }

        dc.DrawText(FormattedText, TextPos);
        // Removes the guideline set pushed above; a push without a matching pop would affect
        // whatever is drawn later.
        dc.Pop();
    }

    /// <summary>
    /// Will check if the rendering of this text would collide with any of the other renders text sent in.
    /// </summary>
    public bool WillRender(List<Rect> drawRects, List<Rect> spacingRects)
    {
        // Go through already used rects to see if we are overlapping.
        if (drawRects.Any(x => x.IntersectsWith(SpacingRect)) || spacingRects.Any(x => x.IntersectsWith(DrawRect)))
        {
            return false;
        }

        // Accepted text records both rectangles so that later texts are tested against them.
        drawRects.Add(DrawRect);
        spacingRects.Add(SpacingRect);

        return true;
    }
}
