/*
 * Drives a Beckhoff analog output clamp through the first linked bus coupler. Initialization
 * allocates one slot per port and asks the coupler whether the clamp exists. When the coupler
 * reports type and direction, it also checks that the clamp is a short-valued output, then builds
 * the attributes object reused for every write. Write stores a port's latest value and sends it.
 * If the coupler has UseWatchdogAmsAds set, a timer periodically resends all stored values, and
 * sending and timer changes share one lock.
 */
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
    public abstract class BeckhoffKl4xxxClamp : InitializableComposableBase, IBeckhoffAnalogClamp
    {
        private BeckhoffBuslinkObjectAttributes _buslinkObject;
        private readonly object _accessLock = new object();

        private byte[][] _lastPortValues;

        #region EtherCAT timer variables
        private System.Threading.Timer _timer;

        /// <summary>
        /// Half the coupler's WatchdogAmsAds value, so at least one refresh falls within each
        /// watchdog interval; for example, 1000 gives 500 ms. It is 0 when the coupler is not an
        /// IBeckhoffBuslink.
        /// </summary>
        private int TimerDueTime
        {
            get { return ((Buslink as IBeckhoffBuslink)?.WatchdogAmsAds ?? 0) / 2; }
        }

        private int TimerPeriod
        {
            get { return TimerDueTime; }
        }
        #endregion

        #region CALREFEN.Composables
        /// <summary>
        /// Bus couplers which the clamps are attached to.
        /// </summary>
        [ComposableLink(ComposableKind.InitializationDependency, new[] { "BeckhoffBuslinkInterface", "BeckhoffEtherCATInterface", "BeckhoffAmsLink", "BeckhoffBk9000Type" },
            0, 1, 1)]
        public IComposableCollection<IBuslink> BusCouplers { get; set; }
        #endregion

        #region CALREFEN.Properties
        /// <summary>
        /// Clamp number.
        /// </summary>
        [Property("Clamp", "Beckhoff_Clamp", "Hardware Reference", "Beckhoff_Clamp_Description", 
            1U, 1U, 64U, SortOrder = 100)]
        public uint Clamp { get; set; }

        /// <summary>
        /// Value of the first reference point
        /// </summary>
        [Property("Beckhoff_Clamp_X1", "Beckhoff_Clamp_X1", "Hardware Reference", "Beckhoff_Clamp_X_Description_Counts",
            0, SortOrder = 110)]
        public virtual double AnalogX1 { get; set; }

        /// <summary>
        /// Value of the second reference point
        /// </summary>
        [Property("Beckhoff_Clamp_X2", "Beckhoff_Clamp_X2", "Hardware Reference", "Beckhoff_Clamp_X_Description_Counts",
            32767, SortOrder = 130)]
        public virtual double AnalogX2 { get; set; }

        #endregion

        #region CALREFEN.Properties Values
        /// <summary>
        /// Number of channels this clamp defines. Implemented by sub classes.
        /// </summary>
        protected abstract uint NumberOfPorts { get; set; }
        #endregion

        #region Implementation of IClamp
        public BeckhoffClampConfig BeckhoffClampConfig
        {
            get
            {
                return new BeckhoffClampConfig(BusChannelType.Short, Clamp, NumberOfPorts, 2, 2, BusDirection.Unknown);
            }
        }
        #endregion

        public IBuslink Buslink => BusCouplers.FirstOrDefault();
        protected BeckhoffKl4xxxClamp()
        {
        }

        #region Overrides of InitializableComposableBase + private functions
        public override void PreSubcomponentsInit()
        {
            // Slot index is port minus one. Slots stay null until the port is first written, and
            // null slots are skipped when sending.
            _lastPortValues = new byte[NumberOfPorts][];
        }

        public override bool PostSubcomponentsInit()
        {
            // Type and direction are checked only when the coupler reports both; otherwise an
            // existing clamp is accepted as configured.
            var isInitialized = Buslink.GetClampType((ushort)Clamp, out var busChannelType, out var dir);
            // If we have knowledge of what we expect, we can check what we actually got
            if (isInitialized && dir != BusDirection.Unknown && busChannelType != BusChannelType.NotAllocated)
            {
                if (dir != BusDirection.Out || busChannelType != BusChannelType.Short)
                    throw new ComposableException(UniqueID, "Type of clamp does not match", Name);
            }
            // Set before the failure below is thrown, so a missing clamp leaves IsInitialized
            // false.
            IsInitialized = isInitialized;

            if (!isInitialized)
                throw new NotInitializedException(UniqueID, "Error accessing analog output channel".Localize(), Name);

            // Shared by every send, which only changes PortNumber, and always under the access
            // lock.
            _buslinkObject = new BeckhoffBuslinkObjectAttributes
            {
                ClampNumber = Clamp,
                Direction = BusDirection.Out,
                ObjectType = BusChannelType.Short
            };

            // Without this timer, values go out only when Write is called.
            if ((Buslink as IBeckhoffBuslink)?.UseWatchdogAmsAds ?? false)
                _timer = new System.Threading.Timer(Refresh, null, TimerDueTime, TimerPeriod);
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Taking the send lock means a send in progress finishes first. Later sends then skip
            // rescheduling because the field is null.
            lock (_accessLock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Ports are 1-based. The value is truncated toward zero to a short, so 1234.7 is stored as
        /// 1234.
        /// </summary>
        public void Write(uint port, double value)
        {
            _lastPortValues[port - 1] = BitConverter.GetBytes((short)value);
            SendValues(port);
        }

        private void Refresh(object state)
        {
            for (uint port = 1; port <= NumberOfPorts; port++)
                SendValues(port);
        }

        private void SendValues(uint port)
        {
            lock (_accessLock)
            {
                var portValues = _lastPortValues[port - 1];
                if (portValues == null)
                    return;

                _buslinkObject.PortNumber = port;
                Buslink.WriteProcessData(_buslinkObject, portValues);

                // Each send moves the next refresh a full due time away, so the timer only fires
                // after a quiet period.
                _timer?.Change(TimerDueTime, TimerPeriod);
            }
        }

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // A duplicate is reported only when both clamps share the coupler and clamp number and
            // both parent devices are enabled.
            var otherClamp = composable as IBeckhoffClamp;
            if (otherClamp == null)
                return;
            if (Buslink != otherClamp.Buslink)
                return;
            if (Clamp != otherClamp.Clamp)
                return;
            
            if(!IsParentDeviceEnabled() || !composable.IsParentDeviceEnabled())
                return;

            throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same clamp number", Name, composable.Name);
        }
        #endregion
    }
}
