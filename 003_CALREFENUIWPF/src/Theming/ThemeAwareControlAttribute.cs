using System;

namespace CALREFEN.UI.WPF.Theming;

/// <summary>
/// Names the theme entry group a control takes its colours from.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ThemeAwareControlAttribute : Attribute
{
    public ThemeAwareControlAttribute(string themeKey)
    {
        ThemeKey = themeKey;
    }

    public string ThemeKey { get; }
}
