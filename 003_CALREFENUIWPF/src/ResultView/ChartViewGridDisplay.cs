/*
 * Draws evenly spaced one-pixel grid lines across the control in its Foreground brush, independent
 * of any data. For each axis it first takes a spacing near the length divided by
 * PreferredNumberOfGridLines + 1, clamped between MinGridLineSpacing and MaxGridLineSpacing. It
 * then adjusts that spacing so the length splits into whole intervals, and draws only the interior
 * lines.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ResultView
{
    using Math = System.Math;

    public class ChartViewGridDisplay : Control
    {
        public static readonly DependencyProperty PreferredNumberOfGridLinesProperty = DependencyProperty.Register(
            "PreferredNumberOfGridLines",
            typeof(int),
            typeof(ChartViewGridDisplay),
            new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MaxGridLineSpacingProperty = DependencyProperty.Register(
            "MaxGridLineSpacing",
            typeof(double),
            typeof(ChartViewGridDisplay),
            new FrameworkPropertyMetadata(150.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MinGridLineSpacingProperty = DependencyProperty.Register(
            "MinGridLineSpacing",
            typeof(double),
            typeof(ChartViewGridDisplay),
            new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.AffectsRender));
        
        public int PreferredNumberOfGridLines
        {
            get => (int) GetValue(PreferredNumberOfGridLinesProperty);
            set => SetValue(PreferredNumberOfGridLinesProperty, value);
        }
        
        public double MaxGridLineSpacing
        {
            get => (double) GetValue(MaxGridLineSpacingProperty);
            set => SetValue(MaxGridLineSpacingProperty, value);
        }
        
        public double MinGridLineSpacing
        {
            get => (double) GetValue(MinGridLineSpacingProperty);
            set => SetValue(MinGridLineSpacingProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (ActualWidth == 0 || ActualHeight == 0 || PreferredNumberOfGridLines < 1)
            {
                return;
            }

            // Horizontal grid lines
            if (ActualHeight >= 2.01 * MinGridLineSpacing)
            {
                // E.g. height 120 with the defaults: 120 / 6 = 20, clamped up to 50; nReal =
                // floor(120 / 50) = 2, so spacing becomes 60 and one line is drawn at y = 60.
                // Because the height is at least 2.01 times the minimum spacing, spacing never
                // exceeds half the height, so nReal is at least 2 and never zero.
                double spacing = Math.Max(MinGridLineSpacing, Math.Min(MaxGridLineSpacing, ActualHeight / (PreferredNumberOfGridLines + 1)));
                int nReal = (int) Math.Floor(ActualHeight / spacing);
                spacing = ActualHeight / nReal;
                // Starts at 1 and stops before nReal, leaving out the lines at the edges.
                for (int i = 1; i < nReal; i++)
                {
                    double y = spacing * i;
                    // The guideline set snaps the one-pixel rectangle to device pixels so the line
                    // is not blurred across two rows.
                    drawingContext.PushGuidelineSet(new GuidelineSet(new[] {0.0, ActualWidth}, new[] {y}));
                    drawingContext.DrawRectangle(Foreground, null, new Rect(0, y, ActualWidth, 1));
                    drawingContext.Pop();
                }
            }
            
            // Vertical grid lines
            if (ActualWidth >= 2.01 * MinGridLineSpacing)
            {
                // Same calculation as for the horizontal lines, applied to the width.
                double spacing = Math.Max(MinGridLineSpacing, Math.Min(MaxGridLineSpacing, ActualWidth / (PreferredNumberOfGridLines + 1)));
                int nReal = (int) Math.Floor(ActualWidth / spacing);
                spacing = ActualWidth / nReal;
                for (int i = 1; i < nReal; i++)
                {
                    double x = spacing * i;
                    drawingContext.PushGuidelineSet(new GuidelineSet(new[] {x}, new[] {0.0, ActualHeight}));
                    drawingContext.DrawRectangle(Foreground, null, new Rect(x, 0, 1, ActualHeight));
                    drawingContext.Pop();
                }
            }
        }
    }
}
