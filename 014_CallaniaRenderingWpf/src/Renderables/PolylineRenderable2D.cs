using System.Collections.Generic;
using System.Windows;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Renderable holding a polyline drawig contiguous lines of alternating
    /// endpoints given by a list i.e. { x1,y1, x2,y2, ... } will draw  (x1,y1)-(x2,y2), ... line
    /// </summary>
    public class PolylineRenderable2D : PathRenderable2DBase
    {
        /// <summary>
        /// Points (polygon) of alternating x,y coordinates
        /// </summary>
        public IList<Point> Points { get; }

        /// <summary>
        /// Creates an <see cref="PolylineRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="points">Points (polygon) of alternating x,y coordinates</param>
        public PolylineRenderable2D(Pen pen, IList<Point> points)
            : base(pen)
        {            
            // The list is stored by reference; consecutive points are joined, so n points give n-1
            // segments.
            Points = points;
        }
        
        /// <inheritdoc />
        public override void Render2D(IRenderer2D renderer)
        {
            // The whole list goes to the renderer in one call, unlike the pairwise line
            // renderables.
            renderer.DrawPolyline(Pen, Points);
        }
    }

    
    /// <summary>
    /// Renderable holding a polyline drawig contiguous lines of alternating
    /// endpoints given by a list i.e. { x1,y1, x2,y2, ... } will draw  (x1,y1)-(x2,y2), ... line
    /// </summary>
    public class PolylineRenderable2DF : PathRenderable2DBase
    {
        /// <summary>
        /// Points (polygon) of alternating x,y coordinates
        /// </summary>
        public IList<System.Drawing.PointF> Points { get; }

        /// <summary>
        /// Creates an <see cref="PolylineRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="points">Points (polygon) of alternating x,y coordinates</param>
        public PolylineRenderable2DF(Pen pen, IList<System.Drawing.PointF> points)
            : base(pen)
        {            
            // The list is stored by reference; consecutive points are joined.
            Points = points;
        }
        
        /// <inheritdoc />
        public override void Render2D(IRenderer2D renderer)
        {
            // The point list is handed to the renderer in a single call.
            renderer.DrawPolyline(Pen, Points);
        }
    }    
}
