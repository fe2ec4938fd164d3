/*
 * A XAML binding to CurrentTheme on ThemeManager2.Instance, or to a member path below it; if
 * reading the instance throws, the binding is left without a Source.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace CALREFEN.UI.WPF.Theming;

[MarkupExtensionReturnType(typeof(object))]
public class CurrentThemeExtension : Binding
{
	public CurrentThemeExtension()
		: base(nameof(ThemeManager2.CurrentTheme))
	{
		try
		{
			Source = ThemeManager2.Instance;
		}
		catch (Exception)
		{
		}
	}

	public CurrentThemeExtension(string overrideTheme)
		: base($"{nameof(ThemeManager2.CurrentTheme)}.{overrideTheme}")
	{
		try
		{
			Source = ThemeManager2.Instance;
		}
		catch (Exception)
		{
		}
	}
}
