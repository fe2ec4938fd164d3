/*
 * A context menu item that also carries a composable kind and a type name, both set internally.
 */
using CALREFEN.Composables;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ComposableContextMenuTypedItemViewModel : ComposableContextMenuItemViewModel
    {
        public ComposableKind ComposableKind { get; internal set; }
        
        public string Type { get; internal set; }
    }
}
