/*
 * Buffers CEN command frames in memory and periodically writes them as hex text to a file, to
 * System.Diagnostics.Trace and to LogEvent subscribers. The static constructor reads two
 * application settings and, through the LogToTrace and Logfile setters, calls PrepareLogging.
 * PrepareLogging recreates the file and starts a timer that drains the buffer every
 * LogIntervalInMs. The LogFrame methods copy or assemble frames into LogEntry objects under
 * LogLockObject, while WriteToLogRunner takes the whole buffer under the same lock and formats and
 * writes it outside. _log gates both recording and writing; PauseLogging and ContinueLogging
 * toggle it without stopping the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using AppConfigKeys = CALREFEN.Common.Utility.ApplicationSettings.AppConfigSettingKeys;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    /// <summary>
    /// A logfile implementation, that can dump cen-commands to a logfile
    /// </summary>
    public static class CenCommandLogger
    {
        /// <summary>
        /// Gate read by every LogFrame method and by WriteToLogRunner; it becomes true only when
        /// PrepareLogging finds a sink, or through ContinueLogging.
        /// </summary>
        private static bool _log;
        /// <summary>
        /// Set only after the logfile has been recreated successfully, and cleared by StopLogging.
        /// </summary>
        private static bool _logToFile;
        private static Timer _timer;
        /// <summary>
        /// Buffer shared between callers and the timer, accessed under LogLockObject; it is null
        /// until PrepareLogging first finds a sink.
        /// </summary>
        private static List<LogEntry> _logList;
        private static readonly Object LogLockObject = new Object();
        private static bool _logToTrace;
        private static string _logfile;
        /// <summary>
        /// Ensures the column header line is written once per session, until StopLogging resets it.
        /// </summary>
        private static bool _writtenHeader;

        /// <summary>
        /// Gets or sets the log interval in milliseconds
        /// </summary>
        public static int LogIntervalInMs = 10000;

        /// <summary>
        /// Gets or sets a value idicating whether the logger logs to System.Diagnostic.Trace
        /// </summary>
        public static bool LogToTrace
        {
            get => _logToTrace;
            set
            {
                _logToTrace = value;
                // Setting LogToTrace or Logfile restarts logging through PrepareLogging, which
                // deletes and recreates the logfile.
                PrepareLogging();
            }
        }

        /// <summary>
        /// Logfile
        /// </summary>
        public static string Logfile
        {
            get => _logfile;
            set
            {
                // A bare file name has an empty directory part and is placed on the desktop; for
                // example, "cen.log" becomes the desktop path joined with "cen.log".
                if (!string.IsNullOrWhiteSpace(value)
                    && string.IsNullOrEmpty(Path.GetDirectoryName(value)))
                {
                    value = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), value);
                }
                _logfile = value;
                PrepareLogging();
            }
        }

        /// <summary>
        /// LogEvents are raised after evaluation of logEntries.
        /// The log is raised when flushing the unsaved log frames.
        /// </summary>
        public static EventHandler<string> LogEvent;

        /// <summary>Gets a value indicating whether this instance has event listener.</summary>
        public static bool HasEventListener
        {
            get
            {
                // True when at least one handler is attached to LogEvent.
                return LogEvent != null && LogEvent.GetInvocationList().Any();
            }
        }

        /// <summary>Initializes the <see cref="CenCommandLogger"/> class.</summary>
        static CenCommandLogger()
        {
            try
            {
                var logfileString = CALREFEN.Common.Utility.ApplicationSettings.GetAppSetting(AppConfigKeys.LogCenCommandToFile, true);
                var traceString = CALREFEN.Common.Utility.ApplicationSettings.GetAppSetting(AppConfigKeys.LogCenCommandToTrace, true);

                if (logfileString == null && traceString == null)
                {
                    return;
                }

                // Blank values for both settings also leave logging off; _log stays false, so
                // every LogFrame call returns at once.
                if (string.IsNullOrWhiteSpace(logfileString) && string.IsNullOrWhiteSpace(traceString))
                {
                    return;
                }

                // Only the text true, ignoring surrounding whitespace and case, enables trace
                // output.
                if (!string.IsNullOrWhiteSpace(traceString) && traceString.Trim().ToLower().Equals("true"))
                {
                    LogToTrace = true;
                }
                if (!string.IsNullOrWhiteSpace(logfileString))
                {
                    // The setter already calls PrepareLogging, and the explicit call below runs it
                    // again, each time recreating an empty file.
                    Logfile = logfileString;
                }

                PrepareLogging();
            }
            catch (Exception e)
            {
                Logger.Warning(e);
                Logger.Warning("CenCommand logging deactivated");
                // Any failure while reading settings or preparing ends with the timer disposed and
                // _log false.
                StopLogging();
            }
        }

        /// <summary>Prepares the logging.</summary>
        public static void PrepareLogging()
        {
            lock (LogLockObject)
            {
                // Stopping first disposes any running timer, so at most one timer is active after
                // a restart.
                StopLogging();
                if (!string.IsNullOrWhiteSpace(Logfile))
                {
                    try
                    {
                        if (CalrefenFile.Exists(Logfile))
                        {
                            FileInfo fi = new FileInfo(Logfile);

                            // A warning is logged only when the deleted file has content; an empty
                            // file is replaced silently.
                            if (fi.Length > 0)
                            {
                                Logger.Warning($"Delete CenCommand logfile at '{Logfile}'");
                            }

                            CalrefenFile.Delete(Logfile);
                        }

                        CalrefenFile.Create(Logfile).Close();
                        _logToFile = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Warning(e);
                        Logger.Warning("CenCommand file logging deactivated");
                    }
                }

                // With no sink, _log stays false and no timer runs, so frames are ignored.
                // HasEventListener is checked only here, so a handler added to LogEvent later does
                // not start logging until PrepareLogging runs again.
                if (!_logToFile && !LogToTrace && !HasEventListener)
                {
                    return;
                }

                // A fresh list discards any entries still buffered from before the restart.
                _logList = new List<LogEntry>();
                // A due time of 0 makes the first drain run immediately; LogIntervalInMs is read
                // only here, so changing it takes effect at the next PrepareLogging.
                _timer = new Timer(WriteToLogRunner, null, 0, LogIntervalInMs);
                _log = true;
            }
        }

        /// <summary>Stops the logging.</summary>
        public static void StopLogging()
        {
            // Exceptions are swallowed, so callers such as the static constructor's catch block
            // never get a second exception from here.
            try
            {
                lock (LogLockObject)
                {
                    _log = false;
                    _logToFile = false;
                    _writtenHeader = false;
                    _timer?.Dispose();
                    _timer = null;
                }
            }
            catch { }

            // Cleared again outside the try, so both flags end false even if the locked block
            // threw; the buffer itself is left as it is.
            _log = false;
            _writtenHeader = false;
        }

        /// <summary>Pause writing to logfile. In order to gather fewer data in the file.
        /// Flushes all items that are currently in the queue.</summary>
        /// <returns>boolean indicating, whether logging regularlly is used.</returns>
        public static bool PauseLogging()
        {
            lock (LogLockObject)
            {
                // Returns false without flushing when logging is off or when only event listeners
                // receive output.
                if (!_log || (!_logToTrace && !_logToFile))
                {
                    return false;
                }

                // FlushUnsavedFrames takes LogLockObject again on this thread; Monitor locks are
                // re-entrant, so this does not block, and the buffer is written before _log turns
                // false.
                FlushUnsavedFrames();
                _log = false;
                return true;
            }
        }

        /// <summary>Continue writing to logfile after it was paused, if we regularly want to write.</summary>
        /// <returns>boolean indicating, whether we continue logging to cen command logger.</returns>
        public static bool ContinueLogging()
        {
            lock (LogLockObject)
            {
                // The timer survives a pause, so setting _log back is enough for writing to resume
                // on its next tick.
                if (!_logToTrace && !_logToFile)
                {
                    return false;
                }

                _log = true;
                return true;
            }
        }

        /// <summary>Logs the frame.</summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="cmd">The command.</param>
        /// <param name="frame">The frame.</param>
        /// <param name="connectionString">Name of transmission device like COM0</param>
        public static void LogFrame(CenMessageType messageType, IDeviceCmd cmd, byte[] frame, string connectionString)
        {
            try
            {
                if (!_log)
                {
                    return;
                }

                // Null or empty frames produce no entry.
                if (frame == null || frame.Length == 0)
                {
                    return;
                }

                // The frame is copied byte by byte, so a caller reusing its buffer cannot change
                // the bytes the timer writes later.
                byte[] cFrame = new byte[frame.Length];
                for (int i = 0; i < frame.Length; i++)
                {
                    cFrame[i] = frame[i];
                }

                lock (LogLockObject)
                {
                    _logList.Add(new LogEntry(messageType, cmd, cFrame, CalrefenDateTime.Now, connectionString));
                }
            }
            catch (Exception e)
            {
                Logger.Warning("Error in CenCommandLogger");
                Logger.Warning(e);
            }
        }
        
        /// <summary>Writes a frame mimik to the log</summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="cmd">The command.</param>
        /// <param name="processID">The process identifier.</param>
        /// <param name="data">The data.</param>
        public static void LogFrame(CenMessageType messageType, IDeviceCmd cmd, short processID, byte[] data)
        {
            try
            {
                if (!_log)
                {
                    return;
                }

                var destAddr = cmd.DestAddr;
                var srcAddr = cmd.SrcAddr;
                var cmdClass = cmd.CmdClass;
                var cmdNr = cmd.CmdNr;
                var cmdSubNr = cmd.CmdSubNr;
                // A null data array counts as zero bytes and gives a header-only frame; a null cmd
                // throws inside the try and ends as a warning.
                int dataLength = data != null ? data.Length : 0;

                // Twelve header bytes precede the data; for example, 3 data bytes give a 15-byte
                // frame with the data at indices 12 to 14.
                int length = 12 + dataLength;
                byte[] frame = new byte[length];
                frame[0] = destAddr;
                frame[1] = srcAddr;
                frame[2] = cmdClass;
                frame[3] = cmdNr;
                frame[4] = cmdSubNr;
                frame[5] = 0; // no big frame
                // Only the low byte of processID is kept; for example, 0x0102 is logged as 02.
                frame[6] = (byte)processID; 
                // Bytes 7 to 11 stay zero, and CreateMessage still prints all twelve before the
                // colon.
                frame[7] = 0;
                frame[8] = 0;
                frame[9] = 0;
                frame[10] = 0;
                frame[11] = 0;

                for (int i = 0; i < length - 12; i++)
                {
                    frame[i + 12] = data[i];
                }

                lock (LogLockObject)
                {
                    _logList.Add(new LogEntry(messageType, cmd, frame, CalrefenDateTime.Now, ""));
                }
            }
            catch (Exception e)
            {
                Logger.Warning("Error in CenCommandLogger");
                Logger.Warning(e);
            }
        }

        /// <summary>Logs the frame outgoingCZCA.</summary>
        /// <param name="cmd">The command.</param>
        /// <param name="processID">The process identifier.</param>
        /// <param name="data">The data.</param>
        public static void LogFrameOutgoingCzCan(IDeviceCmd cmd, short processID, byte[] data)
        {
            try
            {
                if (!_log)
                {
                    return;
                }

                int dataLength = data != null ? data.Length : 0;
                // Seven header bytes plus the data; byte 2 holds the data length plus 2, so 4 data
                // bytes give 6 and an 11-byte frame. The cast wraps above 253 data bytes.
                int frameLength = 7 + dataLength;
                byte[] frame = new byte[frameLength];
                frame[0] = cmd.DestAddr;
                frame[1] = cmd.SrcAddr;
                frame[2] = (byte)(dataLength + 2);
                frame[3] = cmd.CmdClass;
                frame[4] = cmd.CmdNr;
                // Here the process id precedes CmdSubNr, as in the CzCan column header written by
                // WriteToLogRunner.
                frame[5] = (byte)processID;
                frame[6] = cmd.CmdSubNr;
                for (int i = 0; i < frameLength - 7; i++)
                {
                    frame[i + 7] = data[i];
                }
                lock (LogLockObject)
                {
                    // The final true marks the entry as CzCan, so CreateMessage prints it without
                    // the colon split.
                    _logList.Add(new LogEntry(CenMessageType.Outgoing, cmd, frame, CalrefenDateTime.Now, "",true));
                }
            }
            catch (Exception e)
            {
                Logger.Warning("Error in CenCommandLogger");
                Logger.Warning(e);
            }
        }

        /// <summary>Logs the frame incomingCZCA.</summary>
        /// <param name="cmd">The command.</param>
        /// <param name="header">The header.</param>
        /// <param name="data">The data.</param>
        public static void LogFrameIncomingCzCan(IDeviceCmd cmd, byte[] header, byte[] data)
        {
            // The _log check and the header reads are outside the try, so a null header, or one
            // shorter than seven bytes, throws to the caller instead of ending as a warning.
            if (!_log)
            {
                return;
            }

            int dataLength = data != null ? data.Length : 0;

            byte destAddress = header[0];
            byte srcAddress = header[1];
            byte cmdClass = header[3];
            byte cmdNr = header[4];
            byte processId = header[6];
            // Header byte 5 is written to frame position 5 and byte 6 to position 6; header byte 2
            // is not copied, because the length byte is recomputed from the data.
            byte cmdSubNr = header[5];

            try
            {
                int frameLength = 7 + dataLength;
                byte[] frame = new byte[frameLength];
                frame[0] = destAddress;
                frame[1] = srcAddress;
                frame[2] = (byte)(dataLength + 2);
                frame[3] = cmdClass;
                frame[4] = cmdNr;
                frame[5] = cmdSubNr;
                frame[6] = processId;
                for (int i = 0; i < frameLength - 7; i++)
                {
                    frame[i + 7] = data[i];
                }
                lock (LogLockObject)
                {
                    _logList.Add(new LogEntry(CenMessageType.Incoming, cmd, frame, CalrefenDateTime.Now, "", true));
                }
            }
            catch (Exception e)
            {
                Logger.Warning("Error in CenCommandLogger");
                Logger.Warning(e);
            }
        }

        /// <summary>Flushes the unsaved frames.</summary>
        public static void FlushUnsavedFrames()
        {
            // Runs the drain synchronously on the caller's thread; the buffer is swapped out under
            // the lock, so each entry is written by only one of this call or a concurrent timer
            // tick.
            WriteToLogRunner(null);
        }

        /// <summary>Writes the logs to the logfile.</summary>
        /// <param name="state">The state.</param>
        private static void WriteToLogRunner(object state)
        {
            // Any exception is swallowed; entries already taken from the buffer are then lost, and
            // the exception never escapes the timer callback.
            try
            {
                // While paused or stopped, buffered entries stay in _logList untouched.
                if (!_log)
                {
                    return;
                }

                List<LogEntry> writeList = null;

                // The buffer is copied and cleared under the lock, while formatting and I/O happen
                // outside it, so LogFrame callers are not held up by slow writes.
                lock (LogLockObject)
                {
                    if (_logList.Count == 0)
                    {
                        return;
                    }
                    writeList = new List<LogEntry>();
                    writeList.AddRange(_logList);
                    _logList.Clear();
                }

                var messages = new List<string>();
                // The header layout follows the first entry of the first batch in a session; later
                // batches in another format keep that header.
                if (!_writtenHeader && writeList.Count > 0)
                {
                    if (writeList.First().CzCanFormat)
                    {
                        messages.Add("TimeStamp CommandName Destination Source Length CommandClass CommandNumber ProcessID CommandSubNumber Data...");
                    }
                    else
                    {
                        messages.Add("TimeStamp CommandName Destination Source CommandClass CommandNumber CommandSubNumber ProcessID DeviceID StatusLowByte StatusHighByte LengthLowByte LengthHighByte : Data...");
                    }

                    _writtenHeader = true;
                }

                foreach (var entry in writeList)
                {
                    var message = CreateMessage(entry);
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        messages.Add(message);
                    }
                }

                // If no message remains, no sink is touched.
                if (messages.Count == 0)
                {
                    return;
                }
                
                WriteToLog(messages);
            }
            catch
            {
            }
        }

        /// <summary>Writes the specified message to the log.</summary>
        /// <param name="messages">The messages.</param>
        private static void WriteToLog(List<string> messages)
        {
            if (_logToFile)
            {
                // The file is opened for appending and closed again for every batch, so it is not
                // held open between ticks.
                StreamWriter sw = CalrefenFile.AppendText(Logfile);
                foreach (var message in messages)
                {
                    sw.WriteLine(message);
                }
                sw.Close();
            }

            if (LogToTrace)
            {
                foreach (var message in messages)
                {
                    System.Diagnostics.Trace.WriteLine(message);
                }
            }

            if (HasEventListener)
            {
                foreach (var message in messages)
                {
                    // Handlers are invoked once per line, with a null sender.
                    LogEvent(null, message);
                }
            }
        }

        /// <summary>Creates the message.</summary>
        /// <param name="entry">Type of the message.</param>
        /// <returns>System.String.</returns>
        private static string CreateMessage(LogEntry entry)
        {
            // A line starts with the bracketed timestamp, an arrow (-> for outgoing, <- otherwise)
            // and the command's string form, followed by each frame byte as two upper-case hex
            // digits.
            StringBuilder messageBuilder = new StringBuilder();

            // TimeStamp
            messageBuilder.AppendFormat("[{0}] {1} {2} ",
                (Logger.GetDateTimeString(entry.Timestamp)),
                (entry.MessageType == CenMessageType.Outgoing ? "->" : "<-"), entry.Cmd);

            if (entry.CzCanFormat)
            {
                for (int b = 0; b < entry.Frame.Length; b++)
                {
                    messageBuilder.AppendFormat(" {0:X2}", entry.Frame[b]);
                }
            }
            else
            {
                // Other frames print up to 12 header bytes, then " :", then the rest; a 15-byte
                // frame gives 12 bytes, the colon and 3 data bytes, and a shorter frame prints all
                // its bytes before a trailing colon.
                int headerLength = System.Math.Min(12, entry.Frame.Length);
                for (int b = 0; b < headerLength; b++)
                {
                    messageBuilder.AppendFormat(" {0:X2}", entry.Frame[b]);
                }

                messageBuilder.Append(" :");
                // Send Buffer
                for (int b = headerLength; b < entry.Frame.Length; b++)
                {
                    messageBuilder.AppendFormat(" {0:X2}", entry.Frame[b]);
                }
            }

            // A non-empty connection string such as COM0 is appended after a comma; the mimic and
            // CzCan entries pass an empty one and get no suffix.
            if (!string.IsNullOrEmpty(entry.ConnectionString))
            {
                messageBuilder.AppendFormat(", " + entry.ConnectionString);
            }

            return messageBuilder.ToString();
        }

        /// <summary>
        /// A entry in the log containg the property data.
        /// </summary>
        private class LogEntry
        {
            /// <summary>Initializes a new instance of the <see cref="LogEntry"/> class.</summary>
            /// <param name="messageType">Type of the message.</param>
            /// <param name="cmd">The command.</param>
            /// <param name="frame">The frame.</param>
            /// <param name="timestamp">The timestamp.</param>
            /// <param name="connectionString">The connection string.</param>
            /// <param name="czCanFormat">if set to <c>true</c> [cz can format].</param>
            public LogEntry(CenMessageType messageType, IDeviceCmd cmd, byte[] frame, DateTime timestamp, string connectionString, bool czCanFormat = false)
            {
                // All properties have private setters assigned only here, so an entry is fixed
                // once buffered; czCanFormat defaults to false, which selects the 12-byte header
                // layout.
                MessageType = messageType;
                Frame = frame;
                Timestamp = timestamp;
                Cmd = cmd;
                ConnectionString = connectionString;
                CzCanFormat = czCanFormat;
            }

            /// <summary>Gets the type of the message.</summary>
            /// <value>The type of the message.</value>
            public CenMessageType MessageType { get; private set; }

            /// <summary>Gets the frame.</summary>
            /// <value>The frame.</value>
            public byte[] Frame { get; private set; }

            /// <summary>Gets the timestamp.</summary>
            /// <value>The timestamp.</value>
            public DateTime Timestamp { get; private set; }

            /// <summary>Gets the command.</summary>
            /// <value>The command.</value>
            public IDeviceCmd Cmd { get; private set; }

            /// <summary>Gets the connection string.</summary>
            /// <value>The connection string.</value>
            public string ConnectionString { get; private set; }

            /// <summary>Gets a value indicating whether [cz can format].</summary>
            /// <value><c>true</c> if [cz can format]; otherwise, <c>false</c>.</value>
            public bool CzCanFormat { get; private set; }
        }
    }
}
