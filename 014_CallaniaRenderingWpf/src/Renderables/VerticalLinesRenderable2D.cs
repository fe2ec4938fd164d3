using System.Collections.Generic;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Renderable for an array of vertical lines, each line defined by its x rposition. 
    /// Length of lines is defined by start and end y-Position.
    /// </summary>
    public class VerticalLinesRenderable2D : PathRenderable2DBase
    {
        /// <summary>
        /// XPositions of vertical lines
        /// </summary>
        public IList<double> XPositions { get; }
        
        /// <summary>
        /// Y1 Position of line start
        /// </summary>
        public double Y1 { get; }

        /// <summary>
        /// Y2 Position of line end
        /// </summary>
        public double Y2 { get; }

        /// <summary>
        /// Creates an <see cref="VerticalLinesRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="xPositions">XPositions of vertical lines</param>
        /// <param name="y1">Y1 Position of line start</param>
        /// <param name="y2">Y2 Position of line end</param>
        public VerticalLinesRenderable2D(Pen pen, IList<double> xPositions, double y1, double y2)
            : base(pen)
        {            
            // The list is stored by reference; one line is drawn per x value, from Y1 to Y2.
            XPositions = xPositions;
            Y1 = y1;
            Y2 = y2;
        }
        
        /// <inheritdoc/>
        public override void Render2D(IRenderer2D renderer)
        {
            // An empty XPositions list draws nothing.
            for (int i = 0, n = XPositions.Count; i < n; i++)
            {
                double x = XPositions[i];
                renderer.DrawLine(Pen, x, Y1, x, Y2);
            }
        }
    }
    
    /// <inheritdoc />
    public class VerticalLinesRenderable2DF : PathRenderable2DBase
    {
        /// <summary>
        /// XPositions of vertical lines
        /// </summary>
        public IList<float> XPositions { get; }
        
        /// <summary>
        /// Y1 Position of line start
        /// </summary>
        public float Y1 { get; }

        /// <summary>
        /// Y2 Position of line end
        /// </summary>
        public float Y2 { get; }

        /// <summary>
        /// Creates an <see cref="VerticalLinesRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="xPositions">XPositions of vertical lines</param>
        /// <param name="y1">Y1 Position of line start</param>
        /// <param name="y2">Y2 Position of line end</param>
        public VerticalLinesRenderable2DF(Pen pen, IList<float> xPositions, float y1, float y2)
            : base(pen)
        {            
            // The list is stored by reference rather than copied.
            XPositions = xPositions;
            Y1 = y1;
            Y2 = y2;
        }
        
        /// <inheritdoc/>
        public override void Render2D(IRenderer2D renderer)
        {
            // Draws one vertical line per x value; an empty list draws nothing.
            for (int i = 0, n = XPositions.Count; i < n; i++)
            {
                float x = XPositions[i];
                renderer.DrawLine(Pen, x, Y1, x, Y2);
            }
        }
    }      
}
