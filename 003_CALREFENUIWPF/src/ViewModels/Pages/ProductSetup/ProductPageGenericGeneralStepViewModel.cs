/*
 * Backs the general step of product setup, where a one-entry general settings list and a device
 * tree of chambers and units share one Details pane. Selecting in either source clears the other,
 * and UpdateDetails then picks the view model to show. The constructor first aligns property
 * visibilities for every channel, then builds the device tree and attaches details to each
 * chamber, then builds the general list and shows its entry. Edits come back through callbacks
 * that mark the step modified. Device profile changes also save the product, rebuild that
 * chamber's sub-items and tell every sibling step that sequence results changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.Common;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
    public class ProductPageGenericGeneralStepViewModel : ProductPageStepViewModelBase
    {
        /// <summary>
        /// Holds whichever details view model is currently shown: the general entry's details, a
        /// chamber's prebuilt details or a freshly built channel view model.
        /// </summary>
        private ViewModelBase _details;

        public ProductDescription ProductDescription => ProductDefinition.Description;
        public ProductPageGenericGeneralStep.GeneralSettingsDummyListViewModel GeneralSettingsDummyList { get; private set; }
        public DeviceTreeViewModel Devices { get; private set; }


        /// <summary>
        /// The setter compares references and returns early on the same object, so reselecting the
        /// same source raises no PropertyChanged.
        /// </summary>
        public ViewModelBase Details
        {
            get => _details;
            private set
            {
                if (value == _details)
                    return;

                _details = value;
                OnPropertyChanged(nameof(Details));
            }
        }

        /// <summary>
        /// Handlers are forwarded to the NameChanged event of the first general list entry's
        /// details, so this needs GeneralSettingsDummyList to be assigned and to hold at least one
        /// item, as the constructor ensures.
        /// </summary>
        public event EventHandler ProductNameChanged
        {
            add => GeneralSettingsDummyList.Items[0].Details.NameChanged += value;
            remove => GeneralSettingsDummyList.Items[0].Details.NameChanged -= value;
        }

        public ProductPageGenericGeneralStepViewModel(IConfigurationProvider configurationProvider,
                                                      IProductDefinition productDefinition)
            : base(configurationProvider, productDefinition, null, null)
        {
            HeaderKey = "Product_General_StepLabel";

            // Visibilities are synced before any details view model exists, so dependent
            // properties start out shown or hidden to match their switches.
            foreach (var channel in ProductDefinition.Current.ChannelsSetting.MeasurementChannelConfigurations)
            {
                UpdateUnitPropertyVisibilities(channel.UnitProperties);
                UpdateChannelPropertiesVisibilities(channel.ChannelProperties);
            }

            // SelectedItem starts null so that the general entry, selected further down, is the
            // only initial selection.
            Devices = new DeviceTreeViewModel(ConfigurationProvider.GetSystemEquipmentParameter(), true, false, ProductDefinition)
            {
                SelectedItem = null
            };
            Devices.SelectedItemChanged += OnDevicesSelectedItemChanged;

            // The chamber items are copied with ToList before ForEach. Each chamber's equipment
            // group is matched by name with FirstOrDefault, so chamberSettings is null when no
            // group has that name. The last callback lets the details select their own chamber in
            // the tree.
            Devices.Items.OfType<DeviceTreeChamberItemViewModel>()
                         .ToList()
                         .ForEach(item =>
                         {
                             var groupName = item.Model.Name;
                             var chamberSettings = ConfigurationProvider.GetSystemEquipmentParameter().Groups.FirstOrDefault(x => Equals(x.Name, groupName));

                             item.Details = new ProductPageGenericGeneralStep.MeasurementSystemDetailsViewModel(ProductDefinition,
                                                                                                                chamberSettings,
                                                                                                                OnMeasurementSystemDetailsModified,
                                                                                                                OnDeviceProfileModified,
                                                                                                                () => Devices.SelectedItem = item);
                         });

            GeneralSettingsDummyList = new ProductPageGenericGeneralStep.GeneralSettingsDummyListViewModel(productDefinition.Description);
            // This selection is made before the SelectedItemChanged handler is attached, so it
            // does not clear the device tree or call UpdateDetails. The explicit UpdateDetails
            // call at the end covers that instead.
            GeneralSettingsDummyList.SelectedItem = GeneralSettingsDummyList.Items.FirstOrDefault();
            GeneralSettingsDummyList.Items[0].Details.Modified += OnGeneralDetailsModified;
            GeneralSettingsDummyList.SelectedItemChanged += OnGeneralSettingsDummyListSelectedItemChanged;

            UpdateDetails();
        }

        /// <summary>
        /// The two selection handlers keep a single selection. Picking a chamber sets the list
        /// selection to null, and when the list handler then sees null it returns, so the two
        /// handlers do not set each other back and forth.
        /// </summary>
        private void OnDevicesSelectedItemChanged(object sender, EventArgs e)
        {
            if (Devices.SelectedItem == null)
                return;

            GeneralSettingsDummyList.SelectedItem = null;
            UpdateDetails();
        }

        private void OnGeneralSettingsDummyListSelectedItemChanged(object sender, EventArgs e)
        {
            if (GeneralSettingsDummyList.SelectedItem == null)
                return;

            Devices.SelectedItem = null;
            UpdateDetails();
        }

        /// <summary>
        /// Shows GlassDetectionSettings only when OverrideGlassDetectionDeviceSettings holds
        /// boolean true, and does the same for SampleAverages. true.Equals(object) is false for
        /// null or non-bool values, which hides the dependent property. Nothing changes unless both
        /// properties of a pair are present.
        /// </summary>
        private static void UpdateUnitPropertyVisibilities(PropertyCollection properties)
        {
            var usePerInstrumentSettingsProperty = properties.FirstOrDefault(x => x.Name == "OverrideGlassDetectionDeviceSettings");
            var perInstrumentSettingsProperty = properties.FirstOrDefault(x => x.Name == "GlassDetectionSettings");

            if (usePerInstrumentSettingsProperty != null && perInstrumentSettingsProperty != null)
                perInstrumentSettingsProperty.IsVisible = true.Equals(usePerInstrumentSettingsProperty.Value);

            var overrideSampleAveragesPerInstrumentProperty = properties.FirstOrDefault(x => x.Name == "OverrideSampleAveragesDeviceSettings");
            var averageSampleDuplicatesProperty = properties.FirstOrDefault(x => x.Name == "SampleAverages");

            if (overrideSampleAveragesPerInstrumentProperty != null && averageSampleDuplicatesProperty != null)
                averageSampleDuplicatesProperty.IsVisible = true.Equals(overrideSampleAveragesPerInstrumentProperty.Value);
        }

        /// <summary>
        /// For each channel, Filters is shown only when FilterBasedOnSpectralCharacteristics is
        /// boolean true, and only when both properties exist.
        /// </summary>
        private static void UpdateChannelPropertiesVisibilities(IEnumerable<ChannelProperties> properties)
        {
            foreach (var property in properties)
            {
                var filterBasedOnSpectralCharacteristicsProperty = property.Properties.FirstOrDefault(x => x.Name == "FilterBasedOnSpectralCharacteristics");
                var filtersProperty = property.Properties.FirstOrDefault(x => x.Name == "Filters");

                if (filterBasedOnSpectralCharacteristicsProperty != null && filtersProperty != null)
                    filtersProperty.IsVisible = true.Equals(filterBasedOnSpectralCharacteristicsProperty.Value);
            }
        }

        private void OnGeneralDetailsModified(object sender, EventArgs e)
        {
            SetIsModified();
        }

        private void OnMeasurementSystemDetailsModified()
        {
            SetIsModified();
        }

        /// <summary>
        /// The product is saved through the provider before the equipment groups are read again to
        /// rebuild the chamber's sub-items. First throws unless a tree item and a group both carry
        /// the sender's name.
        /// </summary>
        private void OnDeviceProfileModified(ProductPageGenericGeneralStep.MeasurementSystemDetailsViewModel sender)
        {
            ConfigurationProvider.UpdateProduct(ProductDefinition);

            var item = Devices.Items.OfType<DeviceTreeChamberItemViewModel>().First(x => x.Model.Name == sender.Name);
            var chamberSettings = ConfigurationProvider.GetSystemEquipmentParameter().Groups.First(x => x.Name == sender.Name);
            item.UpdateSubItems(chamberSettings, ProductDefinition);

            InvokeSequenceResultsChanged();
        }

        /// <summary>
        /// The casts assume Details is the channel view model that was given this callback.
        /// Visibilities are recomputed on every edit. Only the two sample-average property names
        /// also notify sibling steps.
        /// </summary>
        private void OnChannelDetailsModified(string propertyName)
        {
            SetIsModified();

            UpdateUnitPropertyVisibilities(((ProductPageGenericGeneralStep.ChannelPropertiesViewModel)Details).Model.UnitProperties);
            UpdateChannelPropertiesVisibilities(((ProductPageGenericGeneralStep.ChannelPropertiesViewModel)Details).Model.ChannelProperties);

            if (propertyName == "OverrideSampleAveragesDeviceSettings" || propertyName == "SampleAverages")
                InvokeSequenceResultsChanged();
        }

        /// <summary>
        /// The general entry takes priority. A unit gets a new ChannelPropertiesViewModel on every
        /// selection, with its channel configuration matched by UnitName against the unit's
        /// SourceName, so the configuration may be null. A chamber reuses its prebuilt details, and
        /// any other selection, including null, leaves Details unchanged.
        /// </summary>
        private void UpdateDetails()
        {
            if (GeneralSettingsDummyList.SelectedItem != null)
            {
                Details = GeneralSettingsDummyList.Items[0].Details;
                return;
            }

            var selectedDevice = Devices.SelectedItem;
            if (selectedDevice is DeviceTreeUnitItemViewModel selectedUnitItem)
            {
                var channelMeasurementUnits = ProductDefinition.Current.ChannelsSetting.MeasurementChannelConfigurations;
                Details = new ProductPageGenericGeneralStep.ChannelPropertiesViewModel(channelMeasurementUnits.FirstOrDefault(x => x.UnitName == selectedUnitItem.Model.SourceName),
                                                                                       selectedUnitItem.Model,
                                                                                       OnChannelDetailsModified);
            }
            else if (Devices.SelectedItem is DeviceTreeChamberItemViewModel chamberItem)
            {
                Details = chamberItem.Details;
            }
        }

        public override void PerformModelCheck()
        {
            // Any other code that locks the same description object waits until the check
            // finishes.
            lock (ProductDescription)
            {
                var results = new List<ModelCheckResult>();
                foreach (var chamber in Devices.Items.OfType<DeviceTreeChamberItemViewModel>())
                {
                    // The cast relies on the constructor having given every chamber a
                    // MeasurementSystemDetailsViewModel. A null result means no warnings, which
                    // clears the chamber's flag.
                    var checkResult = ((ProductPageGenericGeneralStep.MeasurementSystemDetailsViewModel)chamber.Details).DeviceSettings.PerformModelCheck();
                    if (checkResult != null)
                    {
                        chamber.HasWarnings = true;
                        results.AddRange(checkResult);
                    }
                    else
                    {
                        chamber.HasWarnings = false;
                    }
                }

                // Warnings becomes null rather than an empty array when no chamber reported
                // anything.
                Warnings = results.Any() ? results.ToArray() : null;
            }
        }
    }
}
