/*
 * Holds the result view editor's clipboard items, which remove themselves from Items. ClearCommand
 * replaces Items with a new empty collection and is enabled only while HasItems is true.
 */
using CALREFEN.UI.Base;
using System.Windows;
using System.Xml.Serialization;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace CALREFEN.UI.WPF.ViewModels.ResultView
{
    public class ResultViewEditorClipboardViewModel : ListViewModelBase<ResultViewEditorClipboardViewModel, ResultViewEditorClipboardItemViewModel>
    {
        public RelayCommand ClearCommand { get; private set; }

        private void Clear() => Items = new UIObservableCollection<ResultViewEditorClipboardItemViewModel>();

        public ResultViewEditorClipboardViewModel()
        {
            Items = new UIObservableCollection<ResultViewEditorClipboardItemViewModel>();
            ClearCommand = new RelayCommand(Clear, () => HasItems);
        }
    }
}
