/*
 * Chooses a DataTemplate for a composable's icon: the item's ComposableKind name is the resource
 * key, searched from the container upward, with the "Unknown" resource as the fallback.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.GalmeDor.Base;

namespace CALREFEN.GalmeDor.Primitives;

/// <summary>
/// Interaction logic for ComposableIcon.xaml
/// </summary>
public partial class ComposableIcon : UserControl
{
	public ComposableIcon()
	{
		InitializeComponent();
	}
}

public class ComposableIconDataTemplateSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
		FrameworkElement element = container as FrameworkElement;
		if (element is null)
		{
			return null;
		}

        // The item may be a wrapped composable, a bare composable or a kind value; anything else
        // maps straight to "Unknown".
        string key = item is ObservableComposable oc ? oc.Composable.ComposableKind.ToString() : 
                     item is CALREFEN.Composables.IComposable ic ? ic.ComposableKind.ToString() : 
                     item is CALREFEN.Composables.ComposableKind cki ? cki.ToString() :
                     "Unknown";
        return element.TryFindResource(key) as DataTemplate ?? element.TryFindResource("Unknown") as DataTemplate;
    }

    public static readonly ComposableIconDataTemplateSelector Instance = new();
}
