/*
 * Binds an enum property, nullable or not, to an EnumViewModel for the run-time enum type, as the
 * radio-button variant does. Here that view model is created lazily, on the first read of Values.
 * The reflection members and the change handler are assigned inside InitValues, so they stay null
 * until then. Selection changes are copied into Value, and OnUpdate syncs the other way only once
 * the view model exists.
 */
using System;
using System.Reflection;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class EnumPropertyInListBoxViewModel : PropertyListItemViewModel
	{
		private Lazy<object?> _values = null!;

		public object? Values => _values.Value;

		/// <summary>
		/// Runs once through the Lazy and seeds the selection from Value or the model default, so
		/// it uses whatever Value holds at first access.
		/// </summary>
		private object? InitValues()
		{
			var viewModelType = typeof(Base.EnumViewModel<>).MakeGenericType(EnumType);
			_selectedValueProperty = viewModelType.GetProperty(nameof(Base.EnumViewModel<int>.SelectedValue))!;
			_selectedValueChangedEvent = viewModelType.GetEvent(nameof(Base.EnumViewModel<int>.SelectedValueChanged))!;
			_selectedValueChangedEventHandler = ValuesSelectedValueChanged;
			object? values = Model.AvailableValues != null ? Activator.CreateInstance(viewModelType, Model.AvailableValues) : 
				Activator.CreateInstance(viewModelType);
			_selectedValueProperty.SetValue(values, Value ?? Model.DefaultValue);
			_selectedValueChangedEvent.AddEventHandler(values, _selectedValueChangedEventHandler);
			return values;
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

		public Type EnumType { get; private set; } = null!;
		public bool IsNullable { get; private set; }
		private PropertyInfo _selectedValueProperty = null!;
		private EventInfo _selectedValueChangedEvent = null!;
		private EventHandler _selectedValueChangedEventHandler = null!;

		public override object? ValueAsShortText
		{
			get
			{
				var item = Values?.GetPropertyValue("SelectedItem");
				return item?.GetPropertyValue<LazyLocalizationString>("ShortName") ?? item?.GetPropertyValue<LazyLocalizationString>("Name");
			}
		}

		public EnumPropertyInListBoxViewModel(IProperty property) : base(property, true)
		{
			Init();
		}
		
		private void Init()
		{
			IsNullable = Nullable.GetUnderlyingType(Model.Type) != null;
			EnumType = !IsNullable ? Model.Type :
				Nullable.GetUnderlyingType(Model.Type)!;
			// Nullable enum types count as optional even when the model does not mark them so.
			IsOptional = IsNullable || Model.IsOptional;
			_values = new Lazy<object?>(InitValues);
		}
		
		private void ValuesSelectedValueChanged(object? sender, EventArgs e)
		{
			Value = _selectedValueProperty.GetValue(Values);
		}

		protected override void OnIsDefaultChanged()
		{
			Value = IsDefault ? null : Model.Value;
		}

		protected override void OnUpdate()
		{
			// Before the first read of Values there is nothing to sync and the reflection fields
			// are still null; InitValues picks up the current Value later.
			if (_values.IsValueCreated)
			{
				_selectedValueChangedEvent.RemoveEventHandler(Values, _selectedValueChangedEventHandler);
				_selectedValueProperty.SetValue(Values, Value ?? Model.DefaultValue);
				_selectedValueChangedEvent.AddEventHandler(Values, _selectedValueChangedEventHandler); 
			}
			IsDefault = Value == null;
		}
	}
}
