/*
 * A row for a measurement-history case. Update copies the storage size and queue figures from the
 * model and derives a fill fraction and two arc angles from the sizes for display.
 */
using CALREFEN.Interface;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ServiceArea
{
    public class MeasurementHistoryInfoDiagnosticCaseListItemViewModel : DiagnosticCaseListItemViewModel
    {
        #region Properties

        private long _maximumSize;
        public long MaximumSize
        {
            get => _maximumSize;
            set
            {
                if (value == _maximumSize) return;
                _maximumSize = value;
                OnPropertyChanged(nameof(MaximumSize));
            }
        }

        private long _currentSize;
        public long CurrentSize
        {
            get => _currentSize;
            set
            {
                if (value == _currentSize) return;
                _currentSize = value;
                OnPropertyChanged(nameof(CurrentSize));
            }
        }

        /// <summary>
        /// A fraction, not scaled by 100: a quarter full gives 0.25.
        /// </summary>
        private double _currentSizePercent;
        public double CurrentSizePercent
        {
            get => _currentSizePercent;
            set
            {
                if (value == _currentSizePercent) return;
                _currentSizePercent = value;
                OnPropertyChanged(nameof(CurrentSizePercent));
            }
        }

        private double _currentSizeAngle;
        public double CurrentSizeAngle
        {
            get => _currentSizeAngle;
            set
            {
                if (value == _currentSizeAngle) return;
                _currentSizeAngle = value;
                OnPropertyChanged(nameof(CurrentSizeAngle));
            }
        }

        private double _sizeLeftAngle;
        public double SizeLeftAngle
        {
            get => _sizeLeftAngle;
            set
            {
                if (value == _sizeLeftAngle) return;
                _sizeLeftAngle = value;
                OnPropertyChanged(nameof(SizeLeftAngle));
            }
        }

        private int _currentQueueLength;
        public int CurrentQueueLength
        {
            get => _currentQueueLength;
            set
            {
                if (value == _currentQueueLength) return;
                _currentQueueLength = value;
                OnPropertyChanged(nameof(CurrentQueueLength));
            }
        }

        private int _maxQueueLength;
        public int MaxQueueLength
        {
            get => _maxQueueLength;
            set
            {
                if (value == _maxQueueLength) return;
                _maxQueueLength = value;
                OnPropertyChanged(nameof(MaxQueueLength));
            }
        }

        #endregion

        #region constructor, Update()

        public MeasurementHistoryInfoDiagnosticCaseListItemViewModel(MeasurementHistoryInfoDiagnosticCase model) : base(model)
        {
        }

        public override void Update(DiagnosticCase model)
        {
            base.Update(model);
            // This throws InvalidCastException if handed another case type; base.Update has
            // already run by then, so the shared fields are set even in that case.
            var measurementModel = (MeasurementHistoryInfoDiagnosticCase)model;
            MaximumSize = measurementModel.MaxSize;
            CurrentSize = measurementModel.CurrentSize;
            // The angles split a full circle. With CurrentSize 250 and MaximumSize 1000,
            // CurrentSizeAngle is 0.25 × 360 = 90, SizeLeftAngle is 270 and CurrentSizePercent is
            // 0.25. The sizes are read back from the properties just set, and the cast to double
            // keeps the division from truncating to 0.
            CurrentSizeAngle = ((double)CurrentSize / MaximumSize) * 360.0;
            SizeLeftAngle = 360.0 - CurrentSizeAngle;
            // With MaximumSize 0, the double division yields NaN when CurrentSize is also 0 and
            // positive infinity otherwise, and the same values reach both angles.
            CurrentSizePercent = (double)CurrentSize / MaximumSize;
            CurrentQueueLength = measurementModel.CurrentQueueLength;
            MaxQueueLength = measurementModel.MaxQueueLength;
        }
        #endregion

    }
}
