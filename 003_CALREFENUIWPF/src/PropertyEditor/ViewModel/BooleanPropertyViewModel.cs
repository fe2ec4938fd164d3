/*
 * Presents a boolean property for editing. BooleanValue reads and writes the base Value,
 * InvertValueCommand flips it only while the item is editable, and OnValueChanged re-raises the
 * change under the BooleanValue name so bindings refresh.
 */
using CALREFEN.Common;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class BooleanPropertyViewModel : PropertyListItemViewModel
	{
		public bool BooleanValue
		{
			get => (bool)this.Value!;
			set => this.Value = value;
		}

		#region InvertValue command

		public RelayCommand InvertValueCommand { get; }

		private void InvertValue()
		{
			this.BooleanValue = !this.BooleanValue;
		}

		private bool CanInvertValue()
		{
			return this.IsEditable;
		}

		#endregion //InvertValue command

		public BooleanPropertyViewModel(IProperty model)
			: base(model, shouldReacSubModelChanges: true)
		{
			this.InvertValueCommand = new RelayCommand(InvertValue, CanInvertValue);
		}

		protected override void OnValueChanged()
		{
			this.OnPropertyChanged(nameof(this.BooleanValue));
		}
	}
}
