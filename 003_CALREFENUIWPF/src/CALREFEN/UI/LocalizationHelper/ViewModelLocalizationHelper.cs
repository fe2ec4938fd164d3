namespace CALREFEN.UI.LocalizationHelper
{
    using System.Collections.Generic;
    using System.Linq;
    using CALREFEN.UI.Base;

    /// <summary>
    /// Rebuilds the displayed texts of view models after a language change.
    /// </summary>
    public static class ViewModelLocalizationHelper
    {
        /// <summary>
        /// Calls Localize on each given view model that is an <see cref="ILocalizableViewModel"/>.
        /// </summary>
        public static void Localize(IEnumerable<ViewModelBase> viewModels)
        {
            foreach (var viewModel in viewModels.OfType<ILocalizableViewModel>())
                viewModel.Localize();
        }
    }
}
