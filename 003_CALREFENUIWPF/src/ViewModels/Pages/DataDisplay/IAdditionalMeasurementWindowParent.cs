/*
 * Contract for the owner of an additional measurement window. The owner supplies the view tree and
 * the product, says whether the commands popup may be used, and handles popup opening, edit
 * requests and view changes.
 */
using CALREFEN.Babel;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep;
using System;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay
{
    public interface IAdditionalMeasurementWindowParent
    {
        ViewTreeViewModel Views { get; }
        Toolkit.Product.IProductDefinition Product { get; }

        /// <summary>
        /// Determines if DataDisplayAdditionalMeasurementWindowBase.CommandsPopup is filled in and may be used.
        /// </summary>
        bool SupportsCommandsPopup { get; }
        /// <summary>
        /// Receives the popup view model just before the popup opens.
        /// </summary>
        void OnCommandsPopupBeforeOpen(ResultView.ContextCommandsPopupViewModel contextMenu);
        /// <summary>
        /// These two handlers have the EventHandler signature, so they can be subscribed to events
        /// directly.
        /// </summary>
        void OnEditItemRequested(object sender, EventArgs e);
        void OnViewsModified(object sender, EventArgs e);
    }
}
