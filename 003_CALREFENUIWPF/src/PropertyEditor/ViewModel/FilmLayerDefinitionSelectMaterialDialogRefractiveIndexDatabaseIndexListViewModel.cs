/*
 * Holds the filtered material rows of the dialog and adds commands that move the selection down or
 * up the list, stopping at either end instead of wrapping.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

#region FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListViewModel class implementation

public class FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListViewModel : ListViewModelBase
                                                                                               <
                                                                                                   FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListViewModel,
                                                                                                   FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListItemViewModel
                                                                                               >
{
    #region Public properties

    public RelayCommand SelectNextCommand { get; private set; }

    public RelayCommand SelectPreviousCommand { get; private set; }

    #endregion
    #region Private methods

    /// <summary>
    /// With no items nothing happens, and with no selection the first item is chosen. Otherwise the
    /// selection moves forward by one unless it is already on the last item.
    /// </summary>
    private void SelectNext()
    {
        if (this.Items == null)
            return;

        if (this.SelectedItem == null)
        {
            this.SelectedItem = this.Items.FirstOrDefault();
            return;
        }

        int index = this.Items.IndexOf(this.SelectedItem);

        if (index < this.Items.Count - 1)
            this.SelectedItem = this.Items[index + 1];
    }

    /// <summary>
    /// Mirrors SelectNext but moves back and stops at the first item; with no selection it also
    /// picks the first item, not the last.
    /// </summary>
    private void SelectPrevious()
    {
        if (this.Items == null)
            return;

        if (this.SelectedItem == null)
        {
            this.SelectedItem = this.Items.FirstOrDefault();
            return;
        }

        int index = this.Items.IndexOf(this.SelectedItem);

        if (index > 0)
            this.SelectedItem = this.Items[index - 1];
    }

    #endregion
    #region Constructor

    public FilmLayerDefinitionSelectMaterialDialogRefractiveIndexDatabaseIndexListViewModel()
    {
        SelectNextCommand = new RelayCommand(SelectNext);
        SelectPreviousCommand = new RelayCommand(SelectPrevious);
    }

    #endregion
}

#endregion
