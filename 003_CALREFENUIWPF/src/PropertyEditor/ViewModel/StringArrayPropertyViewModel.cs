/*
 * Exposes a string-array property as a typed StringArrayValue and raises its change notification
 * whenever the underlying Value changes.
 */
using CALREFEN.Babel;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class StringArrayPropertyViewModel : PropertyListItemViewModel {
	public string[]? StringArrayValue {
		get => (string[]?) Value;
		set => Value = value;
	}
	
	public StringArrayPropertyViewModel(IProperty model) : base(model, true) {
	}
	
	protected override void OnValueChanged() {
		OnPropertyChanged(nameof(StringArrayValue));
	}
}
