/*
 * Base for scenes. Subclasses supply Collect and call InvokeInvalidate to raise Invalidated, which
 * the render surface turns into a render request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Callania.Rendering.Wpf.Base
{
    public abstract class Scene2DBase : IScene2D
    {
        public ReaderWriterLockSlim ReadWriteLock { get; }

        public abstract IList<IRenderable2D> Collect(SceneRenderContext2D renderContext);

        public bool? AntialiasingEnabled { get; protected set; }
        public Color? ClearColor { get; protected set; }

        public event EventHandler Invalidated;
        protected void InvokeInvalidate() => Invalidated?.Invoke(this, EventArgs.Empty);

        protected Scene2DBase()
        {
            ReadWriteLock = new ReaderWriterLockSlim();
            // The transparent default means the surface clears every frame. Setting ClearColor to
            // null turns clearing off.
            ClearColor = System.Windows.Media.Colors.Transparent;
        }
    }
}
