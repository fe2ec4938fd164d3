/*
 * Shows a movable input dialog for an InputDialogRequest. It answers with the entered values keyed
 * by each input's localization string, or with a cancellation. The OK command stays disabled while
 * any input reports an error, and the inputs' error event re-checks it. Both answers clear every
 * input value before the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CALREFEN.UI;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Input;
using CALREFEN.Common.UI;

namespace CALREFEN.UI.WPF.ViewModels.Measurement;

public class InputDialogListItemViewModel : DialogListItemViewModel
{
	private MessageDialogViewModel? _dialog;

	public InputDialogListItemViewModel(InputDialogRequest model)
	{
		Inputs = new InputResultListViewModel();
		// Subscribed before Update, so every later change in an input's error state refreshes OK.
		Inputs.ItemHasErrorChanged += OnInputsItemHasErrorChanged;
		OkCommand = new RelayCommand(Ok, CanOk);

		Update(model);
	}

	private void OnInputsItemHasErrorChanged(object sender, EventArgs e)
	{
		this.UpdateCommands(OkCommand);
	}

	#region Display usage members

	public InputDialogRequest Model { get; private set; }

	public InputResultListViewModel Inputs { get; }

	#endregion

	#region InputListItemViewModel interface implementation

	public void Update(InputDialogRequest model)
	{
		Model = model;
		Inputs.Update(Model.InputResults);

		IsEnabled = Model.IsEnabled;
		
		this.UpdateCommands(OkCommand);
	}

	protected override void OnShow()
	{
		var buttons = new MessageDialogButtonViewModel[]
		{
			new("OK".Localize(), OkCommand, true, false),
			new("Cancel".Localize(), Cancel, false, false, true)
		};
		_dialog = new MessageDialogViewModel(MessageDialogStyle.Input, null, Model.Title, Model.Message, this, buttons)
		{
			IsMoveable = true
		};
		List!.DialogHost.ShowDialog(_dialog, DialogPriority.Default, DialogBehavior.Default);
	}

	public override InputRequestBase Request => Model;

	public override void Update(InputRequestBase item)
	{
		Update((item as InputDialogRequest)!);
	}

	#endregion

	#region Program flow helpers

	public ICommand OkCommand { get; private set; }

	private void Ok()
	{
		// Required inputs always count; optional ones count only when ShouldApply is set. Names
		// must be unique, because ToDictionary throws on a duplicate key.
		var list = Inputs.Items
			?.Where(x => !x.IsOptional || x.ShouldApply)
			.ToDictionary(a => a.Name.LocalizationString, a => a.GetValue());
        list ??= new Dictionary<string, object?>();

        var answers = list;
		// The dictionary already holds the values, so clearing the inputs afterwards leaves the
		// answer intact.
		ResetValues();

		// With no list, the values are still cleared, but no response is sent and the dialog stays
		// open.
		if (List is not null)
		{
			List.Model.Respond(new InputDialogResponse(answers, Model.UniqueID));
			Close(_dialog);
		}
	}

	private bool CanOk()
	{
		// False when Items is null; true for an empty list, since All holds for no elements.
		return Inputs?.Items?.All(x => !x.HasError) == true;
	}

	private void Cancel()
	{
		ResetValues();

		List!.Model.Respond(new InputDialogResponse(null, Model.UniqueID, true));
		Close(_dialog);
	}

	private void ResetValues()
	{
		if (Inputs.Items != null)
			foreach (var input in Inputs.Items)
				input.Value = null;
	}
	#endregion
}
