using System.Windows;
using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Class holding text Renderable in 2D
    /// </summary>
    public class TextRenderable2D : IRenderable2D
    {
        /// <summary>
        /// Creates an <see cref="TextRenderable2D"/>
        /// </summary>
        /// <param name="brush">Brush to draw text with</param>
        /// <param name="p">Top left where string will be rendered</param>
        /// <param name="text">Text to render</param>
        /// <param name="font">Font to use</param>
        /// <param name="textFormat">Text formatting to apply</param>
        public TextRenderable2D(Brush brush, Point p, string text, Font font, TextFormat textFormat = null)
            : this(brush,  new Rect(p.X, p.Y, 0, 0), text, font, textFormat)
        {

        }

        /// <summary>
        /// Brush used to draw text with
        /// </summary>
        public Brush Brush { get; }

        /// <summary>
        /// Text to be drawn
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Font to draw Text with
        /// </summary>
        public Font Font { get; }

        /// <summary>
        /// Text formatting to apply
        /// </summary>
        public TextFormat TextFormat { get; }

        /// <summary>
        /// Location where string will be rendered
        /// </summary>
        public Point P => Rect.TopLeft;
        
        /// <summary>
        /// Rectangle bounding the text
        /// </summary>
        public Rect Rect { get; }

        /// <summary>
        /// Creates an <see cref="TextRenderable2D"/>
        /// </summary>
        /// <param name="brush">Brush to draw text with</param>
        /// <param name="rect">The rectangle bounded string will be rendered withs</param>
        /// <param name="text">Text to render</param>
        /// <param name="font">Font to use</param>
        /// <param name="textFormat">Text formatting to apply</param>
        public TextRenderable2D(Brush brush, Rect rect, string text, Font font, TextFormat textFormat = null)
        {
            // Stores the values exactly as given; TextFormat may be null, which is also the
            // constructor's default.
            Brush   = brush;
            Text    = text;
            Font    = font;
            TextFormat = textFormat;
            Rect    = rect;
        }                        
        
        /// <summary>
        /// Renders this renderable
        /// </summary>
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)   
        {
            // The point constructors pass a zero-size rect, so Rect may have width and height 0;
            // the renderer receives it unchanged.
            renderer.DrawText(Brush, Rect, Text, Font, TextFormat);
        }
    }
    
    /// <summary>
    /// Class holding text Renderable in 2D
    /// </summary>
    public class TextRenderable2DF : IRenderable2D
    {
        /// <summary>
        /// Creates an <see cref="TextRenderable2DF"/>
        /// </summary>
        /// <param name="brush">Brush to draw text with</param>
        /// <param name="p">Top left where string will be rendered</param>
        /// <param name="text">Text to render</param>
        /// <param name="font">Font to use</param>
        /// <param name="textFormat">Text formatting to apply</param>
        public TextRenderable2DF(Brush brush, System.Drawing.PointF p, string text, Font font, TextFormat textFormat = null)
            : this(brush,  new System.Drawing.RectangleF(p.X, p.Y, 0, 0), text, font, textFormat)
        {
        }

        /// <summary>
        /// Brush used to draw text with
        /// </summary>
        public Brush Brush { get; }

        /// <summary>
        /// Text to be drawn
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Font to draw Text with
        /// </summary>
        public Font Font { get; }

        /// <summary>
        /// Text formatting to apply
        /// </summary>
        public TextFormat TextFormat { get; }

        /// <summary>
        /// Location where string will be rendered
        /// </summary>
        public System.Drawing.PointF P => Rect.Location;
        
        /// <summary>
        /// Rectangle bounding the text
        /// </summary>
        public System.Drawing.RectangleF Rect { get; }

        /// <summary>
        /// Creates an <see cref="TextRenderable2DF"/>
        /// </summary>
        /// <param name="brush">Brush to draw text with</param>
        /// <param name="rect">The rectangle bounded string will be rendered withs</param>
        /// <param name="text">Text to render</param>
        /// <param name="font">Font to use</param>
        /// <param name="textFormat">Text formatting to apply</param>
        public TextRenderable2DF(Brush brush, System.Drawing.RectangleF rect, string text, Font font, TextFormat textFormat = null)
        {
            // TextFormat may be null, which is also the constructor's default.
            Brush   = brush;
            Text    = text;
            Font    = font;
            TextFormat = textFormat;
            Rect    = rect;
        }                        
        
        /// <summary>
        /// Renders this renderable
        /// </summary>
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)   
        {
            // A rect built from a point has zero size and is passed to the renderer unchanged.
            renderer.DrawText(Brush, Rect, Text, Font, TextFormat);
        }
    }
}
