/*
 * A scene configured by delegate: Collect forwards to OnCollect, and Invalidate lets outside code
 * request a redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Callania.Rendering.Wpf.Base
{
    public class SimpleScene2D : Scene2DBase
    {
        public Func<SceneRenderContext2D, IList<IRenderable2D>> OnCollect { get; set; }
        public new bool? AntialiasingEnabled { get => base.AntialiasingEnabled; set => base.AntialiasingEnabled = value; }
        public new Color? ClearColor { get => base.ClearColor; set => base.ClearColor = value; }

        public void Invalidate() => InvokeInvalidate();
        
        public SimpleScene2D(Func<SceneRenderContext2D, IList<IRenderable2D>> onCollect = null, Color? clearColor = default)
        {
            OnCollect = onCollect;
            // The clearColor parameter defaults to null, which replaces the base class's
            // transparent default. No clearing happens unless a color is passed.
            ClearColor = clearColor;
        }

        /// <inheritdoc />
        public override IList<IRenderable2D> Collect(SceneRenderContext2D renderContext)
        {
            // A missing OnCollect returns null, which the render loop treats as nothing to draw.
            return OnCollect?.Invoke(renderContext);
        }
    }
}
