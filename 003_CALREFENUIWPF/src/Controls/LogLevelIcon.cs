/*
 * An icon control whose look comes from its default style keyed on LogLevelIcon. It exposes the
 * log level to show and one color per severity for that style to use. The color properties
 * re-render the control when they change, while LogLevel uses plain metadata.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CALREFEN.Common.Logging;


namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines the control to display a <see cref="LogLevel"/> message
    /// </summary>
    public class LogLevelIcon : Control
    {

        /// <summary>
        /// Defaults to LogLevel.None until a level is set.
        /// </summary>
        public static readonly DependencyProperty LogLevelProperty =
            DependencyProperty.Register("LogLevel", typeof(LogLevel), typeof(LogLevelIcon), new PropertyMetadata(LogLevel.None));

        /// <summary>
        /// Gets and Sets the <see cref="LogLevel"/> to display
        /// </summary>
        public LogLevel LogLevel
        {
            get => (LogLevel)GetValue(LogLevelProperty);
            set => SetValue(LogLevelProperty, value);
        }


        /// <summary>
        /// default(Color) has every channel zero, including alpha, so an unset color is fully
        /// transparent.
        /// </summary>
        public static readonly DependencyProperty ErrorColorProperty =
            DependencyProperty.Register("ErrorColor", typeof(Color), typeof(LogLevelIcon),
                new FrameworkPropertyMetadata(default(Color),
                    FrameworkPropertyMetadataOptions.AffectsRender));
        public Color ErrorColor
        {
            get => (Color)GetValue(ErrorColorProperty);
            set => SetValue(ErrorColorProperty, value);
        }

        /// <summary>
        /// Has the same transparent default and render invalidation as ErrorColor.
        /// </summary>
        public static readonly DependencyProperty WarningColorProperty =
            DependencyProperty.Register("WarningColor", typeof(Color), typeof(LogLevelIcon),
                new FrameworkPropertyMetadata(default(Color),
                    FrameworkPropertyMetadataOptions.AffectsRender));
        public Color WarningColor
        {
            get => (Color)GetValue(WarningColorProperty);
            set => SetValue(WarningColorProperty, value);
        }

        public static readonly DependencyProperty InformationColorProperty =
            DependencyProperty.Register("InformationColor", typeof(Color), typeof(LogLevelIcon),
                new FrameworkPropertyMetadata(default(Color),
                    FrameworkPropertyMetadataOptions.AffectsRender));
        public Color InformationColor
        {
            get => (Color)GetValue(InformationColorProperty);
            set => SetValue(InformationColorProperty, value);
        }

        public LogLevelIcon()
        {
            // Makes WPF look up the default style keyed on LogLevelIcon instead of the Control
            // style.
            DefaultStyleKey = typeof(LogLevelIcon);
        }
    }
}
