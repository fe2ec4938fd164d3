/*
 * Opens a spectrometer connection over a serial port, either directly or through CzCanServer,
 * depending on UseCzCanServer. PostSubcomponentsInit builds and opens the CenServer, scans for CAN
 * addresses and then runs the fallback for missing ones. Any failure is rethrown as an
 * AlreadyInUseException or NotInitializedException, and the half-built server is disposed first.
 * ScanConnections lists the ports for the same connection type. AdvertiseAndCheckInternal rejects
 * a second enabled instance bound to the same port.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.Interfaces
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	using CALREFEN.Common.Constants;
	using CALREFEN.Common.Logging;
	using CALREFEN.Common.Data;
	using CALREFEN.Driver.Constants;
	using CALREFEN.Driver.Exceptions;
	using CALREFEN.Composables;

	[ComposableType(ComposableKind.HardwareInterface, "Lcs RS232")]
	public class LcsSpectrometerInterfaceRs232 :
		CenSpectrometerInterfaceBase
	{
		#region Properties

		/// <summary>
		/// Whether to use CzCanServer to access the device
		/// </summary>
		[Property("UseCzCanServer", "Use CzCanServer", "Hardware Reference", "", false)]
		public bool UseCzCanServer { get; set; }

		/// <summary>
		/// The connection string
		/// </summary>
		[Property("SerialPort", "Port number", "Serial port", "Name of serial port in the form COMx", "", SortOrder = 100)]
		public override string ConnectionString { get; set; }

		/// <summary>
		/// The initial baudrate
		/// </summary>
		[Property("BaudrateInitial", "Initial baud rate", "Serial port", "Baud rate for opening the connection (not applicable for CzCanServer)", 115200, AvailableValues = new object[]
		{
			57600, 115200, 230400, 460800, 921600
		}, EditorType = EditorType.ComboBox, SortOrder = 101)]
		public int BaudrateInitial { get; set; }

		/// <summary>
		/// The working baudrate
		/// </summary>
		[Property("BaudrateWork", "Working baud rate", "Serial port", "Baud rate for communication (not applicable for CzCanServer)", 921600, AvailableValues = new object[]
		{
			57600, 115200, 230400, 460800, 921600
		}, EditorType = EditorType.ComboBox, SortOrder = 102)]
		public int BaudrateWork { get; set; }

		/// <summary>
		/// Gets the connection type
		/// </summary>
		public override DeviceConnectionType ConnectionType
		{
			get
			{
				// This value picks both the connection type passed to CenServer and the type used
				// by ScanConnections.
				return this.UseCzCanServer ? DeviceConnectionType.CzCanRS232 : DeviceConnectionType.RS232;
			}
		}

		#endregion
		#region Overridable Functions

		/// <summary>
		/// Post initialization, after all subcomponents had been initialized
		/// </summary>
		/// <returns>
		/// <c>true</c> if the component is initialized successfully, otherwise <c>false</c>
		/// </returns>
		public override bool PostSubcomponentsInit()
		{
			try
			{
				try
				{
					// The baud rates and timeout are copied in before Open; the timeout is
					// narrowed from CommandExecutionTimeoutMs with an int cast.
					CenServer = new SolvoTia.CenServer(
						this.ConnectionType, 
						ConnectionString, 
						false, 
						0)
						{
							BaudrateInitial = this.BaudrateInitial,
							BaudrateWork = this.BaudrateWork,
							TimeoutMs = (int)this.CommandExecutionTimeoutMs
						};

					// The server must be open before the address scan below can query the bus.
					CenServer.Open();

					// Finding no component is handed to the reset fallback, whose own scan reports it if it persists.
					try
					{
						// Communication exceptions still escape here and reach the general
						// handler, which rethrows them as NotInitializedException.
						AvailableCanAddresses.AddRange(GetAvailableCanAddresses(0xff, 100));
					}
					catch (Exception ex) when (!(ex is System.ServiceModel.CommunicationException))
					{
					}

					FallbackForMissingAddresses();
				}
				catch (AlreadyInUseException e)
				{
					// This exception is not caught by the sibling handlers, so it goes straight to
					// the outer cleanup with the port name added to the message.
					throw new AlreadyInUseException(this.UniqueID, string.Format("Error opening connection to '{0}'. {1}", this.ConnectionString, e.Message), this.Name);
				}
				catch (InvalidCastException e)
				{
					// A failed cast and a COM error both mean the server component could not be
					// reached, so both get the same message.
					string msg = string.Format("CZCanSrv is not installed, registered or running ({0}).", e.Message);
					throw new NotInitializedException(this.UniqueID, msg, this.Name);
				}
				catch (COMException e)
				{
					string msg = string.Format("CZCanSrv is not installed, registered or running ({0}).", e.Message);
					throw new NotInitializedException(this.UniqueID, msg, this.Name);
				}
				catch (Exception e)
				{
					// The check is for the exact type, so a NotInitializedException is passed on
					// unchanged, while subclasses and all other exceptions are wrapped.
					if (e.GetType() == typeof(NotInitializedException))
					{
						throw;
					}

					throw new NotInitializedException(this.UniqueID, string.Format("Error opening connection to '{0}'. {1}", this.ConnectionString, e.Message), this.Name);
				}
			}
			catch (Exception)
			{
				// release the connection if the initialization failed
				if (CenServer != null)
				{
					// Dispose errors are swallowed so that the original initialization exception
					// is the one rethrown.
					try
					{
						CenServer.Dispose();
					}
					catch (Exception)
					{
					}
					finally
					{
						// Clearing the field means later calls see no open connection.
						CenServer = null;
					}
				}

				throw;
			}

			return true;
		}

		/// <summary>
		/// Scan for connections
		/// </summary>
		/// <returns>The list of available connections</returns>
		public override List<string> ScanConnections()
		{
			try
			{
				return SolvoTia.CenServer.ScanConnections(ConnectionType);
			}
			catch (COMException e)
			{
				// A COM failure during scanning is logged and returns an empty list instead of
				// failing the caller.
				Logger.Warning(e);
				return new List<string>();
			}
		}

		#endregion
		#region Overrides of CZCanComponentBase

		protected override void AdvertiseAndCheckInternal(IComposable composable)
		{
			var spectrometerInterfaceRs232 = composable as LcsSpectrometerInterfaceRs232;
			if (spectrometerInterfaceRs232 == null) return;
			// Only instances of this class with the same connection string are compared, and the
			// string comparison is case-sensitive, so "COM1" and "com1" are not treated as the
			// same port.
			if (ConnectionString != spectrometerInterfaceRs232.ConnectionString) return;

			// A conflict is raised only when both owning devices are enabled, so a disabled device
			// may share the port.
			if (IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
			{
				throw new DuplicateObjectException(UniqueID, composable.UniqueID, "spectrometer interface", Name, 
					composable.Name);
			}
		}

		#endregion
	}
}
