using Callania.Rendering.Wpf.Base.Extensions;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Callania.Rendering.Wpf.Base
{
    /// <summary>
    /// SyncFusion and WPF don't offer the possibility to make transparent pens. This drop-in replacement offers the same call structure as WPFs Pen class but
    /// uses the GDIs Pen class to draw the shapes.
    /// </summary>
    public class Pen
    {
        /// <summary>
        /// Specifies the <see cref="Base.Brush"/> for this Pen.
        /// </summary>
        public Brush Brush { get; }

        /// <summary>
        /// Gets the width of the pen stroke. This value is expressed in the same units as
        /// <see cref="Pen"/> and refers to the stroke thickness around the middle of a
        /// <see cref="PathSegment"/>.
        /// </summary>
        public double Thickness { get; }

        /// <summary>
        /// Specifies how to render a join between two lines that are attached. You set this property when you
        /// want to control the appearance of joins in thick shapes or paths.
        /// </summary>
        public System.Windows.Media.PenLineJoin LineJoin { get; }

        /// <summary>
        /// Specifies how to render a start cap on a line. A cap is a decoration applied to a line.
        /// </summary>
        public System.Windows.Media.PenLineCap StartLineCap { get; }

        /// <summary>
        /// Specifies how to render an end cap on a line. A cap is a decoration applied to a line.
        /// </summary>
        public System.Windows.Media.PenLineCap EndLineCap { get; }

        /// <summary>
        /// Gets or sets a limit on the number of sharp edges that can occur when the <see cref="LineJoin"/>
        /// property is set to <see cref="PenLineJoin.Miter"/>.
        /// </summary>
        public double MiterLimit { get; }

        /// <summary>
        /// Gets or sets a value that represents the shape of the each end of a dash in the pen.
        /// </summary>
        public System.Windows.Media.PenLineCap DashCap { get; }

        /// <summary>
        /// Gets the collection of numbers that specifies the dashes and gaps used in this pen.
        /// </summary>
        public DashStyle DashStyle { get; }

        /// <summary>
        /// Creates a new instance of <see cref="Pen"/> using the values specified in the parameters.
        /// </summary>
        /// <param name="brush">Specifies the <see cref="Base.Brush"/> for this Pen.</param>
        /// <param name="thickness">The thickness stroke of the Pen. This value is expressed in the same units as <see cref="Path"/> and refers to the stroke thickness around the middle of a <see cref="Path"/>.</param>
        /// <param name="lineJoin">Specifies how to render a join between two lines that are attached. You set this property when you want to control the appearance of joins in thick shapes or paths. This property has no effect when the pen's width is 0.0 or 1.0.</param>
        /// <param name="startLineCap">Specifies how to render a start cap on a line. A cap is a decoration applied to a line. This property has no effect when the pen's width is 0.0 or 1.0.</param>
        /// <param name="endLineCap">Specifies how to render an end cap on a line. A cap is a decoration applied to a line. This property has no effect when the pen's width is 0.0 or 1.0.</param>
        /// <param name="miterLimit">Gets or sets a limit on the number of sharp edges that can occur when the <see cref="LineJoin"/> property is set to <see cref="System.Windows.Media.PenLineJoin.Miter"/>.</param>
        /// <param name="dashCap">Gets or sets a value that represents the shape of the each end of a dash in the pen.</param>
        /// <param name="dashStyle">Gets the collection of numbers that specifies the dashes and gaps used in this pen.</param>
        public Pen(Brush brush, double thickness = 1.0, System.Windows.Media.PenLineJoin lineJoin = System.Windows.Media.PenLineJoin.Miter, 
            System.Windows.Media.PenLineCap startLineCap = System.Windows.Media.PenLineCap.Flat, System.Windows.Media.PenLineCap endLineCap = System.Windows.Media.PenLineCap.Flat,
            double miterLimit = 10.0d, System.Windows.Media.PenLineCap dashCap = System.Windows.Media.PenLineCap.Flat, DashStyle? dashStyle = null)
        {
            // Stores the values as given; nothing is validated, so a null brush or a negative
            // thickness only shows up when ToWpf or ToGdi runs.
            Brush = brush;
            Thickness = thickness;
            LineJoin = lineJoin;
            StartLineCap = startLineCap;
            EndLineCap = endLineCap;
            MiterLimit = miterLimit;
            DashCap = dashCap;
            DashStyle = dashStyle;
        }

        /// <summary>
        /// Creates a new instance of <see cref="Pen"/> using the values from the given WPF <see cref="System.Windows.Media.Pen"/>.
        /// </summary>
        /// <param name="wpfPen">The WPF Pen to convert into this Pen class.</param>
        public Pen(System.Windows.Media.Pen wpfPen)
        {
            // The WPF brush and dash style are converted through extension methods, so the result
            // keeps no reference to the WPF pen.
            Brush = wpfPen.Brush.ToAdt();
            Thickness = wpfPen.Thickness;
            LineJoin = wpfPen.LineJoin;
            StartLineCap = wpfPen.StartLineCap;
            EndLineCap = wpfPen.EndLineCap;
            MiterLimit = wpfPen.MiterLimit;
            DashCap = wpfPen.DashCap;
            DashStyle = wpfPen.DashStyle.ToAdt();
        }

        /// <summary>
        /// Inializes a new instance of <see cref="Pen"/> using the values from the given GDI <see cref="System.Drawing.Pen"/>.
        /// </summary>
        /// <param name="gdiPen">The GDI Pen to convert into this Pen class.</param>
        public Pen(System.Drawing.Pen gdiPen)
        {
            Brush = gdiPen.Brush.ToAdt();
            Thickness = gdiPen.Width;
            // GDI and WPF use separate enums for joins and caps, so each value is mapped rather
            // than cast.
            LineJoin = gdiPen.LineJoin.ToWpf();
            StartLineCap = gdiPen.StartCap.ToWpf();
            EndLineCap = gdiPen.EndCap.ToWpf();
            MiterLimit = gdiPen.MiterLimit;
            DashCap = gdiPen.DashCap.ToAdt();
            // The dash pattern is read from the whole GDI pen because it depends on the pen's dash
            // settings, not on one property.
            DashStyle = DashStyle.FromGdi(gdiPen);
        }

        /// <summary>
        /// Gets a new instance of <see cref="System.Windows.Media.Pen"/> using the values specified in <see cref="Pen"/>.
        /// </summary>
        public System.Windows.Media.Pen ToWpf()
            => new System.Windows.Media.Pen(Brush.ToWpf(), Thickness)
            {
                LineJoin = LineJoin,
                StartLineCap = StartLineCap,
                EndLineCap = EndLineCap,
                MiterLimit = MiterLimit,
                DashCap = DashCap,
                DashStyle = DashStyle?.ToWpf()
            };
        
        /// <summary>
        /// Gets a new instance of <see cref="System.Drawing.Pen"/> using the values specified in <see cref="Pen"/>.
        /// </summary>
        public System.Drawing.Pen ToGdi() => ToGdi(Brush.ToGdi());
        
        /// <summary>
        /// Gets a new instance of <see cref="System.Drawing.Pen"/> using the values specified in <see cref="Pen"/>, but with the brush replaced by the given <paramref name="gdiBrush"/>.
        /// </summary>
        /// <param name="gdiBrush">The brush to use in the new GDI Pen.</param>
        public System.Drawing.Pen ToGdi(System.Drawing.Brush gdiBrush)
        {
            // GDI takes a float width, so thickness and miter limit lose precision beyond float
            // range.
            var ret = new System.Drawing.Pen(gdiBrush, (float) Thickness)
            {
                LineJoin = LineJoin.ToGdi(),
                StartCap = StartLineCap.ToGdi(),
                EndCap = EndLineCap.ToGdi(),
                MiterLimit = (float)MiterLimit
            };

            // Without a dash style the pen stays solid, and DashCap is never applied, so a DashCap
            // set on its own has no effect in GDI.
            if (DashStyle == default)
                return ret;

            ret.DashCap = DashCap.ToGdiDashCap();
            // DashStyle writes its pattern straight into the new pen instead of returning a value.
            DashStyle.ToGdi(ret);

            return ret;
        }
    }
}
