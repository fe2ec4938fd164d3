/*
 * Mirrors a ScriptInputOrOutputCollection as rows, building new rows on every update and restoring
 * the selection by position.
 */
using System.Linq;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class ScriptInputOrOutputListViewModel : ListViewModelBase<ScriptInputOrOutputListViewModel, ScriptInputOrOutputListItemViewModel>
{
	public ScriptInputOrOutputCollectionPropertyViewModel Parent { get; private set; }

	public ScriptInputOrOutputCollection Model { get; private set; }

	public void Update(ScriptInputOrOutputCollection model)
	{
		// A null collection is replaced by an empty one, so Model is never null after an update.
		Model = model ?? new ScriptInputOrOutputCollection();
		ScriptInputOrOutputListItemViewModel selectedItem = base.SelectedItem;
		base.Items = new UIObservableCollection<ScriptInputOrOutputListItemViewModel>(Model.Select((ScriptInputOrOutput x, int i) => new ScriptInputOrOutputListItemViewModel(x, i, Parent.EditCommand)));
		// Rows are new objects, so selection is matched by index; if row 2 was selected and only 2
		// rows remain, nothing stays selected.
		base.SelectedItem = ((selectedItem != null) && (base.Items.Count > selectedItem.Index)) ? base.Items[selectedItem.Index] : null;
	}

	public ScriptInputOrOutputListViewModel(ScriptInputOrOutputCollectionPropertyViewModel parent)
	{
		Parent = parent;
	}
}
