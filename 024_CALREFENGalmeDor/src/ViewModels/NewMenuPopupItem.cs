/*
 * Immutable pair of a composable kind and type name describing one entry of a "new" popup menu.
 */
using System.Windows;

using CALREFEN.Composables;

namespace CALREFEN.GalmeDor.ViewModels
{
  public class NewMenuPopupItem
  {
    public NewMenuPopupItem( ComposableKind composableKind, string composableType )
    {
      Kind = composableKind;
      Type = composableType;
    }
    public ComposableKind Kind { get; private set; }
    public string Type { get; private set; }
  }
}
