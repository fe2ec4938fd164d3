/*
 * Declares an inherited attached Theme property: a theme set on an element reaches all of its WPF
 * descendants unless one of them sets its own.
 */
using CALREFEN.Toolkit.Product.Theming;
using System.Windows;

namespace CALREFEN.UI.WPF.Theming
{
  public class ThemeManager2Base : DependencyObject
  {
    public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(Theme3Base), typeof(ThemeManager2Base), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

    public static Theme3Base GetTheme(DependencyObject element)
    {
      return (Theme3Base)element.GetValue(ThemeProperty);
    }

    public static void SetTheme(DependencyObject element, Theme3Base value)
    {
      element.SetValue(ThemeProperty, value);
    }
  }
}
