namespace Callania.Rendering.Wpf.Converters;

using System;
using System.Windows.Data;
using Base;

/// <summary>
/// Value converter that provides a RenderSurface2D instance based on the value of a RenderSurface2DKind 
/// </summary>
[ValueConversion(typeof(RenderSurface2DKind), typeof(IRenderSurface2D))]
public class RenderSurface2DKindToRenderSurface2DConverter : IValueConverter
{
    /// <summary>
    /// Converts the RenderSurface2DKind to a IRenderSurface2D instance.
    /// </summary>
    /// <param name="value">The RenderSurface2DKind.</param>
    /// <param name="targetType">The value type of the binding target property.</param>
    /// <param name="parameter">Unused</param>
    /// <param name="culture">Unused</param>
    /// <returns>
    /// A converted value.If the method returns null, the valid null value is used.
    /// </returns>
    public object? Convert(object value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Each matching kind creates a new surface on every conversion. An unknown kind, or a
        // value that is not a RenderSurface2DKind, gives null.
        if (value is RenderSurface2DKind kind)
        {
             return kind switch
             {
                RenderSurface2DKind.Gdi => new Gdi.GdiRenderSurface2D(),
                RenderSurface2DKind.DirectX10 => new DirectX10.DirectX10RenderSurface2D(),
                _ => null
             };
        }

        return null;
    }
    /// <summary>
    /// Converts the IRenderSurface2D instance to a RenderSurface2DKind.
    /// </summary>
    /// <param name="value">The IRenderSurface2D instance</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">Unused</param>
    /// <param name="culture">Unused</param>
    /// <returns>
    /// A converted value.If the method returns null, the valid null value is used.
    /// </returns>
    public object? ConvertBack(object value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // The match is on the exact surface type, checked in order. Any other object or null
        // converts to null.
        return value switch
        {
            Gdi.GdiRenderSurface2D => RenderSurface2DKind.Gdi,
            DirectX10.DirectX10RenderSurface2D => RenderSurface2DKind.DirectX10,
            _ => null   
        };
    }
}
