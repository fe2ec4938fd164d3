/*
 * Connects a text box to a double that is held elsewhere and reached only through the getter and
 * setter delegates given to the constructor. Typed text is parsed and written through the setter,
 * and afterwards the text is always re-read from the getter, so rejected or unparsable input
 * reverts to the model's value. Exceptions from the setter become a ModelCheckResult, which drives
 * HasError and HasValidValue, and every write attempt raises ValueChanged. Localize re-formats the
 * text in the current localization culture.
 */
using System;
using System.Globalization;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.LocalizationHelper;

namespace CALREFEN.UI.WPF.Base
{
	public class DoubleTextBoxViewModel : ViewModelBase, ILocalizableViewModel
	{
		private string _text;

		public string Text
		{
			get => _text;
			set
			{
				if (value == _text)
					return;

				// NullOrEmptyValue and the configured number styles go to the parser; when it
				// yields no value, nothing is written.
				double? val = value.ToDoubleAdvanced(NullOrEmptyValue, _parseNumberStyles);
				if (val.HasValue)
					WriteValue(val.Value);

				// _text is never taken from the typed input: the shown text always comes back from
				// the getter, so input that parses to no value leaves the previous number
				// displayed.
				ReadValue();
			}
		}
		/// <summary>
		/// Not cached: each read calls the getter.
		/// </summary>
		public double Value => _getter();

		private bool _isEnabled = true;
		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				if (value == _isEnabled)
					return;

				_isEnabled = value;
				OnPropertyChanged();
			}
		}

		public double? NullOrEmptyValue { get; set; }
		public bool DisplayNullOrEmptyValue { get; set; }

		#region Selected Text

		private string _selectedText;
		public string SelectedText
		{
			get => _selectedText;
			set
			{
				if (value == _selectedText)
					return;

				_selectedText = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Model Check Result

		private ModelCheckResultViewModel _modelCheckResult;
		public ModelCheckResultViewModel ModelCheckResult
		{
			get => _modelCheckResult;
			set
			{
				if (value == _modelCheckResult)
					return;

				_modelCheckResult = value;
				OnPropertyChanged();
				// Only results of type Error count as errors; any other type leaves HasError
				// false.
				HasError = (_modelCheckResult != null) && (_modelCheckResult.Type == ModelCheckResultType.Error);
				UpdateHasValidValue();
			}
		}

		private bool _hasError;
		public bool HasError
		{
			get => _hasError;
			private set
			{
				if (value == _hasError)
					return;

				_hasError = value;
				OnPropertyChanged();
			}
		}

		private bool _hasValidValue;
		public bool HasValidValue
		{
			get => _hasValidValue;
			private set
			{
				if (value == _hasValidValue)
					return;

				_hasValidValue = value;
				OnPropertyChanged();
			}
		}

		private void UpdateHasValidValue()
		{
			// A value counts as valid only with no error and non-empty text, so a hidden
			// NullOrEmptyValue (null text) is invalid.
			HasValidValue = !HasError && !string.IsNullOrEmpty(Text);
		}

		#endregion

		public event EventHandler ValueChanged;

		private readonly Func<double> _getter;
		private readonly Action<double> _setter;
		private readonly NumberStyles _parseNumberStyles;

		private static int _nextId;
		private readonly int _id;
		public DoubleTextBoxViewModel(Func<double> getter, Action<double> setter, double? nullOrEmptyValue = null, bool displayNullOrEmptyValue = true, NumberStyles parseNumberStyles= NumberStyles.Any)
		{
			if (getter == null)
				throw new ArgumentNullException(nameof(getter));
			if (setter == null)
				throw new ArgumentNullException(nameof(setter));

			// The counter is static, so each instance gets a distinct number, which is used in the
			// Source of its error results.
			_id = ++_nextId;
			_getter = getter;
			_setter = setter;
			NullOrEmptyValue = nullOrEmptyValue;
			DisplayNullOrEmptyValue = displayNullOrEmptyValue;
			_parseNumberStyles = parseNumberStyles;

			ReadValue();
		}

		public void ReadValue()
		{
			var val = _getter();

			// NaN never equals NaN, so a NaN placeholder is matched with IsNaN; for example,
			// NullOrEmptyValue NaN with a getter returning NaN gives true, and the text becomes
			// null when DisplayNullOrEmptyValue is false.
			bool isNullOrEmptyValue = NullOrEmptyValue.HasValue && (((double.IsNaN(val)) && (double.IsNaN(NullOrEmptyValue.Value))) || (val == NullOrEmptyValue.Value));
			var newText = isNullOrEmptyValue && !DisplayNullOrEmptyValue ? null : val.ToString(LocalizeDictionary.Instance.Culture);
			var oldText = _text;
			_text = newText;
			// Raises the Text change and recomputes validity only when the formatted text really
			// differs.
			if (oldText != newText)
			{
				OnPropertyChanged(nameof(Text));
				UpdateHasValidValue();
			}
		}

		public void SetError(Exception err)
		{
			ModelCheckResult = new ModelCheckResultViewModel(new ModelCheckResult
			{
				IsLocalized = true,
				Message = err.GetLocalizableMessage() + "",
				Source = "DoubleTextBoxViewModel " + _id.ToString(CultureInfo.InvariantCulture)
			}, null);
		}

		public void SetError(Action onActivate, string message, params string[] parameter)
		{
			ModelCheckResult = new ModelCheckResultViewModel(new ModelCheckResult
			{
				IsLocalized = false,
				Message = message,
				MessageParameters = parameter,
				Source = "DoubleTextBoxViewModel " + _id.ToString(CultureInfo.InvariantCulture)
			}, onActivate);
		}

		public void WriteValue(double value)
		{
			// Exact-equality skip: writing the current value neither calls the setter nor raises
			// ValueChanged.
			if (_getter() == value)
				return;

			try
			{
				_setter(value);
				ReadValue();
				ModelCheckResult = null;
			}
			catch (Exception e)
			{
				SetError(e);
			}
			// Raised after both success and failure, so listeners also hear about rejected writes.
			OnPropertyChanged(nameof(Value));
			InvokeValueChanged();
		}

		private void InvokeValueChanged()
		{
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Localize()
		{
			ReadValue();
		}
	}
}
