using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Controls;

/// <summary>
/// A TransitionEffect that cross-fades between two images.
/// </summary>
public class FadeTransitionEffect : TransitionEffect
{
    /// <summary>
    /// Creates a new FadeTransitionEffect.
    /// </summary>
    public FadeTransitionEffect()
    {
        // The shader is loaded from this assembly's resources, so the compiled file must be built
        // as a Resource at this path.
        PixelShader = new PixelShader { UriSource = Global.MakePackUri("Effects/FadeTransitionEffect.ps") };
    }

    /// <summary>
    /// When implemented in a derived class, creates a new instance of the <see cref="T:System.Windows.Freezable"/> derived class.
    /// </summary>
    /// <returns>
    /// The new instance.
    /// </returns>
    protected override TransitionEffect DeepCopy()
    {
        // Freezable cloning needs a new instance; the constructor sets the shader again.
        return new FadeTransitionEffect();
    }
}

internal static class Global
{
    private static string _assemblyShortName;

    private static String AssemblyShortName
    {
        get
        {
            // The name is computed once and then cached; concurrent first calls may both compute
            // it and store the same value.
            if (_assemblyShortName == null)
            {
                Assembly a = typeof(Global).Assembly;

                AssemblyName an = new AssemblyName(a.ToString());
                _assemblyShortName = an.Name;
            }

            return _assemblyShortName;
        }
    }

    public static Uri MakePackUri(string relativeFile)
    {
        Uri uri = new Uri(
            "pack://application:,,,/" + AssemblyShortName +
            ";component/" + relativeFile);

        return uri;
    }
}
