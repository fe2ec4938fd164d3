using Callania.Rendering.Wpf.Base;
using System.Windows;
using System.Windows.Controls;

namespace Callania.Rendering.Wpf;

/// <summary>
/// 2D scene view that contains a render surface.
/// </summary>
/// <remarks>
/// Purpose of this class is to decouple the concrete render surface
/// from the scene view itself. Simply because if you have different
/// accelerated render surfaces to be used in the same scene view
/// you don't want to create different scene views for them!
/// </remarks>
public class Scene2DView : Grid
{
    /// <summary>
    /// Scene is stored here and also handed to the current render surface, so the surface can be
    /// swapped without the scene being set again.
    /// </summary>
    public static readonly DependencyProperty SceneProperty = DependencyProperty.Register(
        nameof(Scene), typeof(IScene2D), typeof(Scene2DView), new PropertyMetadata(null, OnScenePropertyChanged));

    /// <summary>
    /// Scene that should be rendered by this scene view.
    /// </summary>
    public IScene2D Scene
    {
        get => (IScene2D)GetValue(SceneProperty);
        set => SetValue(SceneProperty, value);
    }

    private static void OnScenePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Before any surface is attached, the scene only sits in the property. It reaches the
        // surface later, when the surface's Init is called.
        IRenderSurface2D surface = ((Scene2DView)d).RenderSurface;
        if (surface == null)
            return;

        // Each new scene is forwarded to the live surface, and that includes null.
        surface.Scene = (IScene2D)e.NewValue;
    }

    public static readonly DependencyProperty RenderSurfaceProperty = DependencyProperty.Register(
        nameof(RenderSurface), typeof(IRenderSurface2D), typeof(Scene2DView), new PropertyMetadata(null, OnRenderSurfacePropertyChanged));

    /// <summary>
    /// Render surface that should be used for rendering.
    /// </summary>
    public IRenderSurface2D RenderSurface
    {
        get => (IRenderSurface2D)GetValue(RenderSurfaceProperty);
        set => SetValue(RenderSurfaceProperty, value);
    }

    private static void OnRenderSurfacePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The surface's element always sits at child index 0, so other children added to this grid
        // are kept behind it.
        Scene2DView view = (Scene2DView)d;
        if (e.OldValue != null)
        {
            // The old element is removed from the visual tree before Deinit, so a surface being
            // torn down is never still displayed.
            view.Children.RemoveAt(0);
            ((IRenderSurface2D)e.OldValue).Deinit();
        }

        if (e.NewValue == null)
            return;

        // Init gets the scene already set on the view, so the order in which Scene and
        // RenderSurface are assigned does not matter.
        FrameworkElement elem = ((IRenderSurface2D)e.NewValue)
            .Init(view.Scene);
        view.Children.Insert(0, elem);
    }

    public Scene2DView()
    {
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Unloading only deinitialises the surface. Its element stays in Children and the property
        // keeps its value.
        RenderSurface?.Deinit();
    }
}
