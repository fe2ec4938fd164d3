using System.Collections.Generic;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Renderable for an array of horizontal lines, each line defined by its y position. 
    /// Length of lines is defined by line start and end x-Position. Useful for memory efficient axis renderables.
    /// </summary>
    public class HorizontalLinesRenderable2D : PathRenderable2DBase
    {
        /// <summary>
        /// YPositions of horizontal lines
        /// </summary>
        public IList<double> YPositions { get; }
        
        /// <summary>
        /// X1 Position of line start
        /// </summary>
        public double X1 { get; }

        /// <summary>
        /// X2 Position of line end
        /// </summary>
        public double X2 { get; }

        /// <summary>
        /// Creates an <see cref="HorizontalLinesRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="yPositions">YPositions of horizontal lines</param>
        /// <param name="x1">X1 Position of line start</param>
        /// <param name="x2">X2 Position of line end</param>
        public HorizontalLinesRenderable2D(Pen pen, IList<double> yPositions, double x1, double x2)
            : base(pen)
        {            
            // The list is stored by reference; one line is drawn per entry, from X1 to X2 at that
            // y.
            YPositions = yPositions;
            X1 = x1;
            X2 = x2;
        }
        
        /// <inheritdoc/>
        public override void Render2D(IRenderer2D renderer)
        {
            // An empty YPositions list draws nothing.
            for (int i = 0, n = YPositions.Count; i < n; i++)
            {
                double y = YPositions[i];                
                renderer.DrawLine(Pen, X1, y, X2, y);
            }
        }
    }   
    
    
    
    /// <inheritdoc />
    public class HorizontalLinesRenderable2DF : PathRenderable2DBase
    {
        /// <summary>
        /// YPositions of horizontal lines
        /// </summary>
        public IList<float> YPositions { get; }
        
        /// <summary>
        /// X1 Position of line start
        /// </summary>
        public double X1 { get; }

        /// <summary>
        /// X2 Position of line end
        /// </summary>
        public double X2 { get; }

        /// <summary>
        /// Creates an <see cref="HorizontalLinesRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="yPositions">YPositions of horizontal lines</param>
        /// <param name="x1">X1 Position of line start</param>
        /// <param name="x2">X2 Position of line end</param>
        public HorizontalLinesRenderable2DF(Pen pen, IList<float> yPositions, float x1, float x2)
            : base(pen)
        {            
            // The float constructor widens x1 and x2 into the double properties.
            YPositions = yPositions;
            X1 = x1;
            X2 = x2;
        }
        
        /// <inheritdoc/>
        public override void Render2D(IRenderer2D renderer)
        {
            // Draws one line per y value; an empty list draws nothing.
            for (int i = 0, n = YPositions.Count; i < n; i++)
            {
                float y = YPositions[i];                
                renderer.DrawLine(Pen, X1, y, X2, y);
            }
        }
    }       
}
