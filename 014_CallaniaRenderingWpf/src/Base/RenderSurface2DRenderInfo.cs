using System.Windows;

namespace Callania.Rendering.Wpf.Base
{
    /// <summary>
    /// Timings for one frame, all in milliseconds from the surface stopwatch.
    /// </summary>
    public class RenderSurface2DRenderInfo
    {
        /// <summary>
        /// FPS the render surface is getting.
        /// </summary>
        public double FramesPerSecond { get; set; }

        /// <summary>
        /// Size of the viewport of this frame.
        /// </summary>
        public Size FrameViewportSize { get; set; }

        /// <summary>
        /// Time the frame begun to render.
        /// </summary>
        public double FrameBeginTimeMs { get; set; }

        /// <summary>
        /// Time the frame took to render.
        /// </summary>
        public double FrameTotalTimeMs { get; set; }

        /// <summary>
        /// Time the frame took reinitialize the renderer because the viewport size has changed.
        /// 
        /// If this is not 0, the renderer took longer by this amount of time.
        /// </summary>
        public double FrameResizeTimeMs { get; set; }

        /// <summary>
        /// Time the frame took to collect all objects from the scene and some other overhead.
        /// </summary>
        public double FrameCollectTimeMs { get; set; }

        /// <summary>
        /// Time the frame took to render all objects from the scene.
        /// </summary>
        public double FrameRenderTimeMs { get; set; }

        /// <summary>
        /// Time the frame took to push the frame buffer to the RenderSurface.
        /// </summary>
        public double FramePushBufferTimeMs { get; set; }

        /// <summary>
        /// Usage info given by the renderer. Not every renderer has to implement this. See <see cref="Renderer2DUsageInfo"/> for more.
        /// </summary>
        public Renderer2DUsageInfo FrameRenderer2DUsage { get; set; }

        /// <summary>
        /// Each frame gets a fresh usage object, which the surface hands to the renderer before
        /// drawing.
        /// </summary>
        public RenderSurface2DRenderInfo(Size viewportSize, double frameBeginTimeMs)
        {
            FrameViewportSize = viewportSize;
            FrameBeginTimeMs = frameBeginTimeMs;
            FrameRenderer2DUsage = new Renderer2DUsageInfo();
        }
    }
}
