/*
 * Base for pixel-shader transitions that feed the shader two images and a progress value.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Controls;

/// <summary>
/// Shader effect that blends the old image (sampler 1) into the input (sampler 0) as Progress
/// (constant register 0) runs from 0 to 1; derived effects set the pixel shader.
/// </summary>
public abstract class TransitionEffect : ShaderEffect
{
    /// <summary>
    /// Sampler register 0 holds the visual the effect is applied to.
    /// </summary>
    public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(TransitionEffect), 0);

    public static readonly DependencyProperty OldImageProperty = RegisterPixelShaderSamplerProperty("OldImage", typeof(TransitionEffect), 1);

    /// <summary>
    /// PixelShaderConstantCallback(0) copies every Progress change into shader constant register
    /// c0.
    /// </summary>
    public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register("Progress", typeof(double), typeof(TransitionEffect), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

    /// <summary>
    /// Pushes the starting values into the shader registers; otherwise each register stays unset
    /// until its property first changes.
    /// </summary>
    protected TransitionEffect()
    {
        UpdateShaderValue(InputProperty);
        UpdateShaderValue(OldImageProperty);
        UpdateShaderValue(ProgressProperty);
    }

    public Brush Input
    {
        get => (Brush)GetValue(InputProperty);
        set => SetValue(InputProperty, value);
    }

    public Brush OldImage
    {
        get => (Brush)GetValue(OldImageProperty);
        set => SetValue(OldImageProperty, value);
    }

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    protected abstract TransitionEffect DeepCopy();

    /// <summary>
    /// Freezable cloning creates new instances through the derived class's DeepCopy, so each
    /// subclass must return a new object of its own type.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return DeepCopy();
    }
}
