using Callania.Rendering.Wpf.Base;
using Callania.Rendering.Wpf.Base.Path;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Class holding a renderable path in 2D given by a 2D path object
    /// </summary>
    public class PathRenderable2D : ShapeRenderable2DBase
    {
        /// <summary>
        /// Path object defining all points and connecting lines
        /// </summary>
        public Path Path { get; }

        /// <summary>
        /// Creates a <see cref="PathRenderable2D"/> with given pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="path">Path object characterizing what to draw</param>
        public PathRenderable2D(Pen pen, Path path)
            : this(pen, null, path)
        {

        }

        /// <summary>
        /// Creates a <see cref="PathRenderable2D"/> with given brush.
        /// </summary>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="path">Path object characterizing what to draw</param>
        public PathRenderable2D(Brush brush, Path path)
            : this(null, brush, path)
        {

        }

        /// <summary>
        /// Creates an <see cref="PathRenderable2D"/> with given brush and pen
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="brush">Brush to fill with</param>
        /// <param name="path">Path object characterizing what to draw</param>
        public PathRenderable2D(Pen pen, Brush brush, Path path)
            : base(pen, brush)
        {
            // Either the pen or the brush may be null; Render2D skips the null one.
            Path = path;
        }

        /// <inheritdoc/>        
        public override void Render2D(IRenderer2D renderer)
        {
            // The path is filled before it is stroked so the outline stays on top.
            if (Brush != null) renderer.FillPath(Brush, Path);
            if (Pen != null) renderer.DrawPath(Pen, Path);
        }
    }
}
