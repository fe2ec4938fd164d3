/*
 * Maps a view model to a view type by naming convention, creates that view with the view model as
 * its DataContext, and finds an element already bound to a given view model. CreateView relies on
 * GetViewType, which walks the view model's type hierarchy up to ViewModelBase; FindView searches
 * visual descendants depth first.
 */
using System;
using System.Linq;
using System.Windows;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Selectors
{
    public static class ViewLocator
    {
        public static object CreateView(ViewModelBase viewModel)
        {
            var viewType = GetViewType(viewModel);

            if (viewType == null)
            {
                return null;
            }

            var view = Activator.CreateInstance(viewType);
            var viewAsFrameworkElement = view as FrameworkElement;

            if (viewAsFrameworkElement != null)
            {
                viewAsFrameworkElement.DataContext = viewModel;
            }

            return view;
        }

        public static Type GetViewType(ViewModelBase viewModel, String viewClassNamePrefix = "")
        {
            if (viewModel == null)
            {
                return null;
            }

            var type = viewModel.GetType();
            
            while (type != null && type != typeof(ViewModelBase))
            {
                // Example: App.ViewModels.OrderViewModel`1 with an empty prefix gives
                // App.Views.OrderView, and prefix P gives App.Views.OrderPView.
                var viewTypeName = type.Namespace.Replace("ViewModel", "View") + "." + type.Name.Replace("`1", "").Replace("ViewModel", viewClassNamePrefix + "View");
                var viewType = type.Assembly.GetType(viewTypeName, false);

                if (viewType != null)
                {
                    return viewType;
                }

                // With no view for the concrete type, the base class is tried next, so a derived
                // view model reuses its base's view.
                type = type.BaseType;
            }

            return null;
        }

        public static FrameworkElement FindView(ViewModelBase viewModel, DependencyObject start = null, Predicate<FrameworkElement> predicate = null)
        {
            if (viewModel == null)
            {
                return null;
            }

            // Without a start element, every open window is searched. The first element whose
            // DataContext is this same instance and that passes the predicate is returned.
            return ((start != null) ? new [] { start } : Application.Current.Windows.OfType<DependencyObject>())
                        .SelectMany(x => x.EnumerateDescendantsDepthFirst())
                        .OfType<FrameworkElement>()
                        .FirstOrDefault(y => y.DataContext == viewModel && (predicate == null || predicate(y)));
        }
    }
}
