/*
 * Shows a save-file dialog for a SaveFileDialogRequest with its title, filter and suggested file
 * name. It answers with the chosen name or a cancellation, tagged with the request's UniqueID, and
 * then closes itself.
 */
using CALREFEN.UI.WPF.Base;
using CALREFEN.Common;
using CALREFEN.Common.Input;

namespace CALREFEN.UI.WPF.ViewModels.Measurement;

public class SaveFileDialogListItemViewModel : DialogListItemViewModel
{
	public SaveFileDialogListItemViewModel(SaveFileDialogRequest model)
	{
		Update(model);
	}

	#region Display usage members

	public SaveFileDialogRequest Model { get; private set; }

	#endregion

	#region InputListItemViewModel interface implementation

	public void Update(SaveFileDialogRequest model)
	{
		Model = model;

		IsEnabled = Model.IsEnabled;
		_useAppWindowAsParent = model.UseAppWindowAsParent;
	}

	protected override void OnShow()
	{
		// The parent-window flag from the latest Update is applied to the host just before
		// showing.
		List!.DialogHost.UseAppWindowAsParent = _useAppWindowAsParent;
		List.DialogHost.ShowSaveFileDialog(Model.Title, Model.Filter, Model.FileName, Ok, Cancel);
	}

	public override InputRequestBase Request => Model;

	public override void Update(InputRequestBase item)
	{
		Update((item as SaveFileDialogRequest)!);
	}

	#endregion

	#region Program flow helpers

	private void Ok(string fileName)
	{
		List?.Model.Respond(new SaveFileDialogResponse(Model.UniqueID, fileName));
		Close();
	}

	private void Cancel()
	{
		// A cancellation carries a null file name and the cancel flag.
		List?.Model.Respond(new SaveFileDialogResponse(Model.UniqueID, null, true));
		Close();
	}

	#endregion
}
