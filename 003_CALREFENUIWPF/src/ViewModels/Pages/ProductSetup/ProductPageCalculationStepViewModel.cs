/*
 * Sets up the product page where calculations are added and inspected, working on the current
 * product's CalculationDescriptions collection. The constructor fills the selector with allowed
 * calculation types and, when in process, makes sure a source calculation is present before
 * building the list view model. Adding a calculation goes from the selector callback to a name
 * dialog, then clones the chosen template into the product, refreshes the list, selects the new
 * item, logs the addition and marks the page modified. The model check gathers results from every
 * calculation's details into the page's Warnings and Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Licensing.Condition;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Annotations;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
	/// <summary>
	/// View model representing the page which allows to add and remove calculations.
	/// </summary>
	/// <seealso cref="CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageStepViewModelBase" />
	public class ProductPageCalculationStepViewModel : ProductPageStepViewModelBase
	{
		#region Properties

		public static string[] MultiplexCalculationTypes;

		/// <summary>
		/// Optional callbacks taken from the constructor; they stay null when the caller passes
		/// none.
		/// </summary>
		public Action<ProductPageCalculationStepViewModel, CalculationDescription> PreCalculationRefresh { get; private set; }
		public Action<ProductPageCalculationStepViewModel, CalculationDescription> PostCalculationRefresh { get; private set; }

		public IControlProvider ControlProvider { get; private set; }
		public bool IsInProcess { get; private set; }

		public string[] SourceCalculationTypes { get; set; }
		public string[] ExcludedCalculationTypes { get; set; }

		#endregion

		#region Constructor

		public ProductPageCalculationStepViewModel([NotNull] IConfigurationProvider configurationProvider,
			[NotNull] IControlProvider controlProvider, [NotNull] IProductDefinition productDefinition,
			[NotNull] AvailableOutputsCache outputsCache, [NotNull] MessageDialogHostViewModel dialogHost,
		    bool isInProcess, string[] excludedCalculationTypes,
			Action<ProductPageCalculationStepViewModel, CalculationDescription> preCalculationRefresh = null,
			Action<ProductPageCalculationStepViewModel, CalculationDescription> postCalculationRefresh = null) : base(configurationProvider, productDefinition, outputsCache, dialogHost)
		{
			HeaderKey = "Product_Calculation_StepLabel";
			ControlProvider = controlProvider;
			IsInProcess = isInProcess;
			ExcludedCalculationTypes = excludedCalculationTypes;
			// The excluded types also serve as the source types, so the selector filter below
			// keeps source calculations from being added by hand.
			SourceCalculationTypes = excludedCalculationTypes;
			PostCalculationRefresh = postCalculationRefresh;
			PreCalculationRefresh = preCalculationRefresh;

			// Init calculation selection dialog.
			var calcSelectorVM = new CalculationSelectorViewModel(AddCalculation);
			// Only calculations whose type is not in ExcludedCalculationTypes are offered in the
			// selector; picking one calls AddCalculation(template).
			calcSelectorVM.Update(configurationProvider.GetAvailableCalculations().Where(x => !ExcludedCalculationTypes.Contains(x.CalculationType)).ToArray());

			// Add SourceCalculation it isn't contained in CalculationDescriptions
			if (isInProcess && CalculationDescriptions.All(x => !SourceCalculationTypes.Contains(x.CalculationType)))
			{
				// Requires at least one source type and an available calculation of
				// SourceCalculationTypes[0]; otherwise the indexing or First throws here.
				CalculationDescriptions.Insert(0, configurationProvider.GetAvailableCalculations().First(x => x.CalculationType == SourceCalculationTypes[0]));

				// If a source calculation is missing by default the page is modified.
				// This is important because if the not ExtenedErrorHandling is fired the not modified page will be send in the completedEvent and therefore the sourceCalculation will be missing.
				SetIsModified();
			}

			// Init calculation list.
			Calculations = new CalculationListViewModel(this) { AddItemDetails = calcSelectorVM };
			// The list must be built after the source calculation is inserted so that it appears
			// as the first item.
			Calculations.Update(CalculationDescriptions);

			// Select the first calculation.
			Calculations.SelectedRegularOrCommandItem = Calculations.Items == null ? Calculations.AddItemModel : Calculations.Items.FirstOrDefault();
		}

		#endregion

		#region Calculation Property Handling

		/// <summary>
		/// Gets the calculation descriptions of the current product.
		/// </summary>
		public CalculationDescriptionCollection CalculationDescriptions => ProductDefinition.Current.CalculationSetting.CalculationDescriptions;

		public CalculationListViewModel Calculations { get; }

		/// <summary>
		/// Combined enumerator for all input definitions.
		/// </summary>
		/// <returns>A combined enumerator for all input definitions.</returns>
		public IEnumerable<InputResultDefinition> EnumerateInputs()
		{
			return CalculationDescriptions.SelectMany(x => x.Inputs);
		}

		/// <summary>
		/// Refreshes the details of the source calculations when the sequence results change.
		/// </summary>
		protected override void OnSequenceResultsChanged()
		{
			// Only items flagged as source calculations are refreshed, because their details
			// depend on the sequence results.
			Calculations.Items.Where(x => x.IsSourceCalculation).ForEach(x => x.Details.Refresh());
		}

		#endregion

		#region Helper Methods

		public override void OnAvailableResultsChanged()
		{
			// Version is bumped before each list item re-reads its state.
			Version++;
			Update();
		}

		public void Update()
		{
			if (Calculations.Items != null)
			{
				foreach (var calc in Calculations.Items)
				{
					calc.Update();
				}
			}
		}

		public override void PerformModelCheck()
		{
			var checkResults = new List<ModelCheckResult>();
			// The items are copied into an array first, and both loops below run over that copy.
			CalculationListItemViewModel[] calculations = Calculations.Items?.ToArrayLocked();
			if (calculations != null)
			{
				// Every item is checked first, so that the details read afterwards carry current
				// results.
				foreach (var calc in calculations)
				{
					calc.PerformModelCheck();
				}
				foreach (var calc in calculations.Select(x => x.Details).ToArray())
				{
					if (calc.ModelCheckResult != null)
					{
						checkResults.Add(calc.ModelCheckResult.Model);
					}
					if (calc.PropertyEditor.Properties != null)
					{
						checkResults.AddRange(calc.PropertyEditor.Properties.Where(x => x.ModelCheckResult != null).Select(x => x.ModelCheckResult.Model));
                    }
					// Multiplexed details hold their input results in InputModelCheckResult and
					// InputRows instead of in Inputs, so the two kinds are collected separately.
					if (calc is MultiplexedCalculationDetailsViewModel mcd)
					{
						if (mcd.InputModelCheckResult != null)
						{
							checkResults.Add(mcd.InputModelCheckResult.Model);
						}
						if (mcd.InputRows != null)
						{
							checkResults.AddRange(mcd.InputRows.Items.OfType<InputResultRowViewModel>().Where(x => x.ModelCheckResult != null).Select(x => x.ModelCheckResult.Model));
						}
					}
					else if (calc.Inputs?.Items != null)
					{
						checkResults.AddRange(calc.Inputs.Items.Where(x => x.ModelCheckResult != null).Select(x => x.ModelCheckResult.Model));
					}
				}
			}

			// An empty selection becomes null rather than an empty array; for example, two
			// warnings and no errors give a two-element Warnings array and a null Errors.
			Warnings = checkResults.Where(x => x.Type == ModelCheckResultType.Warning).ToArray() is { Length: > 0 } warnArray ? warnArray : null;
			Errors = checkResults.Where(x => x.Type == ModelCheckResultType.Error).ToArray() is { Length: > 0 } errArray ? errArray : null;
		}

		#endregion

		#region Add Calculation Dialog

		private void AddCalculation(CalculationDescription template)
		{
			// The suggested name is localized from the template's calculation name, and the
			// existing calculation names are passed along with it.
			DialogHost.ShowAddNewNameInputDialog(
				MessageDialogCommonSymbol.New,
				"Add Calculation".Localize(),
				"Please enter a name for the new Calculation:".Localize(),
				name => AddCalculation(name, template),
				("Product_Calculation_" + template.CalculationName + "_Name").Localize(),
				CalculationDescriptions.Select(x => x.CalculationName));
		}

		private void AddCalculation(string name, CalculationDescription template)
		{
			try
			{
				// The product receives a clone, so the template object from the selector is not
				// put into the product itself.
				var calculation = template.Clone();
				calculation.CalculationName = name;
				CalculationDescriptions.Add(calculation);
				Calculations.Update(CalculationDescriptions);
				// The new item is found by name, which relies on the new name differing from the
				// existing calculation names.
				Calculations.SelectedItem = Calculations.Items.First(x => x.Model.Select(y => y.CalculationName).Contains(calculation.CalculationName));
				Calculations.SelectedItem.Details.Refresh();
				// The log path is the localized page header plus the new name, and the logged type
				// is built from the CalculationType, not the CalculationName.
				ProductDefinition.LogAddItem(new[] { (string)HeaderKey.ToLocalizableText(), name }, ("Product_Calculation_" + template.CalculationType + "_Name").ToLocalizableText(), Calculations.SelectedItem.GetIndex());
				SetIsModified();
			}
			catch (Exception ex)
			{
				// If any step above throws, the error is logged and shown in a dialog, and
				// SetIsModified is not reached.
				Logger.Error(ex);
				DialogHost.ShowDialog(MessageDialogStyle.Error, "Add Calculation failed".Localize(), ex.GetLocalizableMessage().ToString(), new MessageDialogButtonViewModel("OK".ToLocalizableText()));
			}
		}

		#endregion
	}
}
