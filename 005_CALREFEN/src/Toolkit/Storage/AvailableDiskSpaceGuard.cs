using System;
using System.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Platform.Windows;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// <see cref="AvailableDiskSpaceGuard"/> monitors the available disk space on a certain drive.
    /// </summary>
    public class AvailableDiskSpaceGuard : IDisposable
    {
        #region Public Events

        /// <summary>
        /// Event issued when the disk space warning limit is exceeded.
        /// </summary>
        public event EventHandler<EventArgs<DriveInfo>> FreeDiskspaceWarningLimitExceeded;

        /// <summary>
        /// Event issued when the lower disk space limit is exceeded.
        /// </summary>
        public event EventHandler<EventArgs<DriveInfo>> FreeDiskspaceLimitExceeded;

        /// <summary>
        /// Event issued when an exception occurred.
        /// </summary>
        public event EventHandler<EventArgs<Exception>> ErrorEvent;

        #endregion Public Events

        #region ctor

        /// <summary>
        /// Create a new <see cref="AvailableDiskSpaceGuard"/> with specified warning and error events issued when 
        /// the limits are violated.
        /// <param name="driveLetter">Disk space of this drive is monitored.</param>
        /// <param name="checkInterval">Check interval for the current available disk space.</param>
        /// <param name="freespaceWarningLimitBytes">This events signals a warning state when the current available disk space
        /// drops below this limit.</param>
        /// <param name="freespaceLimitBytes">This events signals an error state when the current available disk space
        /// drops below this limit.</param>
        /// </summary>
        public AvailableDiskSpaceGuard(string driveLetter, TimeSpan checkInterval, long freespaceWarningLimitBytes, long freespaceLimitBytes)
        {
            // Any path is accepted; only its root, such as "C:\", is kept as the monitored drive.
            DriveLetter = Path.GetPathRoot(driveLetter);
            FreeSpaceWarningLimitBytes = freespaceWarningLimitBytes;
            FreespaceLimitBytes = freespaceLimitBytes;

            // Checking starts as soon as the guard is constructed; Start is only needed after a
            // Stop.
            _checkTimer = new IntervalActionHelper(checkInterval, CheckDiskSpace) { IsEnabled = true };
        }

        /// <summary>
        /// Start checking for disk space problems.
        /// </summary>
        public void Start()
        {
            _checkTimer.IsEnabled = true;
        }

        /// <summary>
        /// Stop checking for disk space problems.
        /// </summary>
        public void Stop()
        {
            _checkTimer.IsEnabled = false;
        }

        /// <summary>
        /// Constructor for default check interval (60 minutes) and the drive of the current executable.
        /// </summary>
        public AvailableDiskSpaceGuard(long freespaceWarningLimitBytes, long freespaceLimitBytes)
            : this(ExecutableUtility.GetCurrentExecutablePath(), GetDefaultTimeSpan(), freespaceWarningLimitBytes, freespaceLimitBytes)
        {
        }


        /// <summary>
        /// Watches the executable's drive hourly, warning at or below 1,000,000,000 bytes and
        /// treating 500,000,000 bytes or less as the error level.
        /// </summary>
        public AvailableDiskSpaceGuard()
            : this(ExecutableUtility.GetCurrentExecutablePath(), GetDefaultTimeSpan(), 1000000000 /* 1 GB*/, 500000000 /* 500MB */)
        {
        }

        #endregion ctor

        #region Public properties

        /// <summary>
        /// Name of the drive letter monitored for disk space problems.
        /// </summary>
        public string DriveLetter { get; set; }

        /// <summary>
        /// The guard is set into an error state when the available disk space of the monitored 
        /// device drops below this limit.
        /// </summary>
        public long FreespaceLimitBytes { get; set; }

        /// <summary>
        /// The guard is set into a warning state when the available disk space of the monitored 
        /// device drops below this limit.
        /// </summary>
        public long FreeSpaceWarningLimitBytes { get; private set; }

        /// <summary>
        /// This property is set when the available disk space of the monitored device has dropped below
        /// the specified limit known in FreeSpaceWarningLimitBytes.
        /// </summary>
        public bool FreeSpaceWarningLimitExceeded { get; private set; }

        /// <summary>
        /// This property is set when the available disk space of the monitored device has dropped below
        /// the specified limit known in FreespaceLimitBytes.
        /// </summary>
        public bool FreeSpaceLimitExceeded { get; private set; }

        /// <summary>
        /// Returns <c>true</c>, if the guard is enabled.
        /// </summary>
        public bool IsStarted
        {
            get {return _checkTimer.IsEnabled;}            
        }
        #endregion Public properties

        #region Public methods
        public void Dispose()
        {
            // Finishes the timer so no more checks run after disposal.
            _checkTimer.Finish(false);
        }
      #endregion Public methods

      #region Private methods

        /// <summary>
        /// Runs on each timer tick. Exceptions are reported through ErrorEvent instead of
        /// propagating into the timer.
        /// </summary>
        private void CheckDiskSpace()
        {
            try
            {
                Logger.Information("Disk space guard", $"Checking available disk space on drive \"{DriveLetter}\"...", false);
                DriveInfo info = new DriveInfo(DriveLetter);
                // Both comparisons include the limit itself, so exactly 500,000,000 bytes free
                // already counts as exceeding the default lower limit.
                FreeSpaceWarningLimitExceeded = info.AvailableFreeSpace <= FreeSpaceWarningLimitBytes;
                FreeSpaceLimitExceeded = info.AvailableFreeSpace <= FreespaceLimitBytes;
                Logger.Information("Disk space guard", $"Available free space: {info.AvailableFreeSpace}...", false);

                // Only one event fires per check, and the error level wins. If nobody handles the
                // error event, the warning event fires instead because the warning flag is also
                // set.
                if (FreeDiskspaceLimitExceeded != null && FreeSpaceLimitExceeded)
                {
                    FreeDiskspaceLimitExceeded(this, new EventArgs<DriveInfo>(info));
                }
                else if (FreeDiskspaceWarningLimitExceeded != null && FreeSpaceWarningLimitExceeded)
                {
                    FreeDiskspaceWarningLimitExceeded(this, new EventArgs<DriveInfo>(info));
                }
            }
            catch (Exception exception)
            {
                // With no ErrorEvent subscriber, a failed check is silently dropped.
                ErrorEvent?.Invoke(this, new EventArgs<Exception>(exception));
            }
        }

        private static TimeSpan GetDefaultTimeSpan()
        {
            return TimeSpan.FromMinutes(60);
        }

        #endregion Private methods
        #region private members

        private readonly IntervalActionHelper _checkTimer;

        #endregion private members
    }
}
