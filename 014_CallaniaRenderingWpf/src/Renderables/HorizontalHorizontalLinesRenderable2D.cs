using System.Collections.Generic;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{   
    /// <summary>
    /// Class holding an array of lines of same y value
    /// and alternating lines endpoints i.e: { x1,x2, x3,x4, ... }
    /// that will draw   x1-x2, x3-x4, ... lines
    /// </summary>
    public class HorizontalHorizontalLinesRenderable2D : PathRenderable2DBase
    {
        /// <summary>
        /// Y value of line. 
        /// </summary>
        public double Y { get; }

        /// <summary>
        /// Lines (x1,x2, x3,x4, ...) that will draw   x1-x2, x3-x4, ... 
        /// </summary>
        public IList<double> Lines { get; }

        /// <summary>
        /// Creates a new <see cref="HorizontalHorizontalLinesRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="y">Y value of line</param>
        /// <param name="lines">Lines (x1,x2, x3,x4, ...) that will draw   x1-x2, x3-x4, ... </param>
        public HorizontalHorizontalLinesRenderable2D(Pen pen, double y, IList<double> lines)
            : base(pen)
        {
            // Lines is stored by reference, so later changes to that list show up on the next
            // render.
            Y     = y;
            Lines = lines;
        }
        
        /// <inheritdoc/>
        public override void Render2D(IRenderer2D renderer)
        {
            // Values are read in pairs, so Lines must have an even count; an odd count makes
            // Lines[i+1] go out of range on the last pair.
            for (int i = 0, n = Lines.Count; i < n; i+=2)
            {
                renderer.DrawLine(Pen, Lines[i], Y, Lines[i+1], Y);
            }
        }
    }


    /// <inheritdoc />
    public class HorizontalHorizontalLinesRenderable2DF : PathRenderable2DBase
    {
        /// <summary>
        /// Y value of line. 
        /// </summary>
        public float Y { get; }

        /// <summary>
        /// Lines (x1,x2, x3,x4, ...) that will draw   x1-x2, x3-x4, ... 
        /// </summary>
        public IList<float> Lines { get; }

        /// <summary>
        /// Creates a new <see cref="HorizontalHorizontalLinesRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="y">Y value of line</param>
        /// <param name="lines">Lines (x1,x2, x3,x4, ...) that will draw   x1-x2, x3-x4, ... </param>
        public HorizontalHorizontalLinesRenderable2DF(Pen pen, float y, IList<float> lines)
            : base(pen)
        {
            // The list is kept by reference rather than copied.
            Y     = y;
            Lines = lines;
        }
        
        /// <inheritdoc/>
        public override void Render2D(IRenderer2D renderer)
        {
            // Lines must hold an even number of values; each pair draws one horizontal segment at
            // height Y.
            for (int i = 0, n = Lines.Count; i < n; i+=2)
            {
                renderer.DrawLine(Pen, Lines[i], Y, Lines[i+1], Y);
            }
        }
    }    
}
