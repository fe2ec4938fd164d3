/*
 * Base class for product setup steps, holding the providers, product definition, outputs cache and
 * dialog host that derived steps pass in. The Invoke methods broadcast a notification to every
 * step in the owning List, including the caller, by calling overridable hooks that do nothing by
 * default.
 */
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Control;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Base;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
    public abstract class ProductPageStepViewModelBase : StepsItemViewModel
    {
        public IConfigurationProvider ConfigurationProvider { get; }
        public IProductDefinition ProductDefinition { get; }
        public AvailableOutputsCache OutputsCache { get; }
        public MessageDialogHostViewModel DialogHost { get; }

        protected ProductPageStepViewModelBase(IConfigurationProvider configurationProvider, IProductDefinition productDefinition, AvailableOutputsCache outputsCache, MessageDialogHostViewModel dialogHost)
        {
            ConfigurationProvider = configurationProvider;
            ProductDefinition = productDefinition;
            OutputsCache = outputsCache;
            DialogHost = dialogHost;
        }

        protected virtual void OnMeasurementSystemChanged() { }
        public void InvokeMeasurementSystemChanged()
        {
            // Does nothing while the step is not yet in a list or the list has no items.
            if (List?.Items == null)
                return;

            // Cast throws InvalidCastException if any item in the list is not a
            // ProductPageStepViewModelBase.
            foreach (var viewModel in List.Items.Cast<ProductPageStepViewModelBase>())
            {
                viewModel.OnMeasurementSystemChanged();
            }
        }

        protected virtual void OnSequenceResultsChanged() { }
        public void InvokeSequenceResultsChanged()
        {
            if (List?.Items == null)
                return;

            foreach (var viewModel in List.Items.Cast<ProductPageStepViewModelBase>())
                viewModel.OnSequenceResultsChanged();
        }

        /// <summary>
        /// Empty public hooks that derived steps override to react to page-wide changes.
        /// </summary>
        public virtual void OnAvailableResultsChanged() { }
        public virtual void OnEvaluationDescriptionsChanged() { }
        public virtual void OnProductViewsItemsChanged() { }
        public virtual void OnProductViewsItemRenamed(string oldName, string newName) { }

        /// <summary>
        /// Selecting or deselecting a step re-evaluates its commands.
        /// </summary>
        protected override void OnIsSelectedChanged()
        {
            this.UpdateCommands();
        }
    }
}
