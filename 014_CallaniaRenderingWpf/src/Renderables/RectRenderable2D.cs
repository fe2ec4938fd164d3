using System.Windows;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Class holding a simple renderable rectangle in 2D
    /// </summary>
    public class RectRenderable2D : ShapeRenderable2DBase
    {
        /// <summary>
        /// Rectangle to draw
        /// </summary>
        public Rect Rect { get; }

        /// <summary>
        /// Creates an <see cref="RectRenderable2D"/> with given pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="rect">Rectangle to draw</param>
        public RectRenderable2D(Pen pen, Rect rect)
            : this(pen,  null, rect)
        {

        }

        /// <summary>
        /// Creates an <see cref="RectRenderable2D"/> with given brush.
        /// </summary>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rectangle to draw</param>
        public RectRenderable2D(Brush brush, Rect rect)
            : this(null, brush, rect)
        {

        }

        /// <summary>
        /// Creates an <see cref="RectRenderable2D"/> with given brush and pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rectangle to draw</param>
        public RectRenderable2D(Pen pen, Brush brush, Rect rect)
            : base(pen, brush)
        {
            // Either the pen or the brush may be null; Render2D draws only the non-null parts.
            Rect = rect;
        }
        
        /// <summary>
        /// Render you 2d gemoetry using given render enging
        /// </summary>
        /// <param name="renderer">Render engine to use</param>
        public override void Render2D(IRenderer2D renderer)
        {
            // Filling before stroking keeps the border visible over the fill.
            if (Brush != null) renderer.FillRect(Brush, Rect);
            if (Pen != null) renderer.DrawRect(Pen, Rect);
        }
    }    
    
    /// <inheritdoc />
    public class RectRenderable2DF : ShapeRenderable2DBase
    {
        /// <summary>
        /// Rectangle to draw
        /// </summary>
        public System.Drawing.RectangleF Rect { get; }

        /// <summary>
        /// Creates an <see cref="RectRenderable2DF"/> with given pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="rect">Rectangle to draw</param>
        public RectRenderable2DF(Pen pen, System.Drawing.RectangleF rect)
            : this(pen,  null, rect)
        {
        }

        /// <summary>
        /// Creates an <see cref="RectRenderable2DF"/> with given brush.
        /// </summary>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rectangle to draw</param>
        public RectRenderable2DF(Brush brush, System.Drawing.RectangleF rect)
            : this(null, brush, rect)
        {
        }

        /// <summary>
        /// Creates an <see cref="RectRenderable2DF"/> with given brush and pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="rect">Rectangle to draw</param>
        public RectRenderable2DF(Pen pen, Brush brush, System.Drawing.RectangleF rect)
            : base(pen, brush)
        {
            // Either the pen or the brush may be null.
            Rect = rect;
        }
        
        /// <summary>
        /// Render you 2d gemoetry using given render enging
        /// </summary>
        /// <param name="renderer">Render engine to use</param>
        public override void Render2D(IRenderer2D renderer)
        {
            // The fill is drawn first and the border over it.
            if (Brush != null) renderer.FillRect(Brush, Rect);
            if (Pen != null) renderer.DrawRect(Pen, Rect);
        }
    }   
}
