using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CALREFEN.UI.WPF.DesignTimeProperties;

namespace CALREFEN.UI.WPF.Behaviors;

/// <summary>
/// Attached properties that move keyboard focus from bound data or from visibility and hit-test
/// changes.
/// </summary>
public static class SetFocusBehavior
{
    #region "IsFocused" Dependency Property

    public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(SetFocusBehavior), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

    public static bool GetIsFocused(UIElement obj)
    {
        return (bool)obj.GetValue(IsFocusedProperty);
    }

    public static void SetIsFocused(UIElement obj, bool value)
    {
        obj.SetValue(IsFocusedProperty, value);
    }

    private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (Dtp.InDesignMode)
        {
            return;
        }

        UIElement elem = (UIElement)d;

        // Only the switch to true focuses; returning to false leaves focus where it is. Binding
        // true again after false is needed to refocus.
        if ((bool)e.NewValue)
        {
            Focus(elem);

            // If the element can be focused (i.e., not disable), then select all its text if it's a TextBox with SelectAllOnFocus enabled.
            if ((elem is TextBox tb) && tb.IsFocused && SelectAllOnFocusBehavior.GetIsEnabled(tb))
            {
                tb.SelectAll();
            }
        }
    }

    #endregion "IsFocused" Dependency Property

    #region FocusOnChange Dependency Property

    /// <summary>
    /// Any change of value, including to null, focuses the element. Bind it to a value that changes
    /// each time focus is wanted.
    /// </summary>
    public static readonly DependencyProperty FocusOnChangeProperty = DependencyProperty.RegisterAttached("FocusOnChange", typeof(object), typeof(SetFocusBehavior), new UIPropertyMetadata(false, OnFocusOnChangePropertyChanged));

    public static object? GetFocusOnChange(UIElement obj)
    {
        return obj.GetValue(FocusOnChangeProperty);
    }

    public static void SetFocusOnChange(UIElement obj, object? value)
    {
        obj.SetValue(FocusOnChangeProperty, value);
    }

    private static void OnFocusOnChangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (Dtp.InDesignMode)
        {
            return;
        }

        var elem = (UIElement)d;

        Focus(elem);

        // If the element can be focused (i.e., not disable), then select all its text if it's a TextBox with SelectAllOnFocus enabled.
        if ((elem is TextBox tb) && tb.IsFocused && SelectAllOnFocusBehavior.GetIsEnabled(tb))
        {
            tb.SelectAll();
        }
    }

    #endregion FocusOnChange Dependency Property

    #region IsFocusOnShowEnabled Dependency Property

    public static readonly DependencyProperty IsFocusOnShowEnabledProperty = DependencyProperty.RegisterAttached("IsFocusOnShowEnabled", typeof(bool), typeof(SetFocusBehavior), new UIPropertyMetadata(false, OnIsFocusOnShowEnabledPropertyChanged));

    public static bool GetIsFocusOnShowEnabled(UIElement obj)
    {
        return (bool)obj.GetValue(IsFocusOnShowEnabledProperty);
    }

    public static void SetIsFocusOnShowEnabled(UIElement obj, bool value)
    {
        obj.SetValue(IsFocusOnShowEnabledProperty, value);
    }

    private static void OnIsFocusOnShowEnabledPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        UIElement uie = (UIElement)d;

        if ((bool)e.NewValue)
        {
            // The IsVisibleChanged event is routed to the shared handler; its NewValue is a bool
            // as well.
            uie.IsVisibleChanged += OnUIElementIsHitTestVisibleChanged;
        }
        else
        {
            uie.IsVisibleChanged -= OnUIElementIsHitTestVisibleChanged;
        }
    }

    #endregion IsFocusOnShowEnabled Dependency Property

    #region IsFocusOnHitTestVisibleEnabled Dependency Property

    public static readonly DependencyProperty IsFocusOnHitTestVisibleEnabledProperty = DependencyProperty.RegisterAttached("IsFocusOnHitTestVisibleEnabled", typeof(bool), typeof(SetFocusBehavior), new UIPropertyMetadata(false, OnIsFocusOnHitTestVisibleEnabledPropertyChanged));

    public static bool GetIsFocusOnHitTestVisibleEnabled(UIElement obj)
    {
        return (bool)obj.GetValue(IsFocusOnHitTestVisibleEnabledProperty);
    }

    public static void SetIsFocusOnHitTestVisibleEnabled(UIElement obj, bool value)
    {
        obj.SetValue(IsFocusOnHitTestVisibleEnabledProperty, value);
    }

    private static void OnIsFocusOnHitTestVisibleEnabledPropertyChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        UIElement uie = (UIElement)d;

        if ((bool)e.NewValue)
        {
            uie.IsHitTestVisibleChanged += OnUIElementIsHitTestVisibleChanged;
        }
        else
        {
            uie.IsHitTestVisibleChanged -= OnUIElementIsHitTestVisibleChanged;
        }
    }

    #endregion IsFocusOnHitTestVisibleEnabled Dependency Property

    #region IsFocusOnShowEnabled and IsHitTestVisibleEnabled

    /// <summary>
    /// Shared by the visibility and hit-test triggers: becoming true focuses the element. Becoming
    /// false clears keyboard focus only if this element itself holds it.
    /// </summary>
    private static void OnUIElementIsHitTestVisibleChanged(object sender,
        DependencyPropertyChangedEventArgs e)
    {
        UIElement uie = (UIElement)sender;

        if ((bool)e.NewValue)
        {
            Focus(uie);
            return;
        }

        if (uie.IsKeyboardFocused)
        {
            Keyboard.ClearFocus();
        }
    }

    #endregion IsFocusOnShowEnabled and IsHitTestVisibleEnabled

    #region Helper Method

    /// <summary>
    /// An unloaded FrameworkElement is focused once on Loaded. Calling again before load adds
    /// another one-shot handler.
    /// </summary>
    private static void Focus(UIElement uie)
    {
        // If the element can't accept focus yet because it's not loaded, then wait until its loaded to focus it.
        if ((uie is FrameworkElement fe) && !fe.IsLoaded)
        {
            fe.Loaded += FocusAfterLoaded;
        }
        else
        {
            // If it's a TextBox or similar control, use BeginInvoke to postpone the call to Focus until after all of
            // the updates have completed, otherwise increasing the Width of the TextBox can cause the last character
            // to be clipped, especially noticeable if you're trying to put the cursor in TextBox by double-clicking on
            // the last letter of text.
            if (uie is TextBox)
            {
                uie.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => { uie.Focus(); }));
            }
            // For all other controls, call Focus as normal.
            else
            {
                uie.Focus();
            }
        }
    }

    /// <summary>
    /// We only want to focus after it's loaded, so subscribe to its loaded event.
    /// </summary>
    /// <param name="sender">The sender of this event, expected to be a <seealso cref="FrameworkElement"/>.</param>
    /// <param name="e">The event arguments.</param>
    private static void FocusAfterLoaded(object sender, RoutedEventArgs e)
    {
        FrameworkElement fe = (FrameworkElement)sender;
        fe.Loaded -= FocusAfterLoaded;

        fe.Focus();
    }

    #endregion Helper Method
}
