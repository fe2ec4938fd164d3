/*
 * Dialog that edits a clone of a property's ScriptPartCollection, so changes reach the property
 * only through OK or Apply. When the property is not editable, Apply and Cancel are left out and
 * every part is marked read-only. Copy to Clipboard puts the collection's source code on the
 * clipboard.
 */
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;
public class ScriptPartCollectionEditDialogViewModel : MessageDialogViewModel
{
	private ScriptPartCollection _parts;

	public ScriptPartCollectionPropertyViewModel Parent { get; }

	public ScriptPartCollection Parts
	{
		get
		{
			return _parts;
		}
		set
		{
			if (_parts == value)
			{
				return;
			}
			_parts = value;
			// Runs on each assignment, so the fresh clone made by Apply is marked read-only as
			// well.
			if (Parent.IsReadOnly)
			{
				foreach (ScriptPart part in _parts)
				{
					part.IsReadOnly = true;
				}
			}
			OnPropertyChanged("Parts");
		}
	}

	public ScriptPartCollectionEditDialogViewModel(ScriptPartCollectionPropertyViewModel parent)
	{
		Parent = parent;
		// A null property value becomes an empty collection, so the dialog always has parts to
		// show.
		Parts = (Parent.CollectionValue ?? new ScriptPartCollection()).Clone();
		Caption = "ScriptPartCollectionEditDialogCaption".ToLocalizableText();
		Buttons.Add(new MessageDialogButtonViewModel("OK".Localize(), Ok, isDefault: true, isCancel: false)
		{
			Dialog = this
		});
		if (parent.IsEditable)
		{
			Buttons.Add(new MessageDialogButtonViewModel("Apply".Localize(), Apply, isDefault: false, isCancel: false)
			{
				Dialog = this
			});
		}
		Buttons.Add(new MessageDialogButtonViewModel("Copy to Clipboard".Localize(), CopyToClipboard, isDefault: false, isCancel: false)
		{
			Dialog = this
		});
		if (parent.IsEditable)
		{
			Buttons.Add(new MessageDialogButtonViewModel("Cancel".Localize(), isCancel: true)
			{
				Dialog = this
			});
		}
	}

	private void Ok()
	{
		Parent.CollectionValue = Parts;
	}

	private void Apply()
	{
		Parent.CollectionValue = Parts;
		// After committing, the dialog works on a new clone so that further edits do not change
		// the value just applied.
		Parts = (Parent.CollectionValue ?? new ScriptPartCollection()).Clone();
	}

	private void CopyToClipboard()
	{
		Clipboard.SetText(Parts.GetSourceCode());
	}
}
