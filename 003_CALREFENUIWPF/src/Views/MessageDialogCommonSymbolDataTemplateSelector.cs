/*
 * Picks a DataTemplate for a MessageDialogCommonSymbol by looking up a resource keyed
 * "MessageDialogCommonSymbol." plus the item's string form. Lookup starts at the container
 * element. Any other item or container type throws ArgumentException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Views
{
    public class MessageDialogCommonSymbolDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is MessageDialogCommonSymbol)
            {
                // TryFindResource returns null when no resource has that key, so the selector then
                // returns no template.
                if (container is FrameworkElement element)
                    return (DataTemplate)element.TryFindResource("MessageDialogCommonSymbol." + item);
                throw new ArgumentException("Container is not of type FrameworkElement.", nameof(container));
            }
            else
                throw new ArgumentException("Item is not of type MessageDialogCommonSymbol.", nameof(item));
        }
    }
}
