using System;
using System.IO;

using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// Checks the available free diskspace periodically and raises an event when the free space is under
    /// the configured limit.
    /// </summary>
    public class AvailableDiskSpaceGuard : IDisposable
    {
        private readonly IntervalActionHelper _checkTimer;

        /// <summary>
        /// Gets or sets the drive letter the available free space should be checked for.
        /// </summary>
        public string DriveLetter { get; set; }

        /// <summary>
        /// Gets or sets the free space limit in bytes the available free space should be checked
        /// against - if it falls bleow.
        /// </summary>
        public long FreespaceLimitBytes { get; set; }

        /// <summary>
        /// Returns the free space warning limit in bytes.
        /// </summary>
        public long FreeSpaceWarningLimitBytes { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the free space warning limit exceeded.
        /// </summary>
        public bool FreeSpaceWarningLimitExceeded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the free space limit exceeded.
        /// </summary>
        public bool FreeSpaceLimitExceeded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AvailableDiskSpaceGuard"/> is started (running).
        /// </summary>
        public bool IsStarted => _checkTimer.IsEnabled;

        /// <summary>
        /// Create a new instance of a <see cref="AvailableDiskSpaceGuard"/> with given path and check interval.
        /// </summary>
        /// <param name="driveLetter">Path of a file on the drive to be checked (e.g. c:\user\myself\plugin.dll)</param>
        /// <param name="checkInterval">Interval between two checks of the free disk space.</param>
        /// <param name="freespaceWarningLimitBytes">Lower limit in bytes where the warning event is thrown</param>
        /// <param name="freespaceLimitBytes">Lower limit in bytes where the error event is thrown</param>
        public AvailableDiskSpaceGuard(string driveLetter, TimeSpan checkInterval, long freespaceWarningLimitBytes, long freespaceLimitBytes)
        {
            DriveLetter = Path.GetPathRoot(driveLetter);

            FreeSpaceWarningLimitBytes = freespaceWarningLimitBytes;
            FreespaceLimitBytes = freespaceLimitBytes;

            // The timer is enabled in the constructor, so checks run without calling Start.
            _checkTimer = new IntervalActionHelper(checkInterval, CheckDiskSpace) { IsEnabled = true };
        }

        /// <summary>
        /// Starts the diskspace guard.
        /// </summary>
        public void Start()
        {
            _checkTimer.IsEnabled = true;
        }

        /// <summary>
        /// Stops the diskspace guard.
        /// </summary>
        public void Stop()
        {
            _checkTimer.IsEnabled = false;
        }

        /// <summary>
        /// Gets raised when the free disk space warning limit is exceeded
        /// </summary>
        public event EventHandler<EventArgs<DriveInfo>> FreeDiskspaceWarningLimitExceeded;

        /// <summary>
        /// Gets raised when the free disk space limit is exceeded
        /// </summary>
        public event EventHandler<EventArgs<DriveInfo>> FreeDiskspaceLimitExceeded;

        /// <summary>
        /// Gets raised when an exception occurs.
        /// </summary>
        public event EventHandler<EventArgs<Exception>> ErrorEvent;

        /// <summary>
        /// Create a new instance of a <see cref="AvailableDiskSpaceGuard"/> with default path (hosting assembly)
        /// and time span.
        /// </summary>
        /// <param name="freespaceWarningLimitBytes">Lower limit in bytes where the warning event is thrown.</param>
        /// <param name="freespaceLimitBytes">Lower limit in bytes where the error event is thrown.</param>
        public AvailableDiskSpaceGuard(long freespaceWarningLimitBytes, long freespaceLimitBytes)
            : this(ExecutableUtility.GetCurrentExecutablePath(), GetDefaultTimeSpan(), freespaceWarningLimitBytes, freespaceLimitBytes)
        {
        }

        /// <summary>
        /// Create a new instance of a <see cref="AvailableDiskSpaceGuard"/> with default path (hosting assembly)
        /// and time span.
        /// </summary>
        public AvailableDiskSpaceGuard()
            : this(ExecutableUtility.GetCurrentExecutablePath(), GetDefaultTimeSpan(), 1000000000L, 500000000L)
        {
        }

        /// <summary>
        /// Stop the timer that checks the disk space and dispose.
        /// </summary>
        public void Dispose()
        {
            // Finish stops the timer; Start and Stop must not be used after Dispose.
            _checkTimer.Finish(false);
        }

        /// <summary>
        /// Gets the default time span that is used if no explicit time span was given to the constructor.
        /// </summary>
        private static TimeSpan GetDefaultTimeSpan()
        {
            return TimeSpan.FromMinutes(60);
        }



        /// <summary>
        /// Checks the diskspace, sending events if limits are exceeded
        /// </summary>
        private void CheckDiskSpace()
        {
            try
            {
                var drive = new DriveInfo(DriveLetter);

                // The limits are inclusive: free space equal to a limit already counts as
                // exceeded.
                FreeSpaceWarningLimitExceeded = drive.AvailableFreeSpace <= FreeSpaceWarningLimitBytes;
                FreeSpaceLimitExceeded = drive.AvailableFreeSpace <= FreespaceLimitBytes;

                // When both limits are passed, only the limit event is raised, not the warning.
                // Nothing is raised when the matching handler is missing, though both flags are
                // still updated.
                if (FreeDiskspaceLimitExceeded != null && FreeSpaceLimitExceeded)
                {
                    FreeDiskspaceLimitExceeded(this, new EventArgs<DriveInfo>(drive));
                }
                else if (FreeDiskspaceWarningLimitExceeded != null && FreeSpaceWarningLimitExceeded)
                {
                    FreeDiskspaceWarningLimitExceeded(this, new EventArgs<DriveInfo>(drive));
                }
            }
            catch (Exception ex)
            {
                if (ErrorEvent != null)
                {
                    ErrorEvent(this, new EventArgs<Exception>(ex));
                }
            }
        }
    }
}
