/*
 * Holds a list of figures, an optional transform and a fill rule, and builds one GDI+ GraphicsPath
 * from them. ToGdi creates the path with the converted fill rule and lets each figure add its
 * segments in list order. It then applies the transform to the finished path.
 */
using Callania.Rendering.Wpf.Base.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Callania.Rendering.Wpf.Base.Path
{
    public class Path
    {
        public IList<PathFigure> Figures { get; }
        public System.Windows.Media.Matrix? Transform { get; }
        public System.Windows.Media.FillRule FillRule { get; }

        public Path(IList<PathFigure> figures, System.Windows.Media.Matrix? transform = null, System.Windows.Media.FillRule fillRule = System.Windows.Media.FillRule.EvenOdd)
        {
            Figures = figures;
            FillRule = fillRule;
            Transform = transform;
        }

        public Path(System.Windows.Media.Matrix? transform, System.Windows.Media.FillRule fillRule, params PathFigure[] figures) : this(figures, transform, fillRule) { }
        public Path(System.Windows.Media.Matrix transform, params PathFigure[] figures) : this(figures, transform) { }
        public Path(params PathFigure[] figures) : this((IList<PathFigure>)figures) { }

        /// <summary>
        /// Each WPF figure goes through the PathFigure conversion constructor, so each of its
        /// segments is mapped by PathSegment.FromWpfPathSegment.
        /// </summary>
        public Path(System.Windows.Media.PathGeometry wpfPath, System.Windows.Media.Matrix? transform = null)
        {
            Figures = wpfPath.Figures.Select(x => new PathFigure(x)).ToList();
            Transform = transform;
            FillRule = wpfPath.FillRule;
        }

        public System.Drawing.Drawing2D.GraphicsPath ToGdi(bool skipUnstroked)
        {
            // A new GraphicsPath is made on every call and handed to the caller, who owns it and
            // must dispose it. With no figures the path is simply empty.
            var gdiPath = new System.Drawing.Drawing2D.GraphicsPath(FillRule.ToGdi());

            foreach (var figure in Figures)
                figure.ToGdi(gdiPath, skipUnstroked);

            // The transform is applied once, after all figures are added, so segments are built in
            // untransformed coordinates.
            if (Transform.HasValue)
                gdiPath.Transform(Transform.Value.ToGdi());

            return gdiPath;
        }
    }
}
