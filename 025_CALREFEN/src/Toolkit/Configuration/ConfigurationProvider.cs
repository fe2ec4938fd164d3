namespace CALREFEN.Toolkit.Configuration
{
    using Common;
    using Common.Data;
    using Composables;
    using Driver.Data;
    using Math.Calculation;
    using Process;
    using Process.Referencing;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Product;
    using Data;
    using Driver;
    using Calculation;
    using Calculations;
    using Model;

    /// <summary>
    /// Application configuration can be accessed via this class. It provides an abstraction layer for storing and retrieving the configured object, beeing it either XML or SQLite or alike.
    /// </summary>
    public class ConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationProvider"/> class.
        /// </summary>
        /// <param name="applicationConfigurationProvider">The <see cref="IApplicationConfigurationProvider"/> used to access the application configuration.</param>
        /// <param name="parameterProvider">The <see cref="IEquipmentParameterProvider"/> used to access the <see cref="SystemEquipmentParameter"/>.</param>
        /// <param name="productProvider">The <see cref="IProductProvider"/> used to access the application configuration.</param>
        /// <param name="internalProductsProvider"></param>
        /// <param name="calculationProvider"></param>
        /// <param name="viewTemplateProvider"></param>
        public ConfigurationProvider(IApplicationConfigurationProvider applicationConfigurationProvider, IEquipmentParameterProvider parameterProvider, IProductProvider productProvider, IProductProvider internalProductsProvider, ICalculationProvider calculationProvider, IViewTemplateProvider viewTemplateProvider)
        {
            // Only ProductProvider is checked for null. Calls that use any other provider when it
            // is null throw NullReferenceException.
            ApplicationConfigurationProvider = applicationConfigurationProvider;
            ParameterProvider = parameterProvider;
            ProductProvider = productProvider;
            InternalProductsProvider = internalProductsProvider;
            // Product change notifications are forwarded with the original sender. When
            // ProductProvider is null, ProductsChanged is never raised.
            if(ProductProvider != null)
                ProductProvider.ProductsChanged += (s, a) =>
                {
                    // The event is null while nobody is subscribed, so it is checked before
                    // invoking.
                    if (ProductsChanged != null)
                        ProductsChanged(s, a);
                };
            CalculationProvider = calculationProvider;
            ViewTemplateProvider = viewTemplateProvider;
        }

        /// <summary>
        /// Gets the <see cref="IApplicationConfigurationProvider"/> associated to this instance.
        /// </summary>
        public IApplicationConfigurationProvider ApplicationConfigurationProvider { get; }

        /// <summary>
        /// Gets the <see cref="IProductProvider"/> associated to this instance.
        /// </summary>
        public IProductProvider ProductProvider { get; }

        /// <summary>
        /// Gets the internal products provider.
        /// </summary>
        /// <value>
        /// The internal products provider.
        /// </value>
        public IProductProvider InternalProductsProvider { get; }

        /// <summary>
        /// Gets the calculation provider.
        /// </summary>
        /// <value>
        /// The calculation provider.
        /// </value>
        public ICalculationProvider CalculationProvider { get; }
        /// <summary>
        /// Gets the view template provider.
        /// </summary>
        /// <value>
        /// The view template provider.
        /// </value>
        public IViewTemplateProvider ViewTemplateProvider { get; }

        /// <summary>
        /// Gets the <see cref="IEquipmentParameterProvider"/> associated to this instance.
        /// </summary>
        public IEquipmentParameterProvider ParameterProvider { get; }

        /// <summary>
        /// Gets the application configuration.
        /// </summary>
        /// <returns></returns>
        public ConfigurationSection GetApplicationConfiguration()
        {
            return ApplicationConfigurationProvider.GetApplicationConfiguration();
        }

        /// <summary>
        /// Sets the application configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public void SetApplicationConfiguration(ConfigurationSection configuration)
        {
            ApplicationConfigurationProvider.SetApplicationConfiguration(configuration);
        }

        /// <summary>
        /// Saves the application configuration.
        /// </summary>
        public void SaveApplicationConfiguration()
        {
            ApplicationConfigurationProvider.SaveApplicationConfiguration();
        }

        /// <summary>
        /// Gets the descriptions.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IProductDescription> GetDescriptions()
        {
            return ProductProvider.GetDescriptions();
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public virtual IProductDefinition GetDefinition(IProductDescription description)
        {
            // Any exception from loading or from CheckCalculation gives null, so callers must
            // handle a null definition.
            try
            {
                return CheckCalculation(ProductProvider.GetDefinition(description));
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Gets the result graph data.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public ResultGraphData GetResultGraphData(IProductDescription description)
        {
            return ProductProvider.GetResultGraphData(description);
        }

        /// <summary>
        /// Gets the cloned definition.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public virtual IProductDefinition GetClonedDefinition(IProductDescription description)
        {
            // Unlike GetDefinition, exceptions here reach the caller.
            return CheckCalculation(ProductProvider.GetClonedDefinition(description));
        }

        /// <summary>
        /// Gets the template descriptions.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<IProductDescription> GetTemplateDescriptions()
        {
            return ProductProvider.GetTemplateDescriptions();
        }

        /// <summary>
        /// Gets the cloned template definition.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public virtual IProductDefinition GetClonedTemplateDefinition(IProductDescription description)
        {
            // Exceptions from loading or checking reach the caller.
            return CheckCalculation(ProductProvider.GetClonedTemplateDefinition(description));
        }

        /// <summary>
        /// Deletes the product by specified description.
        /// </summary>
        /// <param name="description">The description.</param>
        public void Delete(IProductDescription description)
        {
            ProductProvider.Delete(description);
        }

        /// <summary>
        /// Adds the specified product.
        /// </summary>
        /// <param name="product">The product.</param>
        public void Add(IProductDefinition product)
        {
            ProductProvider.Add(product);
        }

        /// <summary>
        /// Updates the specified product.
        /// </summary>
        /// <param name="product">The product.</param>
        public void Update(IProductDefinition product)
        {
            ProductProvider.Update(product);
        }

        /// <summary>
        /// Occurs when the products are changed.
        /// </summary>
        public event EventHandler ProductsChanged;

        /// <summary>
        /// Gets the available calculations.
        /// </summary>
        /// <returns></returns>
        public CalculationDescriptionCollection GetAvailableCalculations()
        {
            return CalculationProvider.GetAvailableCalculations();
        }

        /// <summary>
        /// Refreshes the description.
        /// </summary>
        /// <param name="calculationDescription">The calculation description.</param>
        /// <returns></returns>
        public Calculation.CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription)
        {
            return CalculationProvider.RefreshDescription(calculationDescription);
        }

        /// <summary>
        /// Gets the system equipment parameters.
        /// </summary>
        /// <returns></returns>
        public SystemEquipmentParameter GetSystemEquipmentParameter()
        {
            return this.ParameterProvider.GetSystemEquipmentParameter();
        }

        /// <summary>
        /// Sets the system equipment parameters.
        /// </summary>
        /// <param name="systemEquipmentParameter">The system equipment parameters.</param>
        public void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter)
        {
            ParameterProvider.SetSystemEquipmentParameter(systemEquipmentParameter);
        }

        /// <summary>
        /// Initializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        public void InitializeDevice(string processControllerName, string deviceName)
        {
            ParameterProvider.InitializeDevice(processControllerName, deviceName);
        }

        /// <summary>
        /// Deinitializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="mayTurnOffLamp">If true it shows a dialog asking the user if the lamp may be turn off</param>
        public void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp)
        {
            ParameterProvider.DeinitializeDevice(processControllerName, deviceName, mayTurnOffLamp);
        }

        /// <summary>
        /// Changes a device profile.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="profileName">Name of the profile.</param>
        public void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName)
        {
            ParameterProvider.ChangeDeviceProfile(processControllerName, deviceName, profileName);
        }

        /// <summary>
        /// Checks if the measurement unit supports the given reference measurement type
        /// </summary>
        /// <param name="processControllerName">The name of the process controller</param>
        /// <param name="measurementUnitName">The name of the measurement unit</param>
        /// <param name="referenceMeasurementType">The reference measurement type to be checked</param>
        /// <returns>true if it's available</returns>
        public bool SupportsAutomaticReferenceMeasurement(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            return ParameterProvider.SupportsAutomaticReferenceMeasurement(processControllerName, measurementUnitName, referenceMeasurementType);
        }

        /// <summary>
        /// Gets the supported reference measurement types of the given measurement units.
        /// Note that this information must not be cached so it is not suitable for the cached configuration provider
        /// </summary>
        /// <param name="processControllerName">The name of the process controller</param>
        /// <param name="measurementUnitNames">The measurement unit names</param>
        /// <returns>The available reference measurement types</returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(
            string processControllerName, string[] measurementUnitNames)
        {
            return ParameterProvider.GetSupportedReferenceMeasurementTypes(processControllerName, measurementUnitNames);
        }

        /// <summary>
        /// Determines if a lamp power on counter can be reset
        /// </summary>
        /// <param name="processControllerName">Name of the process controller</param>
        /// <param name="measurementUnitName">Name of the measurement unit</param>
        /// <param name="lampId">The id of the lamp</param>
        /// <returns></returns>
        public bool CanResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            return ParameterProvider.CanResetLampHours(processControllerName, measurementUnitName, lampId);
        }

        /// <summary>
        /// Resets the power on counter on the lamp
        /// </summary>
        /// <param name="processControllerName">Name of the process controller</param>
        /// <param name="measurementUnitName">Name of the measurement unit</param>
        /// <param name="lampId">The id of the lamp</param>
        public void ResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            ParameterProvider.ResetLampHours(processControllerName, measurementUnitName, lampId);
        }

        /// <summary>
        /// Ensures the product references a calculation that is installed.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <returns></returns>
        protected IProductDefinition CheckCalculation(IProductDefinition definition)
        {
            // The definition is changed in place, and the same instance is returned.
            var current = definition.Current.CalculationSetting.CalculationDescriptions;
            // The available calculations are fetched once per definition and shared by all of its
            // calculation descriptions.
            var available = GetAvailableCalculations();
            foreach (CalculationDescription description in current)
            {
                Check(description, available);
            }
            return definition;
        }

        /// <summary>
        /// Brings one stored calculation in line with the installed calculation of the same type:
        /// its category, option metadata and option types. Calculation types that are not installed
        /// are left unchanged.
        /// </summary>
        private static void Check(CalculationDescription calculation, CalculationDescriptionCollection availableCalculations)
        {
            // SingleOrDefault throws InvalidOperationException if two available calculations share
            // a CalculationType.
            var available = availableCalculations.SingleOrDefault(x => x.CalculationType == calculation.CalculationType);
            if (available == null)
                return;
            calculation.CalculationCategory = available.CalculationName;
            var toRemove = calculation.Options.Select(x => x.Name).ToList();
            foreach (var option in available.Options)
            {
                // The options indexer looks up by name and gives null when the name is absent.
                var current = calculation.Options[option.Name];
                // New options are added as clones, so the product never shares option instances
                // with the available calculation.
                if (current == null)
                    calculation.Options.Add(option.Clone());
                else
                {
                    // Category, display name and description always take the installed values.
                    current.Category = option.Category;
                    current.DisplayName = option.DisplayName;
                    current.Description = option.Description;
                    if (current.Type != option.Type)
                    {
                        // The type is converted only when it differs, so options whose type
                        // already matches are left as they are.
                        current.ChangeType(option.Type);
                    }
                    toRemove.Remove(option.Name);
                }
            }
            foreach (var name in toRemove)
                calculation.Options.Remove(calculation.Options[name]);
        }

        /// <summary>
        /// Gets the available view templates.
        /// </summary>
        /// <returns></returns>
        public List<ViewTemplate> GetAvailableViewTemplates()
        {
            return ViewTemplateProvider.GetAvailableViewTemplates();
        }

        /// <summary>
        /// Adds the view template.
        /// </summary>
        /// <param name="viewTemplate">The view template.</param>
        public void AddViewTemplate(ViewTemplate viewTemplate)
        {
            ViewTemplateProvider.AddViewTemplate(viewTemplate);
        }

        /// <summary>
        /// Updates the view template.
        /// </summary>
        /// <param name="viewTemplate">The view template.</param>
        public void UpdateViewTemplate(ViewTemplate viewTemplate)
        {
            ViewTemplateProvider.UpdateViewTemplate(viewTemplate);
        }

        /// <summary>
        /// Removes the view template.
        /// </summary>
        /// <param name="viewTemplateId">The view template identifier.</param>
        public void RemoveViewTemplate(Guid viewTemplateId)
        {
            ViewTemplateProvider.RemoveViewTemplate(viewTemplateId);
        }
    }
}
