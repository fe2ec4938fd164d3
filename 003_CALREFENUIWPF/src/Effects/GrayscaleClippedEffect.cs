/*
 * Loads a compiled pixel shader from an assembly resource and exposes it as a WPF effect with one
 * input brush and six tunable values. Each value is a dependency property whose metadata forwards
 * changes to a fixed shader constant register: DesaturationFactor to c0, the four clip edges to c1
 * through c4, and MixColor to c5. The input brush is bound to sampler register 0. The constructor
 * pushes the current values once so the shader starts with the registered defaults.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Effects
{
    /// <summary>
    /// Grayscale effect with clipping.
    /// </summary>
    public class GrayscaleClippedEffect : ShaderEffect
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public GrayscaleClippedEffect()
        {
            // The relative pack URI points into the CALREFEN.UI.WPF assembly, so the .ps file must
            // be built into that assembly as a resource under Effects.
            var pixelShader = new PixelShader{UriSource = new Uri(@"/CALREFEN.UI.WPF;component/Effects/GrayscaleClippedEffect.ps", UriKind.Relative)};
            PixelShader = pixelShader;
            // Each UpdateShaderValue call runs the property's change callback with its current
            // value. Without these calls a register keeps zero until its property is first
            // assigned, so the non-zero defaults such as the 100/400 clip edges and white MixColor
            // would not reach the shader.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(DesaturationFactorProperty);
            UpdateShaderValue(LeftClipProperty);
            UpdateShaderValue(RightClipProperty);
            UpdateShaderValue(TopClipProperty);
            UpdateShaderValue(BottomClipProperty);
            // MixColor reaches register c5 as four floats, each channel scaled from 0–255 to 0–1,
            // so the default white arrives as (1, 1, 1, 1).
            UpdateShaderValue(MixColorProperty);
        }

        /// <summary>
        /// Input property.
        /// </summary>
        public Brush Input
        {
            get => (Brush)GetValue(InputProperty);
            // Assigning a brush here samples it through register 0 instead of whatever the
            // property held before.
            set => SetValue(InputProperty, value);
        }

        /// <summary>
        /// Desaturation factor property.
        /// </summary>
        public double DesaturationFactor
        {
            get => (double)GetValue(DesaturationFactorProperty);
            // The double is narrowed to a float when copied into register c0; the default is 0.0.
            set => SetValue(DesaturationFactorProperty, value);
        }

        /// <summary>
        /// Left clip property.
        /// </summary>
        public double LeftClip
        {
            get => (double)GetValue(LeftClipProperty);
            // The four clip edges share one pattern: left and top default to 100, right and bottom
            // to 400. Each is sent to its own register, c1 to c4 in that order.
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
            // Changing TopClip alone updates only register c3; the other edges keep their last
            // values.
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
        /// MixColor property.
        /// </summary>
        public Color MixColor
        {
            get => (Color)GetValue(MixColorProperty);
            // The cast assumes the stored value is a Color, which the registered property type
            // enforces.
            set => SetValue(MixColorProperty, value);
        }

        /// <summary>
        /// Input dependency property.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleClippedEffect), 0);

        /// <summary>
        /// Desaturation factor dependency property.
        /// </summary>
        public static readonly DependencyProperty DesaturationFactorProperty = DependencyProperty.Register("DesaturationFactor", typeof(double),
            typeof(GrayscaleClippedEffect),
            new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        /// <summary>
        /// Left clip dependency property.
        /// </summary>
        public static readonly DependencyProperty LeftClipProperty = DependencyProperty.Register("LeftClip", typeof(double),
            typeof(GrayscaleClippedEffect),
            new UIPropertyMetadata(100.0, PixelShaderConstantCallback(1)));

        /// <summary>
        /// Right clip dependency property.
        /// </summary>
        public static readonly DependencyProperty RightClipProperty = DependencyProperty.Register("RightClip", typeof(double),
            typeof(GrayscaleClippedEffect),
            new UIPropertyMetadata(400.0, PixelShaderConstantCallback(2)));

        /// <summary>
        /// Top clip dependency property.
        /// </summary>
        public static readonly DependencyProperty TopClipProperty = DependencyProperty.Register("TopClip", typeof(double),
            typeof(GrayscaleClippedEffect),
            new UIPropertyMetadata(100.0, PixelShaderConstantCallback(3)));

        /// <summary>
        /// Bottom clip dependency property.
        /// </summary>
        public static readonly DependencyProperty BottomClipProperty = DependencyProperty.Register("BottomClip", typeof(double),
            typeof(GrayscaleClippedEffect),
            new UIPropertyMetadata(400.0, PixelShaderConstantCallback(4)));

        /// <summary>
        /// MixColor dependency property.
        /// </summary>
        public static readonly DependencyProperty MixColorProperty = DependencyProperty.Register("MixColor", typeof(Color), typeof(GrayscaleClippedEffect),
            new UIPropertyMetadata(Colors.White, PixelShaderConstantCallback(5)));
    }
}
