using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Effects
{
    /// <summary>
    /// Horizontal blur effect with a kernel size of 64.
    /// </summary>
    public class BlurHorizontal65Effect : ShaderEffect
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public BlurHorizontal65Effect()
        {
            // The shader is loaded as a pack resource from this assembly, so the .ps file must be
            // built as a resource under the Effects folder.
            var pixelShader = new PixelShader{UriSource = new Uri(@"/CALREFEN.UI.WPF;component/Effects/BlurHorizontal65Effect.ps", UriKind.Relative)};
            PixelShader = pixelShader;
            // Each property is pushed once so the shader receives the default values before any of
            // them is changed.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(LeftClipProperty);
            UpdateShaderValue(RightClipProperty);
            UpdateShaderValue(TopClipProperty);
            UpdateShaderValue(BottomClipProperty);
        }

        /// <summary>
        /// Input property.
        /// </summary>
        public Brush Input
        {
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }

        /// <summary>
        /// Left clip property.
        /// </summary>
        public double LeftClip
        {
            get => (double)GetValue(LeftClipProperty);
            set => SetValue(LeftClipProperty, value);
        }

        /// <summary>
        /// Right clip property.
        /// </summary>
        public double RightClip
        {
            get => (double)GetValue(RightClipProperty);
            set => SetValue(RightClipProperty, value);
        }

        /// <summary>
        /// Top clip property.
        /// </summary>
        public double TopClip
        {
            get => (double)GetValue(TopClipProperty);
            set => SetValue(TopClipProperty, value);
        }

        /// <summary>
        /// Bottom clip property.
        /// </summary>
        public double BottomClip
        {
            get => (double)GetValue(BottomClipProperty);
            set => SetValue(BottomClipProperty, value);
        }

        /// <summary>
        /// Input dependency property.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(BlurHorizontal65Effect), 0);

        /// <summary>
        /// Left clip dependency property.
        /// </summary>
        public static readonly DependencyProperty LeftClipProperty = DependencyProperty.Register("LeftClip", typeof(double),
            typeof(BlurHorizontal65Effect),
            new UIPropertyMetadata(100.0, PixelShaderConstantCallback(0)));

        /// <summary>
        /// Right clip dependency property.
        /// </summary>
        public static readonly DependencyProperty RightClipProperty = DependencyProperty.Register("RightClip", typeof(double),
            typeof(BlurHorizontal65Effect),
            new UIPropertyMetadata(200.0, PixelShaderConstantCallback(1)));

        /// <summary>
        /// Top clip dependency property.
        /// </summary>
        public static readonly DependencyProperty TopClipProperty = DependencyProperty.Register("TopClip", typeof(double),
            typeof(BlurHorizontal65Effect),
            new UIPropertyMetadata(100.0, PixelShaderConstantCallback(2)));

        /// <summary>
        /// Bottom clip dependency property.
        /// </summary>
        public static readonly DependencyProperty BottomClipProperty = DependencyProperty.Register("BottomClip", typeof(double),
            typeof(BlurHorizontal65Effect),
            new UIPropertyMetadata(200.0, PixelShaderConstantCallback(3)));
    }
}
