/*
 * Chart annotation view models: axis lines with a label at a position, point markers and
 * rectangular areas. Axis annotations carry theme key strings for line color, line thickness,
 * label background, label color and font size; the X and Y variants differ only in the default
 * keys they pass when the caller omits them. Line color, label background and point color are
 * settable, and their setters raise a change notification only when the value differs. The
 * constructors fix every other value.
 */
#region Namespaces

using System;
using CALREFEN.Babel;

#endregion

namespace CALREFEN.UI.WPF.ViewModels.Result {
    public abstract class AxisAnnotationBase : ChartAnnotationBase {
        public LazyLocalizationString Label { get; }
        public double Position { get; }

        private System.Windows.Media.Color _lineColor;
        /// <summary>
        /// LineColor is not set by the constructor and keeps the type's default until assigned. Its
        /// setter returns early on an equal value, so bindings see no redundant notification.
        /// </summary>
        public System.Windows.Media.Color LineColor {
            get { return _lineColor; }
            set {
                if (value == _lineColor) {
                    return;
                }
                _lineColor = value;
                OnPropertyChanged();
            }
        }
        public String LineColorThemeKey { get; }
        public String LineThicknessThemeKey { get; }

        private System.Windows.Media.Color _labelBackgroundColor;
        public System.Windows.Media.Color LabelBackgroundColor {
            get { return _labelBackgroundColor; }
            set {
                if (value == _labelBackgroundColor) {
                    return;
                }
                _labelBackgroundColor = value;
                OnPropertyChanged();
            }
        }
        public String LabelBackgroundColorThemeKey { get; }
        public String LabelColorThemeKey { get; }
        public String FontSizeThemeKey { get; }
        /// <summary>
        /// LabelInside raises no change notification, so a change made after binding is not pushed
        /// to the view.
        /// </summary>
        public bool LabelInside { get; set; }

        /// <summary>
        /// Stores the label, position and theme keys as given, with no check. A null key passes
        /// straight through to whoever resolves it.
        /// </summary>
        protected AxisAnnotationBase(LazyLocalizationString label, double position, String lineColorThemeKey, String lineThicknessThemeKey, String labelBackgroundColorThemeKey, String labelColorThemeKey, String fontSizeThemeKey) {
            Label = label;
            Position = position;
            LineColorThemeKey = lineColorThemeKey;
            LineThicknessThemeKey = lineThicknessThemeKey;
            LabelBackgroundColorThemeKey = labelBackgroundColorThemeKey;
            LabelColorThemeKey = labelColorThemeKey;
            FontSizeThemeKey = fontSizeThemeKey;
        }
    }

    public class XAxisAnnotation : AxisAnnotationBase {
        /// <summary>
        /// The defaults are the X-axis theme key names, used for each key the caller leaves out.
        /// </summary>
        public XAxisAnnotation(LazyLocalizationString label, double position, String lineColorThemeKey = "XAxisAnnotationLineColor", String lineThicknessThemeKey = "XAxisAnnotationLineThickness", String labelBackgroundColorThemeKey = "XAxisAnnotationLabelBackgroundColor", String labelColorThemeKey = "XAxisAnnotationLabelColor", String fontSizeThemeKey = "XAxisAnnotationLabelFontSize") : base(label, position, lineColorThemeKey, lineThicknessThemeKey, labelBackgroundColorThemeKey, labelColorThemeKey, fontSizeThemeKey) { }
    }

    public class YAxisAnnotation : AxisAnnotationBase {
        /// <summary>
        /// Same as the X variant but with Y-axis theme key defaults.
        /// </summary>
        public YAxisAnnotation(LazyLocalizationString label, double position, String lineColorThemeKey = "YAxisAnnotationLineColor", String lineThicknessThemeKey = "YAxisAnnotationLineThickness", String labelBackgroundColorThemeKey = "YAxisAnnotationLabelBackgroundColor", String labelColorThemeKey = "YAxisAnnotationLabelColor", String fontSizeThemeKey = "YAxisAnnotationLabelFontSize") : base(label, position, lineColorThemeKey, lineThicknessThemeKey, labelBackgroundColorThemeKey, labelColorThemeKey, fontSizeThemeKey) { }
    }

    public class PointAnnotation : ChartAnnotationBase {
        /// <summary>
        /// X and Y are fixed here. Only Color can change later, and only a different value raises a
        /// notification.
        /// </summary>
        public PointAnnotation(double x, double y, System.Windows.Media.Color color) {
            X = x;
            Y = y;
            Color = color;
        }

        public double X { get; }
        public double Y { get; }

        private System.Windows.Media.Color _color;
        public System.Windows.Media.Color Color {
            get { return _color; }
            set {
                if (value == _color) {
                    return;
                }
                _color = value;
                OnPropertyChanged();
            }
        }
    }

    public class AreaAnnotation : ChartAnnotationBase {
        /// <summary>
        /// The corners are stored as given, so x1 need not be below x2. The relative flags and
        /// theme key are also kept as is. Unlike the other annotations, Color is read-only and
        /// raises no notification.
        /// </summary>
        public AreaAnnotation(double x1, double y1, double x2, double y2, bool xRelative, bool yRelative, String colorThemeKey, System.Windows.Media.Color color) {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            XRelative = xRelative;
            YRelative = yRelative;
            ColorThemeKey = colorThemeKey;
            Color = color;
        }

        public double X1 { get; }
        public double Y1 { get; }
        public double X2 { get; }
        public double Y2 { get; }
        public bool XRelative { get; }
        public bool YRelative { get; }
        public String ColorThemeKey { get; }
        public System.Windows.Media.Color Color { get; }
    }
}
