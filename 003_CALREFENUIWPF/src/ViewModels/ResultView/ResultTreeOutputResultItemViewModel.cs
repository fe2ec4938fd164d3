/*
 * Leaf node of the result tree that wraps one output definition; its header is rebuilt from the
 * output's result name at construction and on each Update call.
 */
using CALREFEN.Babel;
using CALREFEN.Licensing;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultTreeOutputResultItemViewModel : ResultTreeItemViewModel
    {
        #region Properties

        public OutputResultDefinition Model { get; private set; }

        #endregion

        public void Update()
        {
            Header = new LazyLocalizationString(Model.Output.GetResultName());
        }

        public ResultTreeOutputResultItemViewModel(OutputResultDefinition model)
        {
            Model = model;
            Update();
        }
    }
}
