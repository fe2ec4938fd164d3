/*
 * Contract for view models that list the results of their model check.
 */
using System.Collections.Generic;
using CALREFEN.UI.WPF.Dialogs;

namespace CALREFEN.UI.WPF;

public interface IModelCheckableViewModel
{
    IEnumerable<ModelCheckResultViewModel> EnumerateModelCheckResults();
}
