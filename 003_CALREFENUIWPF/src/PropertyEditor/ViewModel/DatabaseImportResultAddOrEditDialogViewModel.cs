/*
 * Backs a dialog that adds or edits one database import result. The result is edited on a clone,
 * and the OK button stays disabled until CanOk accepts the name and source. OK closes the dialog
 * and then hands the clone to the callback. The calculation type supplies a type word that picks
 * every localization key and decides whether a source is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class DatabaseImportResultAddOrEditDialogViewModel : MessageDialogViewModel
{
	#region Fields

	private readonly DatabaseImportResult _model;
	private readonly List<DatabaseImportResult> _other;
	private readonly Action<DatabaseImportResult> _onOk;

	#endregion

	#region Constructors

	public DatabaseImportResultAddOrEditDialogViewModel(DatabaseImportResult result,
		IEnumerable<DatabaseImportResult> other, string calculationType,
		Action<DatabaseImportResult> onOk)
	{
		// Edits go to a clone, so the result passed in keeps its Name and Source when the dialog
		// is cancelled.
		_model = result.Clone();
		_other = other.ToList();
		_onOk = onOk;
		// Takes the part of calculationType that follows "Database" as the type word; the word
		// "Spectrum" turns the source field off.
		var type = calculationType.SubstringRelative(
			calculationType.IndexOf("Database", StringComparison.Ordinal) + "Database".Length,
			calculationType.Length - calculationType.IndexOf("Import", StringComparison.Ordinal));
		WithSource = type != "Spectrum";
		NameLabel = ("DatabaseImport" + type + "Result_Name_InputFieldLabel").ToLocalizableText();
		NameDescription = ("DatabaseImport" + type + "Result_Name_InputFieldDescription").ToLocalizableText();
		SourceLabel = ("DatabaseImport" + type + "Result_Source_InputFieldLabel").ToLocalizableText();
		SourceDescription = ("DatabaseImport" + type + "Result_Source_InputFieldDescription")
			.ToLocalizableText();
		Caption = ("DatabaseImport" + type + "ResultAddOrEditDialog_Caption").ToLocalizableText();
		Message = ("DatabaseImport" + type + "ResultAddOrEditDialog_Message").ToLocalizableText();

		Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(),
			new RelayCommand(Ok, CanOk))
		{
			Dialog = this
		});
		Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), false,
			true)
		{
			Dialog = this
		});
	}

	#endregion

	#region Properties

	public bool WithSource { get; }

	public string Name
	{
		get => _model.Name;
		set
		{
			if (value == Name)
				return;
			_model.Name = value;
			OnPropertyChanged(nameof(Name));
			// Buttons[0] is the OK button, added first in the constructor; refreshing its command
			// re-runs CanOk after each edit.
			UpdateCommands(Buttons[0].Command);
		}
	}

	public LazyLocalizationString NameLabel { get; }

	public LazyLocalizationString NameDescription { get; }

	public string Source
	{
		get => _model.Source;
		set
		{
			if (value == Source)
				return;
			_model.Source = value;
			OnPropertyChanged(nameof(Source));
			UpdateCommands(Buttons[0].Command);
		}
	}

	public LazyLocalizationString SourceLabel { get; }

	public LazyLocalizationString SourceDescription { get; }

	#endregion

	#region Actions

	private void Ok()
	{
		Close();
		_onOk(_model);
	}

	/// <summary>
	/// Rejects an empty name, an empty source while a source is shown, and a clash with another
	/// result. With a source, ("A","X") clashes only with an existing ("A","X"), not with
	/// ("A","Y"); without a source, any equal name clashes.
	/// </summary>
	private bool CanOk()
	{
		return !string.IsNullOrEmpty(Name) &&
			   (!string.IsNullOrEmpty(Source) || !WithSource) &&
			   _other.All(x => x.Name != Name || (WithSource && x.Source != Source));
	}
	#endregion
}
