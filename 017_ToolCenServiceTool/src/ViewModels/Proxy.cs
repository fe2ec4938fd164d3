/*
 * A hidden element that passes a value from In to Out whenever In changes and Out has a binding.
 * It also answers non-local changes to Out by queuing a reset of Out to the current In at DataBind
 * priority.
 */
namespace Tool.CenServiceTool.ViewModels
{
    public class Proxy : System.Windows.FrameworkElement
    {
        public Proxy()
        {
            // Being collapsed, the element takes no layout space.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        public static readonly System.Windows.DependencyProperty InProperty;
        public static readonly System.Windows.DependencyProperty OutProperty;
        public object In
        {
            get { return GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }

        public object Out
        {
            get { return GetValue(OutProperty); }
            set { SetValue(OutProperty, value); }
        }


        static Proxy()
        {
            var inMeta = new System.Windows.FrameworkPropertyMetadata((p, args) =>
            {
                // Forwarding happens only while Out has a binding, so an unbound Out is never
                // written from In.
                if (System.Windows.Data.BindingOperations.GetBinding(p, OutProperty) != null)
                    ((Proxy)p).Out = args.NewValue;
            })
            {
                // In stays one-way by default, while Out binds two-way, so values written to Out
                // flow back to its source.
                BindsTwoWayByDefault = false,
                DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };
            InProperty = System.Windows.DependencyProperty.Register("In", typeof(object), typeof(Proxy), inMeta);

            var outMeta = new System.Windows.FrameworkPropertyMetadata((p, args) =>
            {
                // A change whose base value is a local value is accepted as it stands.
                if (System.Windows.DependencyPropertyHelper.GetValueSource(p, args.Property).BaseValueSource == System.Windows.BaseValueSource.Local)
                    return;

                if (!(p is Proxy proxy))
                    return;

                var old = proxy.In;
                // When Out already equals In by reference, nothing is queued. Otherwise Out is set
                // back to In once the dispatcher reaches DataBind priority.
                if (args.NewValue == old) return;
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() => proxy.Out = proxy.In));

            })
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };
            OutProperty = System.Windows.DependencyProperty.Register("Out", typeof(object), typeof(Proxy), outMeta);
        }
    }
}
