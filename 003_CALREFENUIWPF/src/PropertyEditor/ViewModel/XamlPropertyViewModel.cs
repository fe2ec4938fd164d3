/*
 * Exposes the property's value as a XAML string, shows a fixed "..." as its short text instead of
 * the markup, and notifies XamlValue on each change.
 */
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class XamlPropertyViewModel : PropertyListItemViewModel
	{
		public string XamlValue
		{
			get => (string)Value!;
			set => Value = value;
		}

		public override object? ValueAsShortText => "...";

		public XamlPropertyViewModel(IProperty model)
			: base(model, true)
		{
		}

		protected override void OnValueChanged()
			=> OnPropertyChanged(nameof(XamlValue));
	}
}
