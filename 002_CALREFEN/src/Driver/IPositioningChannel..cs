using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Data.PositioningSystem;
using System;
using System.Collections.Generic;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines Interface for positioning channels.
    /// </summary>
    public interface IPositioningChannel : IInitializable, IComposable, ITimeStampSynchronize
    {

        /// <summary>
        /// Gets the positioning services (axes).
        /// </summary>
        IComposableCollection<IPositioningService> PositioningServices { get; }

        /// <summary>
        /// Settable, so the last error can be cleared or replaced.
        /// </summary>
        ErrorEventArgs LastError { get; set; }

        /// <summary>
        /// Starts preconfigured positioning run
        /// </summary>
        void StartRun();

        /// <summary>
        /// Stops positioning run (if possible)
        /// </summary>
        void StopRun();

        /// <summary>
        /// Gets the legacy path.
        /// </summary>
        Path LegacyPath { get; }

        /// <summary>
        /// The pattern used by StartRun.
        /// </summary>
        Pattern CurrentPattern { get; }

        /// <summary>
        /// Current position of each axis, in index order.
        /// </summary>
        List<int> CurrentPositions { get; }

        /// <summary>
        /// Gets called, when a measurement position is reached.
        /// </summary>
        event EventHandler<ActionPositionReachedEventArguments> ActionPositionReached;

        /// <summary>
        /// Gets called, when an axis reaches its current target position.
        /// </summary>
        event EventHandler<AxisPositionReachedEventArguments> AxisPositionReached;

        /// <summary>
        /// Gets called, when a run has finished.
        /// </summary>
        event EventHandler<PositioningRunFinishedEventArguments> RunFinished;

        /// <summary>
        /// Raised at the start of a run; the end of a run is reported by RunFinished, or RunAborted
        /// if it was stopped.
        /// </summary>
        event EventHandler<PositioningRunStartedEventArguments> RunStarted;

        event EventHandler<PositioningRunAbortedEventArguments> RunAborted;

        /// <summary>
        /// Also sets LastError.
        /// </summary>
        event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Waits until run finishes 
        /// </summary>
        /// <param name="timeoutMs">timeoutMS</param>
        /// <returns>true if run finished before timeout, otherwise aborts run and returns false</returns>
        bool WaitUntilRunFinishes(int timeoutMs);

        /// <summary>
        /// Indicates if the positioning channel is ready to be moved to a position
        /// </summary>
        bool IsReadyToMove { get; }

        /// <summary>
        /// Sets measurement unit index mapping
        /// </summary>
        void SetMeasurementUnitMapping(IEnumerable<IMeasurementUnit> measurementUnits);

        /// <summary>
        /// Sets the pattern.
        /// </summary>
        /// <param name="pattern">Pattern to set.</param>
        void SetPattern(Pattern pattern);

        /// <summary>
        /// Sets the legacy path.
        /// </summary>
        /// <param name="path">Path to set.</param>
        void SetLegacyPath(Path path);
    }
}
