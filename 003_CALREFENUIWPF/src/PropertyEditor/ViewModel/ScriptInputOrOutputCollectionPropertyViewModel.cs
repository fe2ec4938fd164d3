/*
 * Edits a ScriptInputOrOutputCollection property through a list of rows with add, edit and remove
 * commands. OnUpdate rebuilds Items from Value, so Items.Model is the very collection held as the
 * value. Each change mutates Items.Model and then assigns a clone to Value. A clone is needed
 * because the Value setter returns early when given the instance it already holds, so assigning
 * the mutated collection itself would never reach the model. Add and Edit go through a dialog and
 * do nothing when the editor has no dialog host.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class ScriptInputOrOutputCollectionPropertyViewModel : PropertyListItemViewModel
{
	public RelayCommand AddCommand { get; private set; }

	private void Add()
	{
		ScriptInputOrOutput newItem = new ScriptInputOrOutput();
		// Runs only when the dialog is confirmed; cancelling leaves the collection untouched.
		Action callback = delegate
		{
			Items.Model.Add(newItem);
			Value = Items.Model.Clone();
		};
		if (base.List.Parent.DialogHost != null)
		{
			ScriptInputOrOutputEditDialogViewModel scriptInputOrOutputEditDialogViewModel = new ScriptInputOrOutputEditDialogViewModel(newItem, base.List.Parent.DialogHost, callback);
			scriptInputOrOutputEditDialogViewModel.Caption = "AddScriptInputOrOutputDialogCaption".ToLocalizableText();
			scriptInputOrOutputEditDialogViewModel.Symbol = MessageDialogCommonSymbol.New;
			base.List.Parent.DialogHost.ShowDialog(scriptInputOrOutputEditDialogViewModel);
		}
	}

	public RelayCommand RemoveCommand { get; private set; }

	private void Remove()
	{
		// Called only while CanRemove holds, that is with a row selected.
		Items.Model.Remove(Items.SelectedItem.Model);
		Value = Items.Model.Clone();
	}

	private bool CanRemove()
	{
		return Items.SelectedItem != null;
	}

	public RelayCommand EditCommand { get; private set; }

	private void Edit()
	{
		// A clone is edited so that cancelling the dialog leaves the listed item unchanged.
		ScriptInputOrOutput item = Items.SelectedItem.Model.Clone();
		Action callback = delegate
		{
			// The position is looked up when OK is pressed, using the row selected at that moment.
			int index = Items.Model.IndexOf(Items.SelectedItem.Model);
			Items.Model[index] = item;
			Value = Items.Model.Clone();
		};
		if (base.List.Parent.DialogHost != null)
		{
			ScriptInputOrOutputEditDialogViewModel scriptInputOrOutputEditDialogViewModel = new ScriptInputOrOutputEditDialogViewModel(item, base.List.Parent.DialogHost, callback);
			scriptInputOrOutputEditDialogViewModel.Caption = "EditScriptInputOrOutputDialogCaption".ToLocalizableText();
			scriptInputOrOutputEditDialogViewModel.Symbol = MessageDialogCommonSymbol.Edit;
			base.List.Parent.DialogHost.ShowDialog(scriptInputOrOutputEditDialogViewModel);
		}
	}

	private bool CanEdit()
	{
		return Items.SelectedItem != null;
	}

	public ScriptInputOrOutputListViewModel Items { get; private set; }
	public ScriptInputOrOutputCollectionPropertyViewModel(IProperty property)
		: base(property)
	{
		AddCommand = new RelayCommand(Add);
		RemoveCommand = new RelayCommand(Remove, CanRemove);
		EditCommand = new RelayCommand(Edit, CanEdit);
		Items = new ScriptInputOrOutputListViewModel(this);
		// Refreshes Remove and Edit, whose availability depends on there being a selection.
		Items.SelectedItemChanged += delegate
		{
			this.UpdateCommands();
		};
	}
	protected override void OnUpdate()
	{
		Items.Update((ScriptInputOrOutputCollection)Value);
	}
}
