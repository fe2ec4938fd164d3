using Callania.Rendering.Wpf.Base;

namespace Callania.Rendering.Wpf.Renderables
{
    /// <summary>
    /// Renderable that resets rendering clip to nothing
    /// </summary>
    public class ResetClipRenderable2D : IRenderable2D
    {
        /// <summary>
        /// Renderes this renderable
        /// </summary>        
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)
        {
            // Changes renderer state rather than drawing anything; every renderable that follows
            // in the render order is drawn without a clip.
            renderer.ResetClip();
        }
    }

    /// <summary>
    /// Renderable that renders all subsequent geometry with
    /// antialiasing enabled or disabled.
    /// </summary>
    public class SetAntialiasingEnabledRenderable2D : IRenderable2D
    {
        /// <summary>
        /// True when antialiasing should be enabled,
        /// false otherwise.
        /// </summary>
        public bool AntialiasingEnabled { get; }

        /// <summary>
        /// Constructs a renderable that changes antialising renderinging parameter
        /// </summary>
        /// <param name="antialiasingEnabled">True when antialiasing should be enabled, false otherwise</param>
        public SetAntialiasingEnabledRenderable2D(bool antialiasingEnabled)
        {
            // Only the value is stored here; nothing happens to the renderer until Render2D runs.
            AntialiasingEnabled = antialiasingEnabled;
        }
        /// <summary>
        /// Renderes this renderable
        /// </summary>        
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)
        {
            // The setting stays in effect for every renderable that follows until another
            // renderable changes it; it is not restored afterwards.
            renderer.AntialiasingEnabled = AntialiasingEnabled;
        }
    }

    /// <summary>
    /// Renderable that sets clip (x,y, w,h)
    /// </summary>
    public class SetClipRectRenderable2D : IRenderable2D
    {
        /// <summary>
        /// Clipping rectangle
        /// </summary>
        public System.Windows.Rect ClipRect { get; }

        /// <summary>
        /// Constrcuts a renderable that sets render cliping rectangle
        /// </summary>
        /// <param name="clipRect">Clipping rectangle</param>
        public SetClipRectRenderable2D(System.Windows.Rect clipRect)
        {
            // The clip rectangle is stored; it is applied only when Render2D runs.
            ClipRect = clipRect;
        }
        /// <summary>
        /// Renderes this renderable
        /// </summary>        
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)
        {
            // The clip stays in effect for all following renderables until a ResetClipRenderable2D
            // or another clip renderable runs.
            renderer.SetClip(ClipRect);
        }
    }    
    
    /// <summary>
    /// Renderable that sets clip (x,y, w,h)
    /// </summary>
    public class SetClipRectRenderable2DF : IRenderable2D
    {
        /// <summary>
        /// Clipping rectangle
        /// </summary>
        public System.Drawing.RectangleF ClipRect { get; }

        /// <summary>
        /// Constrcuts a renderable that sets render cliping rectangle
        /// </summary>
        /// <param name="clipRect">Clipping rectangle</param>
        public SetClipRectRenderable2DF(System.Drawing.RectangleF clipRect)
        {
            // The float rectangle is stored and passed to the renderer's float SetClip overload
            // when Render2D runs.
            ClipRect = clipRect;
        }
        /// <summary>
        /// Renderes this renderable
        /// </summary>        
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)
        {
            // The clip stays in effect until it is reset or replaced.
            renderer.SetClip(ClipRect);
        }
    }  

    /// <summary>
    /// Renderable that sets rendering transform
    /// </summary>
    public class SetRenderTransformRenderable2D : IRenderable2D
    {
        /// <summary>
        /// Transform matrix aply to all subsequent geometry rendering
        /// </summary>
        public System.Windows.Media.Matrix RenderTransform { get; }
        
        /// <summary>
        /// Creates a renderable that sets the render transform
        /// </summary>
        /// <param name="renderTransform">Transform matrix to use</param>
        public SetRenderTransformRenderable2D(System.Windows.Media.Matrix renderTransform)
        {
            // Matrix is a value type, so the stored transform is a copy of the one passed in.
            RenderTransform = renderTransform;
        }
        /// <summary>
        /// Renderes this renderable
        /// </summary>        
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)
        {
            // The transform replaces the renderer's current one for all following renderables; it
            // is not composed with the existing transform.
            renderer.RenderTransform = RenderTransform;
        }
    }      
    
    /// <summary>
    /// Renderable that sets text rendering mode to use
    /// </summary>
    public class SetTextRenderingModeRenderable2D : IRenderable2D
    {
        /// <summary>
        /// Text rendering mode
        /// </summary>
        public System.Windows.Media.TextRenderingMode TextRenderingMode { get; }
        
        /// <summary>
        /// Creates a renderable that will set rendering mode for text to use.
        /// </summary>
        /// <param name="textRenderingMode">Text rendering mode</param>
        public SetTextRenderingModeRenderable2D(System.Windows.Media.TextRenderingMode textRenderingMode)
        {
            // Only the mode is stored; the renderer changes only when Render2D runs.
            TextRenderingMode = textRenderingMode;
        }
        /// <summary>
        /// Renderes this renderable
        /// </summary>        
        /// <param name="renderer">Renderer to use</param>
        public void Render2D(IRenderer2D renderer)
        {
            // The text mode stays in effect for later text renderables until it is set again.
            renderer.TextRenderingMode = TextRenderingMode;
        }
    }      
}
