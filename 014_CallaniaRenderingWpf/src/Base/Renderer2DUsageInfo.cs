/*
 * Counters of renderer calls for one frame. Each frame's render info creates a fresh instance, and
 * the render loop assigns it to the renderer before drawing. Any counts the renderer records
 * therefore start from zero each frame.
 */
namespace Callania.Rendering.Wpf.Base
{
    public class Renderer2DUsageInfo
    {
        public long SetRenderTransformCalls { get; set; }
        public long ClearCalls { get; set; }
        public long DrawLineCalls { get; set; }
        public long DrawPolylineCalls { get; set; }
        public long DrawPolylinePoints { get; set; } // total number of all points of all polylines
        public long DrawRectCalls { get; set; }
        public long FillRectCalls { get; set; }
        public long DrawEllipseCalls { get; set; }
        public long FillEllipseCalls { get; set; }
        public long DrawPathCalls { get; set; }
        public long FillPathCalls { get; set; }
        public long DrawTextCalls { get; set; }
        public long MeasureTextCalls { get; set; }
        public long SetClipCalls { get; set; }
        public long ResetClipCalls { get; set; }
    }
}
