/*
 * Render surface whose buffer push, resize and cleanup do nothing; its constructor only paints the
 * control background deep pink.
 */
namespace Callania.Rendering.Wpf.DirectX10;

using System.Windows;
using Base;

public class DirectX10RenderSurface2D : RenderSurface2DBase
{
    public DirectX10RenderSurface2D()
    {
        Background = System.Windows.Media.Brushes.DeepPink;
    }

    protected override void PushBuffer() { }

    protected override void Resize(Size newSize) { }

    protected override void CleanUp() { }   
}
