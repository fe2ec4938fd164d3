/*
 * Lets Enter confirm the popup that a text field or container sits in. Once the element is loaded
 * and the flag is true, a KeyDown handler is attached to the element itself if it is a TextBox.
 * Otherwise it goes on the first TextBox found depth-first among the visual descendants, and if
 * there is none, back on the element. On Enter with the required Modifiers held, the handler finds
 * the first PopupViewModelBase in the DataContext chain and runs its OkCommand, unless the source
 * TextBox has a binding error.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Behaviors
{
    public class ClosePopupWhenEnterPressedBehavior
    {
        #region IsEnabled

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ClosePopupWhenEnterPressedBehavior),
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

        #region Modifiers

        /// <summary>
        /// Modifiers only count on an element whose IsEnabled is true. The key handler looks for
        /// that element, not for the TextBox that carries the handler.
        /// </summary>
        public static readonly DependencyProperty ModifiersProperty = DependencyProperty.RegisterAttached("Modifiers", typeof(ModifierKeys), typeof(ClosePopupWhenEnterPressedBehavior),
            new PropertyMetadata(ModifierKeys.None));

        public static ModifierKeys GetModifiers(UIElement uie)
        {
            return (ModifierKeys)uie.GetValue(ModifiersProperty);
        }

        public static void SetModifiers(UIElement uie, ModifierKeys value)
        {
            uie.SetValue(ModifiersProperty, value);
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
            // The target is chosen once, at the moment this runs. A Grid holding two TextBoxes
            // gets the handler only on the first one reached, and TextBoxes added later get none.
            var realUie = uie as TextBox ?? uie.EnumerateVisualDescendantsDepthFirst().OfType<TextBox>().FirstOrDefault() ?? uie;
            if ((bool)e.NewValue)
            {
                realUie.KeyDown += OnKeyDown;
            }
            else
            {
                realUie.KeyDown -= OnKeyDown;
            }
        }

        private static void fe_Loaded(object sender, RoutedEventArgs e)
        {
            var fe = (FrameworkElement)sender;
            fe.Loaded -= fe_Loaded;
            OnIsEnabledChanged(fe, new DependencyPropertyChangedEventArgs(IsEnabledProperty, !GetIsEnabled(fe), GetIsEnabled(fe)));
        }

        private static void OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (!(e.Source is UIElement uie)) return;

            // HasFlag means extra modifiers still match; with the default None, Enter alone or
            // with any modifiers confirms. Modifiers are read from the nearest element, self or
            // ancestor, on which the behavior is enabled.
            var modifiers = uie
                .EnumerateAncestorsAndSelf()
                .OfType<UIElement>()
                .Where(x => GetIsEnabled(x))
                .Select(x => GetModifiers(x))
                .FirstOrDefault();
            // If no element in the chain has the flag set, FirstOrDefault yields None and
            // HasFlag(None) is true, so any Enter passes. With Modifiers set to Control, Enter
            // pressed alone returns here.
            if (e.Key != Key.Enter || !Keyboard.Modifiers.HasFlag(modifiers)) return;

            if (uie is TextBox textBox)
            {
                var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                // A Text binding with a validation error blocks confirming. A TextBox with no Text
                // binding has a null expression and passes.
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
