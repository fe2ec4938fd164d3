/*
 * View model for a box that shows a value against optional limits. Setting Value or any of the
 * five limits recomputes ValuePercent, the limit texts and ValueText through OnValueChanged;
 * setting ValueFormat recomputes only ValueText. ValuePercent places the value on a 0 to 100 scale
 * where the lower and upper warning limits sit at 20 and 80, the error limits at 5 and 95, and the
 * nominal value at 50. NaN marks a limit as absent and hides its text.
 */
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product.Theming;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Localization;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.ViewModels.Controls;

public class ValueBoxViewModel : ViewModelBase
{
	#region ErrorMinValueText

	private string _errorMinValueText;

	public string ErrorMinValueText
	{
		get { return _errorMinValueText; }
		private set
		{
			if (value == _errorMinValueText) return;
			_errorMinValueText = value;
			OnPropertyChanged();
		}
	}

	#endregion //ErrorMinValueText

	#region ErrorMaxValueText

	private string _errorMaxValueText;

	public string ErrorMaxValueText
	{
		get { return _errorMaxValueText; }
		private set
		{
			if (value == _errorMaxValueText) return;
			_errorMaxValueText = value;
			OnPropertyChanged();
		}
	}

	#endregion //ErrorMaxValueText

	#region WarningMinValueText

	private string _warningMinValueText;

	public string WarningMinValueText
	{
		get { return _warningMinValueText; }
		private set
		{
			if (value == _warningMinValueText) return;
			_warningMinValueText = value;
			OnPropertyChanged();
		}
	}

	#endregion //WarningMinValueText

	#region WarningMaxValueText

	private string _warningMaxValueText;

	public string WarningMaxValueText
	{
		get { return _warningMaxValueText; }
		private set
		{
			if (value == _warningMaxValueText) return;
			_warningMaxValueText = value;
			OnPropertyChanged();
		}
	}

	#endregion //WarningMaxValueText

	#region NominalValueText

	private string _nominalValueText;

	public string NominalValueText
	{
		get { return _nominalValueText; }
		private set
		{
			if (value == _nominalValueText) return;
			_nominalValueText = value;
			OnPropertyChanged();
		}
	}

	#endregion //NominalValueText

	#region Title

	private LazyLocalizationString _title;

	public LazyLocalizationString Title
	{
		get { return _title; }
		set
		{
			if (value == _title) return;
			_title = value;
			OnPropertyChanged();
		}
	}

	#endregion //Title

	#region Value

	private double _value;

	public double Value
	{
		get { return _value; }
		set
		{
			// Equality skips no-op sets, but NaN never equals itself, so assigning NaN again still
			// raises change and recomputes.
			if (value == _value) return;
			_value = value;
			OnPropertyChanged();
			OnValueChanged();
		}
	}

	#endregion //Value

	#region Validity

	private ResultValidityViewModel _validity;

	public ResultValidityViewModel Validity
	{
		get { return _validity; }
		set
		{
			if (value == _validity) return;
			_validity = value;
			OnPropertyChanged();
		}
	}

	#endregion //Validity

	#region ValueText

	private string _valueText;

	public string ValueText
	{
		get { return _valueText; }
		set
		{
			if (value == _valueText) return;
			_valueText = value;
			OnPropertyChanged();
		}
	}

	#endregion //ValueText

	#region ValueFormat

	private string _valueFormat;

	public string ValueFormat
	{
		get { return _valueFormat; }
		set
		{
			if (value == _valueFormat) return;
			_valueFormat = value;
			OnPropertyChanged();
			UpdateValueText();
		}
	}

	#endregion //ValueFormat

	#region ValuePercent

	private double _valuePercent;

	public double ValuePercent
	{
		get { return _valuePercent; }
		set
		{
			if (value == _valuePercent) return;
			_valuePercent = value;
			OnPropertyChanged();
		}
	}

	#endregion //ValuePercent

	#region WarningMaxValue

