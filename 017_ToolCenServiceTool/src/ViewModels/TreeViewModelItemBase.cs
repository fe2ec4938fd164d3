/*
 * An empty generic class; neither type parameter is used.
 */
namespace Tool.CenServiceTool.ViewModels
{
    public class TreeViewModelItemBase<T1, T2>
    {
        public TreeViewModelItemBase()
        {
        }
    }
}
