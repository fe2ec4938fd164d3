using CALREFEN.Toolkit.Product;
using CALREFEN.Common;
using System.Diagnostics.CodeAnalysis;
using CALREFEN.Driver.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Control;
using CALREFEN.Math.Calculation.Operation.Lowpass;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    /// <summary>
    /// Gets or sets additional properties to be used in <see cref="PropertyEditorViewModel.OnCreateItem"/> (default item registration).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PropertyEditorViewModelCreateItemContext
    {
        /// <summary>
        /// Gets or sets the property owner.
        /// </summary>
        public object PropertyOwner { get; set; }

        /// <summary>
        /// Gets or sets the wavelength array.
        /// </summary>
        public ISpectralArgument WavelengthArray { get; set; }

        /// <summary>
        /// Gets or sets the unit parameter.
        /// </summary>
        public SpectralUnitParameter UnitParameter { get; set; }

        /// <summary>
        /// Gets or sets the calculation description.
        /// </summary>
        public CalculationDescription CalculationDescription { get; set; }

        /// <summary>
        /// Gets or sets the control provider.
        /// </summary>
        public IControlProvider ControlProvider { get; set; }

        /// <summary>
        /// Gets or sets the configuration provider.
        /// </summary>
        public IConfigurationProvider ConfigurationProvider { get; set; }

        /// <summary>
        /// Gets or sets the product description.
        /// </summary>
        public IProductDescription ProductDescription { get; set; }

        /// <summary>
        /// Gets or sets the calculation inputs.
        /// </summary>
        public CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageCalculationStep.CalculationInputListViewModel Inputs { get; set; }
        /// <summary>
        /// Gets or sets the result view item.
        /// </summary>
        public ResultViewItemResultViewModelBase ResultViewItem { get; set; }
    }
}
