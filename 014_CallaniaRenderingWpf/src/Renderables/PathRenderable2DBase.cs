using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Base abstract class for 2D path renderables
    /// </summary>
    public abstract class PathRenderable2DBase : IRenderable2D
    {
        /// <summary>
        /// Render you 2d gemoetry using given render enging
        /// </summary>
        /// <param name="renderer">Render engine to use</param>
        public abstract void Render2D(IRenderer2D renderer);

        /// <summary>
        /// Gets pen what this path renderable will draw with
        /// </summary>
        public Pen Pen { get; }
        
        /// <summary>
        /// The pen is fixed at construction, since the property has no setter.
        /// </summary>
        protected PathRenderable2DBase(Pen pen)
        {
            Pen = pen;
        }
    }
}
