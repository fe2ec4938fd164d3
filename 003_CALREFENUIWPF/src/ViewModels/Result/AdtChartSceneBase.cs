/*
 * Keeps style values for a chart scene in a concurrent dictionary keyed by string and turns them
 * into brushes, pens, numbers and thicknesses for rendering. Each getter falls back to a default
 * when the key is missing or the stored value has another type.
 */
using System;
using System.Collections.Concurrent;
using Callania.Rendering.Wpf.Base;
using System.Windows;
using System.Windows.Media;
using Brush = Callania.Rendering.Wpf.Base.Brush;
using Pen = Callania.Rendering.Wpf.Base.Pen;
using DashStyle = Callania.Rendering.Wpf.Base.DashStyle;
using DashStyles = Callania.Rendering.Wpf.Base.DashStyles;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    /// <summary>
    /// Base for chart scenes that keep a set of style values and invalidate the scene whenever a style value changes.
    /// </summary>
    public abstract class AdtChartSceneBase : Scene2DBase
    {
        public void Invalidate()
        {
            InvokeInvalidate();
        }

        private readonly ConcurrentDictionary<string, object> _style = new();

        public void SetStyle(string key, object value)
        {
            // Any earlier value for the key is overwritten, and Invalidate runs even when the
            // value is unchanged.
            _style[key] = value;
            Invalidate();
        }

        /// <summary>
        /// colorKey must not be null, because ConcurrentDictionary.TryGetValue throws on a null
        /// key. A missing or non-Color value gives a transparent brush.
        /// </summary>
        protected Brush GetBrush(string colorKey, string opacityKey = null)
        {
            Color color;
            if (_style.TryGetValue(colorKey, out var c) && c is Color clr)
            {
                color = clr;
            }
            else
            {
                color = Colors.Transparent;
            }

            // A null or missing opacity key gives full opacity, 1.
            var opacity = GetDouble(opacityKey, defaultValue: 1);

            return new SolidBrush(color, opacity);
        }

        protected Pen GetPen(string colorKey, string lineThicknessKey = null, string lineStyleKey = null, string opacityKey = null)
        {
            var lineThickness = GetDouble(lineThicknessKey, defaultValue: 1);

            // A missing key, or a stored value that is not a StrokeStyle, falls back to Solid.
            var style = lineStyleKey != null && _style.TryGetValue(lineStyleKey, out var s) && s is CALREFEN.Toolkit.Product.StrokeStyle strokeStyle
                ? strokeStyle
                : CALREFEN.Toolkit.Product.StrokeStyle.Solid;

            // The other pen settings are fixed: bevel joins, flat line and dash caps, and a miter
            // limit of 10.
            return new Pen(GetBrush(colorKey, opacityKey), lineThickness, PenLineJoin.Bevel, PenLineCap.Flat, PenLineCap.Flat, miterLimit: 10, dashCap: PenLineCap.Flat, dashStyle: ToAdt(style));
        }

        private static DashStyle ToAdt(CALREFEN.Toolkit.Product.StrokeStyle lineStyle)
        {
            switch (lineStyle)
            {
                case CALREFEN.Toolkit.Product.StrokeStyle.Solid:
                    return DashStyles.Solid;
                case CALREFEN.Toolkit.Product.StrokeStyle.Dot:
                    return DashStyles.Dot;
                case CALREFEN.Toolkit.Product.StrokeStyle.Dash:
                    return DashStyles.Dash;
                case CALREFEN.Toolkit.Product.StrokeStyle.DashDot:
                    return DashStyles.DashDot;
                // Any StrokeStyle outside these four values throws, so a stored value outside them
                // makes GetPen fail.
                default:
                    throw new ArgumentOutOfRangeException(nameof(lineStyle), lineStyle, null);
            }
        }

        protected double GetDouble(string key, double defaultValue = 0)
        {
            // The type must match exactly, so a boxed int 2 stored under the key fails the double
            // test and the default is returned.
            if (key != null && _style.TryGetValue(key, out var d) && d is double value)
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }

        protected Thickness GetThickness(string key)
        {
            if (key != null && _style.TryGetValue(key, out var th) && th is Thickness thickness)
            {
                return thickness;
            }
            else
            {
                // The default Thickness is zero on all four sides.
                return default;
            }
        }

        /// <summary>
        /// Returns the stored value as is, or null for a null or missing key.
        /// </summary>
        protected object Get(string key)
        {
            if (key != null && _style.TryGetValue(key, out var val))
            {
                return val;
            }
            else
            {
                return null;
            }
        }
    }
}
