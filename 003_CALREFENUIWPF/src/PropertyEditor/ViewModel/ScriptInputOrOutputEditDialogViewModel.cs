/*
 * Dialog for one ScriptInputOrOutput that edits the given object directly. Name writes straight to
 * the model, and picking a type writes Model.Type at once. OK then runs the caller's callback,
 * which is how a change gets committed.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;
public class ScriptInputOrOutputEditDialogViewModel : MessageDialogViewModel
{
	public ScriptInputOrOutput Model { get; private set; }
	public MessageDialogHostViewModel DialogHost { get; private set; }

	public string Name
	{
		get
		{
			return Model.Name;
		}
		set
		{
			if (value == Model.Name)
			{
				return;
			}
			Model.Name = value;
			OnPropertyChanged("Name");
		}
	}

	public EnumViewModel<ResultType> Types { get; private set; }

	/// <summary>
	/// Edits <paramref name="model"/> in place; OK runs <paramref name="callback"/>, Cancel only closes.
	/// </summary>
	public ScriptInputOrOutputEditDialogViewModel(ScriptInputOrOutput model, MessageDialogHostViewModel dialogHost, Action callback)
	{
		Model = model;
		DialogHost = dialogHost;
		// The picker starts on the model's current type.
		Types = new EnumViewModel<ResultType> { SelectedValue = model.Type };
		Types.SelectedValueChanged += OnTypesSelectedValueChanged;
		Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), callback, isDefault: true) { Dialog = this });
		Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), isDefault: false, isCancel: true) { Dialog = this });
	}

	private void OnTypesSelectedValueChanged(object sender, EventArgs e)
	{
		// With no selection the type falls back to the default value of ResultType.
		Model.Type = Types.SelectedValue.GetValueOrDefault();
	}
}
