/*
 * Presents a database import result collection as list items, one per result, each showing its
 * name and source. Update replaces all items whenever the collection changes and carries the
 * selection over by position. Double-clicking an item runs the parent's edit command.
 */
using System.Linq;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class DatabaseImportResultListItemViewModel : ListItemViewModelBase<DatabaseImportResultListViewModel,
	DatabaseImportResultListItemViewModel>
{
	public DatabaseImportResult Model { get; private set; }
	/// <summary>
	/// Position in the collection when the item was created; the parent's edit and move commands
	/// use it as the list index.
	/// </summary>
	public int Index { get; }

	private string _result;
	public string Name
	{
		get => _result; 
		set
		{
            if (value == _result)
                return;
            _result = value;
            OnPropertyChanged(nameof(Name));
        }
	}
	
	private string _source;
	public string Source
	{
		get => _source; 
		set
		{
            if (value == _source)
                return;
            _source = value;
            OnPropertyChanged(nameof(Source));
        }
	}

	public void Update(DatabaseImportResult model)
	{
		Model = model;
		Name = model.Name;
		Source = model.Source;
	}
	
	public DatabaseImportResultListItemViewModel(DatabaseImportResult model, int index, System.Windows.Input.ICommand doubleClickCommand)
	{
		Index = index;
		Update(model);
		LeftDoubleClickCommand = doubleClickCommand;
	}
}

public class DatabaseImportResultListViewModel : ListViewModelBase<DatabaseImportResultListViewModel, 
	DatabaseImportResultListItemViewModel>
{
	public DatabaseImportResultCollectionPropertyViewModel Parent { get; }

	public DatabaseImportResultCollection Model { get; private set; }

	public void Update(DatabaseImportResultCollection model)
	{
		// A null value is shown as an empty collection.
		Model = model ?? new DatabaseImportResultCollection();
		var selected = SelectedItem;
		Items = new UIObservableCollection<DatabaseImportResultListItemViewModel>(Model.Select((x, i) => new DatabaseImportResultListItemViewModel(x, i, Parent.EditCommand))); 
		// Selection is restored by index, not by result: if item 3 was selected and the rebuilt
		// list has two items, the selection becomes null.
		SelectedItem = selected != null && Items.Count > selected.Index ? Items[selected.Index] : null;
	}

	public DatabaseImportResultListViewModel(DatabaseImportResultCollectionPropertyViewModel parent)
	{
		Parent = parent;
	}
}
