/*
 * Shows a group of calculation descriptions that share one calculation type and name as a single
 * details view, with each description fed by a different input result. Choosing inputs adds or
 * removes clones of the first description in both this group and the step's description list. The
 * group is then reordered by where each input appears in the outputs cache, and the input rows are
 * rebuilt. Choosing outputs sets IsEnabled on the matching output of every description, and keeps
 * one column per output enabled on any description. Columns, rows and commands are created lazily
 * on the first UpdatePropertiesInputsAndOutputs call.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Dialogs;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Extensions;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep
{
	public class MultiplexedCalculationDetailsViewModel : CalculationDetailsViewModel
	{
		private ModelCheckResultViewModel _inputModelCheckResult;
		/// <summary>
		/// Set while UpdatePropertiesInputsAndOutputs replays the output selection. It blocks
		/// re-entry there and stops OnSelectedOutputResultsChanged from marking the step modified
		/// or refreshing.
		/// </summary>
		private bool _updatingPropertiesInputsAndOutputs;

		public UIObservableCollection<OutputColumnViewModel> OutputColumns { get; private set; }

		public InputRowsViewModel InputRows { get; private set; }

		public RelayCommand SelectInputsCommand { get; private set; }

		private void SelectInputs()
		{
			// Coordinate results are offered only when the first input accepts them. Inputs
			// already assigned across the group are preselected, and a description without an
			// input contributes nothing.
			var inputTypes = Model[0].Inputs[0].InputTypes;
			var coord = AvailableOutputs;
			var selected = Model.Select(x => x.Inputs[0].Output).Where(x => x != null).ToList();
			var dialog = new SelectOutputResultDialogViewModel("MultiplexedCalculationSelectInput".Localize(), true, inputTypes.Contains(ResultType.Coordinates), Step.DialogHost, coord, selected, Step.OutputsCache, OnSelectedInputResultsChanged);
			Step.DialogHost.ShowDialog(dialog);
		}

		private void OnSelectedInputResultsChanged(List<ResultDescription> oldSelectedResults, List<ResultDescription> newSelectedResults)
		{
			// An empty selection collapses the group to one description and swaps the first for a
			// fresh clone at the same step-list index, which drops its input.
			if (newSelectedResults.Count == 0)
			{
				while (Model.Count > 1)
				{
					Step.CalculationDescriptions.Remove(Model[Model.Count - 1]);
					Model.RemoveAt(Model.Count - 1);
				}

				var calculation = CreateNewCalculation();
				var index = Step.CalculationDescriptions.IndexOf(Model[0]);
				Step.CalculationDescriptions[index] = Model[0] = calculation;
			}
			else
			{
				var selected = newSelectedResults.Except(oldSelectedResults).ToList();
				// New descriptions go right after the group's last one, so the group is assumed to
				// be contiguous in the step list. The index is never advanced, so each insert
				// lands before the previous one; UpdateModelsOrder fixes the order afterwards.
				var index = Step.CalculationDescriptions.IndexOf(Model[0]) + Model.Count;
				foreach (var result in selected)
				{
					// If the first description has no input yet, it takes the first new result
					// instead of being cloned. For example, with [A with no input] and a selection
					// of r1 and r2, A gets r1 and a clone B gets r2.
					var calculation = Model[0].Inputs[0].Output != null ? CreateNewCalculation() : Model[0];
					if (Model[0].Inputs[0].Output != null)
					{
						Step.CalculationDescriptions.Insert(index, calculation);
						Model.Add(calculation);
					}

					calculation.Inputs[0].Output = result;
					// A newly added description enables every output that already has a column, so
					// its row shows the same columns as the others.
					foreach (var outputColumn in OutputColumns)
					{
						var output = calculation.Outputs.FirstOrDefault(x => Matching(x.Output, outputColumn.Model));
						if (output != null)
						{
							output.IsEnabled = true;
						}
					}
				}

				var deselected = oldSelectedResults.Except(newSelectedResults).ToList();
				foreach (var result in deselected)
				{
					var calculation = Model.First(x => x.Inputs[0].Output.ResultID == result.ResultID);
					Step.CalculationDescriptions.Remove(calculation);
					Model.Remove(calculation);
				}
			}

			UpdateModelsOrder();
			Step.SetIsModified();
			Refresh();
		}

		private CalculationDescription CreateNewCalculation()
		{
			// Clones the configured template with the group's calculation type, gives it the
			// group's name, and replaces it with the description refreshed for the current product
			// ID.
			var calculation = Step.ConfigurationProvider.GetAvailableCalculations().First(x => x.CalculationType == Model[0].CalculationType).Clone();
			calculation.CalculationName = Model[0].CalculationName;
			calculation = Step.ConfigurationProvider.RefreshDescription(calculation, Step.ProductDefinition.Description.ProductID.ToString()).UpdatedDescription;
			return calculation;
		}

		public RelayCommand SelectOutputsCommand { get; private set; }

		private void SelectOutputs()
		{
			// Coordinate outputs cannot be chosen. An output is preselected when its index is
			// enabled on any description; this relies on every description listing its outputs in
			// the same order as the first.
			var enabled = Model[0].Outputs.Where(x => x.OutputType != ResultType.Coordinates).Select(x => x.Output).ToList();
			var selected = Model[0].Outputs.Select((x, i) => i).Where(i => Model.Any(x => x.Outputs[i].IsEnabled)).Select(i => Model[0].Outputs[i].Output).ToList();
			var dialog = new SelectOutputResultDialogViewModel("Select output results".Localize(), true, false, Step.DialogHost, enabled, selected, null, OnSelectedOutputResultsChanged);
			Step.DialogHost.ShowDialog(dialog);
		}

		private bool CanSelectOutputs()
		{
			return Model[0].Outputs.Any(x => x.OutputType != ResultType.Coordinates);
		}

		private void OnSelectedOutputResultsChanged(List<ResultDescription> oldSelectedResults, List<ResultDescription> newSelectedResults)
		{
			var selected = OutputColumns.Select(x => x.Model).ToList();
			foreach (var result in newSelectedResults.Where(r => !selected.Any(x => Matching(x, r))).ToList())
			{
				// A new column goes after the existing columns for outputs that precede it in the
				// first description. For example, with outputs [X,Y,Z] and columns [X,Z], adding Y
				// counts one earlier column and inserts at 1, giving [X,Y,Z].
				var insertIndex = Model[0].Outputs.TakeWhile(output => !Matching(output.Output, result)).Count(output => OutputColumns.Any(x => Matching(x.Model, output.Output)));
				OutputColumns.Insert(insertIndex, new OutputColumnViewModel(result, this));
				foreach (var calculation in Model)
				{
					// Adding a column enables that output on every description, and First expects
					// each description to have it.
					calculation.Outputs.First(x => Matching(x.Output, result)).IsEnabled = true;
				}
			}

			// Removing a column disables the output wherever it exists; descriptions without it
			// are skipped.
			foreach (var result in selected.Where(r => !newSelectedResults.Any(x => Matching(x, r))).ToList())
			{
				var outputColumn = OutputColumns.First(x => Matching(x.Model, result));
				OutputColumns.Remove(outputColumn);
				foreach (var calculation in Model)
				{
					var output = calculation.Outputs.FirstOrDefault(x => Matching(x.Output, result));
					if (output != null)
					{
						output.IsEnabled = false;
					}
				}
			}

			if (!_updatingPropertiesInputsAndOutputs)
			{
				Step.SetIsModified();
				Refresh();
			}
		}

		/// <summary>
		/// Results are compared by category and label rather than ID, so the same output on cloned
		/// descriptions counts as equal.
		/// </summary>
		private static bool Matching(ResultDescription l, ResultDescription r)
		{
			return l.ResultCategory == r.ResultCategory && l.ResultLabel == r.ResultLabel;
		}

		public ModelCheckResultViewModel InputModelCheckResult
		{
			get => _inputModelCheckResult;
			set { if (ReferenceEquals(value, _inputModelCheckResult)) { return; } _inputModelCheckResult = value; OnPropertyChanged(); }
		}

		public MultiplexedCalculationDetailsViewModel(List<CalculationDescription> model, CalculationListItemViewModel parent, ProductPageCalculationStepViewModel step) : base(model, parent, step)
		{
		}

		private void Init()
		{
			// The group shows columns and rows instead of the base class's input and output lists.
			Inputs = null;
			Outputs = null;

			OutputColumns = new UIObservableCollection<OutputColumnViewModel>(Model[0].Outputs.Where((x, i) => Model.Any(y => y.Outputs[i].IsEnabled)).Select(x => new OutputColumnViewModel(x.Output, this)));
			InputRows = new InputRowsViewModel(this, Step.OutputsCache);
			SelectInputsCommand = new RelayCommand(SelectInputs);
			SelectOutputsCommand = new RelayCommand(SelectOutputs, CanSelectOutputs);
		}

		/// <summary>
		/// Each input row is refreshed with a clone of its cached result, found by result ID. The
		/// row's model is then written back as its calculation's input; rows whose ID is not cached
		/// are left as they are.
		/// </summary>
		public override void Update()
		{
			if (InputRows != null && InputRows.HasItems)
			{
				foreach (var row in InputRows.Items.OfType<InputResultRowViewModel>())
				{
					if (Step.OutputsCache.AvailableOutputsMap.TryGetValue(row.Model.ResultID, out var output))
					{
						row.Update(output.Output.Clone());
						row.Calculation.Inputs[0].Output = row.Model;
					}
				}
			}
		}

		/// <summary>
		/// Sorts the group by the position of each input's result ID in AllOutputs, with unknown
		/// IDs last; OrderBy keeps ties in their current order. The sorted list is written back
		/// from the group's lowest step-list index, so the group must be contiguous there.
		/// </summary>
		public void UpdateModelsOrder()
		{
			if (Model[0].Inputs[0].Output == null)
			{
				return;
			}

			var firstIndex = Model.Min(Step.CalculationDescriptions.IndexOf);
			var allOutputResults = AllOutputs.Select(x => x.ResultID).ToList();
			var ordered = Model.OrderBy(x => allOutputResults.Contains(x.Inputs[0].Output.ResultID) ? allOutputResults.IndexOf(x.Inputs[0].Output.ResultID) : int.MaxValue).ToList();
			for (var i = 0; i < Model.Count; ++i)
			{
				Step.CalculationDescriptions[firstIndex + i] = ordered[i];
				Model[i] = ordered[i];
			}

			UpdateInputRows();
		}

		protected override void UpdatePropertiesInputsAndOutputs(ModelCheckResult[] modelCheckResults)
		{
			// A call made while the output selection is being replayed returns at once.
			if (_updatingPropertiesInputsAndOutputs)
			{
				return;
			}

			if (InputRows == null)
			{
				Init();
			}

			base.UpdatePropertiesInputsAndOutputs(modelCheckResults);

			_updatingPropertiesInputsAndOutputs = true;
			// Replaying the enabled outputs as a fresh selection adds or removes columns until
			// they match the descriptions.
			var selected = Model[0].Outputs.Select((x, i) => i).Where(i => Model.Any(x => x.Outputs[i].IsEnabled)).Select(i => Model[0].Outputs[i].Output).ToList();

			OnSelectedOutputResultsChanged(null, selected);
			_updatingPropertiesInputsAndOutputs = false;

			UpdateInputRows();
			// Uses the first model-check result whose source is an input result with the same
			// label as the first description's input, or none when no results are given.
			InputModelCheckResult = modelCheckResults != null ? ModelCheckResultViewModel.Create(modelCheckResults.Where(x => CalculationDescription.IsModelCheckResultInputResultSource(x.Source)).FirstOrDefault(x => CalculationDescription.DecodeInputResultLabelFromModelCheckResultSource(x.Source) == Model[0].Inputs[0].ResultLabel), Parent.Select) : null;
		}

		/// <summary>
		/// Starts from the base class's flags, then any input row with an error or warning turns
		/// the matching flag on.
		/// </summary>
		public override void PerformModelCheck(out bool hasErrors, out bool hasWarnings)
		{
			base.PerformModelCheck(out hasErrors, out hasWarnings);
			if (InputRows == null)
			{
				return;
			}

			foreach (var row in InputRows.Items.OfType<InputResultRowViewModel>())
			{
				row.PerformModelCheck();
				hasErrors = hasErrors || (row.ModelCheckResult != null && row.ModelCheckResult.Type == ModelCheckResultType.Error);
				hasWarnings = hasWarnings || (row.ModelCheckResult != null && row.ModelCheckResult.Type == ModelCheckResultType.Warning);
			}
		}

		/// <summary>
		/// Lists every cached output of an accepted type that does not come from this calculation;
		/// UpdateModelsOrder uses it to order the group.
		/// </summary>
		private IEnumerable<ResultDescription> AllOutputs
		{
			get
			{
				var inputTypes = Model[0].Inputs[0].InputTypes;
				return Step.OutputsCache.AllOutputs.Select(x => x.Output).Where(x => x.CalculationName != Model[0].CalculationName && inputTypes.Contains(x.ResultType)).ToList();
			}
		}

		/// <summary>
		/// Same filter as AllOutputs, limited to input and output sources and to the cache's
		/// available outputs; this is the list offered in the input dialog.
		/// </summary>
		private List<ResultDescription> AvailableOutputs
		{
			get
			{
				var inputTypes = Model[0].Inputs[0].InputTypes;
				var sourceTypes = new[] { ResultSourceType.Input, ResultSourceType.Output };
				return Step.OutputsCache.AvailableOutputs.Select(x => x.Output).Where(x => sourceTypes.Contains(x.ResultSourceType) && x.CalculationName != Model[0].CalculationName && inputTypes.Contains(x.ResultType)).ToList();
			}
		}

		private void UpdateInputRows()
		{
			var models = Model.Where(x => x.Inputs[0].Output != null).ToList();
			var inputs = models.Select(x => x.Inputs[0].Output).ToList();
			// Rows are rebuilt only when the sequence of input results differs from the rows'
			// current models.
			if (!InputRows.ResultItems.Select(x => x.Model).SequenceEqual(inputs))
			{
				InputRows.Rebuild(inputs);
			}

			var columnResults = OutputColumns.Select(x => x.Model).ToList();
			// Index i follows the descriptions and j follows the row items. A category header
			// before a row is updated with that input's calculation name, and j then steps past
			// it.
			for (int i = 0, j = 0; i < models.Count; ++i, ++j)
			{
				var item = InputRows.Items[j];
				if (item is ResultListCategoryItemViewModel resultListCategoryItemViewModel)
				{
					resultListCategoryItemViewModel.Update(inputs[i].CalculationName);
					item = InputRows.Items[++j];
				}
				var row = (InputResultRowViewModel)item;
				row.Update(inputs[i]);
				var details = row.Details;
				// Details whose output no longer has a column are removed, and the row's selection
				// is cleared if it pointed at one of them.
				foreach (var detail in details.Where(x => !columnResults.Any(y => Matching(x.Model.Output, y))).ToList())
				{
					details.Remove(detail);
					if (ReferenceEquals(row.SelectedDetails, detail))
					{
						row.SelectedDetails = null;
					}
				}

				for (int k = 0; k < columnResults.Count; ++k)
				{
					var result = columnResults[k];
					var output = models[i].Outputs.FirstOrDefault(x => Matching(x.Output, result));
					if (output != null)
					{
						// Details are kept in column order. When the k-th detail is missing or
						// does not match column k, a new one is inserted there; otherwise it is
						// updated in place.
						if (k == details.Count || !Matching(details[k].Model.Output, result))
						{
							details.Insert(k, new OutputForInputDetailsViewModel(output, row));
						}
						else
						{
							details[k].Update(output);
						}

						// A toggled column selects this row's detail for it; if several columns
						// are toggled, the last one wins.
						if (OutputColumns[k].IsToggled)
						{
							row.SelectedDetails = details[k];
						}
					}
				}
			}
		}
	}
}
