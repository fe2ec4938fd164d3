/*
 * File selector that stores the chosen path string as the property value. Setting FileName writes
 * Value and refreshes the commands; export throws NotSupportedException.
 */
using System;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;
public class SelectFilePropertyViewModel : SelectFilePropertyViewModelBase
{
	public override string FileName
	{
		// Reads the model directly, so it reflects the model even before the cached value is
		// refreshed.
		get { return (string)Model.Value; }
		set
		{
			if (value == FileName) { return; }
			OnFileSelected(value);
		}
	}

	protected override void OnFileSelected(string file)
	{
		Value = file;
		this.UpdateCommands();
	}

	protected override void OnExport(string path)
	{
		throw new NotSupportedException();
	}

	public SelectFilePropertyViewModel(IProperty property)
		: base(property)
	{
	}
}
