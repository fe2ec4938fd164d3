/*
 * Paints a brush-typed property of an element with one of two colors, chosen by whether a bound
 * value is true or, for values that are not bool, not null. Setting Trigger binds BoundValue to
 * the element's own property of that name. Each BoundValue change runs Update with animation,
 * while changes to Property or Invert and the element's Loaded event run it without animation. An
 * animated Update fades the private Lambda value toward 0 or 1, and each Lambda change blends
 * FalseColor and TrueColor through HSV and writes a new SolidColorBrush. Nothing is painted until
 * Property is set and BoundValue has received a value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CALREFEN.UI.WPF.Behaviors;

using Math = System.Math;

public static class ColorAnimationBehavior
{
    /// <summary>
    /// Names the element's own dependency property that receives the computed SolidColorBrush, so
    /// it must accept a brush; while it is null, Update and the Lambda callback do nothing.
    /// </summary>
    public static readonly DependencyProperty PropertyProperty = DependencyProperty.RegisterAttached("Property",
        typeof(DependencyProperty), typeof(ColorAnimationBehavior), new PropertyMetadata(null, OnPropertyChanged));


    public static DependencyProperty GetProperty(FrameworkElement fwe)
    {
        return (DependencyProperty)fwe.GetValue(PropertyProperty);
    }


    public static void SetProperty(FrameworkElement fwe, DependencyProperty value)
    {
        fwe.SetValue(PropertyProperty, value);
    }


    /// <summary>
    /// Changing the target property repaints it at once with the current state, without animation.
    /// </summary>
    private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var fwe = (FrameworkElement)d;
        if (fwe is not null)
            Update(fwe);
    }

    /// <summary>
    /// Private sentinel used as BoundValue's default, so "never set" can be told apart from a bound
    /// null, which counts as false; every comparison with it is by reference.
    /// </summary>
    private static readonly object BoundValuePropertyDefaultValue = new();

    public static readonly DependencyProperty BoundValueProperty =
        DependencyProperty.RegisterAttached("BoundValue", typeof(object), typeof(ColorAnimationBehavior),
            new UIPropertyMetadata(BoundValuePropertyDefaultValue, OnBoundValuePropertyChanged));

    public static object GetBoundValue(FrameworkElement obj)
    {
        return obj.GetValue(BoundValueProperty);
    }


    public static void SetBoundValue(FrameworkElement obj, object value)
    {
        obj.SetValue(BoundValueProperty, value);
    }


    private static void OnBoundValuePropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
        if (s is not FrameworkElement fwe) return;

        // The first real value (old value is the sentinel) subscribes to Loaded so the state is
        // reapplied when the element loads; going back to the sentinel unsubscribes.
        if (e.OldValue == BoundValuePropertyDefaultValue)
            fwe.Loaded += OnFrameworkElementLoaded;
        else if (e.NewValue == BoundValuePropertyDefaultValue)
            fwe.Loaded -= OnFrameworkElementLoaded;

        // Every BoundValue change animates; when the new value is the sentinel, Update returns
        // early.
        Update(fwe, animate: true);
    }

    public static readonly DependencyProperty TriggerProperty = DependencyProperty.RegisterAttached(
        "Trigger", typeof(DependencyProperty), typeof(ColorAnimationBehavior),
        new PropertyMetadata(null, OnTriggerPropertyChanged));


    public static DependencyProperty GetTrigger(FrameworkElement obj)
    {
        return (DependencyProperty)obj.GetValue(TriggerProperty);
    }


    public static void SetTrigger(FrameworkElement obj, DependencyProperty value)
    {
        obj.SetValue(TriggerProperty, value);
    }


    private static void OnTriggerPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
        if (s is not FrameworkElement fwe) return;

        if (e.NewValue is not null)
        {
            fwe.Loaded += OnFrameworkElementLoaded;
            // The binding path is the trigger property's Name and the source is the element
            // itself, so BoundValue mirrors the same-named property on fwe; for example, a trigger
            // of IsEnabled makes the color follow the element's IsEnabled.
            fwe.SetBinding(BoundValueProperty, new Binding(GetTrigger(fwe).Name) { Source = fwe });
        }
        else
        {
            fwe.Loaded -= OnFrameworkElementLoaded;
            // With the binding removed, BoundValue falls back to the sentinel and Update stops
            // acting.
            BindingOperations.ClearBinding(fwe, BoundValueProperty);
        }
    }

    public static readonly DependencyProperty InvertProperty = DependencyProperty.RegisterAttached(
        "Invert", typeof(bool), typeof(ColorAnimationBehavior), new PropertyMetadata(false, OnInvertPropertyChanged));


    public static bool GetInvert(FrameworkElement obj)
    {
        return (bool)obj.GetValue(InvertProperty);
    }


    public static void SetInvert(FrameworkElement obj, bool value)
    {
        obj.SetValue(InvertProperty, value);
    }


    /// <summary>
    /// Flipping Invert applies the swapped state immediately, without a fade.
    /// </summary>
    private static void OnInvertPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
        var fwe = (FrameworkElement)s;
        if (fwe is not null)
            Update(fwe);
    }

    public static readonly DependencyProperty TrueColorProperty =
        DependencyProperty.RegisterAttached("TrueColor", typeof(Color),
            typeof(ColorAnimationBehavior), new PropertyMetadata(Colors.Black));

    public static Color GetTrueColor(FrameworkElement obj)
    {
        return (Color)obj.GetValue(TrueColorProperty);
    }

    public static void SetTrueColor(FrameworkElement obj, Color value)
    {
        obj.SetValue(TrueColorProperty, value);
    }


    /// <summary>
    /// Fade length toward TrueColor; it is read only by animated updates.
    /// </summary>
    public static readonly DependencyProperty TrueFadeDurationMsProperty = DependencyProperty.RegisterAttached(
        "TrueFadeDurationMs", typeof(double), typeof(ColorAnimationBehavior), new PropertyMetadata(250.0));

    public static double GetTrueFadeDurationMs(FrameworkElement obj)
    {
        return (double)obj.GetValue(TrueFadeDurationMsProperty);
    }

    public static void SetTrueFadeDurationMs(FrameworkElement obj, double value)
    {
        obj.SetValue(TrueFadeDurationMsProperty, value);
    }


    /// <summary>
    /// A null easing function leaves the fade linear.
    /// </summary>
    public static readonly DependencyProperty TrueEasingFunctionProperty = DependencyProperty.RegisterAttached(
        "TrueEasingFunction", typeof(IEasingFunction), typeof(ColorAnimationBehavior), new PropertyMetadata(null));

    public static IEasingFunction GetTrueEasingFunction(FrameworkElement obj)
    {
        return (IEasingFunction)obj.GetValue(TrueEasingFunctionProperty);
    }

    public static void SetTrueEasingFunction(FrameworkElement obj, IEasingFunction value)
    {
        obj.SetValue(TrueEasingFunctionProperty, value);
    }


    public static readonly DependencyProperty TrueIsHitTestVisibleProperty = DependencyProperty.RegisterAttached(
        "TrueIsHitTestVisible", typeof(bool), typeof(ColorAnimationBehavior), new PropertyMetadata(true));

    public static bool GetTrueIsHitTestVisible(FrameworkElement obj)
    {
        return (bool)obj.GetValue(TrueIsHitTestVisibleProperty);
    }

    public static void SetTrueIsHitTestVisible(FrameworkElement obj, bool value)
    {
        obj.SetValue(TrueIsHitTestVisibleProperty, value);
    }

    public static readonly DependencyProperty FalseColorProperty =
        DependencyProperty.RegisterAttached("FalseColor", typeof(Color),
            typeof(ColorAnimationBehavior), new PropertyMetadata(Colors.White));

    public static Color GetFalseColor(FrameworkElement obj)
    {
        return (Color)obj.GetValue(FalseColorProperty);
    }

    public static void SetFalseColor(FrameworkElement obj, Color value)
    {
        obj.SetValue(FalseColorProperty, value);
    }


    public static readonly DependencyProperty FalseFadeDurationMsProperty = DependencyProperty.RegisterAttached(
        "FalseFadeDurationMs", typeof(double), typeof(ColorAnimationBehavior), new PropertyMetadata(250.0));

    public static double GetFalseFadeDurationMs(FrameworkElement obj)
    {
        return (double)obj.GetValue(FalseFadeDurationMsProperty);
    }

    public static void SetFalseFadeDurationMs(FrameworkElement obj, double value)
    {
        obj.SetValue(FalseFadeDurationMsProperty, value);
    }


    public static readonly DependencyProperty FalseEasingFunctionProperty = DependencyProperty.RegisterAttached(
        "FalseEasingFunction", typeof(IEasingFunction), typeof(ColorAnimationBehavior), new PropertyMetadata(null));

    public static IEasingFunction GetFalseEasingFunction(FrameworkElement obj)
    {
        return (IEasingFunction)obj.GetValue(FalseEasingFunctionProperty);
    }

    public static void SetFalseEasingFunction(FrameworkElement obj, IEasingFunction value)
    {
        obj.SetValue(FalseEasingFunctionProperty, value);
    }


    public static readonly DependencyProperty FalseIsHitTestVisibleProperty = DependencyProperty.RegisterAttached(
        "FalseIsHitTestVisible", typeof(bool), typeof(ColorAnimationBehavior), new PropertyMetadata(true));

    public static bool GetFalseIsHitTestVisible(FrameworkElement obj)
    {
        return (bool)obj.GetValue(FalseIsHitTestVisibleProperty);
    }

    public static void SetFalseIsHitTestVisible(FrameworkElement obj, bool value)
    {
        obj.SetValue(FalseIsHitTestVisibleProperty, value);
    }

    /// <summary>
    /// Private animated driver of the fade, running from 0 (FalseColor) to 1 (TrueColor); every new
    /// value, including each animation tick, repaints the target property.
    /// </summary>
    private static readonly DependencyProperty LambdaProperty = DependencyProperty.RegisterAttached("Lambda",
        typeof(double), typeof(ColorAnimationBehavior), new PropertyMetadata(0.0, OnLambdaPropertyChanged));

    private static void OnLambdaPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not FrameworkElement fwe) return;

        var dp = GetProperty(fwe);
        if (dp is null) return;

        var lambda = (double)e.NewValue;
        // At Lambda 0 the blend is color1 and at Lambda 1 it is color2. Invert is already
        // applied to the target Lambda in Update.
        var color1 = GetFalseColor(fwe);
        var color2 = GetTrueColor(fwe);

        ColorToHSV(System.Drawing.Color.FromArgb(color1.A, color1.R, color1.G, color1.B),
            out var hue1, out var saturation1, out var value1);

        ColorToHSV(System.Drawing.Color.FromArgb(color2.A, color2.R, color2.G, color2.B),
            out var hue2, out var saturation2, out var value2);

        // Hue jumps from the false hue to the true hue at 0.5, exactly where saturation reaches
        // zero, so the jump lands on a grey and is not seen. Example: at Lambda 0.25, s is s1 *
        // 0.5 and v is 0.75 * v1 + 0.25 * v2; at 0.75, s is s2 * 0.5 and the hue is hue2.
        var h = lambda <= 0.5 ? hue1 : hue2;
        var s = lambda <= 0.5 ? saturation1 * (1 - 2 * lambda) : saturation2 * (2 * (lambda - 0.5));
        var v = value1 * (1 - lambda) + lambda * value2;

        var c = ColorFromHSV(h, s, v);

        // During a fade the brush is always opaque, because ColorFromHSV fixes alpha at 255; only
        // the unanimated path in Update keeps the alpha of TrueColor or FalseColor.
        fwe.SetValue(dp, new SolidColorBrush(c));
    }

    /// <summary>
    /// Hue comes from System.Drawing's GetHue in degrees from 0 to 360, saturation is 1 - min/max
    /// of the RGB bytes (0 for black), and value is max/255; alpha is ignored. Example: (255, 128,
    /// 0) gives saturation 1, value 1 and a hue near 30.
    /// </summary>
    public static void ColorToHSV(System.Drawing.Color color, out double hue, out double saturation, out double value)
    {
        var max = Math.Max(color.R, Math.Max(color.G, color.B));
        var min = Math.Min(color.R, Math.Min(color.G, color.B));

        hue = color.GetHue();
        saturation = max == 0 ? 0 : 1d - 1d * min / max;
        value = max / 255d;
    }

    //Converts a color from HSV to RGB
    public static Color ColorFromHSV(double hue, double saturation, double value)
    {
        // Sector index 0 to 5 from the hue in 60-degree steps, with f the position inside the
        // sector; a hue of 360 wraps to sector 0 through the modulo.
        var hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
        var f = hue / 60 - Math.Floor(hue / 60);

        value *= 255;
        // Convert.ToByte rounds to nearest with ties to even and throws OverflowException outside
        // 0 to 255, so value and saturation must stay within 0 to 1.
        var v = Convert.ToByte(value);
        var p = Convert.ToByte(value * (1 - saturation));
        var q = Convert.ToByte(value * (1 - f * saturation));
        var t = Convert.ToByte(value * (1 - (1 - f) * saturation));

        // Each sector decides which channel gets v, p, q or t. Example: hue 30, saturation 1 and
        // value 1 give hi 0, f 0.5, v 255, p 0 and t 127.5, which rounds to 128, so the result is
        // (255, 128, 0).
        if (hi == 0)
            return Color.FromArgb(255, v, t, p);

        if (hi == 1)
            return Color.FromArgb(255, q, v, p);

        if (hi == 2)
            return Color.FromArgb(255, p, v, t);

        if (hi == 3)
            return Color.FromArgb(255, p, q, v);

        if (hi == 4)
            return Color.FromArgb(255, t, p, v);

        return Color.FromArgb(255, v, p, q);
    }

    /// <summary>
    /// Reapplies the current state without animation each time the element loads, because an
    /// element can get its binding or value before it is loaded.
    /// </summary>
    private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs e)
    {
        Update((FrameworkElement)sender);
    }

    private static void Update(FrameworkElement fwe, bool animate = false)
    {
        // Returns early until BoundValue holds a real value and Property is set.
        var value = GetBoundValue(fwe);
        if (value == BoundValuePropertyDefaultValue) return;

        var dp = GetProperty(fwe);
        if (dp is null) return;

        // A bool is used as is; any other value counts as true when it is not null, so a bound
        // string or object reads as present or absent.
        var boolValue = value is bool boundBool ? boundBool : value is not null;
        if (GetInvert(fwe)) boolValue = !boolValue;

        // Hit-test visibility switches at once, at the start of any fade rather than at its end.
        fwe.IsHitTestVisible = boolValue ? GetTrueIsHitTestVisible(fwe) : GetFalseIsHitTestVisible(fwe);

        // Animated changes fade Lambda from its current value toward 1 or 0, so a reversal
        // mid-fade continues from the blend already shown. Unanimated changes write the final
        // color directly and leave Lambda untouched.
        if (boolValue)
            if (animate)
                fwe.BeginAnimation(LambdaProperty, new DoubleAnimation(1.0,
                    new Duration(TimeSpan.FromMilliseconds(GetTrueFadeDurationMs(fwe))))
                {
                    // The easing applies only to this fade toward TrueColor.
                    EasingFunction = GetTrueEasingFunction(fwe)
                });
            else
                fwe.SetValue(dp, new SolidColorBrush(GetTrueColor(fwe)));
        else if (animate)
            fwe.BeginAnimation(LambdaProperty, new DoubleAnimation(0.0,
                new Duration(TimeSpan.FromMilliseconds(GetFalseFadeDurationMs(fwe))))
            {
                // The easing applies only to this fade toward FalseColor.
                EasingFunction = GetFalseEasingFunction(fwe)
            });
        else
            fwe.SetValue(dp, new SolidColorBrush(GetFalseColor(fwe)));
    }
}
