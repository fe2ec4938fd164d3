using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common;
using CALREFEN.Common.Repository;
using CALREFEN.Composables;
using CALREFEN.Interface;

namespace CALREFEN.Toolkit
{
    /// <summary> Interface that represents a event history. </summary>
    public interface IEventHistory : IComposable, IUnique, ISystemInformationProvider, IDiagnosticCaseProvider
    {
        /// <summary>
        /// Sets the directory repository.
        /// </summary>
        /// <param name="directoryRepository">The directory repository.</param>
        void SetDirectoryRepository(IDirectoryRepository directoryRepository);

        /// <summary>
        /// Upper bound on the events the history keeps. It is get-only, so the implementation fixes
        /// it.
        /// </summary>
        int MaxItemCount { get; }


        /// <summary>
        /// Gets the configuration of the output that specifies whether
        /// a non-acknowledged event of type 'Error' is available.
        /// When no such event is available the output will be set to disable.
        /// </summary>
        DigitalOutConfiguration ErrorAvailableOutputConfiguration { get; }


        /// <summary>
        /// Gets the configuration of the output that specifies whether
        /// a non-acknowledged event of type 'Warning' is available.
        /// When no such event is available the output will be set to disable.
        /// </summary>
        DigitalOutConfiguration WarningAvailableOutputConfiguration { get; }


        /// <summary>
        /// Gets the configuration of the output that specifies whether
        /// a non-acknowledged event of type 'Information' is available.
        /// When no such event is available the output will be set to disable.
        /// </summary>
        DigitalOutConfiguration InformationAvailableOutputConfiguration { get; }
    }

    /// <summary>
    /// Receives the number of unacknowledged events for each log level. IsEnabled says whether the
    /// output takes part at all.
    /// </summary>
    public interface IEventHistoryStatusOutputInterface
    {
        /// <summary>
        /// Gets whether this output is enabled.
        /// </summary>
        bool IsEnabled { get; }


        /// <summary>
        /// Signals the number of unacknowledged events for the given log level.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <param name="count">The count.</param>
        void SignalUnackknowledgedEventCount(LogLevel logLevel, int count);
    }
}