	/// <summary>
	/// Like every limit this starts at 0, not NaN, so it counts as present until set to NaN.
	/// </summary>
	private double _warningMaxValue;

	public double WarningMaxValue
	{
		get { return _warningMaxValue; }
		set
		{
			if (value == _warningMaxValue) return;
			_warningMaxValue = value;
			OnPropertyChanged();
			OnValueChanged();
		}
	}

	#endregion //WarningMaxValue

	#region WarningMinValue

	private double _warningMinValue;

	public double WarningMinValue
	{
		get { return _warningMinValue; }
		set
		{
			if (value == _warningMinValue) return;
			_warningMinValue = value;
			OnPropertyChanged();
			OnValueChanged();
		}
	}

	#endregion //WarningMinValue

	#region ErrorMaxValue

	private double _errorMaxValue;

	public double ErrorMaxValue
	{
		get { return _errorMaxValue; }
		set
		{
			if (value == _errorMaxValue) return;
			_errorMaxValue = value;
			OnPropertyChanged();
			OnValueChanged();
		}
	}

	#endregion //ErrorMaxValue

	#region ErrorMinValue

	private double _errorMinValue;

	public double ErrorMinValue
	{
		get { return _errorMinValue; }
		set
		{
			if (value == _errorMinValue) return;
			_errorMinValue = value;
			OnPropertyChanged();
			OnValueChanged();
		}
	}

	#endregion //ErrorMinValue

	#region NominalValue

	private double _nominalValue;

	public double NominalValue
	{
		get { return _nominalValue; }
		set
		{
			if (value == _nominalValue) return;
			_nominalValue = value;
			OnPropertyChanged();
			OnValueChanged();
		}
	}

	#endregion //NominalValue

	#region ShowValue

	private bool _showValue = true;

	public bool ShowValue
	{
		get { return _showValue; }
		set
		{
			if (value == _showValue) return;
			_showValue = value;
			OnPropertyChanged();
		}
	}

	#endregion //ShowValue

	#region ShowLimits

	private bool _showLimits = true;

	public bool ShowLimits
	{
		get { return _showLimits; }
		set
		{
			if (value == _showLimits) return;
			_showLimits = value;
			OnPropertyChanged();
		}
	}

	#endregion //ShowLimits

	#region WarningLevel

	private int _warningLevel;

	public int WarningLevel
	{
		get { return _warningLevel; }
		set
		{
			if (value == _warningLevel) return;
			_warningLevel = value;
			OnPropertyChanged();
		}
	}

	#endregion //WarningLevel

	#region Theme

	private Theme3Base _theme;

	public Theme3Base Theme
	{
		get { return _theme; }
		set
		{
			if (value == _theme) return;
			_theme = value;
			OnPropertyChanged();
		}
	}

	#endregion //Theme

	#region Methods

	/// <summary>
	/// The three updates read only inputs, never each other's results, so their order does not
	/// change the outcome.
	/// </summary>
	private void OnValueChanged()
	{
		UpdateValuePercent();
		UpdateLimitsText();
		UpdateValueText();
	}

