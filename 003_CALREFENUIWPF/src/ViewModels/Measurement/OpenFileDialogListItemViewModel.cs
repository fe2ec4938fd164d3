/*
 * Shows an open-file dialog for an OpenFileDialogRequest with its title, filter and initial
 * directory. It answers with the chosen file name or a cancellation, tagged with the request's
 * UniqueID, and then closes itself.
 */
using CALREFEN.UI.WPF.Base;
using CALREFEN.Common;
using CALREFEN.Common.Input;

namespace CALREFEN.UI.WPF.ViewModels.Measurement;

public class OpenFileDialogListItemViewModel : DialogListItemViewModel
{
	public OpenFileDialogListItemViewModel(OpenFileDialogRequest model)
	{
		Update(model);
	}
	#region Display usage members

	public OpenFileDialogRequest Model { get; private set; }
	#endregion

	#region InputListItemViewModel interface implementation

	public void Update(OpenFileDialogRequest model)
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
		List.DialogHost.ShowOpenFileDialog(Model.Title, Model.Filter, Ok, Cancel, Model.InitialDirectory);
	}

	public override InputRequestBase Request => Model;

	public override void Update(InputRequestBase item)
	{
		Update((item as OpenFileDialogRequest)!);
	}

	#endregion

	#region Program flow helpers

	private void Ok(string fileName)
	{
		List?.Model.Respond(new OpenFileDialogResponse(Model.UniqueID, fileName));
		Close();
	}

	private void Cancel()
	{
		// A cancellation carries a null file name and the cancel flag.
		List?.Model.Respond(new OpenFileDialogResponse(Model.UniqueID, null, true));
		Close();
	}

	#endregion
}
