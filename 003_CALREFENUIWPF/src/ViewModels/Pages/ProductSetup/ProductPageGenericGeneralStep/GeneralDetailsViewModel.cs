/*
 * Edits a product's name in place: the setter writes straight to the ProductDescription and, only
 * when the value differs, raises the property change, NameChanged and Modified in that order.
 */
using System;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageGenericGeneralStep;

/// <summary>
/// Details pane of the general settings entry: edits the product name in place.
/// </summary>
public class GeneralDetailsViewModel : ViewModelBase
{
    public ProductDescription Model { get; private set; }

    public string Name
    {
        get => Model.Name;
        set
        {
            // Assigning the current name returns early, so no event fires.
            if (value == Model.Name)
                return;

            Model.Name = value;
            OnPropertyChanged(nameof(Name));
            NameChanged?.Invoke(this, EventArgs.Empty);
            Modified?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler NameChanged;
    public event EventHandler Modified;

    public GeneralDetailsViewModel(ProductDescription productDescription)
    {
        Model = productDescription;
    }
}
