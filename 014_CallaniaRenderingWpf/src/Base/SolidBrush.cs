/*
 * A single-color brush that converts to and from WPF and GDI+ brushes, keeping opacity separate
 * from the color.
 */
using Callania.Rendering.Wpf.Base.Extensions;
using System.Windows.Media;

namespace Callania.Rendering.Wpf.Base
{
    public class SolidBrush : Brush
    {
        public Color Color { get; }

        public SolidBrush(Color color, double opacity = 1.0) : base(opacity)
            => Color = color;

        public SolidBrush(System.Windows.Media.SolidColorBrush wpfBrush) : base(wpfBrush.Opacity)
            => Color = wpfBrush.Color;

        /// <summary>
        /// Opacity is fixed at 1 here, so any transparency comes only from the converted color.
        /// </summary>
        public SolidBrush(System.Drawing.SolidBrush gdiBrush) : base(1.0)
            => Color = gdiBrush.Color.ToWpf();

        public override System.Windows.Media.Brush ToWpf() => new SolidColorBrush(Color) { Opacity = Opacity };
        /// <summary>
        /// GDI+ brushes have no opacity setting, so Opacity is passed into the color conversion
        /// instead.
        /// </summary>
        public override System.Drawing.Brush ToGdi() => new System.Drawing.SolidBrush(Color.ToGdi(Opacity));
    }
}
