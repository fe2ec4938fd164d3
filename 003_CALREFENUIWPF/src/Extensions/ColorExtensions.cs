using System.Windows.Media;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.Extensions
{
    /// <summary>
    /// Extensions for color class.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Conversion from <see cref="Color"/> to <see cref="Color4D"/>.
        /// </summary>
        /// <param name="c">source color</param>
        /// <returns>converted color</returns>
        public static Color4D ToColor4D(this Color? c)
        {
            // A null color maps to a null Color4D. Each channel is scaled from the range 0–255 to
            // 0–1, so 128 becomes about 0.502.
            if (c is null)
                return null;
            var c4d = new Color4D
                          {
                             R = c.Value.R / 255.0,
                             G = c.Value.G / 255.0,
                             B = c.Value.B / 255.0,
                             A = c.Value.A / 255.0
                          };
            return c4d;
        }
    }
}
