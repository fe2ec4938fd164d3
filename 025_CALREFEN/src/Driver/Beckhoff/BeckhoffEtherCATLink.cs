/*
 * Drives a Beckhoff EtherCAT link on top of the shared buslink base: it adds EtherCAT bus status
 * handling, keeps the Ethernet/IP address of an EtherCAT device in line with the configured
 * properties, and offers two user actions. The device's ADS address is read from a symbol (six
 * net-id bytes followed by a 16-bit port), a second ADS client connects to it, and a 256-byte
 * configuration block of device 4 is read, where IP and subnet sit at fixed offsets.
 * PostSubcomponentsInit rewrites them when they differ, ResetEtherCATSettings resets them and
 * WriteHardwareInfoToIni reports them. ReadBusStatus polls a connection-state symbol and signals
 * only changes.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using TwinCAT.Ads;

namespace CALREFEN.Driver.Beckhoff
{
	[ComposableType(ComposableKind.Driver, @"BeckhoffEtherCATInterface", "Beckhoff CX embedded pc EtherCAT link")]
	public class BeckhoffEtherCATLink : BeckhoffBuslinkBase
	{
	   /// <summary>
	   /// Known status codes that are shown as errors; ShouldShowErrorMessage also shows any code
	   /// outside the enum.
	   /// </summary>
	   private readonly List<BeckhoffEtherCATAssemblyConnStatus> _errorStatusCodes = new List<BeckhoffEtherCATAssemblyConnStatus>()
		{ BeckhoffEtherCATAssemblyConnStatus.SlavesMissingOrFailed, BeckhoffEtherCATAssemblyConnStatus.EtherCatNotConnectedToOcBus };

		protected override BusChannelType BusChannelType
		{
			get { return BusChannelType.EtherCat; }
		}

		 [Property(@"UseWatchdogBus", @"BeckhoffBuslink_UseWatchdogBus", @"BeckhoffBuslink_Communication", @"BeckhoffBuslink_UseWatchdogBus_Description", false, SortOrder = 105, MayAffectOtherProperties = true)]
		public override bool UseWatchdogBus { get; set; }

		[Property(@"WatchdogBus", @"BeckhoffBuslink_WatchdogBus", @"BeckhoffBuslink_Communication", @"BeckhoffBuslink_WatchdogBus_Description", (ushort)10000, (ushort)1000, (ushort)50000, SortOrder = 110)]
		public override ushort WatchdogBus { get; set; }

		[Property(@"EtherCAT_IPAddress", @"EtherCAT_IPAddress", @"Ethernet/IP", @"EtherCAT_IPAddress_Description", @"192.168.2.1", EditorType = EditorType.IpAddress, SortOrder = 10)]
		public string EtherCAT_IpAddress { get; set; }

		[Property(@"EtherCAT_SubnetMask", @"EtherCAT_SubnetMask", @"Ethernet/IP", @"EtherCAT_SubnetMask_Description", @"255.255.255.0", EditorType = EditorType.IpAddress, SortOrder = 20)]
		public string EtherCAT_SubnetMask { get; set; }

		public override string GenericRootName
		{
			get { return StringExtensions.Localize("Beckhoff CX embedded pc EtherCAT link"); }
		}

		public override bool PostSubcomponentsInit()
		{
			bool success = base.PostSubcomponentsInit();
			// Runs only after the base init succeeded; a NotInitializedException from it
			// propagates, while other failures there are swallowed.
			if (success)
				AdaptEthernetIpSettings();
			return success;
		}

		public override bool CheckBusIsAvailable(int busStatus)
		{
			// A value from either of two different enums counts as available; both are compared as
			// plain integers.
			return busStatus == (int)BeckhoffEtherCATAssemblyConnStatus.AllSlavesConnected ||
				   busStatus == (int)BeckhoffBoxConnStatus.LocalPeripheralDevicesConnected;
		}

		public override LocalizableText GetBusErrorMessage(int busStatus)
		{
			return GetBusErrorMessage<BeckhoffEtherCATAssemblyConnStatus>(busStatus);
		}

		public override bool ShouldShowErrorMessage(int busStatus)
		{
			if (!Enum.IsDefined(typeof (BeckhoffEtherCATAssemblyConnStatus), busStatus))
			{
				return true;
			}
			var connStatus = (BeckhoffEtherCATAssemblyConnStatus) busStatus;
			return _errorStatusCodes.Contains(connStatus);
		}

		private TcAdsSymbolInfo _connStateSymbol;
		private int? _etherCATConnStatus;

		protected override void ReadBusStatus(object unused)
		{
			// The symbol is looked up lazily and cached; while the name or the symbol cannot be
			// found, nothing is read and the lookup is retried on the next poll.
			if (_connStateSymbol == null)
			{
				string connStateSymbolName = GetAssemblyStateSymbolName();
				if (connStateSymbolName == null)
				{
					return;
				}
				_connStateSymbol = FindSymbol(connStateSymbolName);
			}

			int? etherCATConnStatus = null;
			if (_connStateSymbol != null)
			{
				byte[] symbolBytes = ReadSymbol(_connStateSymbol);
				// A failed read keeps the previous status, so it raises no change; the first
				// successful read always raises one because the stored status starts as null.
				etherCATConnStatus = symbolBytes != null ? (int?)BitConverter.ToInt32(symbolBytes, 0) : _etherCATConnStatus;
			}
			if (etherCATConnStatus != null && _etherCATConnStatus != etherCATConnStatus)
			{
				_etherCATConnStatus = etherCATConnStatus;
				OnBusStatusChanged((int)etherCATConnStatus);
			}
		}

		private string GetEcatStateSymbolName()
		{
			// Like the other ...SymbolName helpers, joins the description of the EtherCAT channel
			// type, the Input direction and a subkey with dots and resolves the result through
			// GetSymbolName.
			string symbolName = $"{BusChannelType.EtherCat.ToDescription()}.{BusDirection.Input}.{ECatStateSubkey}";
			return GetSymbolName(symbolName);
		}

		private string GetBoxStateSymbolName()
		{
			string symbolName = $"{BusChannelType.EtherCat.ToDescription()}.{BusDirection.Input}.{StateSubkey}";
			return GetSymbolName(symbolName);
		}

		private string GetAssemblyStateSymbolName()
		{
			string symbolName = $"{BusChannelType.EtherCat.ToDescription()}.{BusDirection.Input}.{ConnStateSubkey}";
			return GetSymbolName(symbolName);
		}

		[ComposableAction(@"CreateConfigurationForAmsNetId", @"Create configuration file", @"", IsServiceModeOnly = false)]
		public ComposableActionResult CreateConfigurationForAmsNetId()
	    {
            // Loads the configuration template and writes the local AMS net id into it in three
            // forms.
            string file = GetConfigFileAsString<string>("CurrentConfigEtherCAT");

            AmsNetId amsNetId = GetAmsNetId();
            byte[] netAddress = amsNetId.ToBytes();
            string netId = $"{netAddress[0]}.{netAddress[1]}.{netAddress[2]}.{netAddress[3]}.{netAddress[4]}.{netAddress[5]}";

            string replacedFile = Regex.Replace(file, "100.110.120.130.140.150", netId);
            string net3Id = $"{netAddress[0]}.{netAddress[1]}.{netAddress[2]}.{netAddress[3]}";
            replacedFile = Regex.Replace(replacedFile, "100.110.120.130", net3Id);

            // Hex form of the four-part prefix, "646e7882", matched case-insensitively below.
            string net4HexId = $"{(byte)100:x2}{(byte)110:x2}{(byte)120:x2}{(byte)130:x2}";
            string netHex4Id = $"{netAddress[0]:x2}{netAddress[1]:x2}{netAddress[2]:x2}{netAddress[3]:x2}";
            replacedFile = Regex.Replace(replacedFile, net4HexId, netHex4Id,RegexOptions.IgnoreCase);

			IInputRequestManager inputRequestManager = ServiceLocator.Get<IInputRequestManager>();
			var cancellationTokenSource = new CancellationTokenSource();
			string bootFolder = @"c:\TwinCAT\3.1\Boot";
			string fileName = "CurrentConfig.xml";
			// The dialog starts in the TwinCAT boot folder when it exists, otherwise with the bare
			// file name.
			if (System.IO.Directory.Exists(bootFolder))
			{
				fileName = System.IO.Path.Combine(bootFolder, fileName);
			}
            // Waits without a time limit, and the token source is never cancelled; nothing is
            // written when the dialog is cancelled or returns null.
            SaveFileDialogResponse result = (SaveFileDialogResponse)inputRequestManager.RequestAndWaitForResponse(new SaveFileDialogRequest(null, InputRequestScope.Global, "Save".ToLocalizableText(), "XML Files|*.xml|All Files|*.*".ToLocalizableText(), fileName), TimeSpan.MaxValue, cancellationTokenSource.Token);
	        if (result?.IsCancelled == false)
			{
                System.IO.File.WriteAllText(result.FileName, replacedFile);
            }
            // Returns null as the action result in every case.
            return null;
	    }

		[ComposableAction(@"ResetEtherCATSettings",  @"Reset Ethernet/IP settings", @"", IsServiceModeOnly = true)]
		public ComposableActionResult ResetEtherCATSettings()
		{
			var info = string.Empty;
			string resultMessage = StringExtensions.Localize("Reset Ethernet/IP settings");
			bool isDone = false;
			// This root client reads the device address symbol; a second client then talks to the
			// device itself.
			var rootAdsClient = new TcAdsClient();
			AmsAddress rootAddress = GetAmsAddress();
			rootAdsClient.Connect(rootAddress);

			try
			{
				var deviceList = new List<IBuslinkObjectAttributes>();
				FillAvailableChannels(deviceList, rootAdsClient);
				string etherCatDeviceIdNoSymbol = GetAdsAddressSymbolName();
				if (etherCatDeviceIdNoSymbol != null)
				{
					TcAdsSymbolInfo etherCatDeviceIdSymbol = FindSymbol(etherCatDeviceIdNoSymbol);
					if (etherCatDeviceIdSymbol != null)
					{
						var adsClient = new TcAdsClient();
						byte[] symbolBytes = ReadSymbol(etherCatDeviceIdSymbol, rootAdsClient);
						var netIdBytes = new byte[6];
						Buffer.BlockCopy(symbolBytes, 0, netIdBytes, 0, 6);
						int adsPort = BitConverter.ToInt16(symbolBytes, 6);
						var amsAddress = new AmsAddress(netIdBytes, adsPort);
						adsClient.Connect(amsAddress);
						try
						{
							var resetMask = new byte[] { 0x00, 0x00, 0x00, 0x80 };

							const int adsCallSetEthernetAdr = 128128;
							// Writes the reset mask to the constant index group, then restarts
							// TwinCAT and waits two seconds before reading the settings back for
							// the result text.
							adsClient.WriteAny(adsCallSetEthernetAdr, 0, resetMask);

							ResetTwincat();
							Thread.Sleep(2000);
							int devNumber = 4;
							byte[] slaveSettings = GetSlaveSettings(adsClient, devNumber);
							if (slaveSettings != null)
							{
								IPAddress ipAddress = GetIpAddress(slaveSettings);
								info += $"IP address: {ipAddress}\n";

								IPAddress subnetMask = GetSubnetMask(slaveSettings);
								info += $"Subnet: {subnetMask}";
								// Success is reported only when the settings could be read back;
								// any exception leaves isDone false.
								isDone = true;
							}
						}
						catch (Exception)
						{
							// ignored
						}
						finally
						{
							adsClient.Disconnect();
						}
					}
				}
			}
			catch(Exception)
			{ 
				// ignored
			}
			finally
			{
				rootAdsClient.Disconnect();
			}

			return new ComposableActionResult(isDone, resultMessage, info, true);
		}

		private string GetAdsAddressSymbolName()
		{
			string symbolName = $"{BusChannelType.EtherCat.ToDescription()}.{BusDirection.Input}.{AdsAddressSubkey}";
			return GetSymbolName(symbolName);
		}

		private static byte[] GetSlaveSettings(TcAdsClient adsClient, int slaveNo)
		{
			// Reads 256 bytes with this constant as index group and the device number as index
			// offset; returns null when the client is not connected or the read throws.
			const int acCfgData = 0x44818000;
			byte[] cfgData = null;

			try
			{
				cfgData = adsClient.IsConnected ? (byte[])adsClient.ReadAny((int)acCfgData, slaveNo, typeof(byte[]), new int[] { 256 }) : null;
			}
			catch (Exception)
			{
				// ignored
			}
			return cfgData;
		}

		/// <summary>
		/// Byte offsets of the four-byte IP address and subnet mask in the 256-byte configuration
		/// block.
		/// </summary>
		private int _offsetIpAddress = 132;
		private int _offsetSubnet = 136;

		private IPAddress GetIpAddress(byte[] cfgData)
		{
			byte[] ip = new byte[4];
			if (cfgData != null)
			{
				Array.Copy(cfgData, _offsetIpAddress, ip, 0, ip.Length);
				Array.Reverse(ip);
			}

			return new IPAddress(ip);
		}

		private void SetIpAddress(byte[] cfgData, IPAddress ipAddress)
		{
			// Writes into cfgData in place, reversing the bytes to match GetIpAddress; expects a
			// four-byte IPv4 address.
			byte[] ip = ipAddress.GetAddressBytes();
			Array.Reverse(ip);
			Array.Copy(ip, 0, cfgData, _offsetIpAddress, ip.Length);
		}

		private IPAddress GetSubnetMask(byte[] cfgData)
		{
			byte[] mask = new byte[4];
			if (cfgData != null)
			{
				Array.Copy(cfgData, _offsetSubnet, mask, 0, mask.Length);
				Array.Reverse(mask);
			}
			return new IPAddress(mask);
		}

		private void SetSubnetMask(byte[] cfgData, IPAddress mask)
		{
			byte[] maskBytes = mask.GetAddressBytes();
			Array.Reverse(maskBytes);
			Array.Copy(maskBytes, 0, cfgData, _offsetSubnet, maskBytes.Length);
		}

		private void AdaptEthernetIpSettings()
		{
			string deviceNoSymbol = GetAdsAddressSymbolName();
			if (deviceNoSymbol == null)
			{
				return;
			}
			TcAdsSymbolInfo deviceNoSymbolInfo = FindSymbol(deviceNoSymbol);
			if (deviceNoSymbolInfo == null)
			{
				return;
			}
			var adsClient = new TcAdsClient();
			try
			{
				byte[] symbolBytes = ReadSymbol(deviceNoSymbolInfo);
				var netIdBytes = new byte[6];
				Buffer.BlockCopy(symbolBytes, 0, netIdBytes, 0, 6);
				int adsPort = BitConverter.ToInt16(symbolBytes, 6);
				var amsAddress = new AmsAddress(netIdBytes, adsPort);
				adsClient.Connect(amsAddress);

				int devNumber = 4; // Must be 4
				byte[] slaveSettings = GetSlaveSettings(adsClient, devNumber);
				IPAddress ipAddress = GetIpAddress(slaveSettings);
				IPAddress subnetMask = GetSubnetMask(slaveSettings);

				// IPAddress.Parse throws on malformed property text; that exception is swallowed
				// below, so the settings are then left unchanged.
				IPAddress desiresIpAddress = IPAddress.Parse(EtherCAT_IpAddress);
				IPAddress desiresSubnetMask = IPAddress.Parse(EtherCAT_SubnetMask);

				if (!desiresIpAddress.Equals(ipAddress) || !desiresSubnetMask.Equals(subnetMask))
				{
					// The change is written only when bit 0 of byte 159 of the block is set;
					// otherwise the configuration is reported as not supported.
					if (slaveSettings != null && (slaveSettings[159] & 1) != 0)
					{
						SetIpAddress(slaveSettings, desiresIpAddress);
						SetSubnetMask(slaveSettings, desiresSubnetMask);
						const int adsCallStopRt = 128128;

						var stopRt = new byte[260];
						stopRt[0] = 0x45;
						stopRt[1] = 0x23;
						stopRt[2] = 0x00;
						stopRt[3] = 0x80;
						// The write buffer is a four-byte header followed by the 256-byte block,
						// 260 bytes in all, sent to the same constant index group as in
						// ResetEtherCATSettings.
						Array.Copy(slaveSettings, 0, stopRt, 4, slaveSettings.Length);

						adsClient.WriteAny((int)adsCallStopRt, 0, stopRt);
						ResetTwincat();
						Thread.Sleep(2000);
					}
					else
					{
						throw new NotInitializedException(UniqueID, "Change of Ethernet/IP configuration not supported".Localize(), Name);
					}
				}
			}
			catch (NotInitializedException)
			{
				// Only the not-supported error leaves this method; every other failure is ignored.
				throw;
			}
			catch (Exception)
			{
				// ignored
			}
			finally
			{
				// Disconnect is guarded so an exception there cannot replace the one rethrown
				// above.
				try
				{
					adsClient.Disconnect();
				}
				catch (Exception)
				{
					// ignored
				}
			}
		}

		public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
		{
			string deviceNoSymbol = GetAdsAddressSymbolName();
			if (deviceNoSymbol == null)
			{
				return;
			}
			TcAdsSymbolInfo deviceNoSymbolInfo = FindSymbol(deviceNoSymbol);
			if (deviceNoSymbolInfo == null)
			{
				return;
			}
			var adsClient = new TcAdsClient();
			try
			{
				byte[] symbolBytes = ReadSymbol(deviceNoSymbolInfo);
				var netIdBytes = new byte[6];
				Buffer.BlockCopy(symbolBytes, 0, netIdBytes, 0, 6);
				int adsPort = BitConverter.ToInt16(symbolBytes, 6);
				var amsAddress = new AmsAddress(netIdBytes, adsPort);
				adsClient.Connect(amsAddress);

				int devNumber = 4; // Must be 4
				byte[] slaveSettings = GetSlaveSettings(adsClient, devNumber);
				// The ini keys are written only when the block was read; all failures are
				// swallowed, so they may be absent.
				if (slaveSettings != null)
				{
					IPAddress ipAddress = GetIpAddress(slaveSettings);
					ini.WriteIniValue(section, "IP address", ipAddress.ToString());
					IPAddress subnetMask = GetSubnetMask(slaveSettings);
					ini.WriteIniValue(section, "IP subnet", subnetMask.ToString());
				}
			}
			catch (Exception)
			{
				// ignored
			}
			finally
			{
				try
				{
					adsClient.Disconnect();
				}
				catch (Exception)
				{
					// ignored
				}
			}
		}

	}
}