	private void UpdateValuePercent()
	{
		// A NaN value gives a NaN position.
		if (double.IsNaN(Value))
		{
			ValuePercent = double.NaN;
			return;
		}

		// special case(s)
		if (!double.IsNaN(ErrorMaxValue) && Value > ErrorMaxValue)
		{
			// Above the error maximum the value pins to the top of the scale, and below the error
			// minimum to the bottom.
			ValuePercent = 100;
			return;
		}

		if (!double.IsNaN(ErrorMinValue) && Value < ErrorMinValue)
		{
			ValuePercent = 0;
			return;
		}

		if (!double.IsNaN(WarningMaxValue) && Value > WarningMaxValue)
		{
			// Between warning and error maximum the position runs from 80 to 95, e.g. warning 10,
			// error 20 and value 15 give 80 + 5/10*15 = 87.5; with no error maximum it stays at
			// 95.
			if (double.IsNaN(ErrorMaxValue))
			{
				ValuePercent = 95;
			}
			else
			{
				ValuePercent = 80 + (Value - WarningMaxValue) / (ErrorMaxValue - WarningMaxValue) * 15;
			}

			return;
		}

		if (!double.IsNaN(WarningMinValue) && Value < WarningMinValue)
		{
			// Mirror of the upper band: warning minimum 10, error minimum 0 and value 5 give 20 -
			// (-5/-10)*15 = 12.5; with no error minimum it stays at 20.
			if (double.IsNaN(ErrorMinValue))
			{
				ValuePercent = 20;
			}
			else
			{
				ValuePercent = 20 - (Value - WarningMinValue) / (ErrorMinValue - WarningMinValue) * 15;
			}

			return;
		}

		// regular case

		var posMax = !double.IsNaN(WarningMaxValue) ? 80 : (!double.IsNaN(ErrorMaxValue) ? 95 : 100);
		// Within the limits, the upper anchor is the warning maximum at 80, else the error maximum
		// at 95, else none (100); the lower anchor likewise uses 20, 5 or none (0).
		var valMax = !double.IsNaN(WarningMaxValue) ? WarningMaxValue : (!double.IsNaN(ErrorMaxValue) ? ErrorMaxValue : 0);

		var posMin = !double.IsNaN(WarningMinValue) ? 20 : (!double.IsNaN(ErrorMinValue) ? 5 : 0);
		var valMin = !double.IsNaN(WarningMinValue) ? WarningMinValue : (!double.IsNaN(ErrorMinValue) ? ErrorMinValue : 0);

		// Missing an upper or a lower anchor leaves nothing to scale between, so the value sits at
		// the middle, 50.
		if (posMax == 100 || posMin == 0)
		{
			ValuePercent = 50;
			return;
		}

		// A nominal value splits the scale at 50: below it the value maps between the lower anchor
		// and 50, otherwise between 50 and the upper anchor; e.g. warning limits 10 and 30,
		// nominal 20 and value 25 give 50 + 5/10*30 = 65.
		if (!double.IsNaN(NominalValue))
		{
			if (NominalValue > Value)
			{
				ValuePercent = posMin + (Value - valMin) / (NominalValue - valMin) * (50 - posMin);
				return;
			}
			else
			{
				ValuePercent = 50 + (Value - NominalValue) / (valMax - NominalValue) * (posMax - 50);
				return;
			}
		}
		else
		{
			// Without a nominal value the span maps linearly, e.g. warning limits 10 and 30 and
			// value 15 give 20 + 5/20*60 = 35.
			ValuePercent = posMin + (Value - valMin) / (valMax - valMin) * (posMax - posMin);
		}
	}

	private void UpdateLimitsText()
	{
		// Texts use the localization culture current at the last value or limit change; a culture
		// change alone does not refresh them.
		ErrorMinValueText = !double.IsNaN(ErrorMinValue) ? ErrorMinValue.ToString(LocalizeDictionary.Instance.Culture) : null;
		ErrorMaxValueText = !double.IsNaN(ErrorMaxValue) ? ErrorMaxValue.ToString(LocalizeDictionary.Instance.Culture) : null;

		WarningMinValueText = !double.IsNaN(WarningMinValue) ? WarningMinValue.ToString(LocalizeDictionary.Instance.Culture) : null;
		WarningMaxValueText = !double.IsNaN(WarningMaxValue) ? WarningMaxValue.ToString(LocalizeDictionary.Instance.Culture) : null;

		NominalValueText = !double.IsNaN(NominalValue) ? NominalValue.ToString(LocalizeDictionary.Instance.Culture) : null;
	}

	private void UpdateValueText()
	{
		// A NaN value gives null text unless UserInterface.ShowComputedNaNValues is set; a null
		// ValueFormat falls back to the general number format.
		ValueText = !double.IsNaN(Value) || UserInterface.ShowComputedNaNValues ? Value.ToString(ValueFormat, LocalizeDictionary.Instance.Culture) : null;
	}

	#endregion //Methods
}
