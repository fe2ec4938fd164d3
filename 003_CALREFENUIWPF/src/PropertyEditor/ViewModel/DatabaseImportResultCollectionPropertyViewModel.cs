/*
 * Edits a property that holds a collection of database import results, through a list view model
 * and five commands. Add and Edit open the add-or-edit dialog and apply its result in a callback.
 * Each change to the list is followed by SetValue, which stores a clone of the list as the
 * property value, and OnUpdate rebuilds the list from that value. Selection changes re-evaluate
 * the command states.
 */
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class DatabaseImportResultCollectionPropertyViewModel : PropertyListItemViewModel
{
	#region Constructors
	
	public DatabaseImportResultCollectionPropertyViewModel(IProperty property) : base(property, true)
	{
		AddCommand = new RelayCommand(Add, CanAdd);
		RemoveCommand = new RelayCommand(Remove, CanRemove);
		EditCommand = new RelayCommand(Edit, CanEdit);
		MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
		MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
		Results = new DatabaseImportResultListViewModel(this);
		Results.SelectedItemChanged += (_, _) => { UpdateCommands(); };
	}

	#endregion
	
	#region Commands

	public RelayCommand AddCommand { get; }

	private void Add()
	{
		var host = List.Parent.DialogHost;
		// The dialog is prefilled from the selected result, else the last one, else a new one; all
		// existing results count as others for the duplicate check.
		host.ShowDialog(new DatabaseImportResultAddOrEditDialogViewModel(
				Results.SelectedItem?.Model ?? Results.Model.LastOrDefault() ??
				new DatabaseImportResult(), Results.Model,
				List.Parent.CreateItemContext.CalculationDescription.CalculationType,
				newKey =>
				{
					Results.Model.Add(newKey);
					SetValue();
					Results.SelectedItem = Results.Items.Last();
				}));
	}

	private bool CanAdd()
	{
		// Caps the collection at 100 results.
		return Results.Model.Count < 100;
	}

	public RelayCommand RemoveCommand { get; }

	private void Remove()
	{
		Results.Model.Remove(Results.SelectedItem!.Model);
		SetValue();
	}

	private bool CanRemove()
	{
		return Results.SelectedItem != null;
	}

	public RelayCommand EditCommand { get; }

	private void Edit()
	{
		// The edited result is left out of the others so that an unchanged name does not clash
		// with itself; the returned result replaces the entry at the selected index.
		List.Parent.DialogHost.ShowDialog(new DatabaseImportResultAddOrEditDialogViewModel(Results.SelectedItem!.Model, Results.Model.Where(x => x != Results.SelectedItem!.Model), List.Parent.CreateItemContext.CalculationDescription.CalculationType, editedKey =>
		{
			Results.Model[Results.SelectedItem.Index] = editedKey;
			SetValue();
		}));
	}

	private bool CanEdit()
	{
		return Results.SelectedItem != null;
	}

	public RelayCommand MoveUpCommand { get; }

	private void MoveUp()
	{
		var index = Results.SelectedItem!.Index;
		Results.Model.Move(index, index - 1);
		SetValue();
		Results.SelectedItem = Results.Items[index - 1];
	}

	private bool CanMoveUp()
	{
		// A null selection makes the comparison null, which counts as false.
		return Results.SelectedItem?.Index > 0;
	}

	public RelayCommand MoveDownCommand { get; }

	private void MoveDown()
	{
		var index = Results.SelectedItem!.Index;
		Results.Model.Move(index, index + 1);
		SetValue();
		Results.SelectedItem = Results.Items[index + 1];
	}

	private bool CanMoveDown()
	{
		return Results.SelectedItem?.Index < Results.Items.Count - 1;
	}

	#endregion

	#region Results

	public DatabaseImportResultListViewModel Results { get; }

	#endregion
	
	#region Property
	
	protected override void OnUpdate()
	{
		Results.Update((DatabaseImportResultCollection)Value!);
	}

	public void SetValue()
	{
		Value = Results.Model.Clone();
	}

	#endregion
}
