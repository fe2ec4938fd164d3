/*
 * A communication device for a Beckhoff CX embedded PC that reaches EtherCAT through TwinCAT ADS,
 * building on BeckhoffBuslinkBase for symbol lookup and bus access. After base init, it compares
 * the configured Ethernet/IP address and mask with those stored in the slave's 256-byte
 * configuration block. If they differ, it writes new values and restarts TwinCAT. ReadBusStatus
 * reads a connection-state symbol, caches it once found, and reports changes through
 * OnBusStatusChanged. Two actions are provided: one writes a TwinCAT configuration file with this
 * machine's AMS Net ID put in place of placeholder IDs, the other sends a reset request and
 * reports the resulting IP settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using TwinCAT.Ads;
using TwinCAT.TypeSystem;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.CommunicationDevice, "BeckhoffEtherCATInterface", "Beckhoff CX embedded pc EtherCAT link")]
    public class BeckhoffEtherCATLink : BeckhoffBuslinkBase
    {
        /// <summary>
        /// Status codes whose message is shown; ShouldShowErrorMessage also shows the message for
        /// any value the enum does not define.
        /// </summary>
        private readonly List<BeckhoffEtherCATAssemblyConnStatus> _errorStatusCodes = 
            new List<BeckhoffEtherCATAssemblyConnStatus>
            {
                BeckhoffEtherCATAssemblyConnStatus.Error,
                BeckhoffEtherCATAssemblyConnStatus.NoConnection,
            };
        /// <summary>
        /// Cached once found; it stays null while either the symbol name or the symbol is missing,
        /// so each call to ReadBusStatus retries the lookup.
        /// </summary>
        private ISymbol _connStateSymbol;
        /// <summary>
        /// Last reported connection state; it is null until the first successful read, so the first
        /// value read always counts as a change.
        /// </summary>
        private int? _etherCATConnStatus;
        /// <summary>
        /// Byte offsets inside the configuration block from GetSlaveSettings; each address there is
        /// four bytes stored in reverse order.
        /// </summary>
        private int _offsetIpAddress = 132;
        private int _offsetSubnet = 136;

        protected override BusChannelType BusChannelType
        {
            get { return BusChannelType.EtherCAT; }
        }

        [Property("UseWatchdogBus", "BeckhoffBuslink_UseWatchdogBus", "BeckhoffBuslink_Communication", "BeckhoffBuslink_UseWatchdogBus_Description", false,
            SortOrder = 105, MayAffectOtherProperties = true)]
        public override bool UseWatchdogBus { get; set; }

        [Property("WatchdogBus", "BeckhoffBuslink_WatchdogBus", "BeckhoffBuslink_Communication", "BeckhoffBuslink_WatchdogBus_Description",
            (ushort)10000, (ushort)1000, (ushort)50000,
            SortOrder = 110)]
        public override ushort WatchdogBus { get; set; }

        [Property("EtherCAT_IPAddress", "EtherCAT_IPAddress", "Ethernet/IP", "EtherCAT_IPAddress_Description", "192.168.2.1", 
            EditorType = EditorType.IPAddress, SortOrder = 10)]
        public string EtherCAT_IpAddress { get; set; }

        [Property("EtherCAT_SubnetMask", "EtherCAT_SubnetMask", "Ethernet/IP", "EtherCAT_SubnetMask_Description", "255.255.255.0",
            EditorType = EditorType.IPAddress, SortOrder = 20)]
        public string EtherCAT_SubnetMask { get; set; }

        public override string GenericRootName
            => "Beckhoff CX embedded pc EtherCAT link".Localize();

        public override bool PostSubcomponentsInit()
        {
            var result = base.PostSubcomponentsInit();
            if (result)
            {
                // Runs only after base init succeeds. It can throw NotInitializedException when
                // the address must change but the device does not allow it.
                AdaptEthernetIpSettings();
            }
            return result;
        }

        public override bool CheckBusIsAvailable(int busStatus)
        {
            // Only 0 and 0x8000 count as available; every other value does not.
            return busStatus == 0 || busStatus == 0x8000;
        }

        public override LocalizableText GetBusErrorMessage(int busStatus)
        {
            return GetBusErrorMessage<BeckhoffEtherCATAssemblyConnStatus>(busStatus);
        }

        public override bool ShouldShowErrorMessage(int busStatus)
        {
            // Values outside the enum are treated as errors, so their message is shown.
            if (!Enum.IsDefined(typeof(BeckhoffEtherCATAssemblyConnStatus), busStatus))
            {
                return true;
            }

            var code = (BeckhoffEtherCATAssemblyConnStatus) busStatus;
            return _errorStatusCodes.Contains(code);
        }

        protected override void ReadBusStatus(object unused)
        {
            if (_connStateSymbol == null)
            {
                var symbolName = GetAssemblyStateSymbolName();
                if (symbolName == null)
                {
                    return;
                }

                _connStateSymbol = FindSymbol(symbolName);
            }

            int? newStatus = null;
            if (_connStateSymbol != null)
            {
                var bytes = ReadSymbol(_connStateSymbol);
                // A failed read returns null, which keeps the previous status, so no change is
                // reported.
                newStatus = bytes == null ? _etherCATConnStatus : BitConverter.ToInt32(bytes, 0);
            }

            // Fires only on a real change; for example, reading 0 and then 0 again raises the
            // event once.
            if (newStatus.HasValue && newStatus != _etherCATConnStatus)
            {
                _etherCATConnStatus = newStatus;
                OnBusStatusChanged(newStatus.Value);
            }
        }

        private string GetEcatStateSymbolName()
        {
            // Each of these helpers joins the EtherCAT description, the AnalogInput direction and
            // one subkey, then resolves the result through GetSymbolName.
            string subKey = $"{EnumExtensions.ToDescription(BusChannelType.EtherCAT)}.{BusDirection.AnalogInput}.{ECatStateSubkey}";

            return GetSymbolName(subKey);
        }

        private string GetBoxStateSymbolName()
        {
            string subKey = $"{EnumExtensions.ToDescription(BusChannelType.EtherCAT)}.{BusDirection.AnalogInput}.{StateSubkey}";

            return GetSymbolName(subKey);
        }

        private string GetAssemblyStateSymbolName()
        {
            string subKey = $"{EnumExtensions.ToDescription(BusChannelType.EtherCAT)}.{BusDirection.AnalogInput}.{ConnStateSubkey}";

            return GetSymbolName(subKey);
        }

        [ComposableAction("CreateConfigurationForAmsNetId", "://L/SCreate configuration file", "", IsServiceModeOnly = false)]
        public ComposableActionResult CreateConfigurationForAmsNetId()
        {
            // The stored template contains placeholder IDs; the replacements below swap in this
            // machine's AMS Net ID.
            string currentConfig = GetConfigFileAsString<string>("CurrentConfigEtherCAT");
            byte[] arrAmsNetId = GetAmsNetId().ToBytes();
            string amsId = $"{arrAmsNetId[0]}.{arrAmsNetId[1]}.{arrAmsNetId[2]}.{arrAmsNetId[3]}.{arrAmsNetId[4]}.{arrAmsNetId[5]}";
            // The dots in the pattern are regex wildcards and match any character. The six-part ID
            // is replaced first so that the four-part replacement below cannot cut into it.
            string resultConfig = Regex.Replace(currentConfig, "100.110.120.130.140.150", amsId);

            string amsIpId = $"{arrAmsNetId[0]}.{arrAmsNetId[1]}.{arrAmsNetId[2]}.{arrAmsNetId[3]}";
            resultConfig = Regex.Replace(resultConfig, "100.110.120.130", amsIpId);

            // The placeholder's first four bytes in hex: 100, 110, 120 and 130 become "646e7882".
            // They are replaced without regard to case by the real first four bytes in lowercase
            // hex.
            var defaultAmsId = $"{100:x2}{110:x2}{120:x2}{130:x2}";
            var newAmsId = $"{arrAmsNetId[0]:x2}{arrAmsNetId[1]:x2}{arrAmsNetId[2]:x2}{arrAmsNetId[3]:x2}";

            resultConfig = Regex.Replace(resultConfig, defaultAmsId, newAmsId, RegexOptions.IgnoreCase);

            var inputRequestManager = ServiceLocator.Get<IInputRequestManager>();


            // The token is never cancelled, and the TimeSpan.MaxValue timeout makes the request
            // wait until the user answers.
            var cancelSource = new CancellationTokenSource(); 
            var xmlDir = @"c:\TwinCAT\3.1\Boot";
            string fileName = "CurrentConfig.xml";
            // Suggests the TwinCAT boot folder when it exists; otherwise only the bare file name
            // is suggested.
            if (Directory.Exists(xmlDir))
            {
                fileName = Path.Combine(xmlDir, fileName);
            }
            var response = (SaveFileDialogResponse)inputRequestManager.RequestAndWaitForResponse(new SaveFileDialogRequest(group:null, scope:InputRequestScope.Global, title:"Save".ToLocalizableText(), filter:@"XML Files|*.xml|All Files|*.*".ToLocalizableText(),
                    fileName:fileName)
                    , TimeSpan.MaxValue, cancelSource.Token);

            // Writes the file only for a response that is not null and not cancelled.
            if(response?.IsCancelled == false)
            {
                CalrefenFile.WriteAllText(response.FileName, resultConfig);
            }

            return null;
        }

        [ComposableAction("ResetEtherCATSettings", "://L/SReset Ethernet/IP settings", "", IsServiceModeOnly = true)]
        public ComposableActionResult ResetEtherCATSettings()
        {
            string resultText = string.Empty;
            var actionName = "Reset Ethernet/IP settings".Localize();

            var success = false;

            // This client is connected to GetAmsAddress and is used for the channel scan and the
            // symbol read.
            var adsClient = new TcAdsClient();
            var tcAmsAddr = GetAmsAddress();
            adsClient.Connect(tcAmsAddr);
            try
            {

                var collection = new List<IBuslinkObjectAttributes>();
                FillAvailableChannels(collection, adsClient);
                //Get main device
                //find main device symbol
                var symbolName = GetAdsAddressSymbolName();
                if (symbolName != null)
                {
                    var symbol = FindSymbol(symbolName);
                    if (symbol != null)
                    {
                        var ecatClient = new TcAdsClient();
                        var val = ReadSymbol(symbol, adsClient);

                        // The symbol's first six bytes are the EtherCAT master's AMS Net ID, and
                        // the next two bytes are its port.
                        var byteArray = new byte[6];
                        Buffer.BlockCopy(val, 0, byteArray, 0, 6);
                        var portNumber = BitConverter.ToInt16(val, 6);

                        var amsAddress = new AmsAddress(byteArray, portNumber);
                        ecatClient.Connect(amsAddress);

                        try
                        {
                            // is a reset of EtherCAT required?
                            // use ADS write to do that
                            // Write Service: IndexGroup: 0x1F480, IndexOffset: 0, Length: 4
                            var data = new byte[] { 0, 0, 0, 0x80 };

                            var groupNoEcatResetRequired = 0x1F480u;
                            var itemNoResetRequired = 0u;
                            ecatClient.WriteAny(groupNoEcatResetRequired, itemNoResetRequired, data);

                            //we should now do a twincat restart

                            ResetTwincat();
                            //let twincat restart
                            Thread.Sleep(2000);
                            // Slave 4 is the same block that AdaptEthernetIpSettings reads.
                            var slaveNo = 4u;
                            byte[] slaveSettings = GetSlaveSettings(ecatClient, slaveNo);
                            // Success is reported only if the settings could be read back. Any
                            // exception above is swallowed and leaves success false.
                            if (slaveSettings != null)
                            {

                                IPAddress currentIpAddress = GetIpAddress(slaveSettings);
                                resultText += $"IP address: {currentIpAddress}\n";
                                IPAddress currentMask = GetSubnetMask(slaveSettings);
                                resultText += $"Subnet: {currentMask}";
                                success = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            ecatClient.Disconnect();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                adsClient.Disconnect();
            }

            // Always returns a result, because every exception is caught above.
            return new ComposableActionResult(success, actionName, resultText, true);
        }

        private string GetAdsAddressSymbolName()
        {
            string subKey = $"{EnumExtensions.ToDescription(BusChannelType.EtherCAT)}.{BusDirection.AnalogInput}.{AdsAddressSubkey}";

            return GetSymbolName(subKey);
        }

        private static byte[] GetSlaveSettings(TcAdsClient adsClient, uint slaveNo)
        {
            // Reads 256 bytes from index group 0x44818000, using the slave number as the offset.
            // It returns null when the client is not connected or when the read throws.
            uint idxGroupCfgData = 0x44818000;
            byte[] cfgData = null;

            try
            {
                cfgData = adsClient.IsConnected 
                    ? (byte[])adsClient.ReadAny(idxGroupCfgData, slaveNo, typeof(byte[]), new[] { 256 }) 
                    : null;
            }
            catch
            {
            }

            return cfgData;
        }

        private IPAddress GetIpAddress(byte[] cfgData)
        {
            // Null data gives 0.0.0.0.
            var ipAddress = new byte[4];
            if (cfgData != null)
            {
                Array.Copy(cfgData, _offsetIpAddress, ipAddress, 0, ipAddress.Length);
                // Stored bytes 1, 2, 168, 192 give 192.168.2.1.
                Array.Reverse(ipAddress);
            }
            return new IPAddress(ipAddress);
        }

        private void SetIpAddress(byte[] cfgData, IPAddress ipAddress)
        {
            var ipArr = ipAddress.GetAddressBytes();
            // The inverse of GetIpAddress: bytes are reversed before being copied in at the same
            // offset.
            Array.Reverse(ipArr);
            
            Array.Copy(ipArr, 0, cfgData, _offsetIpAddress, ipArr.Length);
        }

        private IPAddress GetSubnetMask(byte[] cfgData)
        {
            var mask = new byte[4];
            if (cfgData != null)
            {
                Array.Copy(cfgData, _offsetSubnet, mask, 0, mask.Length);
                // Stored the same way as the address, only four bytes later.
                Array.Reverse(mask);
            }

            return new IPAddress(mask);
        }

        private void SetSubnetMask(byte[] cfgData, IPAddress mask)
        {
            var maskArr = mask.GetAddressBytes();
            Array.Reverse(maskArr);

            Array.Copy(maskArr, 0, cfgData, _offsetSubnet, maskArr.Length);
        }

        private void AdaptEthernetIpSettings()
        {
            // Returns quietly when the symbol name or symbol is missing, leaving the settings
            // untouched.
            string symbolName = GetAdsAddressSymbolName();
            if (symbolName == null)
            {
                return;
            }
            
            var symbol = FindSymbol(symbolName);
            if (symbol == null)
            {
                return;
            }

            var adsClient = new TcAdsClient();

            try
            {
                var val = ReadSymbol(symbol);

                var byteArray = new byte[6];
                Buffer.BlockCopy(val, 0, byteArray, 0, 6);
                var portNumber = BitConverter.ToInt16(val, 6);

                var amsAddress = new AmsAddress(byteArray, portNumber);
                adsClient.Connect(amsAddress);

                const uint groupNoCfgData = 4;
                const uint idxGroupCfgData = 0x1F480;

                var cfgData = GetSlaveSettings(adsClient, groupNoCfgData);
                
                IPAddress currentIpAddress = GetIpAddress(cfgData);
                IPAddress currentMask = GetSubnetMask(cfgData);

                // Parse throws FormatException on text that is not an address; the general catch
                // below swallows it, and nothing is written.
                IPAddress reqIp = System.Net.IPAddress.Parse(EtherCAT_IpAddress);
                IPAddress reqMask = System.Net.IPAddress.Parse(EtherCAT_SubnetMask);

                if (!reqIp.Equals(currentIpAddress) || !reqMask.Equals(currentMask))
                {
                    // Bit 0 of byte 159 must be set before the block is rewritten; a null block or
                    // a clear bit throws instead.
                    if(cfgData != null && (cfgData[159] & 0x01) != 0)
                    {
                        SetIpAddress(cfgData, reqIp);
                        SetSubnetMask(cfgData, reqMask);

                        // A 260-byte write: the four header bytes 0x45, 0x23, 0, 0x80, followed by
                        // the whole 256-byte block.
                        var writeCfgData = new byte[260];
                        writeCfgData[0] = 0x45;
                        writeCfgData[1] = 0x23;
                        writeCfgData[2] = 0;
                        writeCfgData[3] = 0x80;
                        Array.Copy(cfgData, 0, writeCfgData, 4, cfgData.Length);
                        adsClient.WriteAny(idxGroupCfgData, 0, writeCfgData);
                        //we should now do a twincat restart
                        ResetTwincat();
                        //let twincat restart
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
                throw;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Disconnect is wrapped so that a failure there cannot escape from init.
                try
                {
                    adsClient.Disconnect();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Writes the "IP address" and "IP subnet" keys only when the block could be read; any
        /// failure leaves the section without them.
        /// </summary>
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            string symbolName = GetAdsAddressSymbolName();
            if (symbolName == null)
            {
                return;
            }

            var symbol = FindSymbol(symbolName);
            if (symbol == null)
            {
                return;
            }

            var adsClient = new TcAdsClient();

            try
            {
                var val = ReadSymbol(symbol);

                var byteArray = new byte[6];
                Buffer.BlockCopy(val, 0, byteArray, 0, 6);
                var portNumber = BitConverter.ToInt16(val, 6);

                var amsAddress = new AmsAddress(byteArray, portNumber);
                adsClient.Connect(amsAddress);

                const uint groupNoCfgData = 4;

                var cfgData = GetSlaveSettings(adsClient, groupNoCfgData);
                if (cfgData != null)
                {
                    IPAddress ip = GetIpAddress(cfgData);
                    ini.WriteIniValue(section, "IP address", ip.ToString());

                    IPAddress mask = GetSubnetMask(cfgData);
                    ini.WriteIniValue(section, "IP subnet", mask.ToString());
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    adsClient.Disconnect();
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
