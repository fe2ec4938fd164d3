/*
 * Scroll viewer that scrolls only when it finds no PropertyEditorView among its ancestors, or that
 * editor has IsScrollingEnabled set; otherwise it ignores the mouse wheel.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.PropertyEditor;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

public class ExtScrollViewer : ScrollViewer
{

  protected override void OnVisualParentChanged (DependencyObject oldParent)
  {
    base.OnVisualParentChanged (oldParent);
    // Set only when the visual parent changes, so a later IsScrollingEnabled change keeps this
    // mode.
    PanningMode = HandlesScrolling
      ? PanningMode.None
      : PanningMode.HorizontalFirst;
  }

  protected override void OnMouseWheel (MouseWheelEventArgs e)
  {
    // Skipping the base call leaves the event unhandled, so it keeps routing to outer elements.
    if (HandlesScrolling)
      base.OnMouseWheel (e);
  }

  protected override bool HandlesScrolling =>
    this.EnumerateAncestors ().OfType<PropertyEditorView> ().FirstOrDefault () is
      not { } propertyEditor || propertyEditor.IsScrollingEnabled;
}
