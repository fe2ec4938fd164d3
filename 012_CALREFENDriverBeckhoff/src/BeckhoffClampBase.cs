/*
 * Provides the shared base for analog input clamps on a Beckhoff bus coupler, plus three KL4xxx
 * clamp types that only fix their port count. After subcomponents initialize, the clamp checks its
 * type with the buslink and builds one attributes object describing itself as an analog input. It
 * may also start a timer. Every read and write goes through that shared object under one lock. The
 * control-byte read first sends the byte via SendValues, then polls the status until it clears or
 * a timeout passes. When the buslink reports UseWatchdogAmsAds, the timer resends the last control
 * byte, and every send restarts it.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
    public abstract class BeckhoffKl3xxxClamp : InitializableComposableBase, IBeckhoffAnalogClamp
    {
        /// <summary>
        /// One lock guards the shared _buslinkObject, _values and _timer; Read, SendValues and
        /// PreSubcomponentsDeInit all take it, and because Monitor locks are reentrant the
        /// control-byte Read can call WriteControlByte, and through it SendValues, while already
        /// holding it.
        /// </summary>
        private readonly object _accessLock = new object();

        protected BeckhoffKl3xxxClamp()
        {
        }

        #region IBeckhoffClamp

        /// <summary>
        /// Clamp geometry that derived clamp types set in their constructors; in this class it is
        /// read only by BeckhoffClampConfig.
        /// </summary>
        protected abstract uint NumberOfPorts { get; set; }

        protected abstract uint DataByteOffsetInPort { get; set; }

        protected abstract uint NumberOfDataBytes { get; set; }


        [ComposableLink(ComposableKind.BusCoupler, new[] { "BeckhoffBuslinkInterface", "BeckhoffEtherCATInterface", "BeckhoffAmsLink", "BeckhoffBk9000Type" }, 0, 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }

        [Property("Clamp", "Beckhoff_Clamp", "Hardware Reference", "Beckhoff_Clamp_Description", 1u, 1u, 64u, SortOrder = 100)]
        public uint Clamp { get; set; }

        #endregion

        #region IBeckhoffAnalogClamp

        [Property("Beckhoff_Clamp_X1", "Beckhoff_Clamp_X1", "Hardware Reference", "Beckhoff_Clamp_X_Description_Counts", 0, SortOrder = 110)]
        public virtual double AnalogX1 { get; set; }

        [Property("Beckhoff_Clamp_X2", "Beckhoff_Clamp_X2", "Hardware Reference", "Beckhoff_Clamp_X_Description_Counts", 32767, SortOrder = 130)]
        public virtual double AnalogX2 { get; set; }

        #endregion

        #region Buslink

        /// <summary>
        /// Builds a new config on every get, always tagged as analog, from the clamp number and the
        /// three geometry values.
        /// </summary>
        public BeckhoffClampConfig BeckhoffClampConfig
        {
            get
            {
                return new BeckhoffClampConfig(
                    BusChannelType.Analog,
                    Clamp,
                    NumberOfPorts,
                    DataByteOffsetInPort,
                    NumberOfDataBytes);
            }
        }

        /// <summary>
        /// First linked bus coupler, or null when none is linked; every bus access below goes
        /// through it.
        /// </summary>
        public IBuslink Buslink => BusCouplers.FirstOrDefault();

        #endregion

        #region Timer

        private Timer _timer;

        /// <summary>
        /// Half of the buslink's watchdog value, or 0 when the buslink is not an IBeckhoffBuslink;
        /// e.g. a watchdog of 1000 gives 500, and because the period equals the due time the timer
        /// keeps firing at that interval.
        /// </summary>
        private int TimerDueTime => (Buslink as IBeckhoffBuslink)?.WatchdogAmsAds / 2 ?? 0;

        private int TimerPeriod => TimerDueTime;

        #endregion


        #region IComposable

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            BusChannelType clampType;
            BusDirection clampDirection;

            // The base BuslinkBase.GetClampType reports success with both outputs Undefined, so
            // the type check below runs only when a buslink reports a concrete type and direction.
            bool success = Buslink.GetClampType((ushort) Clamp, out clampType, out clampDirection);

            if (success && clampDirection != BusDirection.Undefined && clampType != BusChannelType.Undefined)
            {
                // Only an analog input clamp is accepted; any other defined type or direction
                // throws.
                if (clampDirection != BusDirection.In || clampType != BusChannelType.Analog)
                {
                    throw new ComposableException(UniqueID, "Type of clamp does not match", Name);
                }
            }

            // Set before the throw below, so a failed type lookup leaves the clamp marked
            // uninitialized.
            IsInitialized = success;

            if (!success)
            {
                throw new NotInitializedException(UniqueID, "Error accessing analog input channel".Localize(), Name);
            }
            

            // Single attributes object reused by every read and write; PortNumber and Status are
            // overwritten per call, so each use holds _accessLock. No RegisteredComposable is set,
            // so the buslink reads and writes whole buffers rather than registered slices.
            _buslinkObject = new BeckhoffBuslinkObjectAttributes()
            {
                ClampNumber = Clamp
                , Direction = BusDirection.In
                , ObjectType = BusChannelType.Analog
            };


            var castBuslink = Buslink as IBeckhoffBuslink;
            // The timer exists only when the watchdog is in use; otherwise _timer stays null and
            // SendValues skips restarting it.
            if (castBuslink?.UseWatchdogAmsAds == true)
            {
                _timer = new Timer(Refresh, null, TimerDueTime, TimerPeriod);
            }

            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Disposing under the lock means no SendValues is midway through its _timer.Change
            // call, and setting null makes any later SendValues skip the restart.
            lock (_accessLock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        #endregion

        #region InitializableComposableBase

        public double Read(uint port)
        {
            lock (_accessLock)
            {
                // Reads the raw value of the given port without looking at the status byte.
                _buslinkObject.PortNumber = port;
                var buffer = Buslink.ReadProcessData(_buslinkObject);
                // A 4-byte buffer is decoded as Int32 and any other length as Int16 from its first
                // two bytes, both in machine byte order; the result is a raw count, not scaled.
                if (buffer.Length == 4)
                {
                    return System.BitConverter.ToInt32(buffer, 0);
                }
                else
                {
                    return System.BitConverter.ToInt16(buffer, 0);
                }
            }
        }

        /// <summary>
        /// Sends controlByte, then rereads until the status byte, with statusBitsToIgnore masked
        /// out, becomes zero or timeoutInMs passes; the last buffer is decoded like Read(port) and
        /// the last masked status is returned, so a nonzero status means the timeout elapsed.
        /// Example: ignoring 0x10, a raw status 0x11 yields 1 and polling continues.
        /// </summary>
        public double Read(uint port, byte controlByte, byte statusBitsToIgnore, out byte status, long timeoutInMs = 1500)
        {
            lock (_accessLock)
            {
                WriteControlByte(port, controlByte);
                byte[] buffer;
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                do
                {
                    // ReadProcessData zeros Status as well; the status checked afterwards is
                    // whatever that read leaves in it.
                    _buslinkObject.Status = 0;
                    buffer = Buslink.ReadProcessData(_buslinkObject);
                    status = (byte)(_buslinkObject.Status & ~statusBitsToIgnore);
                    if (status != 0)
                    {
                        // Waits 50 ms between polls, so the default 1500 ms timeout allows roughly
                        // 30 attempts.
                        Thread.Sleep(50);
                    }
                } while (status != 0 && stopwatch.ElapsedMilliseconds < timeoutInMs);

                if (buffer.Length == 4)
                {
                    return System.BitConverter.ToInt32(buffer, 0);
                }
                else
                {
                    return System.BitConverter.ToInt16(buffer, 0);
                }
            }
        }
        #endregion

        #region SendValues

        /// <summary>
        /// Stores the value as the single pending byte and sends it at once; the stored byte is
        /// also what the timer resends later.
        /// </summary>
        protected void WriteControlByte(uint port, byte value)
        {
            if (_values == null)
            {
                _values = new byte[1];
            }

            _values[0] = value;
            SendValues();
        }

        /// <summary>
        /// Timer callback running on a thread-pool thread; it relies on SendValues taking the lock.
        /// </summary>
        private void Refresh(object state)
        {
            SendValues();
        }

        private void SendValues()
        {
            lock (_accessLock)
            {
                // Nothing is sent until a control byte has been written.
                if (_values == null)
                {
                    return;
                }

                // Writes always address port 1.
                _buslinkObject.PortNumber = 1;

                // _buslinkObject has direction In, so BuslinkBase.WriteProcessData takes its
                // non-output path, which requires exactly one byte (as _values always has) and
                // writes through a clone with the "Ctrl" subkey.
                Buslink.WriteProcessData(_buslinkObject, _values);

                if (_timer != null)
                {
                    // Restarts the countdown, so the next refresh comes one full period after the
                    // latest send rather than on a fixed schedule.
                    _timer.Change(TimerDueTime, TimerPeriod);
                }
            }
        }


        private BeckhoffBuslinkObjectAttributes _buslinkObject;
        private byte[] _values;

        #endregion


        /// <summary>
        /// Rejects another IBeckhoffClamp that uses the same buslink instance and clamp number
        /// while both parent devices are enabled; other composables and disabled devices pass.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var preExistingClamp = composable as IBeckhoffClamp;
            if (preExistingClamp == null)
            {
                return;
            }

            if (Buslink == preExistingClamp.Buslink
                && Clamp == preExistingClamp.Clamp
                && IsParentDeviceEnabled()
                && composable.IsParentDeviceEnabled())
            {
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same clamp number", Name, composable.Name);
            }
        }
    }


    /// <summary>
    /// Each of these clamp types only fixes NumberOfPorts (1, 2 or 4) in its constructor;
    /// everything else is inherited.
    /// </summary>
    [ComposableType(ComposableKind.Clamp, "BeckhoffKl4xx1AnalogOut")]
    public class BeckhoffKl4xx1Clamp : BeckhoffKl4xxxClamp
    {
        public override string GenericRootName => "KL4xx1";

        [Property("Clamp", "Beckhoff_NumberOfPorts", "Hardware Reference", "Beckhoff_NumberOfPorts_Description", 1u, 1u, 8u, IsPersisted = false, IsReadonly = true)]
        protected override uint NumberOfPorts { get; set; }


        public BeckhoffKl4xx1Clamp()
        {
            NumberOfPorts = 1;
        }
    }

    [ComposableType(ComposableKind.Clamp, "BeckhoffKl4022AnalogOut")]
    public class BeckhoffKl4xx2Clamp : BeckhoffKl4xxxClamp
    {

        public override string GenericRootName => "KL4xx2";

        [Property("Clamp", "Beckhoff_NumberOfPorts", "Hardware Reference", "Beckhoff_NumberOfPorts_Description", 2u, 1u, 8u, IsPersisted = false, IsReadonly = true)]
        protected override uint NumberOfPorts { get; set; }


        public BeckhoffKl4xx2Clamp()
        {
            NumberOfPorts = 2;
        }
    }

    [ComposableType(ComposableKind.Clamp, "BeckhoffKl4xx4AnalogOut")]
    public class BeckhoffKl4xx4Clamp : BeckhoffKl4xxxClamp
    {

        public override string GenericRootName => "KL4xx4";

        [Property("Clamp", "Beckhoff_NumberOfPorts", "Hardware Reference", "Beckhoff_NumberOfPorts_Description", 4u, 1u, 8u, IsPersisted = false, IsReadonly = true)]
        protected override uint NumberOfPorts { get; set; }


        public BeckhoffKl4xx4Clamp()
        {
            NumberOfPorts = 4;
        }
    }
}
