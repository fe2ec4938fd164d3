/*
 * Lets a Button confirm the popup it sits in. While the attached IsEnabled flag is true, each
 * click searches the DataContexts of the clicked element and its ancestors for the first
 * PopupViewModelBase and runs its OkCommand if that command can execute. Once the button is
 * loaded, OnIsEnabledChanged adds or removes the single static Click handler to match the flag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Behaviors
{
    public class ClosePopupWhenButtonClickedBehavior
    {

        #region IsEnabled

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ClosePopupWhenButtonClickedBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(Button btn)
        {
            return (bool)btn.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(Button btn, bool value)
        {
            btn.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Before the button loads, only a Loaded handler is attached; the real wiring waits until
        /// then, and the Loaded handler is attached at most once however often the property is set.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var btn = (Button)d;
            if (!btn.IsLoaded)
            {
                btn.Loaded -= btn_Loaded;
                btn.Loaded += btn_Loaded;
                return;
            }
            if ((bool)e.NewValue)
            {
                btn.Click += OnClick;
            }
            else
            {
                btn.Click -= OnClick;
            }
        }

        private static void btn_Loaded(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            btn.Loaded -= btn_Loaded;
            // The old value is made up as the negation of the current one, and only NewValue is
            // read. After load, the Click handler therefore matches the flag at that moment:
            // setting it true and then false before load leaves no handler.
            OnIsEnabledChanged(btn, new DependencyPropertyChangedEventArgs(IsEnabledProperty, !GetIsEnabled(btn), GetIsEnabled(btn)));
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is UIElement uie)) return;

            var popupVM = uie
                .EnumerateAncestorsAndSelf()
                .OfType<FrameworkElement>()
                .Select(x => x.DataContext)
                .OfType<PopupViewModelBase>()
                .FirstOrDefault();

            // A missing view model, a null OkCommand or a CanExecute that returns false all leave
            // the click without effect.
            if (popupVM?.OkCommand?.CanExecute(null) ?? false)
            {
                popupVM.OkCommand.Execute(null);
            }
        }
        #endregion
    }
}
