/*
 * Discovers the I/O terminals behind a bus coupler and builds matching channel objects for this
 * device. ScanForSubcomponents calls DetectClamps, which opens an AdsCommunicationService at
 * DeviceAddress and reads one register per terminal position until it gets a zero code, turning
 * each code into a BeckhoffClampConfig. CreateComposable then builds a clamp and its channels for
 * each config, linking every clamp to one BeckhoffBk9000 shared by the whole scan, and the scan
 * links the results to this device. Once channels exist, the address lives in the buslink reached
 * through the first child channel, which GetBusCoupler finds and DeviceAddress reads and writes
 * through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Beckhoff.Ads;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables.Interfaces;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// BECKHOFF Bk9000 as Basis für eine BeckhoffIO Anlage
    /// </summary>
    /// <remarks>
    /// https://infosys.beckhoff.com/content/1031/bk9000/index.html?id=52692939609677652
    /// </remarks>
    [ComposableType(ComposableKind.Device, "BeckhoffBk9000BasedDevice", "Beckhoff.Beckhoff IO.Bk9000")]
    public class BeckhoffBk9000BasedDevice : DeviceBase
    {
        /// <summary>
        /// Holds the address only while no buslink is reachable through a child channel; the setter
        /// still updates it afterwards so the value survives if the channels go away.
        /// </summary>
        private string _deviceAddress;

        #region Properties

        /// <summary>
        /// Generische Namensinformation
        /// </summary>
        /// <remarks>
        /// Wird z.B. verwendet beim Namen für neue Subkomponenten
        /// </remarks>
        public override string GenericRootName
        {
            get { return "BECKHOFF I/O"; }
        }

        /// <summary>
        /// Kommunikationsadresse
        /// </summary>
        /// <remarks>
        /// Anstatt im Code den Wert zu ändern, wird Set geändert. Beim Set wird dann der interne Wert geändert.
        /// </remarks>
        [Property("DeviceAddress", "BeckhoffBk9000_IPAddress", "BeckhoffBk9000_Communication",
            "BeckhoffBk9000_IPAddress_Description", "192.168.0.80",
            EditorType = EditorType.IPAddress, IsPersisted = false)]
        public override string DeviceAddress
        {
            get
            {
                // A buslink found through the channels wins over the stored field, so after a scan
                // the address shown is the one the linked BeckhoffBk9000 carries.
                return (GetBusCoupler() as IBeckhoffBuslink)?.IPAddress ?? _deviceAddress;
            }
            set
            {
                // Stores locally first, then also writes into the buslink when one exists, so both
                // copies stay equal.
                _deviceAddress = value;
                if (GetBusCoupler() is IBeckhoffBuslink buslink2)
                    buslink2.IPAddress = _deviceAddress;
            }
        }
        #endregion

        #region Subcomponents

        /// <summary>
        /// GetBusCoupler searches these four collections in declaration order to reach the shared
        /// buslink.
        /// </summary>
        [ComposableLink(ComposableKind.DigitalInputChannel, new string[] {
                         "BeckhoffKl1408DigIn" }, minChildren: 1)]
        public IComposableCollection<IDigitalInputChannel> DigitalInputChannels
        { get; set; }
        [ComposableLink(ComposableKind.DigitalOutputChannel, new string[] {
                        "BeckhoffKl2408DigOut" }, minChildren: 2)]
        public IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels
        { get; set; }

        [ComposableLink(ComposableKind.NumericalInputChannel, new string[] {
                        "BeckhoffKl3xxxAnalogInPort",
                        "BeckhoffKl3681VoltageInPort",
                        "BeckhoffKl3681CurrentInPort" }, minChildren: 3)]
        public IComposableCollection<INumericalInputChannel> NumericalInputChannels
        { get; set; }

        [ComposableLink(ComposableKind.NumericalOutputChannel, new string[] {
                        "BeckhoffKl4022AnalogOutPort" }, minChildren: 4)]
        public IComposableCollection<INumericalOutputChannel> NumericalOutputChannels
        { get; set; }
        #endregion

        public BeckhoffBk9000BasedDevice()
        {
            _canChangeDeviceAddress = true;
        }

        /// <summary>
        /// Device Scan durchführen.
        /// </summary>
        [ComposableAction("ScanForSubcomponents", "://L/SScan for subcomponents",
            "://L/SScan the BK9000 and create the channels for this device")]
        public ComposableActionResult ScanForSubcomponents()
        {
            // A fresh coupler object is created per scan; every clamp found in this scan is linked
            // to this one instance, which then becomes the buslink behind DeviceAddress.
            BeckhoffBk9000 bk9000 = new BeckhoffBk9000();
            bk9000.Name = bk9000.GenericRootName;
            bk9000.IPAddress = this.DeviceAddress;
            // All terminal codes are read and the connection closed before any composable is
            // created or linked.
            List<BeckhoffClampConfig> clampConfigs = DetectClamps(bk9000.IPAddress);
            int numberOfChannelsCreated = 0;
            for (int i = 0; i < clampConfigs.Count; i++)
            {
                BeckhoffClampConfig clampConfig = clampConfigs[i];
                // Positions are 1-based on the bus, so list index i maps to clamp position i + 1.
                IComposable[] composables = CreateComposable(clampConfig, (uint)(i + 1), bk9000);
                if ((composables == null) || (composables.Length == 0))
                {
                    // Channels from clamps at earlier positions are already linked to this device
                    // when this throws; a config that CreateComposable cannot map, such as a
                    // digital input with other than 8 channels, ends the scan here.
                    throw new ComposableException(string.Format("Cannot create composable for clamp at position {0}".Localize(), i + 1), UniqueID);
                }

                foreach (IComposable composable in composables)
                {
                    numberOfChannelsCreated++;
                    // Every returned composable counts toward the created total, including a
                    // digital clamp that is itself returned as a channel.
                    this.AddLink(composable, false);
                }
            }
            // Joins the clamp names with " | "; for names KL1408, KL3064 and KL4022 the result is
            // "KL1408 | KL3064 | KL4022", and an empty list gives an empty string.
            string filteredClampConfigurations = string.Empty;
            for (int i = 0; i < clampConfigs.Count; i++)
            {
                if (i == 0)
                {
                    filteredClampConfigurations += clampConfigs[i].Name;
                }
                else
                {
                     filteredClampConfigurations += ($" | {clampConfigs[i].Name}");
                }
            }

            // The localized message receives four arguments: clamp count, coupler address, joined
            // names and number of composables linked.
            return new ComposableActionResult(true, "Scan succeeded".Localize(),
                string.Format("Beckhoff_Bk9000Scan{0}{1}{2}{3}".Localize(), clampConfigs.Count,
                bk9000.IPAddress,
                filteredClampConfigurations, numberOfChannelsCreated));
        }

        /// <summary>
        /// Erzeugt Komponente für gegebene Clampconfiguration
        /// </summary>
        /// <param name="clampConfig">Clamp Konfiguration</param>
        /// <param name="clampPosition">Position der Klemme am Busterminal</param>
        /// <param name="bk9000">Buscoupler</param>
        /// <returns>Neue Komponente</returns>
        private static IComposable[] CreateComposable(BeckhoffClampConfig clampConfig, uint clampPosition,
            BeckhoffBk9000 bk9000)
        {
            // The returned array holds whatever this device should link directly: for digital
            // clamps the clamp itself, for analog clamps only their port channels, which in turn
            // link to the clamp.
            List<IComposable> composables = new List<IComposable>();
            IBeckhoffClamp clamp = null;
            // Digital inputs are mapped only when the clamp reports exactly 8 channels; any other
            // count leaves clamp null and the method returns null.
            if ((clampConfig.ClampType == BusChannelType.Digital) && (clampConfig.ClampDirection == BusDirection.Input) && (clampConfig.NumberOfChannels == 8))
            {
                clamp = new BeckhoffKl1xx8DigIn();
                composables.Add(clamp);
            }

            // Digital outputs accept any channel count, which is passed on as the bit array
            // length.
            if ((clampConfig.ClampType == BusChannelType.Digital) && (clampConfig.ClampDirection == BusDirection.Output))
            {
                clamp = new BeckhoffKl2xx8DigOut() {BitArrayLength = clampConfig.NumberOfChannels};
                composables.Add(clamp);
            }
            if ((clampConfig.ClampType == BusChannelType.Analog) && (clampConfig.ClampDirection == BusDirection.Input))
            {
                // KL3681 is matched by name before the channel-count switch, because it gets its
                // own clamp type and paired voltage and current channels.
                if (clampConfig.Name == "KL3681")
                {
                    clamp = new BeckhoffKl3681Clamp();
                }
                else
                {
                    // Only 1, 2 or 4 channels have an analog input clamp type; a count of 3 or 8
                    // leaves clamp null.
                    if ((clampConfig.NumberOfChannels == 1) || (clampConfig.NumberOfChannels == 2) || (clampConfig.NumberOfChannels == 4))
                    {
                        switch (clampConfig.NumberOfChannels)
                        {
                            case 1:
                                clamp = new BeckhoffKl3xx1Clamp();
                                break;
                            case 2:
                                clamp = new BeckhoffKl3xx2Clamp();
                                break;
                            case 4:
                                clamp = new BeckhoffKl3xx4Clamp();
                                break;
                        }
                    }
                }

                if (clamp != null)
                {
                    // Port numbers run from 1 to NumberOfChannels; for a 4-channel input at
                    // position 3 this yields ports 1 to 4, named "(Clamp 3 - Port 1)" through
                    // "(Clamp 3 - Port 4)".
                    for (uint u = 1; u <= clampConfig.NumberOfChannels; u++)
                    {
                        // For each counted channel a KL3681 gets a voltage and a current channel,
                        // both on port 1.
                        if (clamp is BeckhoffKl3681Clamp)
                        {
                            BeckhoffKl3681VoltageInputChannel input = new BeckhoffKl3681VoltageInputChannel();
                            input.Name = $"{clamp.GenericRootName} (Clamp {clampPosition} - Voltage)";
                            input.Port = 1;
                            input.AddLink(clamp, false);
                            composables.Add(input);
                            BeckhoffKl3681CurrentInputChannel input2 = new BeckhoffKl3681CurrentInputChannel();
                            input2.Name = $"{clamp.GenericRootName} (Clamp {clampPosition} - Current)";
                            input2.Port = 1;
                            input2.AddLink(clamp, false);
                            composables.Add(input2);
                        }
                        else
                        {
                            BeckhoffKl3xxxNumericalInputChannel input = new BeckhoffKl3xxxNumericalInputChannel();
                            input.Name = $"{clamp.GenericRootName} (Clamp {clampPosition} - Port {u})";
                            input.Port = u;
                            input.AddLink(clamp, false);
                            composables.Add(input);
                        }
                    }
                }
            }

            // Analog outputs follow the same 1, 2 or 4 channel rule as analog inputs, with one
            // output channel per port.
            if ((clampConfig.ClampType == BusChannelType.Analog) && (clampConfig.ClampDirection == BusDirection.Output))
            {
                if ((clampConfig.NumberOfChannels == 1) || (clampConfig.NumberOfChannels == 2) || (clampConfig.NumberOfChannels == 4))
                {
                    switch (clampConfig.NumberOfChannels)
                    {
                        case 1:
                            clamp = new BeckhoffKl4xx1Clamp();
                            break;
                        case 2:
                            clamp = new BeckhoffKl4xx2Clamp();
                            break;
                        case 4:
                            clamp = new BeckhoffKl4xx4Clamp();
                            break;
                    }

                    if (clamp != null)
                    {
                        for (uint u = 1; u <= clampConfig.NumberOfChannels; u++)
                        {
                            BeckhoffKl4xxxNumericalOutputChannel output = new BeckhoffKl4xxxNumericalOutputChannel();
                            output.Name = $"{clamp.GenericRootName} (Clamp {clampPosition} - Port {u})";
                            output.Port = u;
                            output.AddLink(clamp, false);
                            composables.Add(output);
                        }
                    }
                }
            }

            // Null signals an unsupported config: the caller treats a null or empty result as a
            // failed scan.
            if (clamp == null)
            {
                return null;
            }

            // Naming, position and coupler link are set only here, after all channels have been
            // linked, so every clamp kind gets them in one place.
            clamp.Name = $"{clamp.GenericRootName} (Clamp {clampPosition})";
            clamp.Clamp = clampPosition;
            clamp.AddLink(bk9000, false);
            return composables.ToArray();
        }
        /// <summary>
        /// Bk9000 nach Clamp auf IP-Adresse scannen
        /// </summary>
        /// <param name="ipAddress">IP Adresse des Bk9000</param>
        /// <returns>Liste mit erkannten Clamps</returns>
        public static List<BeckhoffClampConfig> DetectClamps(string ipAddress)
        {
            // The connection is opened before the try block, so the finally block closes it only
            // once Open has succeeded.
            AdsCommunicationService ads = new AdsCommunicationService(ipAddress);
            ads.Open();
            List<BeckhoffClampConfig> clampConfigs = new List<BeckhoffClampConfig>();
            try
            {
                uint clampCode;
                // Terminal positions start at 1; the loop reads until a position returns code 0,
                // which marks the end of the bus and is not added to the list.
                ushort position = 1;
                do
                {
                    // Register 9 at each position holds the terminal code; only the two lowest
                    // bytes of the value are used.
                    byte[] plcType = BitConverter.GetBytes(ads.RegisterRead(9, position));
                    // Combines the two bytes low byte first: bytes 0xF8 and 0x0B give 248 + 11 *
                    // 256 = 3064.
                    clampCode = (uint)(plcType[0] + (plcType[1] * 256));
                    BeckhoffClampConfig clampConfig =
                    new BeckhoffClampConfig(BusChannelType.Analog, 0, 0, 0, 0, BusDirection.Undefined);
                    if (clampCode > 0)
                    {
                        uint clampCodeFirstNumbers;
                        // A set high bit in the second byte marks a digital terminal; for bytes
                        // 0x08 and 0x82 the code is 8 + 130 * 256 = 33288, which selects category
                        // 0.
                        if ((plcType[1] & 0x80) != 0)
                        {
                            // In the digital case a set bit 0x0004 in the code is rejected
                            // outright and aborts the whole scan.
                            if ((clampCode & 0x0004) != 0)
                            {
                                throw new ArgumentException("KL1212 at index " + position + " is not supported!");
                            }

                            clampCodeFirstNumbers = 0;
                        }
                        else
                        {
                            // Otherwise the thousands digit selects the kind: 3064 / 1000 = 3
                            // means analog input, 4132 / 1000 = 4 means analog output.
                            clampCodeFirstNumbers = clampCode / 1000;
                        }
                        switch (clampCodeFirstNumbers)
                        {
                            case 0:
                                clampConfig.SetDigitalParameters(plcType[1], clampCode, position);
                                clampConfigs.Add(clampConfig);
                                break;
                            case 3:
                                clampConfig.SetAnalogueParameters(BusDirection.Input, clampCode, position);
                                clampConfigs.Add(clampConfig);
                                break;
                            case 4:
                                clampConfig.SetAnalogueParameters(BusDirection.Output, clampCode, position);
                                clampConfigs.Add(clampConfig);
                                break;
                            // Any other thousands digit, such as 2 for 2008, throws and ends
                            // detection, so no partial list is returned.
                            default:
                                throw new ArgumentOutOfRangeException("Unknown clamp code: " +
                                                                      clampCode.ToString() + " at index " + position);
                        }
                    }
                    // Incremented even for the terminating zero code; the loop condition then ends
                    // the scan.
                    position++;
                } while (clampCode != 0);
            }
            finally
            {
                // Runs on both normal end and exceptions, so the connection is released whether
                // detection succeeds or not.
                ads.Close();
            }
            return clampConfigs;
        }
        /// <summary>
        /// Der BuisCoupler der BK9000
        /// </summary>
        /// <returns>Null wenn es keinen oder keinen passenden BusCoupler gibt</returns>
        private IBuslink GetBusCoupler()
        {
            // Digital channels are clamp objects themselves and expose the buslink directly.
            if (DigitalInputChannels.FirstOrDefault() is IBeckhoffClamp beckhoffClamp)
            {
                return beckhoffClamp.Buslink;
            }

            if (DigitalOutputChannels.FirstOrDefault() is IBeckhoffClamp digitalChannel)
            {
                return digitalChannel.Buslink;
            }

            // Numerical channels are not clamps; the buslink is reached through their linked
            // clamp, which may be missing.
            if (NumericalInputChannels.FirstOrDefault() is BeckhoffKl3xxxNumericalInputChannel numChannel)
            {
                return numChannel.Clamp?.Buslink;
            }

            if (NumericalOutputChannels.FirstOrDefault() is BeckhoffKl4xxxNumericalOutputChannel numericalChannel)
            {
                return numericalChannel.Clamp?.Buslink;
            }
            // Null when no channel of a matching type exists, such as before the first scan;
            // DeviceAddress then falls back to its own field.
            return null;
        }

        /// <inheritdoc />
        public override void ChangeDeviceAddress(string newIpAddress)
        {
            // A temporary coupler object addressed at the current address passes the change on,
            // independent of any scanned buslink.
            BeckhoffBk9000 bk9000 = new BeckhoffBk9000 {IPAddress = DeviceAddress};
            bk9000.ChangeDeviceAddress(newIpAddress);
            // Setting the property afterwards updates both the stored field and any reachable
            // buslink to the new address.
            this.DeviceAddress = newIpAddress;
        }

        /// <inheritdoc />
        public override void CreateChildComponents()
        {
            //NOOP
        }
    }
}
