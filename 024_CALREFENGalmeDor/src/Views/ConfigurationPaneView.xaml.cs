/*
 * Pane that slides in from the left when its data context's IsSelected turns true, and slides out
 * and hides when it turns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CALREFEN.GalmeDor.Views
{
    public partial class ConfigurationPaneView : UserControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ConfigurationPaneView),
                new UIPropertyMetadata(IsSelectedPropertyChanged));

        public ConfigurationPaneView()
        {
            InitializeComponent();
            // Starts hidden until selected; IsSelected is bound to the DataContext's IsSelected,
            // so the slide follows the view model.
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
            var view = (ConfigurationPaneView) d;
            var duration = new Duration(TimeSpan.FromSeconds(0.4));
            if ((bool) e.NewValue)
            {
                // The pane starts 140 units beyond its own width to the left (a width of 300 gives
                // -440) and eases to 0 over 0.4 s.
                view.RenderTransform = new TranslateTransform(-view.RenderSize.Width - 140, 0);
                var animation = new DoubleAnimation(0, duration) {EasingFunction = new CubicEase()};
                view.RenderTransform.BeginAnimation(TranslateTransform.XProperty, animation);
                view.Visibility = Visibility.Visible;
            }
            else
            {
                var animation = new DoubleAnimation(-view.RenderSize.Width - 140, duration) {EasingFunction = new CubicEase()};
                // The pane is hidden only if it is still unselected when the slide-out ends, so a
                // reselect during the animation leaves it visible.
                animation.Completed += (s, e2) =>
                                       {
                                           if (!view.IsSelected)
                                           {
                                               view.Visibility = Visibility.Hidden;
                                           }
                                       };
                view.RenderTransform.BeginAnimation(TranslateTransform.XProperty, animation);
            }
        }
    }
}
