/*
 * IUpdateSuspender that always reports itself suspended, carries no tag and does nothing when
 * disposed.
 */
using Abt.Controls.SciChart.Visuals;

namespace CALREFEN.UI.WPF.ViewModels.Result
{
    public sealed class DummyUpdateSuspender : IUpdateSuspender
    {
        public bool IsSuspended => true;

        public bool ResumeTargetOnDispose { get; set; }

        public object? Tag => null;

        public void Dispose()
        {
        }
    }
}
