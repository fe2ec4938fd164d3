/*
 * Shows a property's AvailableValues as a single-choice list and maps the selected item back to
 * Value. Items are rebuilt from Model.AvailableValues in the constructor and whenever the model
 * reports that AvailableValues changed. AnnotatedValue entries show their DisplayName but carry
 * their inner Value. The selection handler is detached whenever the code itself moves the
 * selection, so only a user's choice writes Value. For optional properties, IsDefault stands for a
 * null Value, and the list shows the model's default.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class SimpleValueChoicePropertyViewModel : PropertyListItemViewModel {
	public SimpleListBoxViewModel Values { get; private set; }

	private bool _isOptional;
	public bool IsOptional {
		get => _isOptional;
		set {
			if (value == _isOptional) return;
			_isOptional = value;
			OnPropertyChanged(nameof(IsOptional));
		}
	}
	
	public override object? ValueAsShortText => Values?.SelectedItem?.Header;

	public SimpleValueChoicePropertyViewModel(IProperty property) : base(property, true) {
		Values = new SimpleListBoxViewModel();
		// A nullable double property counts as optional even when the model is not flagged as
		// optional.
		IsOptional = Model.Type == typeof(double?) || Model.IsOptional;
		IsDefault = IsOptional && Value == null;
		UpdateValues();
	}
	
	protected override void OnIsDefaultChanged() {
		// Setting default clears Value to null. Clearing default takes the selected item's value,
		// or keeps the current Value when nothing is selected.
		Value = IsDefault ? null : (Values.SelectedItem != null ? Values.SelectedItem.Value : Value);
	}

	private void UpdateValues() {
		// The handler is detached so that replacing Items and SelectedItem does not write Value
		// back.
		Values.SelectedItemChanged -= OnSelectedItemChanged;
		Values.Items = new UIObservableCollection<SimpleListBoxItemViewModel>(((object[]) Model.AvailableValues).Select(CreateSimpleListBoxItem));
		var value = IsDefault ? Model.DefaultValue : Value;
		// Values are matched by Equals as well as by reference because boxed values differ by
		// reference: two separately boxed 2.0 values fail == on object but pass Equals.
		Values.SelectedItem = Values.Items!.FirstOrDefault(x => x.Value == value || x.Value != null && x.Value.Equals(value));
		Values.SelectedItemChanged += OnSelectedItemChanged;
	}

	private static SimpleListBoxItemViewModel CreateSimpleListBoxItem(object? x) {
		// A plain value uses its string form as the header.
		if (x is not AnnotatedValue av) {
			return new SimpleListBoxItemViewModel { Header = new LazyLocalizationString($"{x}"), Value = x };
		}
		
		return new SimpleListBoxItemViewModel { Header = new LazyLocalizationString(av.DisplayName), Value = av.Value };
	}
	
	public override bool ReceiveWeakEvent(Type? managerType, object? sender, EventArgs e) {
		// The cast assumes that every weak event arriving here carries PropertyChangedEventArgs.
		if (((PropertyChangedEventArgs) e).PropertyName == nameof(IProperty.AvailableValues)) {
			UpdateValues();
		}
		return base.ReceiveWeakEvent(managerType, sender, e);
	}
	
	private void OnSelectedItemChanged(object? sender, EventArgs e) {
		// For a double? property, the selected object is converted to double? before it is stored.
		Value = Model.Type == typeof(double?) ? (double?) Values.SelectedItem.Value : Values.SelectedItem.Value;
	}
	
	protected override void OnUpdate() {
		Values.SelectedItemChanged -= OnSelectedItemChanged;
		// isDefault is computed locally so the matching item is selected before IsDefault changes,
		// and the handler is still detached during that change.
		var isDefault = IsOptional && Value == null;
		var value = isDefault ? Model.DefaultValue : Value;
		Values.SelectedItem = Values.Items?.FirstOrDefault(x => x.Value == value || x.Value != null && x.Value.Equals(value));
		IsDefault = isDefault;
		Values.SelectedItemChanged += OnSelectedItemChanged;
	}
}
