/*
 * Shared read-only colors, stroke widths, a dash style and a point size used as chart defaults;
 * the hex colors are parsed once by ColorConverter when the type is initialized.
 */
using System.Windows.Media;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public static class ChartDefaults
    {
        /// <summary>
        /// ConvertFromString returns an object, so each parsed hex color is cast to Color.
        /// </summary>
        public static readonly Color DefaultColor = (Color)ColorConverter.ConvertFromString("#00BDF2");
        public static readonly Color SnapshotColor = (Color)ColorConverter.ConvertFromString("#f15a22");
        public static readonly Color ActivePositionColor = (Color)ColorConverter.ConvertFromString("#FFFFFF");
        public static readonly Color ErrorColor = Colors.Red;
        public static readonly Color WarningColor = Colors.Gold;
        public static readonly Color NominalColor = Colors.LightBlue;

        public static readonly Color InvalidColor = Colors.DarkGray;
        public static readonly Color UndeterminedColor = Colors.White;

        public static readonly Color TitleColor = (Color)ColorConverter.ConvertFromString("#818181");
        public static readonly Color GridColor = Colors.DimGray;

        /// <summary>
        /// Plain series lines are drawn slightly thicker than the dashed limit lines.
        /// </summary>
        public static readonly double StrokeThickness = 1.4;

        public static readonly double LimitsStrokeThickness = 1.0;
        public static readonly StrokeStyle LimitsStrokeStyle = StrokeStyle.MediumDash;

        public static readonly double PointSize = 7;
    }
}
