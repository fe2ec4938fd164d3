using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using System.Collections.Generic;

namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    ///     Positioning Service (SBC) Device
    /// </summary>
    public interface IPositioningService : IInitializable, IComposable, ITimeStampSynchronize
    {
        /// <summary>
        ///     the current position
        /// </summary>
        List<int> CurrentPositions { get; }

        /// <summary>
        ///     Returns the configuration for the PositioningService
        /// </summary>
        PropertyCollection ConfigurationProperties { get; }

        /// <summary>
        ///     Gets the currently used legacy path
        /// </summary>
        Path LegacyPath { get; }

        /// <summary>
        ///     Gets the path
        /// </summary>
        PositioningSystem.Pattern CurrentPattern { get; }

        /// <summary>
        /// Returns true if we are ready to move
        /// </summary>
        bool IsReadyToMove { get; }

        /// <summary>
        /// Starts the currently set positioning
        /// </summary>
        void Run();

        /// <summary>
        /// Aborts the currently running positioning
        /// </summary>
        void Abort();


        /// <summary>
        /// deviceIndex selects which device connected to the service is read.
        /// </summary>
        DigitalChannelData ReadDigitalIns(int deviceIndex);

        /// <summary>
        /// Read Speed
        /// </summary>
        /// <returns></returns>
        NumericalChannelData ReadLinespeed();

        /// <summary>
        /// Write Speed
        /// </summary>
        /// <param name="decimalChannelScan"></param>
        void WriteLineSpeed(double decimalChannelScan);


        /// <summary>
        /// Writes the given digital data to the outputs of the device picked by deviceIndex.
        /// </summary>
        void WriteDigitalOut(int deviceIndex, DigitalArgument data);

        /// <summary>
        /// Reads back the current state of the outputs of that device.
        /// </summary>
        DigitalChannelData ReadDigitalOuts(int deviceIndex);

        /// <summary>
        /// Raised whenever one of the configured positions is reached
        /// </summary>
        event System.EventHandler<ActionPositionReachedEventArguments> ActionPositionReached;

        /// <summary>
        /// Raised after an axis has stopped moving
        /// </summary>
        event System.EventHandler<AxisPositionReachedEventArguments> AxisPositionReached;

        /// <summary>
        /// Raised when an ongoing run has been aborted
        /// </summary>
        event System.EventHandler<PositioningRunAbortedEventArguments> RunAborted;

        /// <summary>
        /// Raised when the run has completed
        /// </summary>
        event System.EventHandler<PositioningRunFinishedEventArguments> RunFinished;

        /// <summary>
        /// Raised when the service has initiated a move
        /// </summary>
        event System.EventHandler<PositioningRunStartedEventArguments> RunStarted;

        /// <summary>
        /// Occurs whenever an error occurs
        /// </summary>
        event System.EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Tells the Service what do to
        /// </summary>
        /// <param name="pattern">The pattern to be set</param>
        void SetPattern(PositioningSystem.Pattern pattern);

        /// <summary>
        /// Sets a path in the legacy format; it is reported through LegacyPath, and CurrentPattern
        /// is set separately by SetPattern.
        /// </summary>
        void SetLegacyPath(Path path);
    }
}
