using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace CALREFEN.Math.Calculation.Formula
{
	/// <summary>
	/// Formats the input values into an output text.
	/// </summary>
	[CalculationAttribute("FormatText", "Other")]
	public class FormatTextCalculation : CalculationBase
	{
		/// <summary>
		/// Regex to extract the placeholders and the text within a format string.
		/// </summary>
		private static readonly Regex FormatStringRegex = new Regex(@"[{][{]|[^{]|[{](?<Index>\w+)(?<Alignment>[,][-]?\d+)?(?<Format>[:]([}][}]|[^}])+)?[}]");

		/// <summary>
		/// Detect decimal or hexadecimal format strings.
		/// </summary>
		private static readonly Regex DecimalOrHexFormatRegex = new Regex(@"^[:][dDxX]\d*$");

		/// <summary>
		/// Connects indices in format string to input label indices.
		/// </summary>
		private List<string> _indices = new List<string>();

		/// <summary>
		/// Connects indices in format string to format arguments.
		/// </summary>
		private List<string> _formats = new List<string>();

		/// <summary>
		/// Format string where all custom descriptions are removed.
		/// </summary>
		private string _internalFormatString = string.Empty;

		/// <summary>
		/// The format string defining the output text.
		/// </summary>
		[CALREFEN.Composables.Property("FormatString", "FormatString", "Format", "The format string defining the output text.", "{a},{b}")]
		public string FormatString { get; set; }

		/// <inheritdoc />
		protected override bool OnInit()
		{
			return true;
		}

		/// <inheritdoc />
		protected override void OnDeInit()
		{ }

		/// <inheritdoc />
		protected override ModelCheckResult[] OnRefresh()
		{
			
			// A null FormatString is treated as empty, which leads to the no-inputs error below.
			MatchCollection formatMatches = FormatStringRegex.Matches(FormatString ?? string.Empty);
			_indices = new List<string>();
			_formats = new List<string>();
			_internalFormatString = string.Empty;

			foreach (Match match in formatMatches)
			{
				string index = match.Groups["Index"].Value ?? string.Empty;

				if (string.IsNullOrEmpty(index))
				{
					_internalFormatString += match.Value;
				}
				else
				{
					string alignment = match.Groups["Alignment"].Value ?? string.Empty;
					string format = match.Groups["Format"].Value ?? string.Empty;
					// Each named placeholder is renumbered to its position, so "{a},{b}" becomes
					// "{0},{1}". A repeated name gets its own slot each time.
					_internalFormatString += "{" + _indices.Count + alignment + format + "}";
					_indices.Add(index);
					_formats.Add(format);
				}
			}

			// ToList takes a snapshot so that inputs can be removed while iterating.
			foreach (var input in Inputs.ToList())
			{
				if (!_indices.Contains(input.ResultLabel))
				{
					RemoveInput(input.ResultLabel);
				}
			}

			foreach (var index in _indices)
			{
				// Repeated names call AddInput again with the same label. The placeholders still
				// read the same input value.
				AddInput(index, ResultType.Double, ResultType.Text);
			}
			
			// With no placeholders, the Text output is removed and an error is reported instead.
			if (!_indices.Any())
			{
				RemoveOutput("Text");
				return new[] { CreateRefreshResult("FormatTextCalculation_Error_NoInputsDefined", "FormatString", ModelCheckResultType.Error) };
			}
			
			AddOutput("Text", ResultType.Text);

			return null;
		}

		/// <inheritdoc />
		protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
		{
			var results = new ResultCollection();
			
			if (Outputs[0].IsEnabled)
			{
				// The data order follows _indices, which matches the renumbered placeholders in
				// _internalFormatString.
				object[] data = _indices.Select(x => inputs[Inputs[x].Output.ResultID].Value).ToArray();

				for (int i = 0; i < _formats.Count; i++)
				{
					if (data[i] is double z)
					{
						if (DecimalOrHexFormatRegex.IsMatch(_formats[i]))
						{
							// Decimal and hex formats throw on double, so the value is rounded to
							// long first. For example, 2.5 becomes 3 and -2.5 becomes -3.
							data[i] = (long) System.Math.Round(z, MidpointRounding.AwayFromZero);
						}
					}
				}

				// The invariant culture keeps decimal separators independent of machine settings.
				string text = string.Format(CultureInfo.InvariantCulture, _internalFormatString, data);
				var outputResult = GetInputToDeriveResultsFrom(inputs).CreateStringResult(Outputs[0].Output, text);
				results.Add(outputResult);
			}

			return results;
		}
	}
}
