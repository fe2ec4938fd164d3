/*
 * Lets the user pick an active profile for each device of an equipment group and writes the
 * choices back into the product's channel device configurations.
 * ProductGroupDeviceSettingsViewModel asks the product which devices need a profile and builds one
 * ProductDeviceSettingsViewModel per device. When a selection changes, the child calls its
 * parent's ProfileChanged, which rewrites the configuration of every listed device and then
 * notifies the owner. PerformModelCheck flags devices with no selection or with a hidden
 * placeholder selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.ViewModels.Pages.CurveSetup;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Device;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGenericGeneralStep;

public class ProductDeviceSettingsViewModel : ViewModelBase
{
    public ProductDeviceSettingsViewModel(ProductGroupDeviceSettingsViewModel parent, string deviceName, string[] availableProfiles, string[] referencedProfiles, string selectedProfile, bool prefixedDeviceHeaders)
    {
        Parent = parent;
        DeviceName = deviceName;
           
        // With prefixedDeviceHeaders the header uses a localizable pattern that includes the
        // device name; otherwise the header is just the device name.
        Header = prefixedDeviceHeaders ? new LazyLocalizationString(new LocalizableText("Product_General_ProfileSelectorHeader {0}", new object[] { deviceName })) : new LazyLocalizationString(deviceName);
        // Every available profile is listed, but only profiles in referencedProfiles are enabled.
        // Example: available ["A","B"], referenced ["A"] gives A enabled and B disabled with the
        // not-referenced text.
        Profiles = new SimpleListBoxViewModel()
        {
            Items = new UIObservableCollection<SimpleListBoxItemViewModel>(availableProfiles.Select(x => new SimpleListBoxItemViewModel()
            {
                Header = new LazyLocalizationString(referencedProfiles.Contains(x) ? x.ToLocalizableText() : new LocalizableText("Product_General_ProfileNotReferenced {0:Name}", new object[] { x.ToLocalizableText() })),
                Value = x,
                IsEnabled = referencedProfiles.Contains(x),
            })),
        };

        Profiles.SelectedItem = Profiles.Items.FirstOrDefault(x => (string)x.Value == selectedProfile);
        // A stored selection that is not among the available profiles gets a hidden placeholder
        // item, so the existing value stays selected. Example: selected "C" with items A and B
        // adds an invisible C and selects it; PerformModelCheck then reports it as invalid.
        if(Profiles.SelectedItem is null && !string.IsNullOrEmpty(selectedProfile))
        {
            var pseudoProfile = new SimpleListBoxItemViewModel() { Value = selectedProfile, Header = new LazyLocalizationString(selectedProfile), IsVisible = false };
            Profiles.Items.Add(pseudoProfile);
            Profiles.SelectedItem = pseudoProfile;
        }

        // The handler is attached only after the initial selection is set, so building the view
        // never triggers ProfileChanged or writes to the product.
        Profiles.SelectedItemChanged += OnProfilesSelectedItemChanged;
    }

    private void OnProfilesSelectedItemChanged(object sender, EventArgs e)
    {
        // A null selection is ignored. A real selection clears any earlier check error and pushes
        // the change to the parent.
        if(Profiles.SelectedItem is not null)
        {
            Profiles.ModelCheckResult = null;
            Parent.ProfileChanged(this);
        }    
    }

    public ProductGroupDeviceSettingsViewModel Parent { get; }
    public string DeviceName { get; }
    public LazyLocalizationString Header { get; }
    public SimpleListBoxViewModel Profiles { get; }
}

public class ProductGroupDeviceSettingsViewModel : ViewModelBase
{
    private IList<ProductDeviceSettingsViewModel> _items;
    private readonly IProductDefinition _product;
    private readonly Action<ProductDeviceSettingsViewModel> _onProfileChanged;
    private readonly bool _prefixedDeviceHeaders;
    private readonly Action _onModelCheckResultActivate;

    /// <summary>
    /// False both when Items is null and when it is empty.
    /// </summary>
    public bool HasItems => Items?.Any() ?? false;
    public IList<ProductDeviceSettingsViewModel> Items
    {
        get => _items;
        set
        {
            if (value == _items)
                return;

            _items = value;
            OnPropertyChanged(nameof(Items));
            // HasItems is computed from Items, so it is notified together with it.
            OnPropertyChanged(nameof(HasItems));
        }
    }

    public ProductGroupDeviceSettingsViewModel(IProductDefinition product, Action<ProductDeviceSettingsViewModel> onProfileChanged, bool prefixedDeviceHeaders = true, Action onModelCheckResultActivate = null)
    {
        _product = product;
        _onProfileChanged = onProfileChanged;
        _prefixedDeviceHeaders = prefixedDeviceHeaders;
        _onModelCheckResultActivate = onModelCheckResultActivate;
    }

    public void SetGroup(GroupedEquipmentParameters group)
    {
        var devicesIntendedForProfileSelectionInfo = _product.GetDevicesIntendedForProfileSelectionInfo(group);
        // If the product returns null for the group, Items becomes null and HasItems becomes
        // false.
        Items = devicesIntendedForProfileSelectionInfo?.Select(x => new ProductDeviceSettingsViewModel(this, x.deviceName, x.availableDeviceProfiles, x.availableDeviceProfilesSpecifiedForValidSiteLocations, x.selectedDeviceProfile, _prefixedDeviceHeaders)).ToList();
    }

    /// <summary>
    /// Sets or clears the check result on each device's profile list. It returns the collected
    /// results, or null when there are no items or nothing was flagged.
    /// </summary>
    public ModelCheckResult[] PerformModelCheck()
    {
        if(Items is null)
            return null;

        foreach(var x in Items)
        {
            if(x.Profiles.SelectedItem is null)
            {
                x.Profiles.ModelCheckResult = new ModelCheckResultViewModel(new ModelCheckResult()
                {
                    Message = "Product_General_ProfileNotSet",
                    Source = "Profile_" + x.DeviceName,
                    Type = ModelCheckResultType.Error
                }, _onModelCheckResultActivate);
            }
            else if(!x.Profiles.SelectedItem.IsVisible) // IsVisible == false is a special case for previously added pseudo-profile meaning that there is a fake profile being set as selected.
            {
                x.Profiles.ModelCheckResult = new ModelCheckResultViewModel(new ModelCheckResult()
                {
                    Message = "Product_General_ProfileInvalid",
                    Source = "Profile_" + x.DeviceName
                }, _onModelCheckResultActivate);
            }
            else
            {
                x.Profiles.ModelCheckResult = null;
            }
        }

        // The results are read back from the view models just updated, so only devices flagged in
        // this pass contribute.
        var modelCheckResults = new List<ModelCheckResult>(Items.Select(x => x.Profiles.ModelCheckResult?.Model).Where(x => x is not null));

        return modelCheckResults.Any() ? modelCheckResults.ToArray() : null;
    }

    /// <summary>
    /// Every listed device is rewritten, not only changedItem, so the stored configurations always
    /// mirror all current selections.
    /// </summary>
    internal void ProfileChanged(ProductDeviceSettingsViewModel changedItem)
    {
        // Locking on the product object serializes this update with any other code that locks the
        // same instance.
        lock (_product)
        {
            var channelsSetting = _product.Current.ChannelsSetting;
            // Creates the configuration list when it is missing, so the lookups below never run
            // against null.
            channelsSetting.DeviceConfigurations ??= new DeviceConfigurationList();

            foreach (var item in Items)
            {
                var deviceConfiguration = channelsSetting.DeviceConfigurations.FirstOrDefault(x => x.DeviceName == item.DeviceName);
                // A device with no configuration yet gets a new entry named after it.
                if(deviceConfiguration is null)
                    channelsSetting.DeviceConfigurations.Add(deviceConfiguration = new DeviceConfiguration { DeviceName = item.DeviceName });

                // A missing selection or the hidden placeholder stores null, so only a real,
                // visible profile becomes active.
                deviceConfiguration.ActiveProfileName = item.Profiles.SelectedItem?.IsVisible == true ? (string)item.Profiles.SelectedItem.Value : null;
            }
        }

        // The owner is notified after the lock is released, with the device whose selection
        // triggered the update.
        _onProfileChanged?.Invoke(changedItem);
    }
}
