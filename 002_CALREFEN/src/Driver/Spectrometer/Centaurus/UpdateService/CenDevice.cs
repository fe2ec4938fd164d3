/*
 * Wraps a CenServer connection for device update work: connecting, listing bus addresses, reading
 * hardware info, downloading firmware from an Intel HEX file, and writing descriptors or device
 * properties. A CenDevice either borrows a server passed in, which it never closes, or builds and
 * owns one from a connection type and string, recreating it on each Connect. Saving descriptors
 * reads the current descriptors and checks application name, memory type and download state. It
 * may then clear and reread the descriptors, and writes only the needed entries under a descriptor
 * lock before a reset. Instance methods throw when no server is set, except on mock paths, so an
 * owning instance needs Connect first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.IO.IntelHex;

namespace CALREFEN.Driver.Spectrometer.Centaurus.UpdateService
{
	#region Update Server

	public class CenDevice : IDisposable
	{

		#region private fields

		readonly string _connectionString;
		readonly DeviceConnectionType _connectionType;
		CenServer _cenServer;
		/// <summary>
		/// Set from hardwareResetDelay; used as the timeout for CheckConnection, for the
		/// DownloadService and for Reconnect after a system reset.
		/// </summary>
		readonly int _timeoutReconnectMs;
		readonly int _waitTimeBeforeReconnect;
		/// <summary>
		/// True when built around a caller's server; Dispose then leaves that server open, and
		/// Connect reuses it instead of creating a new one.
		/// </summary>
		readonly bool _serverAsInput;

		#endregion

		#region ctors

		/// <summary>
		/// Borrows the caller's server and copies its connection type and string, so no server is
		/// created here or in Connect.
		/// </summary>
		public CenDevice(CenServer cenServer, int hardwareResetDelay, int waitTimeBeforeReconnect)
		{
			_cenServer = cenServer;
			_connectionType = cenServer.ConnectionType;
			_connectionString = cenServer.ConnectionString;
			_timeoutReconnectMs = hardwareResetDelay;
			_waitTimeBeforeReconnect = waitTimeBeforeReconnect;
			_serverAsInput = true;
		}

		/// <summary>
		/// Only stores connection data; no server exists until Connect creates one.
		/// </summary>
		public CenDevice(DeviceConnectionType connectionType, string connectionString, int hardwareResetDelay, int waitTimeBeforeReconnect)
		{
			_connectionType = connectionType;
			_connectionString = connectionString;
			_timeoutReconnectMs = hardwareResetDelay;
			_waitTimeBeforeReconnect = waitTimeBeforeReconnect;
			_serverAsInput = false;
		}

		/// <summary>
		/// Runs Dispose from the finalizer so an owned server is closed even when Dispose was never
		/// called.
		/// </summary>
		~CenDevice()
		{
			Dispose();
		}

		#endregion

		#region public methods

		/// <summary>
		/// Close and Dispose errors are swallowed separately so one failing still lets the other
		/// run, and clearing the field makes a second call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (_serverAsInput) {
				return;
			}
			if (_cenServer != null) {
				try {
					_cenServer.Close();
				}
				catch (Exception) {
				}
				try {
					_cenServer.Dispose();
				}
				catch (Exception) {
				}
				_cenServer = null;
			}
		}

		public bool Connect(bool mock)
		{
			// Drops any owned server first so each Connect starts fresh; for a borrowed server
			// this returns at once and the same server is checked below.
			Dispose();

			// true is returned for mock mode (or already connected);
			// false is returned only if error
			if (mock) {
				// In mock mode an owned server stays null after the Dispose above, so later
				// non-mock calls on this instance throw until a real Connect.
				return true;
			}

			if (!_serverAsInput) {
				_cenServer = new CenServer(_connectionType, _connectionString, true, 0);
			}

			// returns true if successfully (re-)connected
			return _cenServer.CheckConnection(_timeoutReconnectMs);
		}

		// server needs currently to be opened
		public static byte[] GetAvailableAddresses(CenServer cenServer, bool mock)
		{
			// Mock mode returns a fixed list of three addresses without touching the bus.
			if(mock) {
				return new byte[] { 0x80 , 0xC0, 0xD4 };
			}

			if (cenServer == null)
			{
				throw new ArgumentNullException(nameof(cenServer));
			}

			// A failed command gives this empty array rather than an exception, so a failed query
			// and a bus with no devices both give length zero.
			var dummyAddresses = new byte[0];
			var cmd = new GetCanAddressesCmd { DestAddr = 0xFF };
			if (cenServer.ExecuteCmd(cmd))
			{
				dummyAddresses = cmd.Addresses;

			}
			return dummyAddresses;
		}


		public byte[] GetAvailableAddresses(bool mock)
		{
			// Uses the current server field, so after Dispose or a mock Connect this throws unless
			// mock is true.
			return GetAvailableAddresses(_cenServer, mock);
		}


		public PropertyCollection LoadCopyOfDescriptors(byte address, out int countMissingAndInvalidDescriptors, out List<string> namesOfInvalidDescriptors)
		{
			countMissingAndInvalidDescriptors = 0;
			if (_cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}
			return _cenServer.LoadCopyOfDescriptors(address, out countMissingAndInvalidDescriptors, out namesOfInvalidDescriptors);
		}


        public PropertyCollection LoadCopyOfDeviceProperties(byte address, ushort serviceId)
        {
            if (_cenServer == null)
            {
                throw new ArgumentNullException(nameof(_cenServer));
            }
            return _cenServer.LoadCopyOfDeviceProperties(address, serviceId); ;
        }


        public void SendFwToDevice(
			byte canAddress, MemoryNumber memNumber, string hexFilePath, bool mock, bool reconnect,
			DownloadService.SetProgressInPercent setProgressValue, bool allowDebugFw)
		{
			if (!mock && _cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}
			// In mock mode the server may be null here and is passed on as is; the HEX file is
			// loaded before the download starts, in mock mode too.
			var app = new DownloadService(_cenServer, _timeoutReconnectMs, _waitTimeBeforeReconnect);
			var hex = IntelHexFile.Load(hexFilePath);
			app.StartDownload(canAddress, memNumber, hex, mock, setProgressValue, reconnect, allowDebugFw);
		}


		public static void GetHardwareInfo(CenServer cenServer, byte componentAddress, out string sapNo, out uint electronicRevision, out string productName, out uint fwBundleVersion, out string fwBundleInfo, out string deviceSerialOnDevice, out string[] appVersionParts, out bool hasValidApp, out string productRevisionInfoOnDevice)
		{
			if (cenServer == null)
			{
				throw new ArgumentNullException(nameof(cenServer));
			}

			// Each value comes from a separate read on the same address in this order, and the
			// first read that throws aborts the rest.
			sapNo = cenServer.ReadSapNo(componentAddress);
			electronicRevision = cenServer.ReadElectronicRevision(componentAddress);
			productName = cenServer.ReadHwName(componentAddress);
			fwBundleVersion = cenServer.ReadFwBundleVersion(componentAddress);
			fwBundleInfo = cenServer.ReadFwBundleInfo(componentAddress);
			deviceSerialOnDevice = cenServer.ReadSerialNo(componentAddress);
			appVersionParts = cenServer.ReadAppVersion(componentAddress);
			hasValidApp = cenServer.HasValidApp(componentAddress);
			// since V 2.2.1 available:
			productRevisionInfoOnDevice = cenServer.ReadProductRevision(componentAddress);
		}


		public void GetHardwareInfo(byte componentAddress, out string sapNo, out uint electronicRevision, out string productName, out uint fwBundleVersion, out string fwBundleInfo, out string deviceSerialOnDevice, out string[] appVersionParts, out bool hasValidApp, out string productRevisionInfoOnDevice)
		{
			GetHardwareInfo(_cenServer, componentAddress, out sapNo, out electronicRevision, out productName, out fwBundleVersion, out fwBundleInfo, out deviceSerialOnDevice, out appVersionParts, out hasValidApp, out productRevisionInfoOnDevice);
		}


		public void SaveDescriptors(PropertyCollection updateProperties, byte componentAddress, bool mock, DownloadService.SetProgressInPercent setProgressValue, bool allowNonMatchingEntries, out PropertyCollection reducedProperties, bool allowBootloaderMode)
		{
			// Set first so every early return, including mock and null input, leaves
			// reducedProperties null.
			reducedProperties = null;

			if (mock)
			{
				return;
			}
			if (_cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}
			if (updateProperties == null)
			{
				// no changes to store
				return;
			}

			// now read original descriptors

			int countDescMissingInSpi;
			List<string> namesInvalidDescriptors;
			// This first read's missing count decides the exception at the end, unless the
			// clear-and-reread path resets it.
			var origProperties = LoadCopyOfDescriptors(componentAddress, out countDescMissingInSpi, out namesInvalidDescriptors);
			if (origProperties == null)
			{
				throw new Exception($"Descriptoren für Adresse 0x{componentAddress:X2} nicht verfügbar");
			}

			// special requirements for multiplexer (check app name; is it MC-1DC?): 
			var getAppNameCmd = new GetApplicationNameCmd {
				DestAddr = componentAddress,
				MaxRetryCount = 3
			};
			if (!_cenServer.ExecuteCmd(getAppNameCmd))
			{
				// Only the low byte of the status is compared; a low byte of 151 lets the method
				// go on with the application name unread, while 0 is reported as a timeout.
				var errCode = (int)getAppNameCmd.Status & 0xFF;
				// FW downloader might be lost in boot loader (error code is 151); allow updates than for normal application
				if(errCode != 151)
				{
					if (errCode != 0)
					{
						// got an error: throw exception
						throw new Exception($"Can not get application name. No data updated in this step. Error: 0x{getAppNameCmd.Status:X} ({getAppNameCmd.StatusAsEnum})");
					}

					throw new Exception($"Can not get application name. No data updated in this step. Timeout: {getAppNameCmd.TimeoutMs} ms");
				}
			}
			var getMemTypeCmd = new GetMemTypeIdentifierCmd {
				DestAddr = componentAddress,
				MemNumber = 1,
				IsSetCmd = false,
				MaxRetryCount = 3
			};
			if (!_cenServer.ExecuteCmd(getMemTypeCmd))
			{
				// Unlike the other two checks, the full status is compared here, not just its low
				// byte.
				if (getMemTypeCmd.Status != 0)
				{
					// got an error: throw exception
					throw new Exception($"Can not get memory type. No data updated in this step. Error: 0x{getMemTypeCmd.Status:X} ({getMemTypeCmd.StatusAsEnum})");
				}
				throw new Exception($"Can not get memory type. No data updated in this step. Timeout: {getMemTypeCmd.TimeoutMs} ms");
			}

			var getDownloadStateCmd = new GetDownloadStateCmd {
				DestAddr = componentAddress,
				MemNumber = 1,
				IsSetCmd = false,
				MaxRetryCount = 3
			};
			if (!_cenServer.ExecuteCmd(getDownloadStateCmd))
			{
				if ((getDownloadStateCmd.Status & 0xFF) != 0)
				{
					// got an error: throw exception
					throw new Exception($"Can not get download state. No data updated in this step. Error: 0x{getDownloadStateCmd.Status:X} ({getDownloadStateCmd.StatusAsEnum})");
				}
				throw new Exception($"Can not get download state. No data updated in this step. Timeout: {getDownloadStateCmd.TimeoutMs} ms");
			}
			// otherwise we can not process the descriptor values
			if (!allowBootloaderMode && (getDownloadStateCmd.DownloadState == 0xFF))
			{
				throw new Exception($"Microcontroller is in bootloader mode; No data updated in this step");
			}

			// Both the store's address check and an application name of MC-1DC, ignoring case, are
			// needed; a true value later makes every original descriptor be written, not only the
			// changed ones.
			var isMultiplexer = DescriptorStore.IsMultiplexer(componentAddress) &&
				(0 == string.Compare(getAppNameCmd.ApplicationName, "MC-1DC", StringComparison.OrdinalIgnoreCase));
			var allowSpecialOperations = true;
			// True when every update name already exists on the device, and also when
			// updateProperties is empty; any unknown name sends the method down the clear, reread
			// and reduce path below.
			var isNewEcu = updateProperties.All((ppp) =>
			{
				return origProperties.Contains(ppp.Name);
			});

			if (setProgressValue != null)
			{
				setProgressValue(50.0);
			}
			// for new ECU clear all descriptors;
			if (!isNewEcu && allowSpecialOperations)
			{
				// reset descriptors
				var cmd = new ClearAllDescriptorsCmd {
					DestAddr = componentAddress,
					MaxRetryCount = 3
				};

				// now lock it
				var lockCmd = new LockDescriptorCmd {
					IsSetCmd = true,
					DestAddr = componentAddress,
					Lock = 1
				};
				// The lock is accepted only when the command succeeds with NoError or
				// DescriptorAlreadyLocked; anything else throws before clearing.
				var lockOk = _cenServer.ExecuteCmd(lockCmd);
				var err = lockCmd.StatusAsEnum;
				if ((!lockOk) ||
					((err != DeviceCmdStatus.NoError) && (err != DeviceCmdStatus.DescriptorAlreadyLocked)))
				{
					throw new Exception("Can not lock descriptor");
				}
				if (setProgressValue != null)
				{
					setProgressValue(51.0);
				}

				try {
					if (!_cenServer.ExecuteCmd(cmd) || ((ushort)cmd.StatusAsEnum != 0))
					{
						throw new Exception("Can not clear descriptor; No data updated in this step");
					}
				}
				catch (Exception ) {
                   
					// A failed clear is rethrown only for addresses the store does not treat as
					// modules; for modules the method goes on to reread.
					if (!DescriptorStore.IsModule(componentAddress))
					{
						throw;
					}
					// handle module is not known since it is new
				}
				finally {
					// unlock; ignore any error because
					lockCmd.Lock = 0;
					// Unlocking runs whether the clear succeeded or not, and its result decides
					// nothing.
					if (_cenServer.ExecuteCmd(lockCmd))
					{
						var status = lockCmd.Status;
					}
				}

				if (setProgressValue != null)
				{
					setProgressValue(54.0);
				}

				// invalid or missing values from SPI were cleared, so reread
				int countDescMissingInSpiRe, tries = 0;
				PropertyCollection origPropertiesReRead;
				// Up to three reads with 2000 ms pauses between them, so at most 4 s of sleeping;
				// the third null read ends the loop without a final sleep.
				do {
					List<string> namesInvalidDescriptorsRe;
					origPropertiesReRead = LoadCopyOfDescriptors(componentAddress, out countDescMissingInSpiRe, out namesInvalidDescriptorsRe);
					tries++;
					if (origPropertiesReRead == null && tries < 3)
					{
						// retry after seconds
						Thread.Sleep(2000);
					}
				} while (origPropertiesReRead == null && tries < 3);

				if (origPropertiesReRead == null)
				{
					throw new Exception($"Descriptoren für Adresse 0x{componentAddress:X2} nicht verfügbar nach Reset");
				}

				if (setProgressValue != null)
				{
					setProgressValue(55.0);
				}

				// now we have to load use the descriptor data
				origProperties = origPropertiesReRead;
			}

			if (setProgressValue != null)
			{
				setProgressValue(56.0);
			}

			// use only the descriptors to be written
			var updatePropertiesFiltered = GetPropertiesChanged4Original(origProperties, updateProperties, isMultiplexer);

			if (setProgressValue != null)
			{
				setProgressValue(70.0);
			}

			// Writes under lock and ends with a reset; when the filtered set is empty nothing is
			// sent and no reset happens.
			UpdateDescriptorCommand(componentAddress, updatePropertiesFiltered);

			if (setProgressValue != null)
			{
				setProgressValue(90.0);
			}
			// brandnew ecus are missed during first upload, but after newly restart we try to upload all properties
			if (!isNewEcu && allowSpecialOperations)
			{
				// Compares against the reread descriptors: with update names A, B, C and only A, B
				// on the device, the count is 2 < 3, so reducedProperties gets the template's A
				// and B and the method returns without the missing-descriptor check.
				var countAvailableProperties = updateProperties.Count((pp) => 
					{
						return origProperties.Contains(pp.Name);
					});
				if(countAvailableProperties < updateProperties.Count)
				{
					reducedProperties = GetSupportedTemplateProperties(updateProperties, origProperties);
					return;
				}
				else
				{
					reducedProperties = null;
					// Clearing the first read's count means this path never throws for missing
					// descriptors.
					countDescMissingInSpi = 0;
				}
				
			}

			// if there are some missing values an exception is thrown
			if (countDescMissingInSpi > 0)
			{
				// Reached with a nonzero count only when the clear path was skipped, and the
				// update has already been written by then.
				throw new Exception($"Während des Lesens {countDescMissingInSpi} fehlende oder korrupte Descriptoren festgestellt für Adresse 0x{componentAddress:X2}");
			}
		}


		public void SaveDeviceProperties(PropertyCollection updateProperties, byte componentAddress, ushort serviceId, bool mock, DownloadService.SetProgressInPercent setProgressValue)
		{
			// Nothing is read or written when mocking or when there is nothing to save; the server
			// null check comes after this, so these cases never throw.
			if (mock || (updateProperties == null) || (updateProperties.Count == 0))
			{
				// no changes to store
				return;
			}
			if (_cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}

			// now read original descriptors

			var origProperties = LoadCopyOfDeviceProperties(componentAddress, serviceId);
			if ((origProperties?.Count ?? 0) == 0)
			{
				throw new Exception($"DeviceProperties für Adresse 0x{componentAddress:X2} und ServiceId {serviceId:X2} nicht verfügbar");
			}


			var isNewEcu = updateProperties.All((ppp) =>
			{
				return origProperties.Contains(ppp.Name);
			});
	
			if (setProgressValue != null)
			{
				setProgressValue(50.0);
			}

			// takeAll is true here, so every original property is sent, with differing values
			// replaced from updateProperties; names found only in updateProperties are dropped.
			var updatePropertiesFiltered = GetPropertiesChanged4Original(origProperties, updateProperties, true);

			if (setProgressValue != null)
			{
				setProgressValue(70.0);
			}

			_cenServer.UpdateDeviceProperties(componentAddress, serviceId, updatePropertiesFiltered);

			if (setProgressValue != null)
			{
				setProgressValue(90.0);
			}
		}

		#endregion

		public string GetBootloaderVersion(byte canAddr)
		{
			if (_cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}
			return _cenServer.ReadBootloaderVersion(canAddr);
		}
		#region private functions
		/// <summary>
		/// Walks only the original entries, so names found only in newValues are never returned,
		/// and changed values are written into the original property objects themselves. Example:
		/// original A=1, B=2 and new B=3, C=4 give just B=3 with takeAll false, or A=1 and B=3 with
		/// takeAll true.
		/// </summary>
		static PropertyCollection GetPropertiesChanged4Original(PropertyCollection copyOrig, PropertyCollection newValues, bool takeAll)
		{
			var changedValues = new PropertyCollection();
			if (copyOrig == null || copyOrig.Count == 0)
			{
				// no descriptors at all!
				return changedValues;
			}
			// start with a copy of the original values
			foreach (var oneOrigValue in copyOrig)
			{
				// takeAll makes unchanged entries count too; a changed entry is always taken.
				var addProp = takeAll;
				if (newValues.Contains(oneOrigValue.Name))
				{
					// use it only if value in new value set is different from input import
					if (!Equals(oneOrigValue.Value, newValues[oneOrigValue.Name].Value))
					{
						// take it with replaced value
						oneOrigValue.Value = newValues[oneOrigValue.Name].Value;
						addProp = true;
					}
				}

				if (addProp)
				{
					changedValues.Add(oneOrigValue);
				}
			}
			return changedValues;
		}

        /// <summary>
        /// Keeps the template's own property objects and order, dropping any whose name the device
        /// does not offer.
        /// </summary>
        private static PropertyCollection GetSupportedTemplateProperties(PropertyCollection templateValues, PropertyCollection availableValues)
        {
            var availableProperties = new PropertyCollection();

			foreach (var prop in templateValues)
			{
				if(availableValues.Contains(prop.Name))
				{
					availableProperties.Add(prop);
				}
			}
            return availableProperties;
        }
		
		/// <summary>
		/// Empty input returns before locking, so no reset is sent. Otherwise the lock, every entry
		/// write and the final update share one try, and the finally unlocks and resets even after
		/// a failure. Whenever it returns, it returns true; failures arrive as exceptions.
		/// </summary>
		bool UpdateDescriptorCommand(byte address, PropertyCollection updatedProperties)
		{
			if (_cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}
			if (updatedProperties.Count == 0)
			{
				// ready
				return true;
			}
			// now lock it
			var lockCmd = new LockDescriptorCmd {
				IsSetCmd = true,
				DestAddr = address,
				Lock = 1
			};
			// One command object is reused for every entry; only the id, entry number and value
			// change on each pass.
			var descEntryCmd = new DescriptorEntryCmd {
				IsSetCmd = true,
				DestAddr = address,
				MaxRetryCount = 3
			};
			var updateCmd = new UpdateDescriptorCmd {
				DestAddr = address,
				MaxRetryCount = 3
			};

			try
			{
				// A lock failure is thrown inside the try, so the unlock and reset in the finally
				// still run.
				if (!_cenServer.ExecuteCmd(lockCmd))
				{
					if (lockCmd.Status != 0)
					{
						// got an error: throw exception
						throw new Exception($"Can not lock descriptor; No data updated, Error: 0x{lockCmd.Status:X} ({lockCmd.StatusAsEnum})");
					}

					throw new Exception($"Can not lock descriptor; No data updated, Timeout: {lockCmd.TimeoutMs} ms");
				}

				foreach (var desc in updatedProperties)
				{
					var id = DescriptorConverter.GetDescriptorId(desc);
					var entryNumber = DescriptorConverter.GetEntryNumber(desc);

					// use only known descriptors, ignore complete descriptors
					if (id == 0 || entryNumber == 0)
					{
						continue;
					}

					descEntryCmd.DescriptorId = id;
					descEntryCmd.EntryNumber = entryNumber;
					// manualy respect special writing of GUID
					descEntryCmd.DescriptorEntry = desc;
					if (!_cenServer.ExecuteCmd(descEntryCmd))
					{
						if (descEntryCmd.Status != 0)
						{
							// got an error: throw exception
							var errReason = descEntryCmd.StatusAsEnum;
							var message = $"Can not write descriptor on device -> {desc}, Error: 0x{descEntryCmd.Status:X} ({errReason})";
							// A write-protected entry is skipped and the loop continues; any other
							// error code stops the whole write, and a zero status is reported as a
							// timeout.
							if (errReason != DeviceCmdStatus.ParWriteProtected)
							{
								// ignore write protected values, since they are ignored by default
								throw new Exception(message);
							}
						}
						else
						{
							throw new Exception($"Can not write descriptor on device -> {desc}, Timeout: {descEntryCmd.TimeoutMs} ms");
						}
					}
				}

				// Descriptor zum aktuellen Block schreiben
				if (!_cenServer.ExecuteCmd(updateCmd))
				{
					// The entries above are sent one by one; this single command applies them, and
					// a failure is reported by error code or as a timeout like the others.
					if (updateCmd.Status != 0)
					{
						// got an error: throw exception
						throw new Exception($"Can not update descriptors on device, Error: 0x{updateCmd.Status:X} ({updateCmd.StatusAsEnum}");
					}

					throw new Exception($"Can not update descriptors on device, Timeout: {updateCmd.TimeoutMs} ms");
				}

			}
			finally
			{
				// always unlock
				lockCmd.Lock = 0;
				if (_cenServer.ExecuteCmd(lockCmd))
				{
					var status = lockCmd.Status;
				}
				// and reset device
				if (DescriptorStore.IsModule(address))
				{
					// send system reset at last, so IO-Proxy is aware of that reset
					ResetSystem(address);

					// After the system reset the server is reconnected with the stored reset delay
					// and wait time.
					_cenServer.Reconnect(_timeoutReconnectMs, false, false, _waitTimeBeforeReconnect); 
				}
				else
				{
					// Other addresses get only a module reset, which waits 2000 ms itself, and no
					// reconnect.
					ResetModule(address);
				}
			}

			return true;
		}

		/// <summary>
		/// Sends the reset with a 2000 ms timeout and ignores both the command result and any
		/// exception; it does not wait afterwards, so reconnecting is left to the caller.
		/// </summary>
		protected void ResetSystem(byte address)
		{
			if (_cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}
			var restartDev = new SystemResetCmd {
				DestAddr = address,
				TimeoutMs = 2000
			};

			try
			{
				_cenServer.ExecuteCmd(restartDev);
			}
			catch (Exception) { }
		}
		
		/// <summary>
		/// Like ResetSystem, but sleeps 2000 ms after the command returns; if the command throws,
		/// the sleep is skipped.
		/// </summary>
		protected void ResetModule(byte address)
		{
			if (_cenServer == null)
			{
				throw new ArgumentNullException(nameof(_cenServer));
			}
			var restartDev = new ModuleResetCmd {
				DestAddr = address,
				TimeoutMs = 2000
			};
			try
			{
				_cenServer.ExecuteCmd(restartDev);
				Thread.Sleep(2000);
			}
			catch { }
		}

		#endregion
	}
	#endregion

}
