/*
 * Creates an InteractionManager for each element whose IsEnabled attached property becomes true
 * and wires its handlers to the element's preview mouse, mouse-leave and drag events. The manager
 * is kept in a private attached property on that element. When IsEnabled turns off, that lets the
 * code find the same object, unsubscribe exactly the delegates added earlier and dispose it. The
 * other three public attached properties have no change callbacks, and nothing in this class reads
 * them; here they only store values on elements.
 */
using CALREFEN.UI.WPF.Base;
using System.Windows;
using System.Windows.Shapes;

namespace CALREFEN.UI.WPF.Behaviors;


public static class InteractionManagerBehavior
{
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(InteractionManagerBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged));

    public static readonly DependencyProperty IsInternalDragAndDropEnabledProperty =
        DependencyProperty.RegisterAttached("IsInternalDragAndDropEnabled", typeof(bool), typeof(InteractionManagerBehavior),
            new PropertyMetadata(false));

    public static readonly DependencyProperty DefaultInteractionItemProperty =
        DependencyProperty.RegisterAttached("DefaultInteractionItem", typeof(object), typeof(InteractionManagerBehavior),
            new PropertyMetadata(null));

    public static readonly DependencyProperty IsFeedbackRectProperty =
        DependencyProperty.RegisterAttached("IsFeedbackRect", typeof(bool), typeof(InteractionManagerBehavior),
            new PropertyMetadata(false));

    /// <summary>
    /// This property is private so that only this class can store or replace the per-element
    /// manager, giving one manager per enabled element.
    /// </summary>
    private static readonly DependencyProperty InteractionManagerProperty =
        DependencyProperty.RegisterAttached("InteractionManager", typeof(InteractionManager), typeof(InteractionManagerBehavior),
            new PropertyMetadata(null));

    public static bool GetIsEnabled(FrameworkElement fwe)
    {
        return (bool)fwe.GetValue(IsEnabledProperty);
    }

    public static void SetIsEnabled(FrameworkElement fwe, bool value)
    {
        fwe.SetValue(IsEnabledProperty, value);
    }

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var element = (FrameworkElement)d;

        // The callback runs only when the effective value changes, so setting true twice does not
        // create a second manager or double the subscriptions.
        if (e.NewValue is bool value && value == true)
        {
            var interactionManager = new InteractionManager(element);
            element.PreviewMouseLeftButtonDown += interactionManager.OnPreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp += interactionManager.OnPreviewMouseLeftButtonUp;
            element.PreviewMouseMove += interactionManager.OnPreviewMouseMove;
            element.MouseLeave += interactionManager.OnMouseLeave;
            // Drag enter and drag over share one handler, so the manager treats the first entry
            // the same way as later movement over the element.
            element.PreviewDragEnter += interactionManager.OnPreviewDragOver;
            element.PreviewDragOver += interactionManager.OnPreviewDragOver;

            element.SetValue(InteractionManagerProperty, interactionManager);
        }
        else
        {
            var interactionManager = (InteractionManager)element.GetValue(InteractionManagerProperty);

            // If no manager was stored on this element, there is nothing to unhook or dispose.
            if (interactionManager is null) return;

            element.PreviewMouseLeftButtonDown -= interactionManager.OnPreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp -= interactionManager.OnPreviewMouseLeftButtonUp;
            element.PreviewMouseMove -= interactionManager.OnPreviewMouseMove;
            element.MouseLeave -= interactionManager.OnMouseLeave;
            element.PreviewDragEnter -= interactionManager.OnPreviewDragOver;
            element.PreviewDragOver -= interactionManager.OnPreviewDragOver;

            // The stored reference is dropped before Dispose, so the element no longer holds a
            // manager that is being torn down.
            element.SetValue(InteractionManagerProperty, null);
            interactionManager.Dispose();
        }
    }

    public static bool GetIsInternalDragAndDropEnabled(FrameworkElement fwe)
    {
        return (bool)fwe.GetValue(IsInternalDragAndDropEnabledProperty);
    }

    public static void SetIsInternalDragAndDropEnabled(FrameworkElement fwe, bool value)
    {
        fwe.SetValue(IsInternalDragAndDropEnabledProperty, value);
    }

    public static object GetDefaultInteractionItem(FrameworkElement fwe)
    {
        return fwe.GetValue(DefaultInteractionItemProperty);
    }

    public static void SetDefaultInteractionItem(FrameworkElement fwe, object value)
    {
        fwe.SetValue(DefaultInteractionItemProperty, value);
    }

    /// <summary>
    /// The getter and setter are typed to Rectangle, so this attached property can be set from XAML
    /// only on Rectangle elements.
    /// </summary>
    public static bool GetIsFeedbackRect(Rectangle fwe)
    {
        return (bool)fwe.GetValue(IsFeedbackRectProperty);
    }

    public static void SetIsFeedbackRect(Rectangle fwe, bool value)
    {
        fwe.SetValue(IsFeedbackRectProperty, value);
    }
}
