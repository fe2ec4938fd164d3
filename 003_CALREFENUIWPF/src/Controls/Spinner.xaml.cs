/*
 * Busy indicator: HandleLoaded places nine elements, C0 to C8, around a circle, and a timer turns
 * them through SpinnerRotate while the control is visible. Becoming visible starts a 75 ms
 * DispatcherTimer and becoming hidden, or HandleUnloaded, stops and discards it; each tick adds 36
 * degrees, so a full turn takes ten ticks, 750 ms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CALREFEN.UI.WPF.Controls;

/// <summary>
/// Interaction logic for Spinner.xaml
/// </summary>
public partial class Spinner
{
    /// <summary>
    /// Null whenever the spinner is not animating; Stop relies on this to return early.
    /// </summary>
    private DispatcherTimer _animationTimer;

    public Spinner()
    {
        InitializeComponent();

        IsVisibleChanged += HandleVisibleChanged;
    }

    private void Start()
    {
        // The timer runs on the control's own Dispatcher, so each Tick updates SpinnerRotate on
        // the UI thread.
        _animationTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = new TimeSpan(0, 0, 0, 0, 75) };
        _animationTimer.Tick += HandleAnimationTick;
        _animationTimer.Start();
    }
    private void Stop()
    {
        if (_animationTimer == null)
        {
            return;
        }
        _animationTimer.Stop();
        _animationTimer.Tick -= HandleAnimationTick;
        // Clearing the field lets a later Start create a fresh timer, and a second Stop call
        // returns at the null check.
        _animationTimer = null;
    }

    private void HandleAnimationTick(object sender, System.EventArgs e)
    {
        // The 36-degree step equals the spacing between the dots, and the modulo keeps the angle
        // between 0 and 324: 324 + 36 = 360 wraps to 0.
        SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
    }

    private void HandleLoaded(object sender, RoutedEventArgs e)
    {

        // Dot k sits at angle π(1 + 0.2k) on a radius-50 circle centred at (50, 50): C0 at π gives
        // left 50 and top 0, the top of the circle; steps of 0.2π are 36 degrees, so C0 to C8 fill
        // nine of ten slots and the slot at 0.8π stays empty.
        C0.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI) * 50);
        C0.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI) * 50);
        C1.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 1.2) * 50);
        C1.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 1.2) * 50);
        C2.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 1.4) * 50);
        C2.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 1.4) * 50);
        C3.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 1.6) * 50);
        C3.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 1.6) * 50);
        C4.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 1.8) * 50);
        C4.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 1.8) * 50);
        C5.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 2) * 50);
        C5.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 2) * 50);
        C6.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 2.2) * 50);
        C6.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 2.2) * 50);
        C7.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 2.4) * 50);
        C7.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 2.4) * 50);
        C8.SetValue(Canvas.LeftProperty, 50 + System.Math.Sin(System.Math.PI * 2.6) * 50);
        C8.SetValue(Canvas.TopProperty, 50 + System.Math.Cos(System.Math.PI * 2.6) * 50);

    }

    private void HandleUnloaded(object sender, RoutedEventArgs e)
    {
        Stop();
    }

    private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // IsVisible is a bool property, so NewValue is always a boxed bool and the cast cannot
        // fail.
        if ((bool)e.NewValue)
        {
            Start();
        }
        else
        {
            Stop();
        }
    }
}
