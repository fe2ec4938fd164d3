using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// Generates titles of a ResultViewItemResultViewModelBase for how its result and (optionally) result window should be displayed.
    /// </summary>
    public interface IViewItemTitleGenerator
    {
        /// <summary>
        /// Generates the title, based on the ResultViewItemResultViewModelBase item, its ChartTitle settings, and finally ResultDescription.
        /// Also considers multiple calls.
        /// </summary>
        LazyLocalizationString ComputeSingleResultTitle(ResultViewItemResultViewModelBase itemContent, ChartTitle titleSettings, ResultDescription resultInfo);
    }
}
