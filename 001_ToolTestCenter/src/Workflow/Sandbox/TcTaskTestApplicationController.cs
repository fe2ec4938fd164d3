/*
 * Walks the application controller's component tree four levels deep by calling GetChildComponents
 * at each level, with an empty innermost loop body. Every run that completes without an exception
 * returns TcTaskResult.Continue.
 */
using CALREFEN.Composables;
using Tool.TestCenter.AppController;
using Tool.TestCenter.Workflow.Tasks;
namespace Tool.TestCenter.Workflow.Sandbox
{
  [TaskName("TestAppController")]
  public class TcTaskTestApplicationController : TcTaskRegistrar
  {
    public TcTaskTestApplicationController()
    { }

    public override TcTaskResult ExecuteOperations()
    {
      // The cast means the application controller must implement IComposable, or the cast throws.
      var childComponents = ((IComposable)TestCenterApplicationController).GetChildComponents();
      foreach (var childComponent in childComponents)
      {
        var childs1st = childComponent.GetChildComponents();
        foreach (var child1st in childs1st)
        {
          var childs2nd = child1st.GetChildComponents();
          foreach (var child2nd in childs2nd)
          {
            var childsRest = child2nd.GetChildComponents();
            foreach (var childRest in childsRest)
            { }
          }
        }
      }
      return TcTaskResult.Continue;
    }
  }
}
