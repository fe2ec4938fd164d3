/*
 * Tagged as task GlyphIconPresenter; activation and data reset do nothing here, leaving behavior
 * to ContentViewModelBase.
 */
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel
{
    [TaskName("GlyphIconPresenter")]
    internal class GlyphIconPresenterViewModel : ContentViewModelBase
    {
        public override void OnActivate()
        {
        }

        protected override void OnResetData()
        {
        }
    }
}
