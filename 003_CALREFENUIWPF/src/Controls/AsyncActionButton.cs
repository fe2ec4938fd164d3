/*
 * A Button with a string IconKey dependency property, default null; setting DefaultStyleKey to its
 * own type lets a theme style defined for this type apply.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls;

public class AsyncActionButton : Button
{
  public static readonly DependencyProperty IconKeyProperty =
    DependencyProperty.Register("IconKey", typeof(string), typeof(AsyncActionButton),
    new PropertyMetadata(null));

  public string IconKey
  {
    get => (string)GetValue(IconKeyProperty);
    set => SetValue(IconKeyProperty, value);
  }

  public AsyncActionButton()
  {
    DefaultStyleKey = typeof(AsyncActionButton);
  }
}
