/*
 * Shared base for properties that refer to a file. It offers commands to choose, export, clear,
 * create and edit files, all run through the editor's dialog host. Subclasses decide how FileName
 * maps to the value, and can support new and edited files by overriding SetNamedFile and
 * GetNamedFile. Both the file filter and the external editor file type are read from the model's
 * FileExtensions. When FileExtensions is null they come from a string array in EditorHint, cut to
 * an even length. OnUpdate caches the file name so that FileName is announced only when it really
 * changes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ExternalEditor;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public abstract class SelectFilePropertyViewModelBase : PropertyListItemViewModel
{
	/// <summary>
	/// Starts as None unless a subclass sets it, and export stays disabled while it is None.
	/// </summary>
	protected ExportAction _exportAction;

	private string _fileName;

	/// <summary>
	/// Set once in the constructor and used as the key for the external file editor.
	/// </summary>
	private readonly string _fileType;

	public abstract string FileName { get; set; }

	protected abstract void OnFileSelected(string file);

	protected abstract void OnExport(string path);

	public ICommand SelectFileCommand { get; }

	private void SelectFile()
	{
		// Does nothing when there is no dialog host; a chosen file goes to OnFileSelected.
		base.List.Parent.DialogHost?.ShowOpenFileDialog(string.Format("Open {0}".Localize(), Name), GetFilterString(), OnFileSelected);
	}

	private bool CanSelectFile()
	{
		return base.List.Parent.DialogHost != null;
	}
	private string GetFilterString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		string[] hintPairs = Model.EditorHint as string[];
		// FileExtensions wins over the hint; a hint of five strings is cut to its first four.
		string[] filterPairs = Model.FileExtensions ?? ((hintPairs != null) ? hintPairs.Take(hintPairs.Length / 2 * 2).ToArray() : null);
		// An odd-length FileExtensions array is ignored as a whole, so only the all-files entry is
		// offered.
		if ((filterPairs != null) && (filterPairs.Length % 2) == 0)
		{
			for (int i = 0; i < filterPairs.Length; i += 2)
			{
				if (i > 0) { stringBuilder.Append("|"); }
				// Pairs are description then semicolon-separated extensions; ["Images","png;jpg"]
				// yields "Images (*.png; *.jpg)|*.png; *.jpg".
				string[] strings = filterPairs[i + 1].Split(';');
				string extStr = string.Join("; ", strings.Select((string ae) => { return $"*.{ae}"; }));
				stringBuilder.AppendFormat("{0} ({1})", filterPairs[i], extStr);
				stringBuilder.Append("|");
				stringBuilder.Append(extStr);
			}
		}
		// The all-files entry always comes last, e.g. "Images (*.png; *.jpg)|*.png; *.jpg|All
		// Files|*.*" with "All Files" localized.
		if (stringBuilder.Length > 0) { stringBuilder.Append("|"); }
		stringBuilder.Append("All Files".Localize() + "|*.*");
		return stringBuilder.ToString();
	}

	public ICommand ExportFileCommand { get; }

	private void ExportFile()
	{
		if (base.List.Parent.DialogHost != null)
		{
			switch (_exportAction)
			{
				case ExportAction.SaveFile:
					// The save dialog starts from the current FileName, and the chosen path goes
					// to OnExport.
					base.List.Parent.DialogHost.ShowSaveFileDialog(string.Format("Save {0}".Localize(), Name), GetFilterString(), FileName, this.OnExport);
					break;

				case ExportAction.SaveToDirectory:
					base.List.Parent.DialogHost.ShowFolderBrowserDialog(string.Format("Save {0}".Localize(), Name), this.OnExport);
					break;
			}
		}
	}
	private bool CanExportFile()
	{
		// Export needs an export mode, a dialog host and a non-empty file name.
		return (_exportAction != ExportAction.None) && (base.List.Parent.DialogHost != null) && !string.IsNullOrEmpty(FileName);
	}

	public ICommand ClearCommand { get; }

	private void Clear()
	{
		// Goes through the subclass's FileName setter, so clearing means whatever that setter does
		// with null.
		FileName = null;
	}

	protected virtual bool CanClear()
	{
		return !string.IsNullOrEmpty(FileName);
	}

	public ICommand FileNewCommand { get; }

	private async void FileNew()
	{
		// The command refresh after the await runs whether or not a file came back; a null result
		// leaves the value alone.
		NamedByteData result = await ExternalFileEditorManager.FileNew(_fileType, base.List.Parent.DialogHost, Model.Name);
		if (result != null)
		{
			SetNamedFile(result);
		}
		this.UpdateCommands();
	}

	private bool CanFileNew()
	{
		// Creating a new file is offered only while no value is set and export saves to a single
		// file.
		if ((base.List.Parent.DialogHost != null) && (Value == null) && (_exportAction == ExportAction.SaveFile))
		{
			return ExternalFileEditorManager.CanFileNew(_fileType);
		}
		return false;
	}

	protected virtual void SetNamedFile(NamedByteData namedFile)
	{
		throw new NotSupportedException();
	}

	public ICommand EditFileCommand { get; }

	private async void EditFile()
	{
		NamedByteData result = await ExternalFileEditorManager.EditFile(_fileType, base.List.Parent.DialogHost, GetNamedFile());
		if (result != null)
		{
			SetNamedFile(result);
		}
		this.UpdateCommands();
	}

	private bool CanEditFile()
	{
		// Editing needs an existing value and the SaveFile mode, and the external editor must
		// support the file type.
		if ((base.List.Parent.DialogHost != null) && (Value != null) && (_exportAction == ExportAction.SaveFile))
		{
			return ExternalFileEditorManager.CanEditFile(_fileType);
		}
		return false;
	}

	protected virtual NamedByteData GetNamedFile()
	{
		throw new NotSupportedException();
	}

	public enum ExportAction
	{
		None,
		SaveFile,
		SaveToDirectory
	}

	protected SelectFilePropertyViewModelBase(IProperty property)
		: base(property)
	{
		SelectFileCommand = new RelayCommand(SelectFile, CanSelectFile);
		ExportFileCommand = new RelayCommand(ExportFile, CanExportFile);
		ClearCommand = new RelayCommand(Clear, CanClear);
		FileNewCommand = new RelayCommand(FileNew, CanFileNew);
		EditFileCommand = new RelayCommand(EditFile, CanEditFile);
		string[] hintPairs = Model.EditorHint as string[];
		// Uses the first string of the pairs, i.e. the first description such as "Images", or null
		// when there are no pairs.
		_fileType = (Model.FileExtensions ?? ((hintPairs != null) ? hintPairs.Take(hintPairs.Length / 2 * 2).ToArray() : null))?.FirstOrDefault();
	}

	protected override void OnUpdate()
	{
		string fileName = FileName;
		// Announces FileName and refreshes the commands only when the name differs from the one
		// cached at the last update.
		if (_fileName != fileName)
		{
			_fileName = fileName;
			OnPropertyChanged("FileName");
			this.UpdateCommands();
		}
	}
}
