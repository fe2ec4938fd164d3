/*
 * Turns changes of a dependency property, or a binding path, on a source object into a plain
 * ValueChanged event. The constructor binds its own Value property one way to the source path.
 * Each change WPF pushes into Value runs the static OnPropertyChanged callback, which raises the
 * event. Dispose removes the binding, after which no further events arrive.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF
{
    public sealed class DependencyPropertyChangeNotifier : DependencyObject, IDisposable
    {
        private readonly WeakReference _propertySource;
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(object), typeof(DependencyPropertyChangeNotifier),
            new FrameworkPropertyMetadata(null, OnPropertyChanged));

        public DependencyPropertyChangeNotifier(DependencyObject propertySource, string path)
            : this(propertySource, new PropertyPath(path)) { }

        public DependencyPropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
            : this(propertySource, new PropertyPath(property)) { }

        public DependencyPropertyChangeNotifier(DependencyObject propertySource,
                                                PropertyPath property)
        {
            if (propertySource == null) { throw new ArgumentNullException(nameof(propertySource)); }
            if (property == null) { throw new ArgumentNullException(nameof(property)); }

            // PropertySource reads through this weak reference and returns null once the source
            // has been collected.
            _propertySource = new WeakReference(propertySource);

            Binding valueBinding = new Binding()
            {
                Path = property,
                Mode = BindingMode.OneWay,
                Source = propertySource
            };
            // The binding's first transfer already runs OnPropertyChanged if the value is not
            // null. No handler can be attached yet, so that first change is never seen.
            BindingOperations.SetBinding(this, ValueProperty, valueBinding);
        }

        public DependencyObject PropertySource
        {
            get
            {
                try { return _propertySource.IsAlive ? _propertySource.Target as DependencyObject : null; }
                catch { return null; }
            }
        }

        private static void OnPropertyChanged(DependencyObject d,
                                              DependencyPropertyChangedEventArgs e)
        {
            var notifier = (DependencyPropertyChangeNotifier)d;
            // WPF calls this callback only when the bound value actually differs from the previous
            // one.
            if (notifier.ValueChanged != null) { notifier.ValueChanged(notifier, EventArgs.Empty); }
        }

        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Description("Returns/sets the value of the property")]
        [System.ComponentModel.Category("Behavior")]
        public object Value
        {
            set { SetValue(ValueProperty, value); }
            get { return GetValue(ValueProperty); }
        }

        public event EventHandler ValueChanged;

        public void Dispose()
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }
    }
}
