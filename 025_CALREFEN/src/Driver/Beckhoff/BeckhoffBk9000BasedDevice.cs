/*
 * Models a BK9000-based I/O device and builds its object tree from the hardware.
 * ScanForSubcomponents calls DetectClamps, which reads clamp identification codes over a
 * short-lived ADS connection and decodes them into digital, analog input or analog output clamp
 * configurations, stopping at the first position that reads 0. For each configuration it creates
 * clamp and channel composables, links the clamp to one new BeckhoffBk9000 coupler object, and
 * links the returned composables to this device. The device address is taken from the coupler
 * reached through the first digital channel when there is one, and from this object's IPAddress
 * otherwise. Changing the address writes the new one to the hardware through a temporary coupler
 * object.
 */
using System;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Beckhoff.Ads;
using System.Net;
using System.Collections.Generic;
using CALREFEN.Common.Constants;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Miscellaneous;
using CALREFEN.Driver.ProcessArea;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// The class allows to create links to different bus couplers and a number of clamps within one device object.
    /// </summary>
    [ComposableType(ComposableKind.BeckhoffBk9000BasedDevice, "BeckhoffBk9000BasedDevice", "Beckhoff.Beckhoff IO.Bk9000")]
    public class BeckhoffBk9000BasedDevice : DeviceBase
    {
        public override string GenericRootName
        {
            get { return "BECKHOFF I/O"; }
        }

        /// <summary>
        /// Gets or sets IP address of the BK9000 coupler.
        /// </summary>
        /// <value>The IP address.</value>
        [Property("IPAddress", "BeckhoffBk9000_IPAddress", "BeckhoffBk9000_Communication", "BeckhoffBk9000_IPAddress_Description", "192.168.0.80", EditorType = EditorType.BehaviorWithDecoration)]
        public string IPAddress { get; set; }

        #region Child components

        /// <summary>
        /// Gets or sets adjacent digital input channels.
        /// </summary>
        /// <value>The digital input channels.</value>
        [ComposableLink(ComposableKind.Beckhoff_DigitalInputChannel, 1)]
        public IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        /// <summary>
        /// Gets or sets adjacent digital output channels.
        /// </summary>
        /// <value>The digital output channels.</value>
        [ComposableLink(ComposableKind.Beckhoff_DigitalOutputChannel, 2)]
        public IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        /// <summary>
        /// Gets or sets adjacent numerical input channels.
        /// </summary>
        /// <value>The numerical input channels.</value>
        [ComposableLink(ComposableKind.Beckhoff_NumericalInputChannel, 3)]
        public IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }

        /// <summary>
        /// Gets or sets adjacent numerical output channels.
        /// </summary>
        /// <value>The numerical output channels.</value>
        [ComposableLink(ComposableKind.Beckhoff_NumericalOutputChannel, 4)]
        public IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; set; }

        #endregion Child components

        #region CONSTRUCTOR

        public BeckhoffBk9000BasedDevice()
        {
            _canChangeDeviceAddress = true;
        }

        #endregion

        #region COMPOSABLE ACTION IMPLEMENTATION
        /// <summary>
        /// Adds clamps and channels for whatever the coupler at IPAddress reports; nothing already
        /// linked is removed here.
        /// </summary>
        [ComposableAction("ScanForSubcomponents", "://L/SScan for subcomponents", "://L/SScan the BK9000 and create the channels for this device")]
        public ComposableActionResult ScanForSubcomponents()
        {
            // One fresh coupler object is shared by all clamps of this scan; it is neither
            // initialised nor connected here.
            var bk9000 = new BeckhoffBk9000();
            bk9000.Name = bk9000.GenericRootName;
            bk9000.IPAddress = IPAddress;

            // DetectClamps opens and closes its own connection, and a failing detection throws
            // before anything is linked.
            var clampConfigs = DetectClamps(IPAddress);

            int composableCount = 0;
            for (int i = 0; i < clampConfigs.Count; i++)
            {
                var parameterizableBase = CreateComposable(clampConfigs[i], (uint)(i + 1), bk9000);
                // A clamp for which CreateComposable finds no class aborts the scan with a
                // ComposableException.
                if (parameterizableBase == null || parameterizableBase.Length == 0)
                {
                    throw new ComposableException(string.Format("Cannot create composable for clamp at position {0}".Localize(), (i + 1)), UniqueID);
                }

                foreach (IComposable composable in parameterizableBase)
                {
                    // Clamps and channels are both counted for the result message.
                    composableCount++;
                    ((IComposable)this).AddLink(composable, false);
                }
            }

            // Create result message from clamp name list
            var clampNames = "";
            for (int i = 0; i < clampConfigs.Count; i++)
            {
                // Every name after the first gets a ' | ' prefix, so clamps A, B and C give 'A | B
                // | C'.
                clampNames += (i == 0) ? clampConfigs[i].Name : "" + " | " + clampConfigs[i].Name;
            }

            // The localised format gets the clamp count, IP address, joined names and composable
            // count, in that order.
            return new ComposableActionResult(true, "Scan succeeded".Localize(),
                string.Format("Beckhoff_Bk9000Scan{0}{1}{2}{3}".Localize(), clampConfigs.Count, IPAddress, clampNames, composableCount),
                true, (NamedByteData)null);
        }

        /// <summary>
        /// Picks a clamp class from type, direction and channel count, gives analog clamps one
        /// channel composable per channel, links each channel to its clamp and the clamp to the
        /// coupler. Digital clamps are returned themselves, while for analog clamps only the
        /// channels go into the array. Returns null when no class matches, for example a digital
        /// clamp without 8 channels.
        /// </summary>
        private static IComposable[] CreateComposable(BeckhoffClampConfig clampConfig, uint clampPosition, BeckhoffBk9000 bk9000)
        {
            var composables = new List<IComposable>();

            //Create clamp parent component
            IBeckhoffClamp clamp = null;
            if (clampConfig.ClampType == BusChannelType.Digital && 
                clampConfig.ClampDirection == BusDirection.Input  && 
                clampConfig.NumberOfChannels == 8)
            {
                clamp = new BeckhoffKl1xx8DigIn();
                composables.Add(clamp);
            }
            if (clampConfig.ClampType == BusChannelType.Digital &&
                clampConfig.ClampDirection == BusDirection.Output &&
                clampConfig.NumberOfChannels == 8)
            {
                clamp = new BeckhoffKl2xx8DigOut();
                composables.Add(clamp);
            }


            if (clampConfig.ClampType == BusChannelType.Analog &&
                clampConfig.ClampDirection == BusDirection.Input)
            {
                // Matched by name before the channel count is looked at; for this clamp each loop
                // pass adds one voltage and one current channel, both on port 1.
                if (clampConfig.Name == "KL3681")
                {
                    clamp = new BeckhoffKl3681Clamp();
                }
                else if (clampConfig.NumberOfChannels == 1 || clampConfig.NumberOfChannels == 2 || clampConfig.NumberOfChannels == 4)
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

                if (clamp != null)
                {
                    for (int port = 1; port <= clampConfig.NumberOfChannels; port++)
                    {
                        if (clamp is BeckhoffKl3681Clamp)
                        {
                            BeckhoffKl3681VoltageInputChannel voltageChannel = new BeckhoffKl3681VoltageInputChannel();
                            voltageChannel.Name = string.Format("{0} (Clamp {1} - Voltage)", clamp.GenericRootName, clampPosition);
                            voltageChannel.Port = 1;
                            ((IComposable)voltageChannel).AddLink(clamp, false);
                            composables.Add(voltageChannel);

                            BeckhoffKl3681CurrentInputChannel currentChannel = new BeckhoffKl3681CurrentInputChannel();
                            currentChannel.Name = string.Format("{0} (Clamp {1} - Current)", clamp.GenericRootName, clampPosition);
                            currentChannel.Port = 1;
                            ((IComposable)currentChannel).AddLink(clamp, false);
                            composables.Add(currentChannel);
                        }
                        else
                        {
                            BeckhoffKl3xxxNumericalInputChannel numChannel = new BeckhoffKl3xxxNumericalInputChannel();
                            numChannel.Name = string.Format("{0} (Clamp {1} - Port {2})", clamp.GenericRootName, clampPosition, port);
                            numChannel.Port = (uint)port;
                            ((IComposable)numChannel).AddLink(clamp, false);
                            composables.Add(numChannel);
                        }
                    }
                }
            }

            if (clampConfig.ClampType == BusChannelType.Analog &&
                clampConfig.ClampDirection == BusDirection.Output)
            {
                // Analog output clamps also need 1, 2 or 4 channels, and their channels are
                // numbered from port 1.
                if (clampConfig.NumberOfChannels == 1 || clampConfig.NumberOfChannels == 2 || clampConfig.NumberOfChannels == 4)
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
                        for (int port = 1; port <= clampConfig.NumberOfChannels; port++)
                        {
                            BeckhoffKl4xxxNumericalOutputChannel numChannel = new BeckhoffKl4xxxNumericalOutputChannel();
                            numChannel.Name = string.Format("{0} (Clamp {1} - Port {2})", clamp.GenericRootName, clampPosition, port);
                            numChannel.Port = (uint)port;
                            ((IComposable)numChannel).AddLink(clamp, false);
                            composables.Add(numChannel);
                        }
                    }
                }
            }

            // Null here only when no branch above matched.
            if (clamp == null)
            {
                return null;
            }

            // The clamp gets its 1-based position in scan order, which the coupler's
            // PreSubcomponentsInit requires to run 1..n without gaps.
            clamp.Name = string.Format("{0} (Clamp {1})", clamp.GenericRootName, clampPosition);
            clamp.Clamp = clampPosition;
            clamp.AddLink(bk9000, false);

            return composables.ToArray();
        }

        /// <summary>
        /// Reads codes for positions 1, 2, … until one reads 0 and returns one configuration per
        /// clamp in position order; the finally block closes the connection even when an unknown
        /// code throws.
        /// </summary>
        public static List<BeckhoffClampConfig> DetectClamps(string ipAddress)
        {
            var adsService = new AdsCommunicationService(ipAddress);

            adsService.Open();
            List<BeckhoffClampConfig> clampConfigs = new List<BeckhoffClampConfig>();

            try
            {
                ushort currentClampIndex = 1;
                uint clampCode;
                do
                {
                    // The value is split into bytes and rebuilt with the first byte as the low
                    // byte, so bytes 0x02 and 0x0B give 2 + 11*256 = 2818.
                    byte[] busReturnValue = BitConverter.GetBytes(adsService.RegisterRead(9, currentClampIndex));
                    clampCode = busReturnValue[0] + (uint)busReturnValue[1] * 256;

                    // Added to the list only when the code is non-zero and recognised; the
                    // Set*Parameters calls fill it in.
                    var newClamp = new BeckhoffClampConfig(BusChannelType.Analog, 0, 0, 0, 0, BusDirection.Off);

                    if (clampCode > 0)
                    {
                        // Translate byte code returned by register read into clamp number
                        // and clamp type.
                        uint clampType;

                        // Detection code TwinCAT only detects the first two bytes of the connected terminals
                        // SubType Code Bit 15 is not evaluated, except clamp!!
                        // terminal 1212 has "reserved" bit 2 set at SubType Code Bit 12, which needs
                        // to be taken into account and cleared.
                        if ((busReturnValue[1] & 0x80) != 0) // Clamp type adjustment bit TDCRhiByte Bit 7
                        {
                            // With bit 7 of the high byte set, a code with bit 2 set is rejected,
                            // and any other code is treated as digital.
                            if ((clampCode & 4) != 0)
                            {
                                throw new ArgumentException("KL1212 at index " + currentClampIndex + " is not supported!");
                            }
                            else
                                clampType = 0;
                        }
                        else
                        {
                            // Otherwise the thousands digit picks the kind: 3002 / 1000 = 3 means
                            // analog input, and any code below 1000 gives 0, meaning digital.
                            clampType = clampCode / 1000;
                        }

                        switch (clampType)
                        {
                            case 0: // Digital input or output clamp.
                                // Digital parameters are derived from the high byte and the full
                                // code.
                                newClamp.SetDigitalParameters(busReturnValue[1], clampCode, currentClampIndex);
                                clampConfigs.Add(newClamp);
                                break;
                            case 3: // Analog input clamp.
                                newClamp.SetAnalogueParameters(BusDirection.Input, clampCode, currentClampIndex);
                                clampConfigs.Add(newClamp);
                                break;
                            case 4: // Analog output clamp.
                                newClamp.SetAnalogueParameters(BusDirection.Output, clampCode, currentClampIndex);
                                clampConfigs.Add(newClamp);
                                break;
                            default:
                                // Any other thousands digit ends detection with an exception, and
                                // the clamps found so far are discarded.
                                throw new ArgumentOutOfRangeException("Unknown clamp code: " + clampCode + " at index " + currentClampIndex);
                        }
                    }

                    // The loop ends right after the first 0 code, so n clamps take n + 1 register
                    // reads.
                    currentClampIndex++;
                } while (clampCode != 0);
            }
            finally
            {
                adsService.Close();
            }

            return clampConfigs;
        }

        #endregion COMPOSABLE ACTION IMPLEMENTATION

        #region BECKHOFF DEVICEBASE INTERFACE IMPLEMENTATION

        public override string DeviceAddress 
        {
            get 
            {
                // Prefers the coupler reached through a digital channel, so a device with only
                // numerical channels uses its own IPAddress.
                IBeckhoffBuslink busComponent = GetBusCoupler() as IBeckhoffBuslink;
                if (busComponent == null)
                {
                    return IPAddress;
                }
                else
                {
                    return busComponent.IPAddress;
                }
            }
            set 
            {
                IBeckhoffBuslink busComponent = GetBusCoupler() as IBeckhoffBuslink;
                if (busComponent == null)
                {
                    IPAddress = value;
                }
                else
                {
                    busComponent.IPAddress = value;
                }
            }
        }

        private IBuslink GetBusCoupler()
        {
            // Checks the first digital input entry, then the first digital output entry, and
            // returns the coupler of the first one that implements IBeckhoffClamp; returns null if
            // neither does.
            IBeckhoffClamp beckhoffClamp = DigitalInputChannels.FirstOrDefault() as IBeckhoffClamp;
            if (beckhoffClamp != null)
            {
                return beckhoffClamp.Buslink;
            }
            else
            {
                beckhoffClamp = DigitalOutputChannels.FirstOrDefault() as IBeckhoffClamp;
                if (beckhoffClamp != null)
                {
                    return beckhoffClamp.Buslink;
                }
            }

            return null;
        }

        public override void ChangeDeviceAddress(String newIpAddress)
        {
            // A temporary coupler object at the current address makes the hardware change; since
            // it has no open connection, it opens and closes its own.
            var bus = new BeckhoffBk9000() { IPAddress = IPAddress };
            bus.ChangeDeviceAddress(newIpAddress);
            // Both values change only after the hardware write succeeded; DeviceAddress also
            // updates the linked coupler when GetBusCoupler finds one.
            IPAddress = newIpAddress;
            DeviceAddress = newIpAddress;
        }

        public override void CreateChildComponents()
        {
        }

        #endregion BECKHOFF DEVICEBASE INTERFACE IMPLEMENTATION
    }
}
