/*
 * A list entry whose spectrum is computed from a user-entered formula over other entries of the
 * same list. Setting Formula raises a change notification, selects the entry and starts Calculate
 * on a background task; CalculateCommand runs the same method. Calculate binds each formula input
 * to the item whose VariableName matches the input's label, runs the calculation, stores the
 * result as this entry's Spectrum, then asks the parent to refresh its chart.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.UI;
using CALREFEN.Drawing;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ReferenceHistory;

public class ReferenceCalculationListItemViewModel : ReferenceSpectrumListItemViewModel
{
	private string _formula = null;
	public string Formula
	{
		get => this._formula;
		set
		{
			this._formula = value;
			this.OnPropertyChanged(nameof(this.Formula));
			this.Select();

			// The task is discarded; errors raised by the formula work inside Calculate are shown
			// through the dialog host instead.
			_ = Task.Factory.StartNew(this.Calculate);
		}
	}

	public RelayCommand CalculateCommand
	{get;}

	private void Calculate()
	{
		// A blank formula returns before the chart refresh at the end, so nothing on screen
		// changes.
		if (string.IsNullOrWhiteSpace(this.Formula))
			return;
		try
		{
			FormulaCalculation c = new();
			// DeInit in the finally block pairs with this Init even when the description or
			// calculation step throws.
			c.Init();
			try
			{
				var description = c.GetDescription();
				description.Options["Formula"].Value = this.Formula;
				c.SetDescription(description);
				// The description is read again so that Inputs reflects the formula just set.
				description = c.GetDescription();

				// First throws when no item carries the input's label; the outer catch turns that
				// into an error dialog.
				foreach (var input in description.Inputs)
					input.Output = this.List.Items.First(y => y.VariableName == input.ResultLabel).Spectrum.Info;

				var modelCheckResults = c.SetDescription(description);
				// Only the first model-check message is reported.
				if (modelCheckResults is not null && modelCheckResults.Any())
					throw new Exception(modelCheckResults[0].Message);

				var results = new Math.Calculation.ResultCollection(description.Inputs.Select(x => this.List.Items.First(y => y.VariableName == x.ResultLabel).Spectrum));

				if (c.Calculate(results, System.Threading.CancellationToken.None).FirstOrDefault() is Math.Calculation.IResult result)
				{
					if (result is Math.Calculation.ISpectrumResult spectrumResult)
						this.Spectrum = spectrumResult;
					else if (result is Math.Calculation.IDoubleResult doubleResult)
					{
						// A scalar result becomes a constant two-point spectrum, pairing the value
						// with the points 380 and 2150.
						Math.Calculation.SpectrumResult calculatedSpectrumResult = new(new Spectrum(new double[] {doubleResult.Value, doubleResult.Value}, new double[] {380, 2150}));
						this.Spectrum = calculatedSpectrumResult;
					}
				}
			}
			finally
			{
				c.DeInit();
			}
		}
		catch (Exception ex)
		{
			this.List.Parent.DialogHost.ShowDialog(MessageDialogStyle.Message, "ReferenceHistoryPage_CalculateErrorDialog_Caption".ToLocalizableText(), new LocalizableText("ReferenceHistoryPage_CalculateErrorDialog_Message {0}", ex.GetLocalizableMessage()), new MessageDialogButtonViewModel("OK".Localize(), isDefault: true, isCancel: true));
		}
		// Runs after both success and failure so the chart shows this entry's current spectrum.
		this.List.Parent.ReferenceSpectra_SelectedItemsChanged(null, null);
	}

	/// <summary>
	/// The base receives no spectrum and the given index.
	/// </summary>
	public ReferenceCalculationListItemViewModel(int i): base(null, i)
	{
		this.CalculateCommand = new (this.Calculate);
	}
}
