/*
 * Combines six separate providers behind one configuration interface and forwards each call to the
 * matching one: application configuration, product, calculation, equipment parameter or view
 * template. Product definitions returned from it pass through CheckCalculation. That step rewrites
 * each stored calculation so its category, importance and option metadata follow the calculation
 * of the same type that the calculation provider currently offers. ProductsChanged from the
 * product provider is re-raised from this class. Several product members are virtual so derived
 * providers can change how definitions are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Configuration
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        public ConfigurationProvider(IApplicationConfigurationProvider applicationConfigurationProvider,
           IEquipmentParameterProvider parameterProvider,
           IProductProvider productProvider,
           IProductProvider internalProductsProvider,
           ICalculationProvider calculationProvider,
           IViewTemplateProvider viewTemplateProvider)
        {
            ApplicationConfigurationProvider = applicationConfigurationProvider;
            ParameterProvider = parameterProvider;
            ProductProvider = productProvider;
            InternalProductsProvider = internalProductsProvider;
            // With a null product provider no handler is attached, and ProductsChanged on this
            // class is never raised.
            if (ProductProvider != null)
                ProductProvider.ProductsChanged += (s, a) =>
                {
                    // Re-raised with the original sender and arguments, not with this provider as
                    // sender.
                    ProductsChanged?.Invoke(s, a);
                };
            CalculationProvider = calculationProvider;
            ViewTemplateProvider = viewTemplateProvider;
        }

        public IApplicationConfigurationProvider ApplicationConfigurationProvider { get; }
        public IProductProvider ProductProvider { get; }
        public IProductProvider InternalProductsProvider { get; }
        public ICalculationProvider CalculationProvider { get; }
        public IViewTemplateProvider ViewTemplateProvider { get; }
        public IEquipmentParameterProvider ParameterProvider { get; }

        #region IApplicationConfigurationProvider members

        public ConfigurationSection GetApplicationConfiguration()
        {
            return ApplicationConfigurationProvider.GetApplicationConfiguration();
        }

        public void SetApplicationConfiguration(ConfigurationSection configuration)
        {
            ApplicationConfigurationProvider.SetApplicationConfiguration(configuration);
        }

        public void SaveApplicationConfiguration()
        {
            ApplicationConfigurationProvider.SaveApplicationConfiguration();
        }

        #endregion IApplicationConfigurationProvider members

        #region IProductConfigurationProvider members

        public IEnumerable<IProductDescription> GetDescriptions()
        {
            return ProductProvider.GetDescriptions();
        }

        public virtual IProductDefinition GetDefinition(IProductDescription description)
        {
            // Any exception from loading the definition or from CheckCalculation is swallowed, and
            // null is returned. GetClonedDefinition and GetClonedTemplateDefinition do not catch,
            // so their exceptions reach the caller.
            try
            {
                return CheckCalculation(ProductProvider.GetDefinition(description));
            }
            catch (Exception)
            {
                // Ignored
            }

            return null;
        }

        public Data.ResultGraphData GetResultGraphData(IProductDescription description)
        {
            return ProductProvider.GetResultGraphData(description);
        }

        public virtual IProductDefinition GetClonedDefinition(IProductDescription description)
        {
            // The clone is adjusted in place by CheckCalculation before it is returned.
            return CheckCalculation(ProductProvider.GetClonedDefinition(description));
        }

        public virtual IEnumerable<IProductDescription> GetTemplateDescriptions()
        {
            // Template descriptions are returned unchecked; only the definitions cloned from them
            // go through CheckCalculation.
            return ProductProvider.GetTemplateDescriptions();
        }

        public virtual IProductDefinition GetClonedTemplateDefinition(IProductDescription description)
        {
            return CheckCalculation(ProductProvider.GetClonedTemplateDefinition(description));
        }

        public void Delete(IProductDescription description)
        {
            ProductProvider.Delete(description);
        }

        public void Add(IProductDefinition product)
        {
            ProductProvider.Add(product);
        }

        public void Update(IProductDefinition product)
        {
            ProductProvider.Update(product);
        }

        /// <summary>
        /// Does nothing in this class; only an override gives it an effect.
        /// </summary>
        public virtual void UpdateProduct(IProductDefinition product)
        {
            // convenient method for derived classes
        }

        public virtual IProductDescription UpdateCompatibility(IProductDescription description)
        {
            return ProductProvider.UpdateCompatibility(description);
        }
        #endregion IProductConfigurationProvider members

        public event EventHandler ProductsChanged;

        public CalculationDescriptionCollection GetAvailableCalculations()
        {
            // Not cached here, so each CheckCalculation call queries the calculation provider
            // again.
            return CalculationProvider.GetAvailableCalculations();
        }

        public CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription, string idCacheId)
        {
            return CalculationProvider.RefreshDescription(calculationDescription, idCacheId);
        }

        #region IEquipmentParameterProvider members
        public SystemEquipmentParameter GetSystemEquipmentParameter()
        {
            return ParameterProvider.GetSystemEquipmentParameter();
        }

        public void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter)
        {
            ParameterProvider.SetSystemEquipmentParameter(systemEquipmentParameter);
        }

        public void InitializeDevice(string processControllerName, string deviceName, bool throwException)
        {
            ParameterProvider.InitializeDevice(processControllerName, deviceName, throwException);
        }

        public void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp)
        {

            ParameterProvider.DeinitializeDevice(processControllerName, deviceName, mayTurnOffLamp);
        }

        public void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName)
        {
            ParameterProvider.ChangeDeviceProfile(processControllerName, deviceName, profileName);
        }

        public bool SupportsAutomaticReferenceMeasurement(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            return ParameterProvider.SupportsAutomaticReferenceMeasurement(processControllerName, measurementUnitName, referenceMeasurementType);
        }

        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string processControllerName, string[] measurementUnitNames)
        {
            return ParameterProvider.GetSupportedReferenceMeasurementTypes(processControllerName, measurementUnitNames);
        }

        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes2( string processControllerName, Guid sourceId)
        {
            return ParameterProvider.GetSupportedReferenceMeasurementTypes2(processControllerName, sourceId);
        }

        public bool CanResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            return ParameterProvider.CanResetLampHours(processControllerName, measurementUnitName, lampId);
        }

        public void ResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            ParameterProvider.ResetLampHours(processControllerName, measurementUnitName, lampId);
        }
        #endregion IEquipmentParameterProvider members

        /// <summary>
        /// Sets defaults values like <see cref="Math.Calculation.CalculationCategory"/> and
        /// <see cref="CalculationOption"/>s to values of the available calculation.
        /// </summary>
        /// <param name="definition">The <see cref="IProductDefinition"/>to set the defaults in.</param>
        /// <returns>The changed <see cref="IProductDefinition"/></returns>
        protected IProductDefinition CheckCalculation(IProductDefinition definition)
        {
            // Only the calculations of the Current setting are checked. The definition is modified
            // in place and the same instance is returned.
            var productCalculations = definition.Current.CalculationSetting.CalculationDescriptions;
            var availableCalculations = GetAvailableCalculations();
            foreach (var calculation in productCalculations)
                Check(calculation, availableCalculations);

            return definition;
        }

        private static void Check(CalculationDescription calculation, CalculationDescriptionCollection availableCalculations)
        {
            // SingleOrDefault throws InvalidOperationException if two available calculations share
            // a CalculationType. A type that is not offered leaves the stored calculation
            // untouched.
            var baseCalculation = availableCalculations.SingleOrDefault(x => x.CalculationType == calculation.CalculationType);

            if (baseCalculation == null)
                return;

            // The stored category and importance are overwritten with the available calculation's
            // values.
            calculation.CalculationCategory = baseCalculation.CalculationCategory;
            calculation.Importance = baseCalculation.Importance;

            // Stored options are tracked by name, and each option matched to an installed one is
            // removed from the list below. The options left in it are removed after the loop.
            var optionsLeftToIntegrate = calculation.Options.Select(x => x.Name).ToList();

            foreach (var baseCalculationOption in baseCalculation.Options)
            {
                // The Options indexer is looked up by name. The code relies on it yielding null
                // for an absent name, which selects the add branch.
                var calculationOption = calculation.Options[baseCalculationOption.Name];
                if (calculationOption == null)
                    calculation.Options.Add(baseCalculationOption.Clone());
                else
                {
                    // Only category, display name, description and type are taken from the
                    // available option. Any other state of the stored option stays as it was, and
                    // ChangeType is used only when the types differ.
                    calculationOption.Category = baseCalculationOption.Category;
                    calculationOption.DisplayName = baseCalculationOption.DisplayName;
                    calculationOption.Description = baseCalculationOption.Description;
                    if (calculationOption.Type != baseCalculationOption.Type)
                        calculationOption.ChangeType(baseCalculationOption.Type);

                    optionsLeftToIntegrate.Remove(baseCalculationOption.Name);
                }
            }
            // Example: stored options are A and B, and available options are B and C. B is updated
            // and removed from the list, and C is cloned in. A is still in the list, so it is
            // removed here, leaving B and C.
            foreach (var name in optionsLeftToIntegrate)
                calculation.Options.Remove(name);
        }

        #region IViewTemplateProvider members

        public List<ViewTemplate> GetAvailableViewTemplates()
        {
            // View template calls are forwarded unchanged.
            return ViewTemplateProvider.GetAvailableViewTemplates();
        }

        public void AddViewTemplate(ViewTemplate viewTemplate)
        {
            ViewTemplateProvider.AddViewTemplate(viewTemplate);
        }

        public void UpdateViewTemplate(ViewTemplate viewTemplate)
        {
            ViewTemplateProvider.UpdateViewTemplate(viewTemplate);
        }

        public void RemoveViewTemplate(Guid viewTemplateId)
        {
            ViewTemplateProvider.RemoveViewTemplate(viewTemplateId);
        }

        #endregion
    }
}
