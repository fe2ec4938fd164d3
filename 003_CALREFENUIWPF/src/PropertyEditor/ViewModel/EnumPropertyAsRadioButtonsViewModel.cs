/*
 * Binds an enum property, nullable or not, to an EnumViewModel built through reflection for an
 * enum type known only at run time. A change handler writes the view model's selected value into
 * Value, and OnUpdate pushes Value, or the model default, back into it. ValueAsShortText shows the
 * selected item's short name, or its name when there is no short name.
 */
using System;
using System.Reflection;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Reflection;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class EnumPropertyAsRadioButtonsViewModel : PropertyListItemViewModel
	{
		public object? Values { get; private set; }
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

		public EnumPropertyAsRadioButtonsViewModel(IProperty property) : base(property, true)
		{
			Init();
		}
		
		private void Init()
		{
			IsNullable = Nullable.GetUnderlyingType(Model.Type) != null;
			// A nullable enum is unwrapped, so a MyEnum? property builds the view model for
			// MyEnum.
			EnumType = !IsNullable ? Model.Type :
				Nullable.GetUnderlyingType(Model.Type)!;
			var viewModelType = typeof(Base.EnumViewModel<>).MakeGenericType(EnumType);
			_selectedValueProperty = viewModelType.GetProperty(nameof(Base.EnumViewModel<int>.SelectedValue))!;
			_selectedValueChangedEvent = viewModelType.GetEvent(nameof(Base.EnumViewModel<int>.SelectedValueChanged))!;
			_selectedValueChangedEventHandler = ValuesSelectedValueChanged;
			// When the model lists available values, they are passed to the view model's
			// constructor; otherwise the parameterless constructor is used.
			Values = Model.AvailableValues != null ? Activator.CreateInstance(viewModelType, Model.AvailableValues) : 
				Activator.CreateInstance(viewModelType);
			_selectedValueProperty.SetValue(Values, Value ?? Model.DefaultValue);
			_selectedValueChangedEvent.AddEventHandler(Values, _selectedValueChangedEventHandler); 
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
			// The handler is detached while the value is pushed in, so the resulting change event
			// does not write the value back into Value.
			_selectedValueChangedEvent.RemoveEventHandler(Values, _selectedValueChangedEventHandler);
			_selectedValueProperty.SetValue(Values, Value ?? Model.DefaultValue);
			_selectedValueChangedEvent.AddEventHandler(Values, _selectedValueChangedEventHandler); 
			IsDefault = Value == null;
		}
	}
}
