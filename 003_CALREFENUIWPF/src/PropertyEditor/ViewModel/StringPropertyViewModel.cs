/*
 * Edits a string property and reports whether the model asks for a multi-line editor, which it
 * does only through the exact EditorHint "MultiLine".
 */
using CALREFEN.Babel;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class StringPropertyViewModel : PropertyListItemViewModel {
	private bool _isMultiLine;
	public string? StringValue {
		get => (string?) Value;
		set => Value = value;
	}
	public bool IsMultiLine {
		get => _isMultiLine;
		private set {
			if (value == _isMultiLine) return;
			_isMultiLine = value;
			OnPropertyChanged(nameof(IsMultiLine));
		}
	}

	public StringPropertyViewModel(IProperty model) : base(model, true) {
		// Called once here so that IsMultiLine is already set before any binding first reads it.
		OnUpdate();
	}
	
	protected override void OnUpdate() {
		IsMultiLine = Equals(Model.EditorHint, "MultiLine");
	}
	
	protected override void OnValueChanged() {
		OnPropertyChanged(nameof(StringValue));
	}
}
