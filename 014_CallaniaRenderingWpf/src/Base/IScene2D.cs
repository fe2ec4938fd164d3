/*
 * Scene contract: Collect returns renderables for a render context, alongside a read/write lock,
 * nullable antialiasing and clear-color settings, and an Invalidated event.
 */
using System.Collections.Generic;
using System.Threading;
using WinColor = System.Windows.Media.Color;

namespace Callania.Rendering.Wpf.Base;

public interface IScene2D
{
    public ReaderWriterLockSlim ReadWriteLock { get; }

    public IList<IRenderable2D> Collect(SceneRenderContext2D renderContext);

    public bool? AntialiasingEnabled { get; }

    public WinColor? ClearColor { get; }

    public event System.EventHandler Invalidated;
}
