/*
 * Blends two WPF colors linearly, weighting l by x and r by 1 - x; x at or below 0 returns r, at
 * or above 1 returns l.
 */
using Color = System.Windows.Media.Color;

namespace Callania.Rendering.Wpf.Base.Extensions;

public static class ColorExtensions
{
    public static Color Mix(this Color l, Color r, float x)
    {
        return x switch
        {
            <= 0.0f => r,
            >= 1.0f => l,
            _ => (l * x) + (r * (1.0f - x))
        };
    }
}
