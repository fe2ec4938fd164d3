/*
 * Presents one TestDataItem in a list: Update copies the model's texts into lazy localization
 * strings and its numbers and formatted values into notifying properties, while the icon flags and
 * Info are read straight from the model. TestDataListViewModel creates one per item, and Update
 * can be called again to show another model.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using System;

namespace Tool.TestCenter.ViewModel.Generic.Common
{
	public class TestDataListItemViewModel : ListItemViewModelBase<TestDataListViewModel, TestDataListItemViewModel>
	{
		private LazyLocalizationString _header;
		private LazyLocalizationString _category;
		private double _actual;
		private double _nominal;
		private string _formattedNominal;
		private string _formattedActual;
		private string _comparisonOperator;
		private LazyLocalizationString _errorMessage;

		public TestDataItem Model
		{
			get;
			private set;
		}

		public TestDataListItemViewModel(TestDataItem model)
		{
			Update(model);
		}

		/// <summary>
		/// Model must not be null. When the model's ErrorMessage is null, ErrorMessage keeps
		/// whatever it held before, which is null on first construction.
		/// </summary>
		public virtual void Update(TestDataItem model)
		{
			Model = model;
			Header = new LazyLocalizationString(Model.Header);
			Category = new LazyLocalizationString(Model.Category);
			Actual = Model.Actual;
			Nominal = Model.Nominal;
			ComparisonOperator = Model.ComparisonOperator;
			FormattedNominal = Model.FormattedNominal;
			FormattedActual = Model.FormattedActual;

			if (Model.ErrorMessage != null)
			{
				// Text already in encoded localizable form is passed through as is; plain text is
				// converted with ToLocalizableText and cast back to string before wrapping.
				ErrorMessage = new LazyLocalizationString(Model.ErrorMessage.IsEncodedLocalizableText()
					? Model.ErrorMessage
					: (string)Model.ErrorMessage.ToLocalizableText());
			}
		}

		public LazyLocalizationString Header
		{
			get
			{
				return _header;
			}

			set
			{
				if (value == _header)
				{
					return;
				}

				_header = value;

				OnPropertyChanged(nameof(Header));
			}
		}

		public LazyLocalizationString Category
		{
			get
			{
				return _category;
			}

			set
			{
				if (value == _category)
				{
					return;
				}

				_category = value;
				OnPropertyChanged(nameof(Category));
			}
		}

		public double Actual
		{
			get
			{
				return _actual;
			}

			set
			{
				// Changes under 0.0001 are ignored: with Actual at 1.0, setting 1.00005 differs by
				// 0.00005, so nothing changes or notifies. Because the field starts at 0, any
				// first value within 0.0001 of zero is dropped too.
				if (Math.Abs(value - _actual) < 0.0001)
				{
					return;
				}

				_actual = value;
				OnPropertyChanged(nameof(Actual));
			}
		}

		public double Nominal
		{
			get
			{
				return _nominal;
			}

			set
			{
				// Same 0.0001 tolerance as Actual.
				if (Math.Abs(value - _nominal) < 0.0001)
				{
					return;
				}

				_nominal = value;
				OnPropertyChanged(nameof(Nominal));
			}
		}

		public string FormattedNominal
		{
			get
			{
				return _formattedNominal;
			}

			// No equality check, so each assignment raises a notification, even with the same
			// text.
			set
			{
				_formattedNominal = value;
				OnPropertyChanged(nameof(FormattedNominal));
			}
		}
		
		public string FormattedActual
		{
			get
			{
				return _formattedActual;
			}

			set
			{
				_formattedActual = value;
				OnPropertyChanged(nameof(FormattedActual));
			}
		}
		
		public string ComparisonOperator
		{
			get
			{
				return _comparisonOperator;
			}

			set
			{
				_comparisonOperator = value;
				OnPropertyChanged(nameof(ComparisonOperator));
			}
		}

		public LazyLocalizationString ErrorMessage
		{
			get
			{
				return _errorMessage;
			}

			set
			{
				if (_errorMessage == value)
				{
					return;
				}

				_errorMessage = value;
				OnPropertyChanged(nameof(ErrorMessage));
			}
		}

		/// <summary>
		/// Read straight from Model with no setter; Update raises no notification for this,
		/// ShowErrorIcon, ShowWarningIcon or Info.
		/// </summary>
		public bool ShowSuccessIcon
		{
			get
			{
				return Model.ShowSuccessIcon;
			}
		}

		public bool ShowErrorIcon
		{
			get
			{
				return Model.ShowErrorIcon;
			}
		}

		public bool ShowWarningIcon
		{
			get
			{
				return Model.ShowWarningIcon;
			}
		}

		public string Info
		{
			get
			{
				return Model.Info;
			}
		}
	}
}
