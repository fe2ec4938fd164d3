/*
 * Turns a single IsEnabled flag into FadeBehavior settings that follow the element's own
 * mouse-over state. Enabling sets FadeBehavior's FalseIsHitTestVisible flag to true. For a Control
 * it also points FadeBehavior's trigger at IsMouseOver, and for any other element it binds
 * FadeBehavior's bound value to IsMouseOver. Disabling clears whichever of these was set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Behaviors;


public static class HotFadeBehavior
{
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(HotFadeBehavior),
            new PropertyMetadata(false, OnIsEnabledPropertyChanged));

    public static bool GetIsEnabled(FrameworkElement obj)
    {
        return (bool)obj.GetValue(IsEnabledProperty);
    }

    public static void SetIsEnabled(FrameworkElement obj, bool value)
    {
        obj.SetValue(IsEnabledProperty, value);
    }

    private static void OnIsEnabledPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
        var element = (FrameworkElement)s;
        if (e.NewValue is true)
        {
            FadeBehavior.SetFalseIsHitTestVisible(element, true);

            // Controls get the trigger property and every other element gets a self-binding
            // instead, so the disable branch below repeats this same type test to clear the right
            // one.
            if (element is Control)
            {
                FadeBehavior.SetTrigger(element, UIElement.IsMouseOverProperty);
                return;
            }

            element.SetBinding(FadeBehavior.BoundValueProperty,
                new Binding("IsMouseOver") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            return;
        }

        element.ClearValue(FadeBehavior.FalseIsHitTestVisibleProperty);

        if (element is Control)
        {
            element.ClearValue(FadeBehavior.TriggerProperty);
            return;
        }

        BindingOperations.ClearBinding(element, FadeBehavior.BoundValueProperty);
    }
}
