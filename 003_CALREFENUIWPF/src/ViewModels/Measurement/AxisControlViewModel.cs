/*
 * Shows and drives one axis of a positioning channel. A 250 ms timer polls the traverse control
 * for readiness and position, seeds the target from the first reading and flags when the axis is
 * within one unit of the target. The move command then drives to that target through the same
 * control. Moving state is shared across every instance through two static events, so while any
 * axis moves the others report IsMoving and their move commands are blocked. Dispose unhooks those
 * static handlers and stops polling.
 */
using CALREFEN.Driver;
using CALREFEN.UI.Base;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.ViewModels.Measurement
{
    using Math = System.Math;

    public class AxisControlViewModel : ViewModelBase, IDisposable
    {

        #region Fields

        private double? _currentPosition = null;
        private double? _targetPosition = null;

        private readonly IPositioningChannel? _positioningChannel;
        private readonly int _axisIndex;
        /// <summary>
        /// Without a synchronizing object, Elapsed fires on a thread-pool thread every 250 ms, so
        /// OnUpdate and the property notifications it causes run off the UI thread.
        /// </summary>
        private Timer? _pollingTimer = new Timer(250);
        private bool _isMoving;
        private readonly EquipmentControl? _traverseControl = null;
        private bool _isOnTargetPosition;
        /// <summary>
        /// Starts true and holds that value until the first poll reads the real state from the
        /// traverse control.
        /// </summary>
        private bool _isReady = true;
        private bool _isInitialized;
        /// <summary>
        /// The handler delegates are kept so Dispose can remove the very same delegates from the
        /// static events.
        /// </summary>
        private readonly EventHandler _moveStartedHandler;
        private readonly EventHandler _moveFinishedHandler;
        #endregion Fields

        #region Constructors

        public AxisControlViewModel(string name, IPositioningChannel? positioningChannel, int axisIndex, EquipmentControl? traverseControl, double maxPosition = double.PositiveInfinity)
        {
            _positioningChannel = positioningChannel;
            _axisIndex = axisIndex;
            _traverseControl = traverseControl;
            Name = name;
            MaxPosition = maxPosition;

            _pollingTimer!.Start();
            _pollingTimer.Elapsed += OnUpdate;
            MoveToTargetPosition = new AsyncCommandSimple(MoveToTargetPositionProc, CanMove);
            // The handlers react only to other instances. The IsMoving setter acts only on a
            // change, so each axis that gets marked raises the event once more, and the relay
            // stops once every axis is marked.
            Movestarted += (_moveStartedHandler = (sender, args) =>
            {
                if (sender != this)
                {
                    IsMoving = true;
                }
            });
            Movefinished += (_moveFinishedHandler = (sender, args) =>
            {
                if (sender != this)
                {
                    IsMoving = false;
                }
            });
        }

        /// <summary>
        /// Enabled only when no axis is moving, the channel is ready, IsInitialized has been set,
        /// and the axis is not already within one unit of its target.
        /// </summary>
        private bool CanMove(object? arg)
        {
            if (IsMoving || !IsReady || !IsInitialized)
            {
                return false;
            }
            if (IsOnTargetPosition)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Setting IsMoving first raises Movestarted, so every other axis blocks its command while
        /// this one drives. The finally resets it and raises Movefinished even if DriveToPosition
        /// throws. Nothing is driven while TargetPosition is still null.
        /// </summary>
        private void MoveToTargetPositionProc()
        {
            try
            {
                IsMoving = true;
                if (TargetPosition.HasValue)
                    _traverseControl!.DriveToPosition(_positioningChannel!, _axisIndex, TargetPosition.Value);
            }
            finally
            {
                IsMoving = false;
            }
        }

        private void OnUpdate(object? sender, ElapsedEventArgs e)
        {
            // Any exception from the control is caught and dropped, so one failed read does not
            // end polling and the next tick tries again.
            try
            {
                if (_traverseControl == null)
                {
                    return;
                }
                // Position is read only while the channel reports ready. Commands are refreshed on
                // every tick either way.
                IsReady = _traverseControl.GetIsReady(_positioningChannel!);
                if (IsReady)
                {
                    CurrentPosition = _traverseControl.GetCurrentPosition(_positioningChannel!, _axisIndex);
                    // The first successful reading becomes the target, so a fresh axis starts out
                    // on target with its move command disabled.
                    TargetPosition ??= CurrentPosition.Value;
                    // Being within one unit counts as on target. With a target of 100, a current
                    // position of 99.4 differs by 0.6, giving true, while 98.9 differs by 1.1,
                    // giving false.
                    IsOnTargetPosition = Math.Abs(TargetPosition.Value - CurrentPosition.Value) < 1.0d;
                }
                UpdateCommands();
            }
            catch (Exception)
            {
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Because these events are static, every AxisControlViewModel sees every other instance's
        /// moves, and sender identifies the axis that changed.
        /// </summary>
        private static event EventHandler? Movestarted;
        private static event EventHandler? Movefinished;

        #endregion Events

        #region Properties

        public bool IsInitialized
        {
            get => _isInitialized;
            set
            {
                if (value == _isInitialized)
                {
                    return;
                }

                _isInitialized = value;
                OnPropertyChanged();
                UpdateCommands();
            }
        }

        public new string Name { get; private set; }

        public ICommand MoveToTargetPosition { get; set; }

        public double? CurrentPosition
        {
            get => _currentPosition;
            set
            {
                _currentPosition = value;
                OnPropertyChanged();
            }
        }

        public double MaxPosition { get; private set; }

        public bool IsOnTargetPosition
        {
            get => _isOnTargetPosition;
            set
            {
                _isOnTargetPosition = value;
                OnPropertyChanged();
            }
        }

        public double? TargetPosition
        {
            get => _targetPosition;
            set
            {
                if (value == null)
                {
                    return;
                }

                // Values above MaxPosition are clamped and the result is truncated toward zero.
                // With MaxPosition 200, 250.8 is stored as 200, and with no limit 12.7 becomes 12.
                // Null assignments are ignored, so once set the target cannot be cleared.
                var newValue = Math.Min(value.Value, MaxPosition);
                if (newValue == _targetPosition)
                {
                    return;
                }

                _targetPosition = (int)newValue;
                OnPropertyChanged();
            }
        }

        public bool IsReady
        {
            get => _isReady;
            private set
            {
                if (_isReady != value)
                {
                    _isReady = value;
                    UpdateCommands();
                    OnPropertyChanged();
                }
            }
        }

        public bool IsMoving
        {
            get => _isMoving;
            set
            {
                if (value != _isMoving)
                {
                    _isMoving = value;
                    if (_isMoving)
                    {
                        Movestarted?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        Movefinished?.Invoke(this, EventArgs.Empty);
                    }

                    UpdateCommands(MoveToTargetPosition);
                    OnPropertyChanged();
                }
            }
        }

        public int AxisIndex => _axisIndex;

        #endregion Properties

        /// <summary>
        /// Static events hold the handlers and, through them, this instance. Removing them releases
        /// it from every other axis's move notifications.
        /// </summary>
        public void Dispose()
        {
            Movestarted -= _moveStartedHandler;
            Movefinished -= _moveFinishedHandler;
            _pollingTimer!.Stop();
            _pollingTimer = null;
        }
    }
}
