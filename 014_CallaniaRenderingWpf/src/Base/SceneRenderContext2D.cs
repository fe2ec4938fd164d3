/*
 * Given to a scene's Collect once per frame. It carries the viewport size and exposes only text
 * measurement from the frame's renderer, so scenes can lay out text without drawing.
 */
using System.Windows;

namespace Callania.Rendering.Wpf.Base
{
    public class SceneRenderContext2D
    {
        public Size ViewportSize { get; }

        private readonly IRenderer2D _renderer;

        public SceneRenderContext2D(Size viewportSize, IRenderer2D renderer)
        {
            ViewportSize = viewportSize;
            _renderer = renderer;
        }

        /// <inheritdoc />
        public Size MeasureText(string text, Font font, TextFormat? textFormat = null)
            => _renderer.MeasureText(text, font, textFormat);
        
        /// <inheritdoc />
        public Size MeasureText(Rect rect, string text, Font font, TextFormat? textFormat = null)
            => _renderer.MeasureText(rect, text, font, textFormat);
    }
}
