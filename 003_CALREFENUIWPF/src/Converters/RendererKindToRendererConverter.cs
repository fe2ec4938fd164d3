/*
 * Maps a RendererKind setting to a freshly created SciChart render surface and maps a surface back
 * to its kind by its runtime type. Each forward conversion creates a new surface with a one-second
 * resize throttle.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Abt.Controls.SciChart.Rendering.Common;
using Abt.Controls.SciChart.Rendering.HighQualityRasterizer;
using Abt.Controls.SciChart3D.Context.D3D10;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit;

namespace CALREFEN.UI.WPF.Converters
{
    [ValueConversion(typeof(RendererKind), typeof(RenderSurfaceBase))]
    public class RendererKindToRendererConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RendererKind rendererKind)
            {
                switch (rendererKind)
                {
                    case RendererKind.HighQualityRasterizer:
                        // A new surface is returned on every call. Resizes are throttled to 1000
                        // ms, so the surface does not redraw on each intermediate size while a
                        // window is dragged.
                        return new HighQualityRenderSurface
                        {
                            UseResizeThrottle = true,
                            ResizeThrottleMs = 1000,
                        };
                    case RendererKind.Direct3D10:
                        return new Direct3D10RenderSurface
                        {
                            UseResizeThrottle = true,
                            ResizeThrottleMs = 1000,
                        };
                }
            }
            // A non-RendererKind value, or a kind without a case above, yields null instead of a
            // surface.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is HighQualityRenderSurface) 
            {
                return RendererKind.HighQualityRasterizer;
            }
            else if(value is Direct3D10RenderSurface) 
            {
                return RendererKind.Direct3D10;
            }
            // Surfaces of any other type, and null, map back to null rather than to a
            // RendererKind.
            return null;
        }
    }
}
