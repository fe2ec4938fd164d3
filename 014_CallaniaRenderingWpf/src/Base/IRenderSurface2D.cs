/*
 * Contract for a 2D surface that Init binds to a scene and returns as a WPF element, paired with
 * Deinit; it exposes collected renderables.
 */
using System.Collections.Generic;
using System.Windows;
using WinColor = System.Windows.Media.Color;

namespace Callania.Rendering.Wpf.Base;

public interface IRenderSurface2D
{
    public RenderSurface2DRenderInfo RenderInfo { get; }

    public IScene2D Scene { get; set; }

    public IList<IRenderable2D> CollectedRenderables { get; }

    public FrameworkElement Init(IScene2D scene);

    public void Deinit();
}
