/*
 * Runs a CAN connection on a background polling thread. OnInit brings up the hardware, then starts
 * a thread that passes each received message, after debug logging, to the subclass's
 * OnMessageReceived. OnDeinit signals that thread through _stopReceiving, waits for it, then shuts
 * the hardware down. A failed OnInit calls OnDeinit itself to undo partial setup.
 */
using RalsaRo.CAN.Core;
using CALREFEN.Common.Logging;
using System;
using System.Threading;

namespace RalsaRo.CAN
{
    public abstract class CANConnectionBase : InitializableBase
    {
        /// <summary>
        /// Milliseconds OnDeinit waits for the receive thread to end before aborting it.
        /// </summary>
        private const int ThreadJoinTimeout = 1000;
        /// <summary>
        /// Milliseconds the receive thread sleeps after a poll returns no message, so an idle bus
        /// is polled at most about twenty times a second.
        /// </summary>
        private const int PollingIdleTime = 50;
        private Thread _reveiceThread;
        /// <summary>
        /// Set by OnDeinit and read by the receive loop as its only stop signal.
        /// </summary>
        private bool _stopReceiving;

        protected CANConnectionBase(IHardwareAccess hardwareAccess, ICanConnection canConnection)
        {
            HardwareAccess = hardwareAccess;
            CanConnection = canConnection;
        }

        protected IHardwareAccess HardwareAccess
        {
            get;
        }

        public ICanConnection CanConnection
        {
            get;
        }

        /// <summary>
        /// HardwareAccess.Init runs before the thread starts, so polling begins only after it has
        /// returned.
        /// </summary>
        protected override bool OnInit()
        {
            Logger.Information("CAN", "Initialization started", false);

            try
            {
                HardwareAccess.Init();
            }
            catch (Exception e)
            {
                Logger.Error("CAN", $"Initialization of Hardware failed with exception: {e.Message}");
                OnDeinit();
                return false;
            }

            try
            {
                // Must be reset before Start, or a flag left true by an earlier OnDeinit would
                // make the new loop exit at once.
                _stopReceiving = false;
                _reveiceThread = new Thread(ReceiveCANMessageThread);
                _reveiceThread.Start();
            }
            catch (Exception e)
            {
                Logger.Error("CAN", $"Initialization of Receive-Thread failed with exception: {e}");
                OnDeinit();
                return false;
            }

            Logger.Information("CAN", $"Initialization succeeded", false);

            return true;
        }

        /// <summary>
        /// The thread is stopped before the hardware is deinitialized. Each step catches and logs
        /// its own exceptions, so HardwareAccess.Deinit still runs if stopping the thread fails.
        /// </summary>
        protected override void OnDeinit()
        {
            Logger.Information("CAN", "Deinitialization started", false);

            try
            {
                if (_reveiceThread != null && _reveiceThread.IsAlive)
                {
                    _stopReceiving = true;
                    // Join returns false after ThreadJoinTimeout if the loop is still inside a
                    // receive or handler call, and only then is Abort tried.
                    if (!_reveiceThread.Join(ThreadJoinTimeout))
                    {
                        try
                        {
                            _reveiceThread.Abort();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("CAN", $"Deinitialization of Receive-Thread failed with exception: {e.Message}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("CAN", $"Deinitialization of Receive-Thread failed with exception: {e.Message}");
            }
            finally
            {
                // Cleared in every case, so a later OnInit creates a fresh thread and a repeated
                // OnDeinit skips this step.
                _reveiceThread = null;
            }

            try
            {
                HardwareAccess.Deinit();
            }
            catch (Exception e)
            {
                Logger.Error("CAN", $"Deinitiailzation of Frame failed with exception: {e.Message}");
            }

            Logger.Information("CAN", "Deinitialization finished", false);
        }

        /// <summary>
        /// Runs on the caller's thread and returns the connection's success flag unchanged.
        /// </summary>
        protected bool SendCANMessage(byte[] message)
        {
            Logger.Debug("CAN", $"CAN data sent: {message.ToHexString()}", false);

            return CanConnection.SendMessage(message);
        }

        private void ReceiveCANMessage(byte[] message)
        {
            Logger.Debug("CAN", $"CAN data received: {message.ToHexString()}", false);

            OnMessageReceived(message);
        }

        /// <summary>
        /// Called on the receive thread for each message, and an exception thrown here ends the
        /// receive loop.
        /// </summary>
        protected abstract void OnMessageReceived(byte[] message);

        private void ReceiveCANMessageThread()
        {
            Logger.Information("CAN", "Receive-Thread started", false);

            // The loop only ends through _stopReceiving, which OnDeinit sets; exceptions from
            // TryReceiveMessage or OnMessageReceived are logged here and end the thread.
            try
            {
                while (!_stopReceiving)
                {
                    var messageReceived = false;

                    if (CanConnection.TryReceiveMessage(out var message))
                    {
                        messageReceived = true;
                        ReceiveCANMessage(message);
                    }

                    // Sleeping only after an empty poll lets queued messages be read back to back.
                    // The inner check skips a needless sleep once a stop is requested.
                    if (!messageReceived)
                    {
                        if (!_stopReceiving)
                        {
                            Thread.Sleep(PollingIdleTime);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("CAN", $"Receive-Thread failed with exception: {e.Message}");
            }

            Logger.Information("CAN", "Receive-Thread stopped", false);
        }
    }
}
