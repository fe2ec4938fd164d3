/*
 * Lists the view settings of a collection as items, each pairing a setting with a result view
 * editor built for it by a supplied factory. Setting Model wraps the collection in an
 * ElementTransformer and uses its collection as Items, while a null model leaves Items null. Views
 * exposes the result view of each item's editor in item order. The list is created non-editable
 * with an optional preselected view.
 */
using System;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Base;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using CALREFEN.UI.WPF.ViewModels.ResultView;
using CALREFEN.Toolkit.Product;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.Pages.DataDisplay
{
    public class ViewListItemViewModel : ListItemViewModelBase<ViewListViewModel, ViewListItemViewModel>
    {
        private LazyLocalizationString _header;

        public ViewSetting Model { get; set; }

        public LazyLocalizationString Header
        {
            get => _header;
            set
            {
                if (value == _header)
                {
                    return;
                }
                _header = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The header is rebuilt only here, from the model's current name.
        /// </summary>
        public void UpdateHeader()
        {
            Header = new LazyLocalizationString(Model.Name);
        }

        /// <summary>
        /// Returns the editor that is bound to this view
        /// </summary>
        public ResultViewEditorViewModel Editor { get; private set; }

        public ViewListItemViewModel(ViewSetting model, ResultViewEditorViewModel editor)
        {
            Model = model;
            Editor = editor;
            UpdateHeader();
        }

    }

    public class ViewListViewModel : EditableListViewModelBase<ViewListViewModel, ViewListItemViewModel>
    {
        private ObservableCollection<ViewSetting>? _model;
        private readonly Func<ViewSetting, ResultViewEditorViewModel> _createEditor;
        private ElementTransformer<ViewSetting, ViewListItemViewModel>? _modelTransformer;

        /// <summary>
        /// Returns the list of views as its model
        /// </summary>
        public ObservableCollection<ViewSetting>? Model
        {
            get => _model;
            set
            {
                // Assigning the same collection again is ignored, so the existing items and their
                // editors are kept.
                if (value == _model)
                {
                    return;
                }
                _model = value;
                // The transformer is given a factory that builds each item with its own editor
                // from _createEditor.
                _modelTransformer = _model is null ? null :
                    new ElementTransformer<ViewSetting, ViewListItemViewModel>(_model,
                    vs => new ViewListItemViewModel(vs, _createEditor(vs)));
                Items = _modelTransformer?.Collection;
                UpdateCommands();
            }
        }

        /// <summary>
        /// Returns all result view viewmodels from all items
        /// </summary>
        public IEnumerable<ResultViewViewModel> Views => Items.Select(x => x.Editor.View);

        /// <summary>
        /// Adds a new result view item
        /// </summary>
        protected override void AddItem()
        {
        }

        /// <summary>
        /// _createEditor is assigned before Model because the Model setter hands it to the
        /// transformer. SelectedItem becomes the item whose setting equals selectedView under ==,
        /// or null if none matches.
        /// </summary>
        public ViewListViewModel(ObservableCollection<ViewSetting> model, Func<ViewSetting, ResultViewEditorViewModel> createEditor, ViewSetting? selectedView = null)
        {
            _createEditor = createEditor;
            Model = model;
            SelectedItem = Items.FirstOrDefault(x => x.Model == selectedView);
            IsEditable = false;
        }
    }
}
