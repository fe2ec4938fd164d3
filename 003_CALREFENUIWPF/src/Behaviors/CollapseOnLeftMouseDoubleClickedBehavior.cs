/*
 * Hides an element on a left double-click. When the element's attached IsEnabled flag is true, a
 * PreviewMouseLeftButtonDown handler is attached once the element has loaded. A second press then
 * collapses the first element, self or ancestor of the click source, whose flag is set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Behaviors
{
    public class CollapseOnLeftMouseDoubleClickedBehavior
    {

        #region IsEnabled

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CollapseOnLeftMouseDoubleClickedBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(UIElement uie)
        {
            return (bool)uie.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(UIElement uie, bool value)
        {
            uie.SetValue(IsEnabledProperty, value);
        }
        #endregion

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uie = (UIElement)d;
            if (uie is FrameworkElement { IsLoaded: false } fe)
            {
                fe.Loaded -= fe_Loaded;
                fe.Loaded += fe_Loaded;
                return;
            }
            if ((bool)e.NewValue)
            {
                uie.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            }
            else
            {
                uie.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            }
        }

        private static void fe_Loaded(object sender, RoutedEventArgs e)
        {
            var fe = (FrameworkElement)sender;
            fe.Loaded -= fe_Loaded;
            OnIsEnabledChanged(fe, new DependencyPropertyChangedEventArgs(IsEnabledProperty, !GetIsEnabled(fe), GetIsEnabled(fe)));
        }

        private static void OnPreviewMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2) return;

            var uie = e.Source as UIElement;
            // The search goes by the flag, not by the element that owns the handler. In an enabled
            // panel inside an enabled border, a double-click in the panel collapses only the
            // panel.
            var theControl = uie?.EnumerateAncestorsAndSelf().OfType<UIElement>().FirstOrDefault(GetIsEnabled);
            // A null or non-UIElement source yields null and nothing is hidden. Collapsed also
            // frees the element's layout space, unlike Hidden.
            if (theControl != null)
                theControl.Visibility = Visibility.Collapsed;
        }
    }
}
