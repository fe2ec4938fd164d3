/*
 * Builds a template at run time for a value by finding a view type named after the value's text
 * and instantiating it. If no such type exists, it falls back to the base selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Selectors
{
    public class EnumValueTemplateSelector : DataTemplateSelector
    {
        public String ViewNamespace { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var typeName = item.ToString();
            // Example: with ViewNamespace empty, an item of type A.ViewModel.Mode whose text is
            // Fast gives A.View.ModeFastView. A set ViewNamespace is joined without a dot, and the
            // type must be in the item's assembly.
            var dataTemplateType = item.GetType().Assembly.GetType((String.IsNullOrEmpty(ViewNamespace) ? item.GetType().FullName.Replace("ViewModel", "View") : (ViewNamespace)) + typeName + "View", false);

            if (dataTemplateType != null)
            {
                var frameworkElementFactory = new FrameworkElementFactory(dataTemplateType);
                var dataTemplate = new DataTemplate { VisualTree = frameworkElementFactory };
                dataTemplate.Seal();
                return dataTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
