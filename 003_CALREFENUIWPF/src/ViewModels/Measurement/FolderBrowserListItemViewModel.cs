/*
 * Shows a folder browser for a FolderBrowserRequest. It answers with the chosen path or with a
 * cancellation, both tagged with the request's UniqueID, and then closes itself.
 */
using System.Collections.Generic;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Input;
using CALREFEN.Common.UI;

namespace CALREFEN.UI.WPF.ViewModels.Measurement;

public class FolderBrowserListItemViewModel : DialogListItemViewModel
{
	public FolderBrowserListItemViewModel(FolderBrowserRequest model)
	{
		Update(model);
	}

	#region Display usage members

	public FolderBrowserRequest Model { get; private set; }

	#endregion

	#region InputListItemViewModel interface implementation

	public void Update(FolderBrowserRequest model)
	{
		Model = model;

		IsEnabled = Model.IsEnabled;
		// The flag is kept here and passed to the dialog host only when the dialog is shown.
		_useAppWindowAsParent = model.UseAppWindowAsParent;
	}

	protected override void OnShow()
	{
		// Setting the flag just before showing means the value from the latest Update is the one
		// that applies.
		List!.DialogHost.UseAppWindowAsParent = _useAppWindowAsParent;
		List.DialogHost.ShowFolderBrowserDialog(Model.Title, Ok, Cancel, Model.SelectedPath);
	}

	public override InputRequestBase Request => Model;

	public override void Update(InputRequestBase item)
	{
		Update((item as FolderBrowserRequest)!);
	}

	#endregion

	#region Program flow helpers

	private void Ok(string selectedPath)
	{
		List?.Model.Respond(new FolderBrowserResponse(Model.UniqueID, selectedPath));
		Close();
	}

	private void Cancel()
	{
		// A cancel response has a null path and the cancel flag set.
		List?.Model.Respond(new FolderBrowserResponse(Model.UniqueID, null, true));
		Close();
	}

	#endregion
}
