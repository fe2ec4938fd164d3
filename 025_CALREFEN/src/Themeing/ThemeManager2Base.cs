/*
 * Registers an attached, inheritable Theme property of type Theme3Base with static GetTheme and
 * SetTheme accessors. Because of the Inherits option, a theme set on one element flows down the
 * WPF element tree to its descendants unless a descendant sets its own.
 */
namespace CALREFEN.Themeing
{
    using System.Windows;
    using System.Windows.Controls;

    public class ThemeManager2Base : DependencyObject
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof (Theme3Base), typeof (ThemeManager2Base), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static Theme3Base GetTheme(DependencyObject element)
        {
            return (Theme3Base) element.GetValue(ThemeProperty);
        }

        public static void SetTheme(DependencyObject element, Theme3Base value)
        {
            element.SetValue(ThemeProperty, value);
        }
    }
}
