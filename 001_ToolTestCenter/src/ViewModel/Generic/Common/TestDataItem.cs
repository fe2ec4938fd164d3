/*
 * Plain data record for one test result row, holding texts, nominal and actual values with their
 * formatted forms, and icon flags, which TestDataListItemViewModel reads.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using System;

namespace Tool.TestCenter.ViewModel.Generic.Common
{
	public class TestDataItem : ICloneable<TestDataItem>
	{
		public string Header { get; set; }

		public string Category { get; set; }

		public double Nominal { get; set; } = 0;

		public string FormattedNominal { get; set; }

		public double Actual { get; set; } = 0;

		public string FormattedActual { get; set; }

		public string ComparisonOperator { get; set; }

		public bool ShowErrorIcon { get; set; }

		public bool ShowWarningIcon { get; set; }

		public bool ShowSuccessIcon { get; set; }

		public string Info { get; set; }

		public string ErrorMessage { get; set; }

		/// <summary>
		/// Copies all twelve properties into a new instance; a property added to this class must be
		/// added here as well, and a subclass overriding this method must copy its own properties.
		/// </summary>
		public virtual TestDataItem Clone()
		{
			return new TestDataItem
			{
				Header = Header,
				Category = Category,
				Nominal = Nominal,
				FormattedNominal = FormattedNominal,
				FormattedActual = FormattedActual,
				Actual = Actual,
				ComparisonOperator = ComparisonOperator,
				Info = Info,
				ShowErrorIcon = ShowErrorIcon,
				ShowWarningIcon = ShowWarningIcon,
				ShowSuccessIcon = ShowSuccessIcon,
				ErrorMessage = ErrorMessage
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}

	public class TestDataItemCollection : ComponentCollection<TestDataItem>
	{
	}
}
