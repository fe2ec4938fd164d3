/*
 * A WPF shader effect that loads a compiled pixel shader from the assembly's resources and exposes
 * its inputs as dependency properties. Input is sampler register 0, DesaturationFactor is constant
 * register 0 and MixColor is constant register 5. A change to either constant pushes its value to
 * the shader through the registered callbacks.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Effects {
    public class GrayscaleEffect : ShaderEffect {
        public GrayscaleEffect() {
            var pixelShader = new PixelShader {
                UriSource = new Uri("/CALREFEN.UI.WPF;component/Effects/GrayscaleEffect.ps", UriKind.Relative)
            };
            PixelShader = pixelShader;
            // These calls send the default values to the shader, because property-changed
            // callbacks do not run for defaults.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(DesaturationFactorProperty);
            UpdateShaderValue(MixColorProperty);
        }
        public Brush Input {
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }
        public double DesaturationFactor {
            get => (double)GetValue(DesaturationFactorProperty);
            set => SetValue(DesaturationFactorProperty, value);
        }
        public Color MixColor {
            get => (Color)GetValue(MixColorProperty);
            set => SetValue(MixColorProperty, value);
        }
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);
        /// <summary>
        /// The default is 0.0.
        /// </summary>
        public static readonly DependencyProperty DesaturationFactorProperty = DependencyProperty.Register("DesaturationFactor", typeof(double), typeof(GrayscaleEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));
        /// <summary>
        /// The default is opaque white.
        /// </summary>
        public static readonly DependencyProperty MixColorProperty = DependencyProperty.Register("MixColor", typeof(Color), typeof(GrayscaleEffect), new UIPropertyMetadata(Color.FromArgb(255, 255, 255, 255), PixelShaderConstantCallback(5)));
    }
}
