/*
 * Builds the Options step of the edit-view dialog. Update takes the option properties from the
 * item's content when that content is a result view, keeps only the font-size entries among the
 * theme entries, and hands the list to a property editor. SaveTo writes one changed option back by
 * its property name and passes the whole list along with it. SaveTo searches the list that Update
 * built, so Update must run first; the constructor calls it once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.UI.WPF.Base;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;
using CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup.ProductPageViewStep.ViewType;

namespace CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem
{
    public class EditViewDialogOptionsStepViewModel : StepsItemViewModel
    {
        #region Fields

        /// <summary>
        /// Rebuilt on every Update, and left empty when the content is not a result view; SaveTo
        /// looks up the changed option here by name.
        /// </summary>
        private List<IProperty> _properties;
        private readonly ResultViewEditorViewModel _editor;
        #endregion

        #region Properties

        public PropertyEditorViewModel Options { get; private set; }

        #endregion

        #region Constructor

        public EditViewDialogOptionsStepViewModel(ResultViewItemViewModel model,ResultViewEditorViewModel editor)
        {
            _editor = editor;
            HeaderKey = "Options";
            // Uses natural sort order, and keeps the category header shown even when there is only
            // one category.
            Options = new PropertyEditorViewModel() { SortComparism = PropertyEditorViewModel.NaturalSortComparison, HideCategoryIfOnlyOne = false };
            Update(model);
        }

    

        #endregion

        #region Update

        public void Update(ResultViewItemViewModel model)
        {
            var result = model.Content as ResultViewItemResultViewModelBase;

            _properties = new List<IProperty>();
            // Options that are not theme entries pass unchanged; a theme entry stays only if its
            // Name contains "FontSize", and that check is case-sensitive.
            if(result != null)
                _properties.AddRange(result.GetOptions(!_editor.IsHistory,_editor.IsHistory).Where(x=>!(x is Toolkit.Product.Theming.ThemeEntry) || ((Toolkit.Product.Theming.ThemeEntry)x).Name.Contains("FontSize"))); //return the fontsize theme entries
            // Assigned even when result is null, so the editor context never keeps a previous
            // item's content.
            Options.CreateItemContext.ResultViewItem = result;

            Options.Update(_properties);
        }

        #endregion

        /// <summary>
        /// Applies the changed option named in e; returns true, and false when the content is not a
        /// result view.
        /// </summary>
        public bool SaveTo(ResultViewItemViewModel model,PropertyChangedEventArgs e)
        {
            bool hasChanges = false;
            var result = model.Content as ResultViewItemResultViewModelBase;
            if (result != null)
            {
                // Holds off the editor's filtering and sorting while SetOption runs; the
                // suspension ends when the using block disposes.
                using (Options.SuspendApplyFilterAndSort())
                {
                    // Passes null when no property matches the name, and returns true whenever the
                    // content is a result view, whether or not a value changed.
                    result.SetOption(e.PropertyName, _properties.FirstOrDefault(x => x.Name == e.PropertyName), _properties);
                    hasChanges = true;
                }
            }

            return hasChanges;
         }
    }

    
}
