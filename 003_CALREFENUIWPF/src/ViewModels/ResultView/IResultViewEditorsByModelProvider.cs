using CALREFEN.Toolkit.Product;
using System.Collections.Generic;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// An object that provides editors for Result Views (such as the Edit command).
    /// </summary>
    public interface IResultViewEditorsByModelProvider
    {
        /// <summary>
        /// Returns the editors that apply to this view setting model, such as those used by the
        /// Edit command.
        /// </summary>
        List<ResultViewEditorViewModel> GetResultViewEditorsByModel(ViewSetting model);
    }
}
