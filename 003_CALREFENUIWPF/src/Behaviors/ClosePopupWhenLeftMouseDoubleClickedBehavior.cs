/*
 * Confirms the enclosing popup on a left double-click over an element whose attached IsEnabled
 * flag is true. Once the element is loaded, a PreviewMouseLeftButtonDown handler is added or
 * removed to match the flag. The handler acts only on the second press and skips presses on a
 * TextBox's inner text view. It also refuses while any TextBox below the clicked element has a
 * binding error. Otherwise the first PopupViewModelBase in the DataContext chain has its OkCommand
 * run if it can execute.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Behaviors
{
    public class ClosePopupWhenLeftMouseDoubleClickedBehavior
    {

        #region IsEnabled

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ClosePopupWhenLeftMouseDoubleClickedBehavior),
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
            // Only the second press of a sequence fires; a third quick press, with ClickCount 3,
            // does nothing.
            if (e.ClickCount != 2) return;

            // Only the type name is compared. A double-click that lands on the text inside a
            // TextBox is left to that TextBox.
            if (e.OriginalSource != null && e.OriginalSource.GetType().Name == "TextBoxView") return;

            if (!(e.Source is UIElement uie)) return;

            foreach (var textBox in uie.EnumerateVisualDescendantsDepthFirst()
                .OfType<TextBox>())
            {
                var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                // One TextBox in error anywhere below the source cancels the whole double-click.
                if (bindingExpression is { HasError: true })
                    return;
            }

            var popupVM = uie
                .EnumerateAncestorsAndSelf()
                .OfType<FrameworkElement>()
                .Select(x => x.DataContext)
                .OfType<PopupViewModelBase>()
                .FirstOrDefault();

            if (popupVM?.OkCommand?.CanExecute(null) ?? false)
            {
                popupVM.OkCommand.Execute(null);
            }
        }
    }
}
