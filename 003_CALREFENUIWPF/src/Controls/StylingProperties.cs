/*
 * Declares an attached CornerRadius property that any FrameworkElement can carry, defaulting to
 * zero radius; the Get/Set pair lets XAML write it as StylingProperties.CornerRadius.
 */
using System.Windows;

namespace CALREFEN.UI.WPF.Controls;

public static class StylingProperties
{
   public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(StylingProperties), new PropertyMetadata(new CornerRadius()));

   public static CornerRadius GetCornerRadius(FrameworkElement fwe)
   {
      return (CornerRadius)fwe.GetValue(CornerRadiusProperty);
   }

   public static void SetCornerRadius(FrameworkElement fwe, CornerRadius value)
   {
      fwe.SetValue(CornerRadiusProperty, value);
   }
}
