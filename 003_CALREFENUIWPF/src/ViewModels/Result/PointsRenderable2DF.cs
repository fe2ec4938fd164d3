/*
 * Draws each position as a filled circle of diameter Size in the given brush, centered on that
 * position. With Size 4, a point at (10, 10) fills the rectangle that starts at (8, 8) and
 * measures 4 by 4.
 */
using System.Drawing;
using Callania.Rendering.Wpf.Base;
using Brush = Callania.Rendering.Wpf.Base.Brush;
using PointF = System.Drawing.PointF;

namespace CALREFEN.UI.WPF.ViewModels.Result;

public class PointsRenderable2DF : IRenderable2D
{
    public Brush Brush { get; }
    public float Size { get; }
    public IList<PointF> Positions { get; }

    public PointsRenderable2DF(Brush brush, float size, IList<PointF> positions)
    {
        Brush = brush;
        Size = size;
        Positions = positions;
    }
    public void Render2D(IRenderer2D renderer)
    {
        var s = Size / 2f;
        foreach (var position in Positions)
        {
            renderer.FillEllipse(Brush,new RectangleF(position.X-s,position.Y-s,Size,Size));
        }
    }
}
