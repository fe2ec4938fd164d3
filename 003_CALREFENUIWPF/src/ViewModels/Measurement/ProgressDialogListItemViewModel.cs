/*
 * Shows a movable progress dialog for a ProgressDialogRequest and keeps it up to date. Each Update
 * while the dialog is open pushes the request's progress and message into it. A Cancel button
 * appears only for cancellable requests.
 */
using System.Collections.Generic;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Input;
using CALREFEN.Common.UI;

namespace CALREFEN.UI.WPF.ViewModels.Measurement;

public class ProgressDialogListItemViewModel : DialogListItemViewModel
{
	private ProgressDialogViewModel? _dialog;

	public ProgressDialogListItemViewModel(ProgressDialogRequest model)
	{
		Update(model);
	}

	#region Display usage members

	public ProgressDialogRequest Model { get; private set; }

	public void Update(ProgressDialogRequest model)
	{
		Model = model;

		IsEnabled = Model.IsEnabled;

		// Before OnShow, or after a cancel, there is no dialog and only the model is stored.
		if (_dialog is not null)
		{
			_dialog.Progress = model.Progress;
			_dialog.ProgressMessage = new LazyLocalizationString(model.ProgressMessage);
		}
	}

	protected override void OnShow()
	{
		var buttons = new List<MessageDialogButtonViewModel>();

		if (Model.Cancellable)
			buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), Cancel, false, false, true));

		_dialog = new ProgressDialogViewModel(null, Model.Title, Model.Message, buttons.ToArray())
		{
			IsMoveable = true
		};
		List!.DialogHost.ShowDialog(_dialog, DialogPriority.Default, DialogBehavior.Default);
	}

	public override InputRequestBase Request => Model;

	public override void Update(InputRequestBase item)
	{
		// This is a direct cast, so any other request type throws.
		Update((ProgressDialogRequest)item);
	}

	#endregion

	#region Program flow helpers

	private void Cancel()
	{
		List?.Model.Respond(new DialogResponse(Model.UniqueID, true));
		Close(_dialog);
		// Cleared so that later updates no longer reach the closed dialog.
		_dialog = null;
	}

	#endregion
}
