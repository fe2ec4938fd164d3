/*
 * Turns a Color4D with channels from 0 to 1 into a WPF Color; a null input gives null, or
 * default(Color) through ToColor.
 */
using System.Windows.Media;
using System;
using System.Collections.Generic;

namespace CALREFEN.Toolkit.Product
{
    using Math = System.Math;

    public static class Color4DExtensions
    {
        public static Color ToColor(this Color4D c)
        {
            return ToOptionalColor(c).GetValueOrDefault();
        }

        public static Color? ToOptionalColor(this Color4D c)
        {
            if (c == null)
                return null;

            // Math.Round rounds halves to even, so a channel of 0.5 gives 127.5, which becomes
            // 128.
            return Color.FromArgb(
                (byte) Math.Round(c.A * 255),
                (byte) Math.Round(c.R * 255),
                (byte) Math.Round(c.G * 255),
                (byte) Math.Round(c.B * 255)
            );
        }
    }
}
