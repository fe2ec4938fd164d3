using System.Windows;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Class holding a simple renderable ellipse in 2D
    /// </summary>
    public class EllipseRenderable2D : ShapeRenderable2DBase
    {
        /// <summary>
        /// Rectangle around ellipse
        /// </summary>
        public Rect Rect { get; }

        /// <summary>
        /// Creates an <see cref="EllipseRenderable2D"/> with given pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="rect">Rect of ellipse</param>
        public EllipseRenderable2D(Pen pen, Rect rect)
            : this(pen,  null, rect)
        {

        }

        /// <summary>
        /// Creates an <see cref="EllipseRenderable2D"/> with given brush.
        /// </summary>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rect of ellipse</param>
        public EllipseRenderable2D(Brush brush, Rect rect)
            : this(null, brush, rect)
        {

        }

        /// <summary>
        /// Creates an <see cref="EllipseRenderable2D"/> with given brush and pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rect of ellipse</param>
        public EllipseRenderable2D(Pen pen, Brush brush, Rect rect)
            : base(pen, brush)
        {
            // Each overload may leave either the pen or the brush null; Render2D skips whichever
            // is null.
            Rect = rect;
        }
        
        /// <summary>
        /// Render you 2d gemoetry using given render enging
        /// </summary>
        /// <param name="renderer">Render engine to use</param>
        public override void Render2D(IRenderer2D renderer)
        {
            // The fill is drawn before the outline so the fill does not paint over the stroke.
            if (Brush != null) renderer.FillEllipse(Brush, Rect);
            if (Pen != null) renderer.DrawEllipse(Pen, Rect);
        }
    }  
    
    
    /// <inheritdoc />
    public class EllipseRenderable2DF : ShapeRenderable2DBase
    {
        /// <summary>
        /// Rectangle around ellipse
        /// </summary>
        public System.Drawing.RectangleF Rect { get; }

        /// <summary>
        /// Creates an <see cref="EllipseRenderable2DF"/> with given pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="rect">Rect of ellipse</param>
        public EllipseRenderable2DF(Pen pen, System.Drawing.RectangleF rect)
            : this(pen,  null, rect)
        {
        }

        /// <summary>
        /// Creates an <see cref="EllipseRenderable2DF"/> with given brush.
        /// </summary>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rect of ellipse</param>
        public EllipseRenderable2DF(Brush brush, System.Drawing.RectangleF rect)
            : this(null, brush, rect)
        {
        }

        /// <summary>
        /// Creates an <see cref="EllipseRenderable2DF"/> with given brush and pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rect of ellipse</param>
        public EllipseRenderable2DF(Pen pen, Brush brush, System.Drawing.RectangleF rect)
            : base(pen, brush)
        {
            // Either the pen or the brush may be null; Render2D skips the null one.
            Rect = rect;
        }
        
        /// <inheritdoc />
        public override void Render2D(IRenderer2D renderer)
        {
            // The fill is drawn first so the outline stays visible on top of it.
            if (Brush != null) renderer.FillEllipse(Brush, Rect);
            if (Pen != null) renderer.DrawEllipse(Pen, Rect);
        }
    }      
}
