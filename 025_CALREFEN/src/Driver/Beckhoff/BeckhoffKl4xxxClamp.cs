/*
 * Drives an analog output clamp. Write converts a value to a 16-bit raw count, caches it per port
 * and sends it through the bus link. The init steps must run in order: PreSubcomponentsInit sizes
 * the cache from NumberOfPorts, PostSubcomponentsInit checks the clamp type and builds the shared
 * bus-object attributes, and only after that can Write run. When the bus link uses its watchdog, a
 * timer resends every cached port at half the watchdog value, and each send pushes the timer back,
 * so resends happen only after a quiet period.
 */
using System;
using System.Linq;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
	/// <summary>
	/// Base for Beckhoff KL4xxx analog output clamps.
	/// </summary>
	public abstract class BeckhoffKl4xxxClamp : InitializableComposableBase, IBeckhoffAnalogClamp
	{
		private BeckhoffBuslinkObjectAttributes _buslinkObject;
		private readonly object _accessLock = new object();
		/// <summary>
		/// Last raw bytes for each port, stored at index port - 1. A null entry means the port was
		/// never written, and resends skip it.
		/// </summary>
		private byte[][] _lastPortValues;
		private System.Threading.Timer _timer;

		protected BeckhoffKl4xxxClamp()
		{
		}

		protected abstract uint NumberOfPorts { get; set; }

		private int TimerDueTime
		{
			// Half of the bus link's watchdog value, or 0 when the link is not an
			// IBeckhoffBuslink. A watchdog of 1000 gives 500 ms, since Timer counts milliseconds.
			get { return ((Buslink as IBeckhoffBuslink)?.WatchdogAmsAds ?? 0) / 2; }
		}

		private int TimerPeriod
		{
			get { return TimerDueTime; }
		}

		#region IBeckhoffAnalogClamp

		[ComposableLink(ComposableKind.BusConnection, new[] {"BeckhoffBuslinkInterface", "BeckhoffEtherCATInterface", "BeckhoffAmsLink", "BeckhoffBk9000Type"}, 0, 1, 1)]
		public IComposableCollection<IBuslink> BusCouplers { get; set; }

		[Property("Clamp", "Beckhoff_Clamp", "Hardware Reference", "Beckhoff_Clamp_Description", 1u, 1u, 64u, SortOrder = 100)]
		public uint Clamp { get; set; }

		[Property("Beckhoff_Clamp_X1", "Beckhoff_Clamp_X1", "Hardware Reference", "Beckhoff_Clamp_X_Description_Counts", 0, SortOrder = 110)]
		public virtual double AnalogX1 { get; set; }


		[Property("Beckhoff_Clamp_X2", "Beckhoff_Clamp_X2", "Hardware Reference", "Beckhoff_Clamp_X_Description_Counts", 32767, SortOrder = 130)]
		public virtual double AnalogX2 { get; set; }

		#endregion

		public BeckhoffClampConfig BeckhoffClampConfig
		{
			get
			{
				return new BeckhoffClampConfig(BusChannelType.Analog, Clamp, NumberOfPorts, 2, 2, BusDirection.None);
			}
		}

		public IBuslink Buslink
		{
			get { return BusCouplers.FirstOrDefault(); }
		}

		public override void PreSubcomponentsInit()
		{
			_lastPortValues = new byte[NumberOfPorts][];
		}

		public override bool PostSubcomponentsInit()
		{
			BusChannelType clampType;
			BusDirection clampDirection;
			var isOk = Buslink.GetClampType((ushort)Clamp, out clampType, out clampDirection);

			// The type is checked only when the bus reports both a type and a direction; in that
			// case anything other than an analog output fails.
			if (isOk && clampDirection != BusDirection.None && clampType != BusChannelType.None)
			{
				if (clampDirection != BusDirection.Write || clampType != BusChannelType.Analog)
				{
					throw new ComposableException(UniqueID, "Type of clamp does not match", Name);
				}
			}

			IsInitialized = isOk;

			if (!isOk)
			{
				throw new NotInitializedException(UniqueID, "Error accessing analog output channel".Localize(), Name);
			}

			_buslinkObject = new BeckhoffBuslinkObjectAttributes
			{
				ClampNumber = Clamp,
				Direction = BusDirection.Write,
				ObjectType = BusChannelType.Analog
			};

			// Without the watchdog no timer is created, and values are sent only when Write is
			// called.
			if ((Buslink as IBeckhoffBuslink)?.UseWatchdogAmsAds == true)
			{
				_timer = new System.Threading.Timer(Refresh, null, TimerDueTime, TimerPeriod);
			}

			return true;
		}

		public override void PreSubcomponentsDeInit()
		{
			lock (_accessLock)
			{
				_timer?.Dispose();
				_timer = null;
			}
		}

		public void Write(uint port, double value)
		{
			// Ports are numbered from 1. The cast truncates toward zero, so 1234.7 becomes 1234
			// and is stored as two bytes.
			_lastPortValues[port - 1] = BitConverter.GetBytes((short)value);
			SendValues(port);
		}

		private void Refresh(object state)
		{
			for (uint i = 1; i <= NumberOfPorts; i++)
			{
				SendValues(i);
			}
		}

		private void SendValues(uint port)
		{
			lock (_accessLock)
			{
				var valueToSend = _lastPortValues[port - 1];

				if (valueToSend == null)
				{
					return;
				}

				// All ports share this one attributes object, so setting the port number and
				// sending must both happen inside the lock.
				_buslinkObject.PortNumber = port;
				Buslink.WriteProcessData(_buslinkObject, valueToSend);
				// Restarts the countdown, so the next timed resend comes one full due time after
				// this send.
				_timer?.Change(TimerDueTime, TimerPeriod);
			}
		}

		protected override void AdvertiseAndCheckInternal(IComposable composable)
		{
			var beckhoffClamp = composable as IBeckhoffClamp;

			if (beckhoffClamp == null)
			{
				return;
			}

			// A conflict needs the same bus link, the same clamp number and both parent devices
			// enabled; any mismatch returns without error.
			if (Buslink != beckhoffClamp.Buslink)
			{
				return;
			}

			if (Clamp != beckhoffClamp.Clamp)
			{
				return;
			}

			if (IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
			{
				throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same clamp number", Name, composable.Name);
			}
		}
	}
}
