/*
 * Reads the spectrometer's network and interface settings from its descriptors and writes edited
 * settings back. LoadCommonProperties sends one descriptor read command over the current
 * connection, reports invalid or missing descriptors, and requires seven named descriptors. It
 * then converts their raw values into the address strings and flags of the main window's
 * configuration, keeping the descriptor objects in CommonProperties. SaveCommonProperties works
 * the other way: it converts the configuration strings back to numbers, stores them in those same
 * descriptor objects, and passes the collection to MainWindowViewModel.SaveSpecificProperties.
 */
using System;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;

namespace Tool.CenServiceTool.ViewModels
{
    class CommonConfiguration
    {
        /// <summary>
        /// Filled by LoadCommonProperties. SaveCommonProperties looks entries up by descriptor
        /// name, so they must be present before it runs.
        /// </summary>
        public PropertyCollection CommonProperties { get; private set; }


        /// <summary>
        /// Checks settings of the spectrometer and sets them to the general config
        /// </summary>
        public bool LoadCommonProperties()
        {
            // When disconnected, this returns false without writing any message.
            if (!ConnectionViewModel.Current.ConnectionState)
                return false;

            // A get-mode read that uses the command's broadcast descriptor and entry constants,
            // with a 5000 ms timeout.
            var cmd = new ReadDescriptorCmd
            {
                DestAddr = ConnectionViewModel.Current.DeviceAddress,
                DeviceId = ConnectionViewModel.Current.DeviceId,
                DescriptorId = ReadDescriptorCmd.BroadcastDescriptorId,
                EntryNumber = ReadDescriptorCmd.BroadcastEntryNumber,
                TimeoutMs = 5000,
                IsSetCmd = false
            };
            // Both results are kept, but they only matter when no descriptor came back.
            bool cmdSuccess = ConnectionViewModel.Current.CentaurusServer.ExecuteCmd(cmd);
            bool validStatus = Utilities.ValidateCommandStatus(cmd);

            // If any descriptor arrived, a failed execution or a bad status does not stop the
            // load. Invalid or missing descriptors are reported and processing continues.
            if ((cmd.Descriptors != null) && (cmd.Descriptors.Count > 0))
            {
                if (cmd.InvalidDescriptorCount > 0)
                {
                    MainWindowViewModel.Current.Messages.AddMessage($"Error: {cmd.InvalidDescriptorCount} invalid descriptor(s)");
                }

                // Counts what neither arrived nor was rejected. Example: 10 expected, 7 read and 1
                // invalid gives 2 missing. A result of zero or less writes no message.
                int missingDescriptors = cmd.ExpectedDescriptorCount - cmd.Descriptors.Count - cmd.InvalidDescriptorCount;
                if (missingDescriptors > 0)
                {
                    MainWindowViewModel.Current.Messages.AddMessage($"Error: Missing {missingDescriptors} descriptor(s)");
                }
            }
            else if (!cmdSuccess || !validStatus || (cmd.Descriptors == null) || (cmd.Descriptors.Count == 0))
            {
                {
                    // Reached only when no descriptor came back, so the load ends with false.
                    MainWindowViewModel.Current.Messages.AddMessage("Error: Can not read descriptors");
                    return false;
                }
            }

            // Every descriptor read below must be present before any of them is indexed.
            foreach (var name in new[]
                     {
                         CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetIPAddress,
                         CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetSubnetMask,
                         CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressHighBytes,
                         CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressLowBytes,
                         CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetGateway,
                         CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.USBActive,
                         CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetActive
                     })
            {
                // A missing name returns false without a message, before any configuration field
                // or CommonProperties entry has been touched.
                if (!cmd.Descriptors.Contains(name))
                    return false;
            }
            // The raw value is unboxed as uint, so a descriptor holding any other boxed type
            // throws InvalidCastException here. The number is then turned into an address string.
            MainWindowViewModel.Current.Configuration.IpAddress = Utilities.ConvertIpNumberToIpString((uint)cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetIPAddress].Value);
            // The descriptor object itself is stored. CommonProperties is not cleared in this
            // method, so a second successful load adds these descriptors again.
            CommonProperties.Add(cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetIPAddress]);
            MainWindowViewModel.Current.Configuration.SubnetMask = Utilities.ConvertIpNumberToIpString((uint)cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetSubnetMask].Value);
            CommonProperties.Add(cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetSubnetMask]);
            // The MAC string is built from two descriptors: the high part unboxed as ushort and
            // the low part as uint.
            MainWindowViewModel.Current.Configuration.MacAddress = Utilities.ConvertMacNumberToMacString((ushort)cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressHighBytes].Value,
                                                                                                         (uint)cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressLowBytes].Value);
            CommonProperties.Add(cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressHighBytes]);
            CommonProperties.Add(cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressLowBytes]);
            MainWindowViewModel.Current.Configuration.Gateway = Utilities.ConvertIpNumberToIpString((uint)cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetGateway].Value);
            CommonProperties.Add(cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetGateway]);
            // The byte value 1 means active, and any other value, such as 0 or 2, reads as
            // inactive.
            MainWindowViewModel.Current.Configuration.IsUsbActive = (byte)cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.USBActive].Value == 1;
            CommonProperties.Add(cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.USBActive]);
            MainWindowViewModel.Current.Configuration.IsEthernetActive = (byte)cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetActive].Value == 1;
            CommonProperties.Add(cmd.Descriptors[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetActive]);

            return true;
        }

        /// <summary>
        /// Writes the edited configuration into the loaded descriptors and saves them. It expects
        /// LoadCommonProperties to have succeeded first. Any failure, such as a malformed address
        /// string, is reported as a message, and then nothing is saved.
        /// </summary>
        public void SaveCommonProperties()
        {
            try
            {
                // Values are written one after another, so a conversion failure partway through
                // leaves the earlier descriptors already changed in CommonProperties, even though
                // nothing is saved.
                CommonProperties[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetIPAddress].Value = Utilities.ConvertIpStringToIpNumber(MainWindowViewModel.Current.Configuration.IpAddress);
                CommonProperties[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetSubnetMask].Value = Utilities.ConvertIpStringToIpNumber(MainWindowViewModel.Current.Configuration.SubnetMask);
                CommonProperties[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetGateway].Value = Utilities.ConvertIpStringToIpNumber(MainWindowViewModel.Current.Configuration.Gateway);
                ushort macHighBytes;
                uint macLowBytes;
                // Splits the MAC string into the same high and low parts that LoadCommonProperties
                // combined.
                Utilities.ConvertMacStringToMacNumbers(MainWindowViewModel.Current.Configuration.MacAddress, out macHighBytes, out macLowBytes);
                CommonProperties[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressHighBytes].Value = macHighBytes;
                CommonProperties[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetMACAddressLowBytes].Value = macLowBytes;
                // Stores the int literal 1 or 0 as the descriptor value.
                CommonProperties[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.USBActive].Value = MainWindowViewModel.Current.Configuration.IsUsbActive ? 1 : 0;
                CommonProperties[CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DescriptorDefinitions.DescriptorPropertyNames.EthernetActive].Value = MainWindowViewModel.Current.Configuration.IsEthernetActive ? 1 : 0;

                // Exceptions thrown while saving are caught below, the same as conversion
                // failures.
                MainWindowViewModel.SaveSpecificProperties(CommonProperties);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the method returns normally.
                MainWindowViewModel.Current.Messages.AddMessage($"Error: Can not save settings: {ex.Message}");
            }
        }

        public CommonConfiguration()
        {
            // Starts empty so LoadCommonProperties can add the descriptors it reads.
            CommonProperties = new PropertyCollection();
        }
    }
}
