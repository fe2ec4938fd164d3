/*
 * A property-grid editor whose details button opens a modal dialog that shares this editor's
 * DataContext. Before the dialog opens, the view model's property provider is refreshed from its
 * source, so the dialog starts from current values.
 */
using System.Windows;
using CALREFEN.GalmeDor.ViewModels;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for PropertyGridDefaultBehaviorMappingEditorView.xaml
    /// </summary>
    public partial class PropertyGridDefaultBehaviorMappingEditorView
    {
        public PropertyGridDefaultBehaviorMappingEditorView()
        {
            InitializeComponent();
        }

        private void DetailsBtnClick(object sender, RoutedEventArgs e)
        {
            // The DataContext must be this view model type: any other type throws
            // InvalidCastException here, and a null DataContext throws on the next line.
            var viewModel = (PropertyGridDefaultBehaviorMappingEditorViewModel)DataContext;
            viewModel.PropertyProvider.UpdateFromSource();
            
            var dlg = new PropertyGridDefaultBehaviorMappingEditorViewDialog()
                      {
                          Owner = Application.Current.MainWindow,
                          DataContext = DataContext
                      };
            // Blocks until the dialog closes. The dialog is owned by the main window, and edits in
            // it act on the same view model as this editor.
            dlg.ShowDialog();
        }
    }
}
