/*
 * Wraps a Theme for the editor's theme list, exposing its name, location and editability as
 * read-only properties that read the model each time they are accessed.
 */
using System;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Theming;

namespace CALREFEN.UI.WPF.ThemeEditor.ViewModel
{
    public class ThemeListItemViewModel : ListItemViewModelBase<ThemeListViewModel, ThemeListItemViewModel>
    {
        public Theme Model { get; private set; }

        public String Name
        {
            get { return Model.Name; }
        }

        public Uri Location
        {
            get { return Model.Location; }
        }

        public bool IsEditable
        {
            get { return Model.IsEditable; }
        }

        public ThemeListItemViewModel(Theme model)
        {
            Model = model;
        }
    }
}
