/*
 * Holds the list items for a film layer collection and rebuilds all of them whenever Update runs,
 * giving each item its position and the parent's edit command for double clicks.
 */
using System.Linq;
using CALREFEN.Math.Calculation.Film;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class FilmLayerDefinitionListViewModel : ListViewModelBase<FilmLayerDefinitionListViewModel, FilmLayerDefinitionListItemViewModel>
    {
        public FilmLayerDefinitionCollectionPropertyViewModel Parent { get; private set; }

        public FilmLayerDefinitionCollection Model { get; private set; }


        public void Update(FilmLayerDefinitionCollection model)
        {
            // A null collection becomes an empty one, so the Select below still runs.
            Model = model ?? new FilmLayerDefinitionCollection();
            var selectedItem = SelectedItem;
            Items = new UIObservableCollection<FilmLayerDefinitionListItemViewModel>(Model.Select((x, i) => new FilmLayerDefinitionListItemViewModel(x, i, Parent.EditCommand)));
            // Selection is kept by position: a previously selected index 2 survives if the new
            // list has three or more items, otherwise the selection clears.
            SelectedItem = selectedItem is not null && Items.Count > selectedItem.Index ? Items[selectedItem.Index] : null;
        }


        public FilmLayerDefinitionListViewModel(FilmLayerDefinitionCollectionPropertyViewModel parent)
        {
            Parent = parent;
        }
    }
}
