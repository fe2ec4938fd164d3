/*
 * Anything that draws itself by issuing calls on a given IRenderer2D.
 */
namespace Callania.Rendering.Wpf.Base;

public interface IRenderable2D
{
    public void Render2D(IRenderer2D renderer);
}
