/*
 * Abstract brush with a fixed opacity set at construction; every subclass must convert itself to
 * both WPF and GDI+ brushes.
 */
namespace Callania.Rendering.Wpf.Base;

using WpfBrush = System.Windows.Media.Brush;
using WpfColor = System.Windows.Media.Color;
using GdiColor = System.Drawing.Color;
using GdiBrush = System.Drawing.Brush;

public abstract class Brush
{
    public double Opacity { get; }

    protected Brush(double opacity)
    {
        Opacity =opacity;
    }

    public abstract WpfBrush ToWpf();

    public abstract GdiBrush ToGdi();
}
