/*
 * Edits a WPF Thickness property in which a null Value means the model default. When the model
 * default is not a Thickness, a zero Thickness is used instead.
 */
using System.Windows;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

public class ThicknessPropertyViewModel : PropertyListItemViewModel {
	public Thickness DefaultThickness => Model.DefaultValue is Thickness t ? t : new Thickness();

	private bool _isOptional;
	
	public Thickness Thickness {
		get => Value == null ? DefaultThickness : (Thickness) Value;
		set {
			// While in the default state, writing the default back leaves Value null instead of
			// storing an explicit copy.
			if (IsDefault && value == DefaultThickness) return;
			Value = value;
		}
	}
	public bool IsOptional {
		get => _isOptional;
		set {
			if (value == _isOptional) return;
			_isOptional = value;
			OnPropertyChanged(nameof(IsOptional));
		}
	}
	
	public ThicknessPropertyViewModel(IProperty model) : base(model, true) {}
	
	protected override void OnIsDefaultChanged() {
		// Clearing default stores the Thickness currently shown, which is the default at that
		// moment, so the displayed value does not change.
		Value = IsDefault ? null : Thickness;
	}
	
	public override object ValueAsShortText => Thickness.ToString();
	
	protected override void OnUpdate() {
		IsOptional = Model.IsOptional;
		IsDefault = Value == null;
	}
	
	protected override void OnValueChanged() {
		OnPropertyChanged(nameof(Thickness));
	}
}
