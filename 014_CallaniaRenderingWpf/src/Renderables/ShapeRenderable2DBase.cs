using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Base class for shape renderables
    /// </summary>
    public abstract class ShapeRenderable2DBase : PathRenderable2DBase
    {
        /// <summary>
        /// Brush to fill with
        /// </summary>
        public Brush Brush { get; }

        /// <summary>
        /// Either the pen or the brush may be null; derived Render2D methods skip the null one.
        /// </summary>
        protected ShapeRenderable2DBase(Pen pen, Brush brush)
            : base(pen)
        {
            Brush = brush;
        }
        
    }
}
