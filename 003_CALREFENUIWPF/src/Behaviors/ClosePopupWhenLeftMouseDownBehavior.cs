/*
 * Confirms the enclosing popup on any left mouse press over an element whose attached IsEnabled
 * flag is true. There is no click-count check, so the first press of a double-click already fires.
 * Once the element is loaded, handler wiring follows the flag. The DataContext chain of the press
 * source is searched for the first PopupViewModelBase, whose OkCommand runs if it can execute.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Behaviors
{
    public class ClosePopupWhenLeftMouseDownBehavior
    {

        #region IsEnabled

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ClosePopupWhenLeftMouseDownBehavior),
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

        /// <summary>
        /// The tunnelling Preview event reaches this element before its children see the press. A
        /// child that marks the bubbling event handled therefore does not stop it.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDown(object? sender, MouseEventArgs e)
        {
            if (!(e.Source is UIElement uie)) return;

            var popupVM = uie
                .EnumerateAncestorsAndSelf()
                .OfType<FrameworkElement>()
                .Select(x => x.DataContext)
                .OfType<PopupViewModelBase>()
                .FirstOrDefault();

            // No TextBox validation is checked here, unlike the Enter and double-click variants;
            // CanExecute is the only gate.
            if (popupVM?.OkCommand?.CanExecute(null) ?? false)
            {
                popupVM.OkCommand.Execute(null);
            }
        }
    }
}
