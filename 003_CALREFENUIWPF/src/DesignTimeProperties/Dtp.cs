// ReSharper disable HeapView.BoxingAllocation
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Diagnostics;

namespace CALREFEN.UI.WPF.DesignTimeProperties {
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Attached Background and Foreground properties that copy their value onto the element's own
    /// property of the same name only while a designer is running. XAML can therefore preview
    /// colors without changing how the element looks at runtime.
    /// </summary>
    public static class Dtp {
        /// <summary>
        /// The value is worked out again on every read, which includes each property change below.
        /// </summary>
        public static bool InDesignMode {
            get {
                // The metadata default of IsInDesignModeProperty is true inside a WPF designer
                // host. When it is false, a process whose name starts with devenv is still treated
                // as design mode.
                var inDesignMode = (bool) DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty,
                    typeof(FrameworkElement)).Metadata.DefaultValue;
                if (!inDesignMode && Process.GetCurrentProcess().ProcessName.StartsWith("devenv", StringComparison.Ordinal)) {
                    inDesignMode = true;
                }
                return inDesignMode;
            }
        }

        public static Brush GetBackground(DependencyObject dependencyObject) {
            return (Brush)dependencyObject.GetValue(BackgroundProperty);
        }

        public static void SetBackground(DependencyObject dependencyObject, Brush value) {
            dependencyObject.SetValue(BackgroundProperty, value);
        }

        private static void BackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Outside design mode the attached value is stored but not copied, so the element
            // keeps its own Background.
            if (!InDesignMode) { return; }
            // The value is set by reflection on a public property named Background, so only
            // elements whose runtime type has one should carry this attached property.
            d.GetType().GetProperty("Background").SetValue(d, e.NewValue, null);
        }
        public static DependencyProperty BackgroundProperty =
            DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(Dtp), new PropertyMetadata(BackgroundChanged));

        public static Brush GetForeground(DependencyObject dependencyObject) {
            return (Brush)dependencyObject.GetValue(ForegroundProperty);
        }

        public static void SetForeground(DependencyObject dependencyObject, Brush value) {
            dependencyObject.SetValue(ForegroundProperty, value);
        }

        private static void ForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (!InDesignMode) { return; }
            // The same reflection rule applies here: the element type needs a public Foreground
            // property.
            d.GetType().GetProperty("Foreground").SetValue(d, e.NewValue, null);
        }
        public static DependencyProperty ForegroundProperty =
            DependencyProperty.RegisterAttached("Foreground", typeof(Brush), typeof(Dtp), new PropertyMetadata(ForegroundChanged));
    }
}
