using System.Collections.Generic;
using System.Windows;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Renderable holding an array of lines, each line defined by two points. Lines is an 1D
    /// array holding 2D points alternating sequentally as p1,p2 (lineA) p3,p4 (lineB) ...
    /// </summary>
    public class LinesRenderable2D : PathRenderable2DBase
    {      
        /// <summary>
        /// Lines (polygon) as 1D array of 2D points sequentally coresponding as p1,p2 (lineA) p3,p4 (lineB) ....
        /// </summary>       
        public IList<Point> Lines { get; }

        /// <summary>
        /// Creates an <see cref="LinesRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="lines">Lines (polygon) as 1D array of 2D points sequentally coresponding as p1,p2 (lineA) p3,p4 (lineB) ....</param>
        public LinesRenderable2D(Pen pen, IList<Point> lines)
            : base(pen)
        {
            // Points are read in pairs, so the list must have an even count.
            Lines = lines;
        }
        
        /// <inheritdoc/>        
        public override void Render2D(IRenderer2D renderer)
        {
            // Each pair of points is a separate segment, unlike the polyline, which joins
            // consecutive points; an odd count throws on Lines[i+1].
            for (int i = 0, n = Lines.Count; i < n; i+=2)
            {
                renderer.DrawLine(Pen, Lines[i], Lines[i+1]);
            }
        }
    }

    /// <summary>
    /// Renderable holding an array of lines, each line defined by two points. Lines is an 1D
    /// array holding 2D points alternating sequentally as p1,p2 (lineA) p3,p4 (lineB) ...
    /// </summary>
    public class LinesRenderable2DF : PathRenderable2DBase
    {      
        /// <summary>
        /// Lines (polygon) as 1D array of 2D points sequentally coresponding as p1,p2 (lineA) p3,p4 (lineB) ....
        /// </summary>
        public IList<System.Drawing.PointF> Lines { get; }

        /// <summary>
        /// Creates an <see cref="LinesRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="lines">Lines (polygon) as 1D array of 2D points sequentally coresponding as p1,p2 (lineA) p3,p4 (lineB) ....</param>
        public LinesRenderable2DF(Pen pen, IList<System.Drawing.PointF> lines)
            : base(pen)
        {
            // The list is stored by reference and must hold pairs of points.
            Lines = lines;
        }

        /// <inheritdoc/>        
        public override void Render2D(IRenderer2D renderer)
        {
            // An odd count makes Lines[i+1] go out of range on the last pair.
            for (int i = 0, n = Lines.Count; i < n; i+=2)
            {
                renderer.DrawLine(Pen, Lines[i], Lines[i+1]);
            }
        }
    } 
}
