/*
 * Wraps another configuration provider and keeps in-memory copies of four results: the available
 * calculations, product descriptions, product template descriptions and system equipment
 * parameters. Each copy is filled on first request. Every other call goes straight to the wrapped
 * provider. Calls that change products clear the product description copy, and calls that change
 * the application configuration or devices clear the equipment parameter copy, so the next read
 * fetches fresh data. A null result from the wrapped provider is not kept, so it is requested
 * again on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Configuration
{
    public class CachingConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Not cleared anywhere in this class, so calculations that the wrapped provider offers
        /// later are not seen through this instance.
        /// </summary>
        private CalculationDescriptionCollection _cachedAvailableCalculations;
        /// <summary>
        /// An array snapshot of the wrapped provider's descriptions. Add, Update and Delete clear
        /// it; UpdateProduct, UpdateCompatibility and ProductsChanged do not.
        /// </summary>
        private IProductDescription[] _cachedProductDescriptions;
        /// <summary>
        /// Not cleared anywhere in this class once filled.
        /// </summary>
        private IProductDescription[] _cachedProductTemplateDescriptions;
        /// <summary>
        /// Cleared by every call that can change equipment state and by
        /// ResetSystemEquipmentParameterCache.
        /// </summary>
        private SystemEquipmentParameter _cachedSystemEquipmentParameter;
        private readonly IConfigurationProvider _configurationProvider;

        #region IApplicationConfigurationProvider members

        public ConfigurationSection GetApplicationConfiguration()
        {
            return _configurationProvider.GetApplicationConfiguration();
        }

        public void SetApplicationConfiguration(ConfigurationSection configuration)
        {
            _configurationProvider.SetApplicationConfiguration(configuration);
            // Cleared after the wrapped call, so if that call throws, the old parameters stay
            // cached.
            _cachedSystemEquipmentParameter = null;
        }

        public void SaveApplicationConfiguration()
        {
            _configurationProvider.SaveApplicationConfiguration();
        }

        #endregion IApplicationConfigurationProvider members

        public IProductProvider InternalProductsProvider => _configurationProvider.InternalProductsProvider;

        public CalculationDescriptionCollection GetAvailableCalculations()
        {
            // The field is filled only while it is null. If the wrapped provider returns null, the
            // field stays null and the next call asks again.
            return _cachedAvailableCalculations ?? (_cachedAvailableCalculations = _configurationProvider.GetAvailableCalculations());
        }

        public CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription, string idCacheId)
        {
            return _configurationProvider.RefreshDescription(calculationDescription, idCacheId);
        }

        #region IProductConfigurationProvider members

        public IEnumerable<IProductDescription> GetDescriptions()
        {
            // ToArray takes a copy, so later changes behind the wrapped provider's sequence do not
            // show until the cache is cleared.
            return _cachedProductDescriptions ?? (_cachedProductDescriptions = _configurationProvider.GetDescriptions().ToArray());
        }

        public IProductDefinition GetDefinition(IProductDescription description)
        {
            return _configurationProvider.GetDefinition(description);
        }

        public Data.ResultGraphData GetResultGraphData(IProductDescription description)
        {
            return _configurationProvider.GetResultGraphData(description);
        }

        public IProductDefinition GetClonedDefinition(IProductDescription description)
        {
            return _configurationProvider.GetClonedDefinition(description);
        }

        public IEnumerable<IProductDescription> GetTemplateDescriptions()
        {
            return _cachedProductTemplateDescriptions ?? (_cachedProductTemplateDescriptions = _configurationProvider.GetTemplateDescriptions().ToArray());
        }

        public IProductDefinition GetClonedTemplateDefinition(IProductDescription description)
        {
            return _configurationProvider.GetClonedTemplateDefinition(description);
        }

        public void Delete(IProductDescription description)
        {
            // Cleared before the wrapped call, so the cache is emptied even when the call throws.
            _cachedProductDescriptions = null;
            _configurationProvider.Delete(description);
        }

        public void Add(IProductDefinition product)
        {
            _cachedProductDescriptions = null;
            _configurationProvider.Add(product);
        }

        public void Update(IProductDefinition product)
        {
            _cachedProductDescriptions = null;
            _configurationProvider.Update(product);
        }

        public IProductDescription UpdateCompatibility(IProductDescription description)
        {
            return _configurationProvider.UpdateCompatibility(description);
        }

        public void UpdateProduct(IProductDefinition product)
        {
            // Unlike Update, this leaves the description cache as it is.
            _configurationProvider.UpdateProduct(product);
        }

        public event EventHandler ProductsChanged
        {
            // Subscriptions are attached to the wrapped provider itself, so handlers get its
            // sender, and raising the event clears no cache here.
            add { _configurationProvider.ProductsChanged += value; }
            remove { _configurationProvider.ProductsChanged -= value; }
        }
        #endregion IProductConfigurationProvider members

        #region IEquipmentParameterProvider implementation

        public SystemEquipmentParameter GetSystemEquipmentParameter()
        {
            return _cachedSystemEquipmentParameter ?? (_cachedSystemEquipmentParameter = _configurationProvider.GetSystemEquipmentParameter());
        }

        public void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter)
        {
            _configurationProvider.SetSystemEquipmentParameter(systemEquipmentParameter);
            _cachedSystemEquipmentParameter = null;
        }

        public void InitializeDevice(string processControllerName, string deviceName, bool throwException)
        {
            _configurationProvider.InitializeDevice(processControllerName, deviceName, throwException);
            // As with the other device operations, clearing comes after the call, so an exception
            // leaves the previous parameters cached.
            _cachedSystemEquipmentParameter = null;
        }

        public void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp)
        {
            _configurationProvider.DeinitializeDevice(processControllerName, deviceName, mayTurnOffLamp);
            _cachedSystemEquipmentParameter = null;
        }

        public void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName)
        {
            _configurationProvider.ChangeDeviceProfile(processControllerName, deviceName, profileName);
            _cachedSystemEquipmentParameter = null;
        }

        public bool SupportsAutomaticReferenceMeasurement(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            return _configurationProvider.SupportsAutomaticReferenceMeasurement(processControllerName, measurementUnitName, referenceMeasurementType);
        }

        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string processControllerName, string[] measurementUnitNames)
        {
            return _configurationProvider.GetSupportedReferenceMeasurementTypes(processControllerName, measurementUnitNames);
        }

        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes2(string processControllerName, Guid sourceId)
        {
            return _configurationProvider.GetSupportedReferenceMeasurementTypes2(processControllerName, sourceId);
        }

        public bool CanResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            return _configurationProvider.CanResetLampHours(processControllerName, measurementUnitName, lampId);
        }

        public void ResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            // Resetting lamp hours changes the equipment parameters, so the cache is cleared.
            _configurationProvider.ResetLampHours(processControllerName, measurementUnitName, lampId);
            _cachedSystemEquipmentParameter = null;
        }

        #endregion IEquipmentParameterProvider implementation

        public CachingConfigurationProvider(IConfigurationProvider configurationProvider)
        {
            // Stored without a null check, and every member dereferences it.
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Forces a fresh read of the equipment parameters, for example after changes made directly
        /// on the wrapped provider.
        /// </summary>
        public void ResetSystemEquipmentParameterCache()
        {
            _cachedSystemEquipmentParameter = null;
        }

        #region IViewTemplateProvider members

        public List<ViewTemplate> GetAvailableViewTemplates()
        {
            // View template calls are never cached.
            return _configurationProvider.GetAvailableViewTemplates();
        }

        public void AddViewTemplate(ViewTemplate viewTemplate)
        {
            _configurationProvider.AddViewTemplate(viewTemplate);
        }

        public void UpdateViewTemplate(ViewTemplate viewTemplate)
        {
            _configurationProvider.UpdateViewTemplate(viewTemplate);
        }

        public void RemoveViewTemplate(Guid viewTemplateId)
        {
            _configurationProvider.RemoveViewTemplate(viewTemplateId);
        }

        #endregion
    }
}
