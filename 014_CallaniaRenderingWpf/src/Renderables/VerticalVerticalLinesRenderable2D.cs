using System.Collections.Generic;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Class holding an array of lines of same x value
    /// and alternating lines endpoints i.e: { y1,y2, y3,y4, ... }
    /// that will draw   y1-y2, y3-y4, ... lines
    /// </summary>
    public class VerticalVerticalLinesRenderable2D : PathRenderable2DBase
    {       
        /// <summary>
        /// X value of line. 
        /// </summary>
        public double X { get;  }

        /// <summary>
        /// Lines (y1,y2, y3,y4, ...) that will draw   y1-y2, y3-y4, ... 
        /// </summary>
        public IList<double> Lines { get;  }

        /// <summary>
        /// Creates a new <see cref="VerticalVerticalLinesRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="x">X value of line</param>
        /// <param name="lines">Lines (y1,y2, y3,y4, ...) that will draw   y1-y2, y3-y4, ... </param>
        public VerticalVerticalLinesRenderable2D(Pen pen, double x, IList<double> lines)
            : base(pen)
        {            
            // The list is stored by reference and must hold y values in pairs.
            X     = x;
            Lines = lines;
        }
        
        /// <inheritdoc />
        public override void Render2D(IRenderer2D renderer)
        {
            // An odd count makes Lines[i+1] go out of range on the last pair; each pair draws one
            // vertical segment at X.
            for (int i = 0, n = Lines.Count; i < n; i+=2)
            {
                renderer.DrawLine(Pen, X, Lines[i], X, Lines[i+1]);
            }
        }
    }



    /// <inheritdoc />
    public class VerticalVerticalLinesRenderable2DF : PathRenderable2DBase
    {
        /// <summary>
        /// X value of line. 
        /// </summary>
        public float X { get; }

        /// <summary>
        /// Lines (y1,y2, y3,y4, ...) that will draw   y1-y2, y3-y4, ... 
        /// </summary>
        public IList<float> Lines { get; }

        /// <summary>
        /// Creates a new <see cref="VerticalVerticalLinesRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="x">X value of line</param>
        /// <param name="lines">Lines (y1,y2, y3,y4, ...) that will draw   y1-y2, y3-y4, ... </param>
        public VerticalVerticalLinesRenderable2DF(Pen pen, float x, IList<float> lines)
            : base(pen)
        {            
            // The list is stored by reference; its y values are read in pairs.
            X     = x;
            Lines = lines;
        }
        
        /// <inheritdoc />
        public override void Render2D(IRenderer2D renderer)
        {
            // Lines must hold an even number of values; each pair draws one segment at X.
            for (int i = 0, n = Lines.Count; i < n; i+=2)
            {
                renderer.DrawLine(Pen, X, Lines[i], X, Lines[i+1]);
            }
        }
    } 
}
