/*
 * Shows a movable message dialog for a DialogRequest and answers with the pressed button's index
 * and whether it counts as cancel. Custom labels produce one button each. Without them, standard
 * OK and Cancel buttons appear as the request's flags allow, possibly none. A busy animation can
 * be shown as the symbol.
 */
using System.Collections.Generic;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Input;
using CALREFEN.Common.UI;

namespace CALREFEN.UI.WPF.ViewModels.Measurement;

public class MessageDialogListItemViewModel : DialogListItemViewModel
{
	private MessageDialogViewModel? _dialog;

	private string _title = default!;
	private string _message = default!;

	public MessageDialogListItemViewModel(DialogRequest model)
	{
		Update(model);
	}

	#region Display usage members

	public DialogRequest Model { get; private set; }

	public string Title
	{
		get => _title;
		set
		{
			if (value == _title)
				return;
			_title = value;
			OnPropertyChanged(nameof(Title));
		}
	}

	public string Message
	{
		get => _message;
		set
		{
			if (value == _message)
				return;
			_message = value;
			OnPropertyChanged(nameof(Message));
		}
	}
	#endregion

	#region InputListItemViewModel interface implementation

	public void Update(DialogRequest model)
	{
		Model = model;
		Title = Model.Title;
		Message = Model.Message;

		IsEnabled = Model.IsEnabled;
	}

	protected override void OnShow()
	{
		// Without a request, nothing is shown.
		if (Model is null)
			return;

		var buttons = new List<MessageDialogButtonViewModel>();

		if (Model.ButtonLabels?.Length > 0)
		{
			for (var i = 0; i < Model.ButtonLabels.Length; i++)
			{
				// Labels encoded as localizable text are translated; all others are shown as
				// given.
				var content = Model.ButtonLabels[i].IsEncodedLocalizableText()
					? Model.ButtonLabels[i].Localize()
					: Model.ButtonLabels[i];
				var isDefault = Model.DefaultButtonIndex == i;
				// With CancelButtonIndex -1 the last button cancels; for three labels, that is
				// index 2.
				var isCancel = Model.CancelButtonIndex == i || (Model.CancelButtonIndex == -1 && i == Model.ButtonLabels.Length - 1);
				// Copied for each iteration, because the for-loop variable is shared by all the
				// lambdas and would otherwise be read at its final value.
				var index = i;
				buttons.Add(new MessageDialogButtonViewModel(content, () => OnButtonPressed(index, isCancel), isDefault, isCancel, true));
			}
		}
		else
		{
			if (Model.ShowOkButton)
				buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), Ok, true, false, true));
			if (Model.ShowCancelButton)
				buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), Cancel, false, false, true));
		}

		object? symbol = Model.ShowWaitingAnimation ? MessageDialogCommonSymbol.BusyAnimation : null;

		_dialog = new MessageDialogViewModel(Model.Style, symbol, Title, Message, null, buttons.ToArray())
		{
			IsMoveable = true
		};
		List!.DialogHost.ShowDialog(_dialog, DialogPriority.Default, DialogBehavior.Default);
	}

	public override InputRequestBase Request => Model;

	public override void Update(InputRequestBase item)
	{
		Update((item as DialogRequest)!);
	}

	#endregion

	#region Program flow helpers

	private void OnButtonPressed(int buttonIndex, bool isCancel)
	{
		List?.Model?.Respond(new DialogResponse(Model.UniqueID, isCancel)
		{
			ButtonIndex = buttonIndex
		});
		Close(_dialog);
	}

	private void Ok()
	{
		// The standard buttons send only the cancel flag and set no ButtonIndex.
		List?.Model?.Respond(new DialogResponse(Model.UniqueID, false));
		Close(_dialog);
	}

	private void Cancel()
	{
		List?.Model?.Respond(new DialogResponse(Model.UniqueID, true));
		Close(_dialog);
	}

	#endregion
}
