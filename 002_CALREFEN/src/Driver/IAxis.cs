/*
 * Full contract for one motion axis. It combines manual moves, pattern runs, referencing,
 * initialization and property-change notification with its index, state, unit, position and
 * geometry. Velocity, acceleration and deceleration each come as a default plus a minimum and a
 * maximum. Events report changed positions, reached measurement positions, finished referencing,
 * errors and warnings.
 */
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Math;
using System.ComponentModel;

namespace CALREFEN.Driver
{
    public interface IAxis : IManualAxisOperation, IAutomaticAxisOperation, IAxisReferencing, IComposable, IInitializable, INotifyPropertyChanged
    {
        int AxisIndex { get; set; }

        /// <summary>
        /// An AxisState: Faulted, NotInitialized and Initialized are negative, Ready is 0 and
        /// Moving is 1.
        /// </summary>
        AxisState State { get; }

        void Stop();

        bool IsControllable { get; }

        bool Flip { get; set; }
        // NOTE: cannot be used in MCS. Use StatusValue instead.
        PositioningSystemError ErrorCode { get; }

        // NOTE: cannot be used in MCS. Use StatusValue instead.
        string ErrorMessage { get; }

        LengthUnit Unit { get; set; }
        double CurrentPosition { get; }
        double Length { get; }
        double Offset { get; }

        double PositionReachedWindow { get; set; }

        double DefaultVelocity { get; }

        double MinimumVelocity { get; }

        double MaximumVelocity { get; }

        double DefaultAcceleration { get; }

        double MinimumAcceleration { get; }

        double MaximumAcceleration { get; }

        double DefaultDeceleration { get; }

        double MinimumDeceleration { get; }

        double MaximumDeceleration { get; }

        event CurrentPositionChangedEventHandler CurrentPositionChanged;
        event MeasurementPositionReachedEventHandler MeasurementPositionReached;
        event ReferencingFinishedEventHandler ReferencingFinished;
        event AxisErrorEventHandler Error;
        event AxisWarningEventHandler Warning;
    }
}
