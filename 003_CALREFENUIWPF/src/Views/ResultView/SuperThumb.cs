/*
 * Turns mouse or touch input into a drag, with start, move and completed hooks for subclasses. A
 * press captures the pointer and records the start point. Each move reports the step and the
 * offset from the start. Release completes the drag normally, while losing capture during a drag
 * completes it as cancelled. IsDragging blocks a second press. It is cleared before the completion
 * hook runs, so the capture loss caused by releasing is ignored.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Views.ResultView;

public class SuperThumb : ContentControl
{
    public static readonly DependencyProperty IsDraggingProperty =
        DependencyProperty.Register(nameof(IsDragging), typeof(bool), typeof(SuperThumb), new(false));

    /// <summary>
    /// Both positions are in the thumb's own coordinates; the start point fixes totalDelta, and the
    /// last point fixes each step.
    /// </summary>
    private Point _dragStartMousePos;
    private Point _lastDragMousePos;

    public bool IsDragging
    {
        get => (bool)GetValue(IsDraggingProperty);
        set => SetValue(IsDraggingProperty, value);
    }

    protected override void OnTouchDown(TouchEventArgs e)
    {
        if (IsDragging)
            return;

        CaptureTouch(e.TouchDevice);
        _dragStartMousePos = _lastDragMousePos = e.GetTouchPoint(this).Position;
        IsDragging = true;

        OnDragStarted();

        e.Handled = true;
    }

    protected override void OnTouchMove(TouchEventArgs e)
    {
        // Touch moves are ignored while the mouse holds capture, so a drag is driven by one device
        // only.
        if (!IsDragging || IsMouseCaptured)
            return;

        var newDragMousePos = e.GetTouchPoint(this).Position;

        // Repeated positions are dropped, so subclasses only see real movement.
        if (newDragMousePos == _lastDragMousePos)
            return;

        // The step points from the new position back to the last one; the total runs from the
        // start to the new position, so dragging 10 right from start gives a total delta of 10.
        OnDragDelta(_lastDragMousePos - newDragMousePos, newDragMousePos - _dragStartMousePos);
        _lastDragMousePos = newDragMousePos;

        e.Handled = true;
    }

    protected override void OnTouchUp(TouchEventArgs e)
    {
        if (!IsDragging)
            return;

        // Cleared before the capture is released, so the resulting lost-capture event returns
        // early instead of reporting a cancel.
        IsDragging = false;

        OnDragCompleted(false);
        ReleaseTouchCapture(e.TouchDevice);
        e.Handled = true;
    }

    /// <summary>
    /// Capture lost other than through release ends the drag as cancelled.
    /// </summary>
    protected override void OnLostTouchCapture(TouchEventArgs e)
    {
        if (!IsDragging)
            return;

        IsDragging = false;
        OnDragCompleted(true);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (IsDragging)
            return;

        CaptureMouse();
        _dragStartMousePos = _lastDragMousePos = e.GetPosition(this);
        IsDragging = true;

        OnDragStarted();

        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        // Mouse moves are ignored while any touch is captured, mirroring the check in OnTouchMove.
        if (!IsDragging || TouchesCaptured.Any())
            return;

        var newDragMousePos = e.GetPosition(this);

        if (newDragMousePos == _lastDragMousePos)
            return;

        OnDragDelta(_lastDragMousePos - newDragMousePos, newDragMousePos - _dragStartMousePos);
        _lastDragMousePos = newDragMousePos;

        e.Handled = true;
    }
    
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (!IsDragging)
            return;

        // Cleared before ReleaseMouseCapture for the same reason as in OnTouchUp.
        IsDragging = false;

        OnDragCompleted(false);
        ReleaseMouseCapture();
        e.Handled = true;
    }
    
    /// <summary>
    /// Reports a cancel when mouse capture is taken away mid-drag.
    /// </summary>
    protected override void OnLostMouseCapture(MouseEventArgs e)
    {
        if (!IsDragging)
            return;

        IsDragging = false;
        OnDragCompleted(true);
    }

    /// <summary>
    /// Hooks that do nothing by default; subclasses override them to act on the drag.
    /// </summary>
    protected virtual void OnDragStarted()
    {
    }

    protected virtual void OnDragDelta(Vector delta, Vector totalDelta)
    {
    }

    protected virtual void OnDragCompleted(bool cancel)
    {
    }
}
