/*
 * Fades a WPF element between two opacity levels according to a bound value, and sets whether the
 * element takes hit tests to match. A caller either binds BoundValue directly or sets Trigger to
 * one of the element's own dependency properties, which makes the element bind BoundValue to that
 * property on itself. Update runs on every change of BoundValue, Invert, TrueOpacity or
 * FalseOpacity, and on every Loaded event. It reduces the value to show or hide, then applies the
 * matching group of True or False settings. Only a BoundValue change animates. Update does nothing
 * until the element is loaded, or while BoundValue still holds its private sentinel default.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;
using CALREFEN.Toolkit;

namespace CALREFEN.UI.WPF.Behaviors
{
    public static class FadeBehavior
    {
        /// http://stackoverflow.com/a/11768888
        private static readonly object BoundValuePropertyDefaultValue = new();
        /// <summary>
        /// The default is a private object that no caller can supply. This lets Update tell an
        /// unset BoundValue apart from a bound null or false, both of which mean hide.
        /// </summary>
        public static readonly DependencyProperty BoundValueProperty =
            DependencyProperty.RegisterAttached("BoundValue",
                                                typeof(object),
                                                typeof(FadeBehavior),
                                                new UIPropertyMetadata(BoundValuePropertyDefaultValue, OnBoundValuePropertyChanged));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static object GetBoundValue(FrameworkElement obj)
        {
            return obj.GetValue(BoundValueProperty);
        }

        public static void SetBoundValue(FrameworkElement obj, object value)
        {
            obj.SetValue(BoundValueProperty, value);
        }

        /// <summary>
        /// Targets that are not FrameworkElements are ignored, because the Loaded event and
        /// IsLoaded belong to that type.
        /// </summary>
        private static void OnBoundValuePropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is not FrameworkElement fwe)
            {
                return;
            }

            if (fwe.DataContext?.GetType().Name.EndsWith("TagSelectorFolderListItemViewModel") ?? false)
            {
                Console.WriteLine("Foo");
            }

            // Moving away from the sentinel subscribes to Loaded, so an element that is not yet
            // loaded gets its state applied when it loads. Returning to the sentinel unsubscribes.
            // A change between two real values leaves the subscription as it is.
            if (ReferenceEquals(e.OldValue, BoundValuePropertyDefaultValue))
            {
                // add the frameworkelement loaded handler
                fwe.Loaded += OnFrameworkElementLoaded;
            }
            else if (ReferenceEquals(e.NewValue, BoundValuePropertyDefaultValue))
            {
                // remove the frameworkelement loaded handler
                fwe.Loaded -= OnFrameworkElementLoaded;
            }

            // This is the only caller that asks for animation, so a change of the bound value
            // fades while every other path snaps. Update still returns early for an unloaded
            // element or for the sentinel.
            Update(fwe, animate: true);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty TriggerProperty =
            DependencyProperty.RegisterAttached("Trigger",
                                                typeof(DependencyProperty),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(OnTriggerPropertyChanged));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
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
            if (s is not FrameworkElement fwe)
            {
                return;
            }

            // GetTrigger(fwe) here is the new value. The binding path is the property's Name, with
            // the element itself as Source, so a Trigger of UIElement.IsMouseOverProperty binds
            // BoundValue to the element's own IsMouseOver. Clearing Trigger to null removes the
            // binding and its local value, so BoundValue falls back to the sentinel, which
            // unsubscribes Loaded again.
            if (e.NewValue != null)
            {
                // add the frameworkelement loaded handler
                fwe.Loaded += OnFrameworkElementLoaded;

                // create the binding based on the trigger property
                fwe.SetBinding(BoundValueProperty, new Binding(GetTrigger(fwe).Name) { Source = fwe });
            }
            else
            {
                // remove the frameworkelement loaded handler
                fwe.Loaded -= OnFrameworkElementLoaded;

                // remove the binding from the BoundValueProperty
                BindingOperations.ClearBinding(fwe, BoundValueProperty);
            }
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty InvertProperty =
            DependencyProperty.RegisterAttached("Invert",
                                                typeof(bool),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(false, OnInvertPropertyChanged));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static bool GetInvert(FrameworkElement obj)
        {
            return (bool)obj.GetValue(InvertProperty);
        }

        public static void SetInvert(FrameworkElement obj, bool value)
        {
            obj.SetValue(InvertProperty, value);
        }

        /// <summary>
        /// Flipping Invert reapplies the current state at once, without a fade.
        /// </summary>
        private static void OnInvertPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var fwe = (FrameworkElement)s;

            if (fwe != null)
            {
                Update(fwe, animate: false);
            }
        }



        /// <summary>
        /// TrueOpacity and FalseOpacity share this handler. Changing either one snaps the element
        /// to whichever level matches its current show or hide state.
        /// </summary>
        private static void OnTrueOrFalseOpacityPropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is not FrameworkElement fwe)
            {
                return;
            }

            Update(fwe, animate: false);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty TrueOpacityProperty =
            DependencyProperty.RegisterAttached("TrueOpacity",
                                                typeof(double),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(1.0, OnTrueOrFalseOpacityPropertyChanged));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static double GetTrueOpacity(FrameworkElement obj)
        {
            return (double)obj.GetValue(TrueOpacityProperty);
        }

        public static void SetTrueOpacity(FrameworkElement obj, double value)
        {
            obj.SetValue(TrueOpacityProperty, value);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty TrueFadeDurationMsProperty =
            DependencyProperty.RegisterAttached("TrueFadeDurationMs",
                                                typeof(double),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(150.0));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static double GetTrueFadeDurationMs(FrameworkElement obj)
        {
            // The durations, easing functions and hit-test flags register no change callback. A
            // new value for any of them takes effect only at the next Update.
            return (double)obj.GetValue(TrueFadeDurationMsProperty);
        }

        public static void SetTrueFadeDurationMs(FrameworkElement obj, double value)
        {
            obj.SetValue(TrueFadeDurationMsProperty, value);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty TrueEasingFunctionProperty =
            DependencyProperty.RegisterAttached("TrueEasingFunction",
                                                typeof(IEasingFunction),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(new QuadraticEase()));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static IEasingFunction GetTrueEasingFunction(FrameworkElement obj)
        {
            // The metadata default is a single QuadraticEase instance, used by every element that
            // sets no easing function of its own.
            return (IEasingFunction)obj.GetValue(TrueEasingFunctionProperty);
        }

        public static void SetTrueEasingFunction(FrameworkElement obj, IEasingFunction value)
        {
            obj.SetValue(TrueEasingFunctionProperty, value);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty TrueIsHitTestVisibleProperty =
            DependencyProperty.RegisterAttached("TrueIsHitTestVisible",
                                                typeof(bool),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(true));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static bool GetTrueIsHitTestVisible(FrameworkElement obj)
        {
            // With the defaults, a shown element takes hit tests and a hidden one has
            // IsHitTestVisible set to false, so a faded-out element receives no mouse input.
            return (bool)obj.GetValue(TrueIsHitTestVisibleProperty);
        }

        public static void SetTrueIsHitTestVisible(FrameworkElement obj, bool value)
        {
            obj.SetValue(TrueIsHitTestVisibleProperty, value);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty FalseOpacityProperty =
            DependencyProperty.RegisterAttached("FalseOpacity",
                                                typeof(double),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(0.0, OnTrueOrFalseOpacityPropertyChanged));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static double GetFalseOpacity(FrameworkElement obj)
        {
            return (double)obj.GetValue(FalseOpacityProperty);
        }

        public static void SetFalseOpacity(FrameworkElement obj, double value)
        {
            obj.SetValue(FalseOpacityProperty, value);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty FalseFadeDurationMsProperty =
            DependencyProperty.RegisterAttached("FalseFadeDurationMs",
                                                typeof(double),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(250.0));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static double GetFalseFadeDurationMs(FrameworkElement obj)
        {
            // The defaults fade in over 150 ms and out over 250 ms. The value is read as
            // milliseconds through TimeSpan.FromMilliseconds when the animation is built.
            return (double)obj.GetValue(FalseFadeDurationMsProperty);
        }

        public static void SetFalseFadeDurationMs(FrameworkElement obj, double value)
        {
            obj.SetValue(FalseFadeDurationMsProperty, value);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty FalseEasingFunctionProperty =
            DependencyProperty.RegisterAttached("FalseEasingFunction",
                                                typeof(IEasingFunction),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(new QuadraticEase()));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static IEasingFunction GetFalseEasingFunction(FrameworkElement obj)
        {
            return (IEasingFunction)obj.GetValue(FalseEasingFunctionProperty);
        }

        public static void SetFalseEasingFunction(FrameworkElement obj, IEasingFunction value)
        {
            obj.SetValue(FalseEasingFunctionProperty, value);
        }

        /// http://stackoverflow.com/a/11768888
        public static readonly DependencyProperty FalseIsHitTestVisibleProperty =
            DependencyProperty.RegisterAttached("FalseIsHitTestVisible",
                                                typeof(bool),
                                                typeof(FadeBehavior),
                                                new PropertyMetadata(false));

        /// http://stackoverflow.com/a/11768888
        /// http://stackoverflow.com/a/3803868
        public static bool GetFalseIsHitTestVisible(FrameworkElement obj)
        {
            return (bool)obj.GetValue(FalseIsHitTestVisibleProperty);
        }

        public static void SetFalseIsHitTestVisible(FrameworkElement obj, bool value)
        {
            obj.SetValue(FalseIsHitTestVisibleProperty, value);
        }



        /// <summary>
        /// Update ignores unloaded elements, so a value that arrived before loading is applied
        /// here, without animation, once the element loads.
        /// </summary>
        private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs eventArgs)
        {
            Update((FrameworkElement)sender, animate: false);
        }

        /// <summary>
        /// Computes show or hide from the bound value and Invert. It then sets IsHitTestVisible and
        /// either animates Opacity or assigns it directly, depending on animate.
        /// </summary>
        private static void Update(FrameworkElement fwe, bool animate)
        {
            // prevent animation when in Remote Desktop mode
            animate = animate && !UserInterface.RemoteDesktopMode;

            // Elements that are not loaded are skipped. The Loaded handler subscribed above calls
            // back here once loading completes.
            if (!fwe.IsLoaded)
            {
                return;
            }

            // if the value is the default value of the attached property then don't change anything
            var boundValue = GetBoundValue(fwe);

            if (ReferenceEquals(boundValue, BoundValuePropertyDefaultValue))
            {
                return;
            }

            // A bool is used as it is; any other value counts as show when it is non-null. For
            // example, a bound string "x" shows, while null or false hides.
            var show = boundValue is bool b ? b : boundValue != null;

            // Invert swaps the outcome after the value is reduced to a bool. With Invert set, true
            // or a non-null object hides and null shows.
            if (GetInvert(fwe))
            {
                show = !show;
            }

            // Hit testing switches immediately, before any fade starts, so an element fading out
            // stops taking input at once.
            fwe.IsHitTestVisible = show ? GetTrueIsHitTestVisible(fwe) : GetFalseIsHitTestVisible(fwe);

            if (show)
            {
                if (animate)
                {
                    // The DoubleAnimation gets only a To value, so it starts from the current
                    // opacity, and an interrupted fade continues from where it was. With the
                    // defaults it reaches 1.0 over 150 ms on a QuadraticEase.
                    var doubleAnimation = new DoubleAnimation(GetTrueOpacity(fwe), new Duration(TimeSpan.FromMilliseconds(GetTrueFadeDurationMs(fwe)))) { EasingFunction = GetTrueEasingFunction(fwe) };

                    // BeginAnimation replaces whatever animation is already running on Opacity, so
                    // rapid changes of the bound value do not stack fades.
                    fwe.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
                }
                else
                {
                    fwe.Opacity = GetTrueOpacity(fwe);
                }
            }
            else
            {
                if (animate)
                {
                    // This mirrors the show branch using the False settings. With the defaults,
                    // opacity goes to 0.0 over 250 ms on a QuadraticEase.
                    var doubleAnimation = new DoubleAnimation(GetFalseOpacity(fwe), new Duration(TimeSpan.FromMilliseconds(GetFalseFadeDurationMs(fwe)))) { EasingFunction = GetFalseEasingFunction(fwe) };

                    fwe.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
                }
                else
                {
                    // Without animation, the opacity jumps straight to FalseOpacity. With the
                    // defaults the element becomes fully transparent, but it stays in layout.
                    fwe.Opacity = GetFalseOpacity(fwe);
                }
            }
        }
    }
}
