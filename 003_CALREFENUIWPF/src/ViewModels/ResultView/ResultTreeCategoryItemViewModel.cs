/*
 * A tree node for one result category whose children are output nodes. UpdateFrom reconciles those
 * children with a new array: matched nodes are kept and updated, new ones added, leftovers
 * removed, then all are sorted by position. Localize rebuilds the header from Category.
 */
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultTreeCategoryItemViewModel : ResultTreeItemViewModel, ILocalizableViewModel
    {
        public string Category { get; private set; }

        public void UpdateFrom(OutputResultDefinition[] outputResults)
        {
            // The cast expects every child to be an output node; any other child type makes Cast
            // throw.
            var resultsToDelete = this.SubItems.Cast<ResultTreeOutputResultItemViewModel>().ToList();
            int sortOrder = 0;
            foreach (var result in outputResults)
            {
                var outputResult = resultsToDelete.FirstOrDefault(i => i.Model.Output != null && result.Output != null && i.Model.Output.Equals(result.Output));
                if (outputResult != null) resultsToDelete.Remove(outputResult);
                else SubItems.Add(outputResult = new ResultTreeOutputResultItemViewModel(result));
                outputResult.Update();
                outputResult.SortOrder = sortOrder++;
            }

            foreach (var itemToDelete in resultsToDelete) this.SubItems.Remove(itemToDelete);
            SortSubItems();
        }
        
        public ResultTreeCategoryItemViewModel(string category)
        {
            Category = category;
            Localize();
            LeftClickCommand = LeftDoubleClickCommand = ExpandCommand;
        }

        /// <summary>
        /// Can be called again to refresh the header text; it re-sorts the children but does not
        /// change which ones exist.
        /// </summary>
        public void Localize()
        {
            Header = new LazyLocalizationString(Category);
            SortSubItems();
        }

        private void SortSubItems() => SubItems.SortWithoutReset(i => i.SortOrder);
    }
}
