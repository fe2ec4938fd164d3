using CALREFEN.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALREFEN.Math.Calculation.Formula
{
	/// <summary>
	/// Calculates the outputs from a formula of the inputs.
	/// </summary>
	[CalculationAttribute("Formula", "Other")]
	public class FormulaCalculation : CalculationBase
	{
		private FormulaCalculatorFactory _factory;
		private IFormulaCalculator _calculator;

		/// <summary>
		/// The formula to calculate.
		/// </summary>
		[CALREFEN.Composables.Property("Formula", "Formula", "Formula", "The formula to calculate.", "a+b")]
		public string Formula { get; set; }

		/// <inheritdoc />
		protected override bool OnInit()
		{
			// The factory is created per calculation in OnInit, and OnRefresh relies on it
			// existing.
			_factory = new FormulaCalculatorFactory();
			return true;
		}

		/// <inheritdoc />
		protected override void OnDeInit()
		{
			_calculator = null;
			_factory = null;
		}

		/// <inheritdoc />
		/// <remarks>
		/// Changes to <seealso cref="CalculationBase.Inputs"/> or <seealso cref="CalculationBase.Outputs"/> should only happen here, 
		/// otherwise UI-thread racing conditions might cause unexpected exceptions.
		/// The race condition already happens when using the method-body or <seealso cref="OnInit"/> and might occur while changing 
		/// settings in the UI.
		/// </remarks>
		protected override ModelCheckResult[] OnRefresh()
		{
			// this should always work after the first run;
			// we make 2 runs just to be sure
			for (var run = 0; run < 2; run++)
			{
				// for each formula refresh check if reset is required
				var curCalcFormula = _factory.CreateFormulaCalculator(GetDescription());

				// Remove not required existing inputs
				var toDelete = new List<string>();
				// A fresh list is built and removals happen after the loop, so Inputs is not
				// changed while it is enumerated.
				foreach (var curInput in Inputs)
				{
					if (curCalcFormula.Inputs[curInput.ResultLabel] == null)
					{
						toDelete.Add(curInput.ResultLabel);
					}
				}

				foreach (var res in toDelete)
				{
					RemoveInput(res);
				}

				// Add missing inputs
				foreach (var curInput in curCalcFormula.Inputs)
				{
					if (Inputs[curInput.Name] == null)
					{
						// Formula inputs accept either a double or a spectrum.
						AddInput(curInput.Name, ResultType.Double, ResultType.Spectrum);
					}
				}

				// Remove not required existing outputs
				toDelete = new List<string>();
				foreach (var curOutput in Outputs)
				{
					var found = curCalcFormula.Outputs[curOutput.Output.ResultLabel];
					if (found != null)
					{
						// An output whose result type changed is removed here and added again
						// below with the new type.
						if (curOutput.Output.ResultType.Equals(found.ResultType))
						{
							continue;
						}
					}

					toDelete.Add(curOutput.Output.ResultLabel);
				}

				foreach (var res in toDelete)
				{
					RemoveOutput(res);
				}
				// Add missing outputs
				foreach (var curOutput in curCalcFormula.Outputs)
				{
					if (Outputs[curOutput.Name] == null)
					{
						AddOutput(curOutput.Name, curOutput.ResultType, "Formula");
					}
				}

				// The calculator is only kept when parsing succeeded. After a failed parse, the
				// previous calculator stays in _calculator.
				if (_factory.Errors == null && curCalcFormula.Calculator != null)
				{
					_calculator = curCalcFormula.Calculator;
					if (Inputs.Count == 0)
					{
						// An empty input list is reported as a model-check message, but the
						// calculator is still kept.
						return new[] {new ModelCheckResult {Message = "InputResultsPropertyView_NoInputsDefined", Source = CalculationDescription.EncodeModelCheckResultPropertySource(Name, "Formula")}};
					}
					
					return null;
				}
			}

			// when we are here, formula is not correct; inform view!
			
			if (_factory.Errors != null && _factory.Errors.Length > 0)
			{
				// The parser errors are joined into one message and tied to the Formula property.
				return new[] {new ModelCheckResult {IsLocalized = true, Message = string.Join("; ", _factory.Errors), Source = CalculationDescription.EncodeModelCheckResultPropertySource(Name, "Formula")}};
			}

			return null;
		}


		/// <inheritdoc />
		protected override void UpdateCalculationBeforeRefresh(CalculationDescription calculationDescription)
		{
			// basic results
			base.UpdateCalculationBeforeRefresh(calculationDescription);

			if (calculationDescription == null)
			{
				return;
			}

			// additional inputs can be added from other calculations
			foreach (var input in calculationDescription.Inputs)
			{
				// Inputs and outputs from the description are cloned, so the stored description is
				// not shared with this instance.
				Inputs.Add(input.Clone());
			}

			// additional outputs can be added from other calculations
			foreach (var output in calculationDescription.Outputs)
			{
				Outputs.Add(output.Clone());
			}
		}

		/// <inheritdoc />
		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
			// This is checked again at calculation time because OnRefresh does not stop a run when
			// there are no inputs.
			if (Inputs.Count == 0)
			{
				throw new CalculationException("InputResultsPropertyView_NoInputsDefined");
			}

			return _calculator.Calculate(inputs);
		}
	}
}
