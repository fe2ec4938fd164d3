/*
 * Exposes any object for a property-grid view, notifying on every reassignment, along with a
 * refresh command that is assigned from outside.
 */
using System.Windows.Input;

namespace Tool.CenServiceTool.ViewModels
{
    public class PropertyGridViewModel : CALREFEN.UI.Base.ViewModelBase
    {
        private object _objectToDisplay;
        public object ObjectToDisplay
        {
            get { return _objectToDisplay; }

            set
            {
                _objectToDisplay = value;
                OnPropertyChanged(nameof(ObjectToDisplay));
            }
        }

        public ICommand RefreshCommand { get; set; }
    }
}
