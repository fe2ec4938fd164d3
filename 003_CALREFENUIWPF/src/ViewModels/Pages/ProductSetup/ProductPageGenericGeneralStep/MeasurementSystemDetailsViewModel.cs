/*
 * Builds the details view of one measurement system by matching the group's name against the
 * product's measurement system configurations, exposing that configuration's properties in a
 * property editor and its devices' profile choices. Property edits and profile changes are both
 * forwarded to the caller's callbacks, so the owning page learns about modifications without
 * polling.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using CALREFEN.UI.WPF.ViewModels.Pages.CurveSetup;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGeneric;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGenericGeneralStep;

public class MeasurementSystemDetailsViewModel : ViewModelBase
{
    private string _name;
        
    public MeasurementSystemConfiguration Model { get; private set; }

    public string Name
    {
        get => _name;
        private set
        {
            if (value == _name)
                return;
                
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }
    
    public PropertyEditorViewModel Properties { get; private set; }
    public ProductGroupDeviceSettingsViewModel DeviceSettings { get; }

    public MeasurementSystemDetailsViewModel(IProductDefinition product, GroupedEquipmentParameters group, Action onModified, Action<MeasurementSystemDetailsViewModel> onDeviceProfileModified, Action onModelCheckResultActivate)
    {
        // Precondition: the product must contain a configuration whose MeasurementSystemName
        // equals group.Name, since FirstOrDefault gives null otherwise and the next line reads
        // from Model.
        Model = product.Current.GeneralSetting.MeasurementSystemConfigurations.FirstOrDefault(x => x.MeasurementSystemName == group.Name);
        Name = Model.MeasurementSystemName;
        Properties = new PropertyEditorViewModel { SortComparism = PropertyEditorViewModel.SortOrderSortComparism };
        Properties.Update(Model.Properties);
        // Every property edit only signals onModified; the editor itself holds the changed values.
        Properties.PropertyModified += (s, e) => onModified?.Invoke();

        // A profile change first reports this details view through onDeviceProfileModified, then
        // raises onModified; false turns off the prefixed device headers, so each device is headed
        // by its plain name.
        DeviceSettings = new ProductGroupDeviceSettingsViewModel(product, (_) =>
        {
            onDeviceProfileModified?.Invoke(this);
            onModified?.Invoke();
        }, false, onModelCheckResultActivate);

        // SetGroup is what fills DeviceSettings.Items, so the device list stays empty until this
        // call.
        DeviceSettings.SetGroup(group);
    }
}
