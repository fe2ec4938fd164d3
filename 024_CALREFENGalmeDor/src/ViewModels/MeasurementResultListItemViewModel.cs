/*
 * Represents one composable in the result list with a display color and a visibility flag. Each of
 * these raises a change notification only on a real change. The constructor picks a details view
 * model by the composable's runtime interface.
 */
using System.Windows.Media;
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementResultListItemViewModel : ViewModelBase
    {
        public MeasurementResultListViewModel List { get; private set; }
        public ObservableComposable Composable { get; private set; }
        public MeasurementResultListItemDetailsViewModel Details { get; private set; }

        private Color _color = Colors.Black;
        private bool _isVisible = true;

        public Color Color
        {
            get => _color;
            set
            {
                if (value == _color) return;
                _color = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public MeasurementResultListItemViewModel(ObservableComposable composable, MeasurementResultListViewModel list)
        {
            Composable = composable;
            List = list;

            // Cases are tried in order, so a composable implementing several interfaces gets the
            // first match: measurement unit before digital, and digital before numerical. Any
            // other kind leaves Details null, so consumers must allow for a null value.
            Details = Composable.Composable switch
            {
                IMeasurementUnit _ => new MeasurementResultListItemDetailsMeasurementUnitViewModel(Composable.AsMeasurementUnit, list),
                IDigitalInputChannel _ => new MeasurementResultListItemDetailsDigitalChannelViewModel(Composable.AsDigitalChannel),
                INumericalInputChannel _ => new MeasurementResultListItemDetailsNumericalChannelViewModel(Composable.AsMeasurementChannel),
                _ => null
            };
        }
    }
}
