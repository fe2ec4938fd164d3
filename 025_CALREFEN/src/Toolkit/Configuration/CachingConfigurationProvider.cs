namespace CALREFEN.Toolkit.Configuration
{
    using Math.Calculation;
    using System;
    using Product;
    using CALREFEN.Toolkit.Process.Referencing;
    using System.Collections.Generic;
    using Common.Data;
    using System.Linq;

    /// <summary>
    /// Caching configuration provider for reducing accesses to the configuration provider
    /// WARNING: cached SystemEquipmentParameter may be outdated
    /// </summary>
    public class CachingConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Each cache field starts null and is filled on first read. A null field means the next
        /// read reloads from the wrapped provider.
        /// </summary>
        private CalculationDescriptionCollection _cachedAvailableCalculations;
        private IProductDescription[] _cachedProductDescriptions;
        private IProductDescription[] _cachedProductTemplateDescriptions;
        /// <summary>
        /// This cache holds whatever the wrapped provider returned at the last load. Device changes
        /// made outside this wrapper are not seen until ResetSystemEquipmentParameterCache is
        /// called.
        /// </summary>
        private SystemEquipmentParameter _cachedSystemEquipmentParameter;
        private readonly IConfigurationProvider _configurationProvider;

        /// <summary>
        /// Gets the application configuration.
        /// </summary>
        /// <returns></returns>
        public ConfigurationSection GetApplicationConfiguration()
        {
            return _configurationProvider.GetApplicationConfiguration();
        }

        /// <summary>
        /// Sets the application configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public void SetApplicationConfiguration(ConfigurationSection configuration)
        {
            _configurationProvider.SetApplicationConfiguration(configuration);
            // The equipment parameter cache is cleared after the configuration is set, so the next
            // GetSystemEquipmentParameter reloads. If the set call throws, the old cached value
            // stays.
            _cachedSystemEquipmentParameter = null;
        }

        /// <summary>
        /// Saves the application configuration.
        /// </summary>
        public void SaveApplicationConfiguration()
        {
            _configurationProvider.SaveApplicationConfiguration();
        }

        /// <summary>
        /// Gets the internal products provider.
        /// </summary>
        /// <value>
        /// The internal products provider.
        /// </value>
        public IProductProvider InternalProductsProvider => ((IProductConfigurationProvider)_configurationProvider).InternalProductsProvider;

        /// <summary>
        /// Gets the available calculations.
        /// </summary>
        /// <returns></returns>
        public CalculationDescriptionCollection GetAvailableCalculations()
        {
            // The result is loaded once and reused. If the wrapped provider returns null, nothing
            // is cached and every call goes to the provider again. Nothing in this class clears
            // this cache.
            return _cachedAvailableCalculations ?? (_cachedAvailableCalculations = ((IProductConfigurationProvider)_configurationProvider).GetAvailableCalculations());
        }

        /// <summary>
        /// Refreshes the description.
        /// </summary>
        /// <param name="calculationDescription">The calculation description.</param>
        /// <returns></returns>
        public Calculation.CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription)
        {
            return ((IProductConfigurationProvider)_configurationProvider).RefreshDescription(calculationDescription);
        }

        /// <summary>
        /// Gets the descriptions.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IProductDescription> GetDescriptions()
        {
            // ToArray takes a snapshot, so the source query runs only once. Every caller gets the
            // same array until Delete, Add or Update clears it.
            return _cachedProductDescriptions ?? (_cachedProductDescriptions = ((IProductProvider)_configurationProvider).GetDescriptions().ToArray());
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public IProductDefinition GetDefinition(IProductDescription description)
        {
            return ((IProductProvider)_configurationProvider).GetDefinition(description);
        }

        /// <summary>
        /// Gets the result graph data.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public Data.ResultGraphData GetResultGraphData(IProductDescription description)
        {
            return ((IProductProvider)_configurationProvider).GetResultGraphData(description);
        }

        /// <summary>
        /// Gets the cloned definition.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public IProductDefinition GetClonedDefinition(IProductDescription description)
        {
            return ((IProductProvider)_configurationProvider).GetClonedDefinition(description);
        }

        /// <summary>
        /// Gets the template descriptions.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IProductDescription> GetTemplateDescriptions()
        {
            // This is cached the same way as the product descriptions. No method in this class
            // clears it, so it lasts as long as this instance.
            return _cachedProductTemplateDescriptions ?? (_cachedProductTemplateDescriptions = ((IProductProvider)_configurationProvider).GetTemplateDescriptions().ToArray());
        }

        /// <summary>
        /// Gets the cloned template definition.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public IProductDefinition GetClonedTemplateDefinition(IProductDescription description)
        {
            return ((IProductProvider)_configurationProvider).GetClonedTemplateDefinition(description);
        }

        /// <summary>
        /// Deletes the product by specified description.
        /// </summary>
        /// <param name="description">The description.</param>
        public void Delete(IProductDescription description)
        {
            // The cache is cleared before delegating, so the next read reloads even if the delete
            // throws.
            _cachedProductDescriptions = null;
            ((IProductProvider)_configurationProvider).Delete(description);
            ProductsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds the specified product.
        /// </summary>
        /// <param name="product">The product.</param>
        public void Add(IProductDefinition product)
        {
            // The cache is cleared before delegating, so the next read reloads even if the add
            // throws.
            _cachedProductDescriptions = null;
            ((IProductProvider)_configurationProvider).Add(product);
            ProductsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the specified product.
        /// </summary>
        /// <param name="product">The product.</param>
        public void Update(IProductDefinition product)
        {
            // The cache is cleared before delegating, so the next read reloads even if the update
            // throws.
            _cachedProductDescriptions = null;
            ((IProductProvider)_configurationProvider).Update(product);
            ProductsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the system equipment parameters.
        /// </summary>
        /// <returns></returns>
        public SystemEquipmentParameter GetSystemEquipmentParameter()
        {
            // The parameters are cached after the first load. Set, InitializeDevice,
            // DeinitializeDevice, ChangeDeviceProfile, SetApplicationConfiguration and
            // ResetSystemEquipmentParameterCache clear it.
            return _cachedSystemEquipmentParameter ?? (_cachedSystemEquipmentParameter = ((IEquipmentParameterProvider)_configurationProvider).GetSystemEquipmentParameter());
        }

        /// <summary>
        /// Sets the system equipment parameters.
        /// </summary>
        /// <param name="systemEquipmentParameter">The system equipment parameters.</param>
        public void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter)
        {
            ((IEquipmentParameterProvider) _configurationProvider).SetSystemEquipmentParameter(systemEquipmentParameter);
            // The cache is cleared only after the set succeeds. If the wrapped call throws, for
            // example with an AggregateException, the previous value stays cached.
            _cachedSystemEquipmentParameter = null;
        }

        /// <summary>
        /// Initializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        public void InitializeDevice(string processControllerName, string deviceName)
        {
            ((IEquipmentParameterProvider)_configurationProvider).InitializeDevice(processControllerName, deviceName);
            // Initialising a device changes its equipment parameters, so the cache is dropped once
            // the call returns.
            _cachedSystemEquipmentParameter = null;
        }

        /// <summary>
        /// Deinitializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="mayTurnOffLamp">If true it shows a dialog asking the user if the lamp may be turn off</param>
        public void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp)
        {
            ((IEquipmentParameterProvider)_configurationProvider).DeinitializeDevice(processControllerName, deviceName, mayTurnOffLamp);
            // Deinitialising a device changes its equipment parameters, so the cache is dropped
            // once the call returns.
            _cachedSystemEquipmentParameter = null;
        }

        /// <summary>
        /// Changes a device profile.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="profileName">Name of the profile.</param>
        public void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName)
        {
            ((IEquipmentParameterProvider)_configurationProvider).ChangeDeviceProfile(processControllerName, deviceName, profileName);
            // A profile change alters the device parameters, so the cache is dropped once the call
            // returns.
            _cachedSystemEquipmentParameter = null;
        }

        /// <summary>
        /// Checks if the measurement unit supports the given reference measurement type
        /// </summary>
        /// <param name="processControllerName">The name of the process controller</param>
        /// <param name="measurementUnitName">The name of the measurement unit</param>
        /// <param name="referenceMeasurementType">The reference measurement type to be checked</param>
        /// <returns>true if it's available</returns>
        public bool SupportsAutomaticReferenceMeasurement(string processControllerName,
            string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            // This is not cached. Every call asks the wrapped provider for the current state.
            return ((IEquipmentParameterProvider) _configurationProvider).SupportsAutomaticReferenceMeasurement(processControllerName, measurementUnitName, referenceMeasurementType);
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
            // This passes straight through and is never cached, so the answer reflects the current
            // hardware.
            return ((IEquipmentParameterProvider) _configurationProvider).GetSupportedReferenceMeasurementTypes(processControllerName, measurementUnitNames);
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
            // Lamp data is always queried live. Nothing here is cached.
            return ((IEquipmentParameterProvider) this._configurationProvider).CanResetLampHours(processControllerName, measurementUnitName, lampId);
        }

        /// <summary>
        /// Resets the power on counter on the lamp
        /// </summary>
        /// <param name="processControllerName">Name of the process controller</param>
        /// <param name="measurementUnitName">Name of the measurement unit</param>
        /// <param name="lampId">The id of the lamp</param>
        public void ResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            ((IEquipmentParameterProvider)this._configurationProvider).ResetLampHours(processControllerName, measurementUnitName, lampId);
            _cachedSystemEquipmentParameter = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingConfigurationProvider"/> class.
        /// </summary>
        /// <param name="configurationProvider">The configuration provider.</param>
        public CachingConfigurationProvider(IConfigurationProvider configurationProvider)
        {
            // The wrapped provider is stored as given. Each method casts it to
            // IProductConfigurationProvider, IProductProvider, IEquipmentParameterProvider or
            // IViewTemplateProvider, so it must implement all of them or calls throw
            // InvalidCastException.
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Resets the system equipment parameter cache need to be done when the configuration was changed by the ConfigurationDialog
        /// </summary>
        public void ResetSystemEquipmentParameterCache()
        {
            // Use this when equipment parameters were changed without going through this wrapper.
            _cachedSystemEquipmentParameter = null;
        }

        /// <summary>
        /// Occurs when the products changed.
        /// </summary>
        public event EventHandler ProductsChanged;
        
        /// <summary>
        /// Gets the available view templates.
        /// </summary>
        /// <returns>list or view templates</returns>
        public List<global::CALREFEN.Toolkit.Product.ViewTemplate> GetAvailableViewTemplates()
        {
            // View templates are not cached. Reads and writes go straight to the wrapped provider.
            return ((IViewTemplateProvider)this._configurationProvider).GetAvailableViewTemplates();
        }

        /// <summary>
        /// Adds the view template.
        /// </summary>
        /// <param name="viewTemplate">The view template.</param>
        public void AddViewTemplate(global::CALREFEN.Toolkit.Product.ViewTemplate viewTemplate)
        {
            ((IViewTemplateProvider)this._configurationProvider).AddViewTemplate(viewTemplate);
        }

        /// <summary>
        /// Updates the view template.
        /// </summary>
        /// <param name="viewTemplate">The view template.</param>
        public void UpdateViewTemplate(global::CALREFEN.Toolkit.Product.ViewTemplate viewTemplate)
        {
            ((IViewTemplateProvider)this._configurationProvider).UpdateViewTemplate(viewTemplate);
        }

        /// <summary>
        /// Removes the view template.
        /// </summary>
        /// <param name="viewTemplateId">The view template identifier.</param>
        public void RemoveViewTemplate(Guid viewTemplateId)
        {
            ((IViewTemplateProvider)this._configurationProvider).RemoveViewTemplate(viewTemplateId);
        }
    }
}
