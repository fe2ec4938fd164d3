
/*
 * Registers the GlyphIconPresenter task, whose execution does nothing and always continues.
 */
namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("GlyphIconPresenter")]
    internal class TcTaskGlyphIconPresenter : TcCenterTaskBase
    {
        public override TcTaskResult ExecuteOperations()
        {
            return TcTaskResult.Continue;
        }
    }
}
