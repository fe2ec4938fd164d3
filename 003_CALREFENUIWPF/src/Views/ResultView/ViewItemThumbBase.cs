/*
 * Thumb base for a selected result-view item. On attaching to the visual tree it resolves the
 * selected item, its rendered element, the enclosing result view and an optional editor, and
 * caches them in protected fields. Toggling IsActuallyDragging then swaps selection display for a
 * dragged view, and a left double-click runs the editor's edit command.
 */
namespace CALREFEN.UI.WPF.Views.ResultView;

using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Extensions;

using ViewModels.ResultView;

public abstract class ViewItemThumbBase : Thumb
{
    public static readonly DependencyProperty IsActuallyDraggingProperty =
      DependencyProperty.Register(nameof(IsActuallyDragging), typeof(bool), typeof(ViewItemThumbBase), new PropertyMetadata(false, OnIsActuallyDraggingPropertyChanged));
    /// <summary>
    /// The callback reads fields cached by OnVisualParentChanged, so it must only fire after that
    /// has run; d is cast to MoveViewItemThumb, so only that subclass may set this property.
    /// </summary>
    private static void OnIsActuallyDraggingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        MoveViewItemThumb v = (MoveViewItemThumb)d;
        // Dragging hides the selection, stops hit testing on the item and publishes its element as
        // DraggedItemView; setting false undoes all three.
        bool shouldShowSelection = (bool)e.NewValue == false;
        v._cellsSelectionItem.ShowsSelection = shouldShowSelection;
        v._selectedItem.IsHitTestVisible = shouldShowSelection;
        v._resultViewView.DraggedItemView = shouldShowSelection
          ? null
          : v._selectedItemView;
    }
    public bool IsActuallyDragging
    {
        get => (bool)GetValue(IsActuallyDraggingProperty);
        set => SetValue(IsActuallyDraggingProperty, value);
    }
    protected CALREFEN.UI.WPF.ViewModels.ResultView.ResultViewViewModel? _resultView;
    protected CALREFEN.UI.WPF.ViewModels.ResultView.ResultViewEditorViewModel? _resultViewEditor;
    protected ResultViewView _resultViewView;
    protected ResultViewItemViewModel _cellsSelectionItem;
    protected ResultViewItemViewModel _selectedItem;
    protected FrameworkElement _selectedItemView;
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
        base.OnVisualParentChanged(oldParent);
        // Without a cells-selection DataContext or a selected item it returns early, leaving every
        // other field unset.
        this._selectedItem = ((this.DataContext as ResultViewItemCellsSelectionViewModel)?.SelectedItem);
        if (this._selectedItem is null)
            return;
        this._resultViewView = this.FirstAncestor<ResultViewView>()!;
        ResultViewEditorView? editorView = this.FirstAncestor<ResultViewEditorView>();
        this._resultViewEditor = (ResultViewEditorViewModel?)editorView?.DataContext;
        this._resultView = (ResultViewViewModel)this._resultViewView.DataContext;
        // First() throws if CellsSelection is empty.
        this._cellsSelectionItem = _resultView.CellsSelection.First()!;
        // Depth-first search for the first element bound to the selected item; the result may be
        // null.
        this._selectedItemView = this._resultViewView
          .EnumerateVisualDescendantsDepthFirst()
          .OfType<FrameworkElement>()
          .FirstOrDefault(x => x.DataContext == this._selectedItem)!;
    }

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        // A null editor, meaning no ResultViewEditorView ancestor, disables the double-click edit.
        if
        (
          e.ChangedButton == MouseButton.Left
          && _resultViewEditor != null
          && this._resultViewEditor.EditResultCommand.CanExecute(null)
        )
        {
            this._resultViewEditor.EditResultCommand.Execute(null);
        }
    }
}
