/*
 * Slides the pane in from the right or out to the right whenever IsSelected changes. The
 * constructor binds IsSelected to the DataContext's IsSelected and starts the pane hidden.
 * Selecting places the pane off to the right, makes it visible and animates X to 0 over 400 ms.
 * Deselecting animates X back off to the right and hides the pane when the animation ends, unless
 * the pane was selected again meanwhile.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for MeasurementPaneView.xaml
    /// </summary>
    public partial class MeasurementPaneView
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof (bool), typeof (MeasurementPaneView),
                                        new UIPropertyMetadata(IsSelectedPropertyChanged));

        public MeasurementPaneView()
        {
            InitializeComponent();
            // Starts hidden so nothing shows before the first selection slides the pane in.
            Visibility = Visibility.Hidden;
            SetBinding(IsSelectedProperty, "IsSelected");
        }

        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void IsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (MeasurementPaneView) d;
            const int animTime = 400;
            var duration = new Duration(TimeSpan.FromMilliseconds(animTime));

            if ((bool) e.NewValue)
            {
                // The start offset is the pane's width plus 140. For example, a 600-wide pane
                // starts at X = 740, fully off its right edge.
                view.RenderTransform = new TranslateTransform(view.RenderSize.Width + 140, 0);

                var animation = new DoubleAnimation(0, duration)
                                                    {
                                                        EasingFunction =
                                                            new CubicEase(){EasingMode = EasingMode.EaseOut}
                                                    };
                view.RenderTransform.BeginAnimation(
                    TranslateTransform.XProperty, animation
                    );

                view.Visibility = Visibility.Visible;
            }
            else
            {
                // The animation has no From value, so it starts from the current X; deselecting in
                // the middle of a slide-in reverses from that point. It relies on the
                // TranslateTransform set when the pane was selected. Because the default is false,
                // a change to false always follows a change to true.
                var animation = new DoubleAnimation(view.RenderSize.Width + 140, duration)
                {
                    EasingFunction = new CubicEase()
                };
                animation.Completed += (s, e2) =>
                                            {
                                                // A reselect during the slide-out starts a new
                                                // slide-in, and this check keeps the old completion
                                                // from hiding the pane again.
                                                if(!view.IsSelected)
                                                    view.Visibility = Visibility.Hidden;
                                            };
                view.RenderTransform.BeginAnimation(
                    TranslateTransform.XProperty, animation
                    );
            }
        }

    }
}
