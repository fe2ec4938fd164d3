/*
 * Keeps a tree node for one calculation in step with its outputs, reusing existing child nodes
 * instead of recreating them. Update keeps enabled outputs, optionally limited to given result
 * types. If those outputs span several ResultCategory values, the children are category nodes that
 * each hold output nodes; otherwise the output nodes sit directly under the calculation. Matched
 * children are updated, unmatched ones removed, and SortOrder records the current output order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Math;
using CALREFEN.Math.Calculation;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.ProductGraphView;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    /// <summary>
    /// The hierarchy presented by this one is Calculation -> Result Category -> Output Result
    /// </summary>
    public class ResultTreeCalculationDescriptionItemViewModel : ResultTreeItemViewModel
    {
        public void Update(CalculationDescription calculationDescription, ICollection<ResultType> includedResultTypes = null)
        {
            this.Model = calculationDescription;
            Header = new LazyLocalizationString(Model.CalculationName);
            // Without includedResultTypes every enabled output is kept; with it, only enabled
            // outputs whose OutputType is listed are kept.
            var outputs = Model.Outputs.Where(output => output.IsEnabled && (includedResultTypes == null || includedResultTypes.Contains(output.OutputType))).ToArray();
            var byCategoryOnly = outputs.ToLookup(r => r.Output.ResultCategory);
            // Category nodes appear only for two or more categories: outputs in "X" and "Y" give
            // two category nodes, while outputs all in "X" give a flat list. With no outputs at
            // all, the flat branch runs and removes every child.
            if (byCategoryOnly.Count > 1)
            {
                // Starts as every current child and loses each child that is reused; the rest are
                // removed. This includes output nodes left from an earlier flat update, which the
                // type filter never matches.
                var itemsToDelete = SubItems.ToList();
                int sortOrder = 0;
                foreach (var category in byCategoryOnly)
                {
                    var currentCategory = category.Key;
                    var categoryItem = itemsToDelete.OfType<ResultTreeCategoryItemViewModel>().FirstOrDefault(i=>i.Category == currentCategory);
                    if (categoryItem != null) itemsToDelete.Remove(categoryItem);
                    else SubItems.Add(categoryItem = new ResultTreeCategoryItemViewModel(currentCategory));
                    categoryItem.UpdateFrom(category.ToArray());
                    categoryItem.SortOrder = sortOrder++;
                }                
                foreach (var itemToDelete in itemsToDelete) SubItems.Remove(itemToDelete);
                SortSubItems();
            }
            else
            {
                var itemsToDelete = SubItems.ToList();
                int sortOrder = 0;
                foreach (var result in outputs)
                {
                    // Children are matched by Output.Equals; a null Output on either side never
                    // matches, so such an output gets a fresh node on every update.
                    var outputResult = itemsToDelete.OfType<ResultTreeOutputResultItemViewModel>().FirstOrDefault(i => i.Model.Output != null && result.Output != null && i.Model.Output.Equals(result.Output));
                    if (outputResult != null) itemsToDelete.Remove(outputResult);
                    else SubItems.Add(outputResult = new ResultTreeOutputResultItemViewModel(result));
                    outputResult.Update();
                    outputResult.SortOrder = sortOrder++;
                }

                foreach (var itemToDelete in itemsToDelete) SubItems.Remove(itemToDelete);
            }
        }
       
        public ResultTreeCalculationDescriptionItemViewModel(CalculationDescription model)
        {
            Model = model;
            Header = new LazyLocalizationString(this.Model.CalculationName);
            LeftClickCommand = LeftDoubleClickCommand = ExpandCommand;
        }

        public CalculationDescription Model { get; private set; }

        private void SortSubItems() => SubItems.SortWithoutReset(i => i.SortOrder);
    }
}
