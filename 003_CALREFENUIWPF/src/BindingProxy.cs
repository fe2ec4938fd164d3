using System.Windows;

namespace CALREFEN.UI.WPF
{
    // Use by setting Datacontext of something that you want to bind to the hierarcy (e.g. the datagrid) and set the property Data of this proxy the the DataContext of that object
    // Then link the resource of this resource through an binding string
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override so WPF can clone the proxy. Being a Freezable also lets
        /// it bind from a resource.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        /// <summary>
        /// A dependency property, so it can be the target of a binding in XAML.
        /// </summary>
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
