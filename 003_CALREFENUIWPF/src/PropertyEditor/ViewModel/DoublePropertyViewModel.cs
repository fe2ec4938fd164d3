/*
 * Edits a double or nullable double property, where a null value means the default is used.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class DoublePropertyViewModel : PropertyListItemViewModel
	{
		public DoublePropertyViewModel(IProperty model) : base(model, true)
		{
		}

		/// <summary>
		/// Falls back to 0 when the model's default is not a double.
		/// </summary>
		public double DefaultDoubleValue =>
			Model.DefaultValue is double ? (double) Model.DefaultValue! : 0;

		public double DoubleValue
		{
			get
			{
				if (Model.Type == typeof(double)) 
					return Value != null ? (double) Value : DefaultDoubleValue;
				return (double?) Value ?? DefaultDoubleValue;
			}
			set
			{
				// Keeps a property that is at its default in that state when the editor echoes
				// back the default value.
				if (IsDefault && value == DefaultDoubleValue)
					return;
				if (Model.Type == typeof(double)) 
					Value = value;
				else
					Value = value;
			}
		}

		private bool _isOptional;
		public bool IsOptional
		{
			get => _isOptional;
			set
			{
				if (value == _isOptional)
					return;
				_isOptional = value;
				OnPropertyChanged(nameof(IsOptional));
			}
		}

		public override object? ValueAsShortText => IsDefault ? Model.DefaultValue : Value;
		
		protected override void OnIsDefaultChanged()
		{
			// Leaving the default writes the currently shown number into Value; returning to the
			// default clears Value to null.
			Value = IsDefault ? null : DoubleValue;
		}

		protected override void OnUpdate()
		{
			// A nullable double type is always optional, and a null value is what marks the
			// default state.
			IsOptional = Model.Type == typeof(double?) || Model.IsOptional;
			IsDefault = Value == null;
		}
		
		protected override void OnValueChanged()
		{
			OnPropertyChanged(nameof(DoubleValue));
		}
	}
}
