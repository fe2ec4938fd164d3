/*
 * Chooses one of two templates by walking up the visual tree from the container: ItemTemplate when
 * it sits inside a drop-down ComboBoxItem, HeaderTemplate otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.Selectors
{
    public class ComboBoxTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var dependencyObject = container;

            // The walk stops at the first ComboBox or ComboBoxItem. Running out of parents ends
            // with null, which also yields HeaderTemplate.
            while (dependencyObject != null && !(dependencyObject is ComboBox || dependencyObject is ComboBoxItem))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            return dependencyObject is ComboBoxItem ? ItemTemplate : HeaderTemplate;
        }
    }
}
