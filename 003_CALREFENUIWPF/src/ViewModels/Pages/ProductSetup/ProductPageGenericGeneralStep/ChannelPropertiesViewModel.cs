using System;
using System.Linq;
using CALREFEN.Driver.Data;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGenericGeneralStep;

/// <summary>
/// Details pane of one unit: the product's unit properties and the properties of each of its
/// channels. Every edit reports the edited property's name.
/// </summary>
public class ChannelPropertiesViewModel : ViewModelBase
{
    public MeasurementChannelConfiguration Model { get; private set; }
    public UnitParameter Unit { get; private set; }
    public PropertyEditorViewModel UnitProperties { get; private set; }
    public PropertyEditorViewModel[] ChannelProperties { get; private set; }

    public ChannelPropertiesViewModel(MeasurementChannelConfiguration model, UnitParameter unit, Action<string> onModified)
    {
        Model = model;
        Unit = unit;
        // A unit without a channel configuration in the product gets no editors.
        if (Model == null)
            return;

        UnitProperties = CreateEditor(Model.UnitProperties, onModified);
        ChannelProperties = Model.ChannelProperties.Select(x => CreateEditor(x.Properties, onModified)).ToArray();
    }

    private static PropertyEditorViewModel CreateEditor(CALREFEN.Common.Data.PropertyCollection properties, Action<string> onModified)
    {
        var editor = new PropertyEditorViewModel { SortComparism = PropertyEditorViewModel.SortOrderSortComparism };
        editor.Update(properties);
        editor.PropertyModified += (s, e) => onModified?.Invoke(e.PropertyName);
        return editor;
    }
}
