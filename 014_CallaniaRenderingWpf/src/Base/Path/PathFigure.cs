/*
 * Turns one figure, made of a start point and ordered segments, into GDI+ path calls. ToGdi opens
 * a new GDI figure and walks the segments in order. Each segment gets the end point returned by
 * the one before it. After a skipped unstroked segment a new figure is started, and the figure is
 * closed when IsClosed asks for it.
 */
using Callania.Rendering.Wpf.Base.Extensions;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;

namespace Callania.Rendering.Wpf.Base.Path
{
    public class PathFigure
    {
        public Point StartPoint { get; }
        public IList<PathSegment> Segments { get; }
        public bool IsClosed { get; }

        public PathFigure(Point startPoint, IList<PathSegment> segments, bool isClosed)
        {
            StartPoint = startPoint;
            Segments = segments;
            IsClosed = isClosed;
        }

        public PathFigure(Point startPoint, bool isClosed, params PathSegment[] segments)
        {
            StartPoint = startPoint;
            Segments = segments;
            IsClosed = isClosed;
        }

        public PathFigure(System.Windows.Media.PathFigure wpfPathFigure)
        {
            StartPoint = wpfPathFigure.StartPoint;
            Segments = wpfPathFigure.Segments.Select(PathSegment.FromWpfPathSegment).ToList();
            IsClosed = wpfPathFigure.IsClosed;
        }

        public void ToGdi(GraphicsPath gdiPath, bool skipUnstroked)
        {
            gdiPath.StartFigure();

            var curPt = StartPoint;

            foreach (var segment in Segments)
            {
                // The returned end point becomes the next start even when the segment drew
                // nothing. This keeps later segments anchored at the right coordinates.
                curPt = segment.ToGdi(gdiPath, curPt, skipUnstroked);
                // Starting a new GDI figure after a skipped segment keeps the next drawn segment
                // from being joined to the last drawn point across the gap.
                if (skipUnstroked && !segment.IsStroked)
                    gdiPath.StartFigure();
            }
                
            if (!IsClosed)
                return;

            var lastSegment = Segments.LastOrDefault();
            // With no segments the null-coalescing check yields true, so an empty closed figure is
            // still closed. Closing is skipped only when the last segment is unstroked and
            // unstroked segments are being skipped.
            if (!(lastSegment?.IsStroked ?? true) && skipUnstroked)
                return;

            gdiPath.CloseFigure();
        }
    }
}
