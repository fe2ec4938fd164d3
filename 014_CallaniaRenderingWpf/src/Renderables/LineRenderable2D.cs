using System.Windows;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// A simple renderable 2D line as 2D start and end point.
    /// </summary>
    public class LineRenderable2D : PathRenderable2DBase
    {
        /// <summary>
        /// Point where the line starts
        /// </summary>
        public Point P1 => new Point(X1, Y1);

        /// <summary>
        /// Point where the line ends
        /// </summary>
        public Point P2 => new Point(X2, Y2);

        /// <summary>
        /// Creates a new <see cref="LineRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="p1">Line start Position</param>
        /// <param name="p2">Line end Position</param>
        public LineRenderable2D(Pen pen, Point p1, Point p2)
            : base(pen)
        {
            // Only the coordinates are stored; P1 and P2 build new Point values each time they are
            // read.
            X1 = p1.X;
            Y1 = p1.Y;
            X2 = p2.X;
            Y2 = p2.Y;
        }

        /// <summary>
        /// X1 position, where line starts
        /// </summary>
        public double X1 { get; }

        /// <summary>
        /// X2 position, where line ends
        /// </summary>
        public double X2 { get; }

        /// <summary>
        /// Y1 position, where line starts
        /// </summary>
        public double Y1 { get; }

        /// <summary>
        /// Y2 position, where line end
        /// </summary>
        public double Y2 { get; }

        /// <summary>
        /// Creates a new <see cref="LineRenderable2D"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="x1">Line start x Position</param>
        /// <param name="y1">Line start y Position</param>
        /// <param name="x2">Line end x Position</param>
        /// <param name="y2">Line end y Position</param>
        public LineRenderable2D(Pen pen, double x1, double y1, double x2, double y2)
            : base(pen)
        {            
            // The coordinates are stored as given, with no ordering, so a line with X1 greater
            // than X2 is allowed.
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }
        
        /// <summary>
        /// Renders this renderable
        /// </summary>
        /// <param name="renderer">Renderer to use</param>
        public override void Render2D(IRenderer2D renderer)   
        {
            // Draws with the renderer's current clip, transform and antialiasing state, so state
            // renderables must come before this one in the render order.
            renderer.DrawLine(Pen, X1, Y1, X2, Y2);
        }
    }

    
    /// <summary>
    /// A simple renderable 2D line as 2D start and end point.
    /// </summary>
    public class LineRenderable2DF : PathRenderable2DBase
    {
        /// <summary>
        /// Point where the line starts
        /// </summary>
        public System.Drawing.PointF P1 => new System.Drawing.PointF(X1, Y1);

        /// <summary>
        /// Point where the line ends
        /// </summary>
        public System.Drawing.PointF P2 => new System.Drawing.PointF(X2, Y2);

        /// <summary>
        /// Creates a new <see cref="LineRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="p1">Line start Position</param>
        /// <param name="p2">Line end Position</param>
        public LineRenderable2DF(Pen pen, System.Drawing.PointF p1, System.Drawing.PointF p2)
            : base(pen)
        {
            // Only the float coordinates are stored; P1 and P2 are rebuilt on each read.
            X1 = p1.X;
            Y1 = p1.Y;
            X2 = p2.X;
            Y2 = p2.Y;
        }

        /// <summary>
        /// X1 position, where line starts
        /// </summary>
        public float X1 { get; }

        /// <summary>
        /// X2 position, where line ends
        /// </summary>
        public float X2 { get; }

        /// <summary>
        /// Y1 position, where line starts
        /// </summary>
        public float Y1 { get; }

        /// <summary>
        /// Y2 position, where line end
        /// </summary>
        public float Y2 { get; }

        /// <summary>
        /// Creates a new <see cref="LineRenderable2DF"/>
        /// </summary>
        /// <param name="pen">Pen to draw with</param>
        /// <param name="x1">Line start x Position</param>
        /// <param name="y1">Line start y Position</param>
        /// <param name="x2">Line end x Position</param>
        /// <param name="y2">Line end y Position</param>
        public LineRenderable2DF(Pen pen, float x1, float y1, float x2, float y2)
            : base(pen)
        {            
            // The coordinates are stored as given, with no ordering.
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }
        
        /// <summary>
        /// Renders this renderable
        /// </summary>
        /// <param name="renderer">Renderer to use</param>
        public override void Render2D(IRenderer2D renderer)   
        {
            // Uses whatever renderer state is current at the time of drawing.
            renderer.DrawLine(Pen, X1, Y1, X2, Y2);
        }
    }        
}
