/*
 * Base for frames reached through a single linked hardware interface: each command sent through
 * ExecuteCmd gets the frame's destination address (offset plus logical address) before the
 * interface sends it. Initialization first confirms that address is present among the interface's
 * CAN addresses, then queries firmware version, name and date, whose results stay in their command
 * objects; for spectrometer frames it also rejects a device whose download state points to
 * bootloader mode. Calibration data is cached in a raw property collection that is emptied on
 * every init and deinit, read from the device on demand, and written back under a device lock
 * after the component's calibration parameters are merged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Frames
{
    public abstract class CenFrameBase : SpectralFrameBase, ICenFrame
    {
        #region private members

        /// <summary>
        /// PostSubcomponentsInit runs these three queries, and their results stay in the command
        /// objects; FwVersion, FwName and FwDate read them back from there, so those properties
        /// show the last query result.
        /// </summary>
        private readonly GetApplicationVersionCmd _appVersionCmd = new GetApplicationVersionCmd();
        private readonly GetApplicationNameCmd _appNameCmd = new GetApplicationNameCmd();
        private readonly GetApplicationDateCmd _appDateCmd = new GetApplicationDateCmd();

        /// <summary>
        /// Performs the device-property service calls for calibration data (read, lock, reset,
        /// clear, write, update, unlock); PreSubcomponentsInit binds it to this frame again on
        /// every init.
        /// </summary>
        protected CenDescriptorAndDevicePropertyHandling _descriptorAndDevicePropertyHandling =
            new CenDescriptorAndDevicePropertyHandling();

        /// <summary>
        /// Temporal calibration data collection read from a hardware interface.
        /// </summary>
        private PropertyCollection _calibrationRawData;

        #endregion

        #region constructor

        /// <summary>
        /// Starts with the capability flags off; PostSubcomponentsInit in the spectrometer frame
        /// and the LCS frame's PreSubcomponentsInit switch them on once the firmware or interface
        /// kind is known.
        /// </summary>
        protected CenFrameBase()
        {
            SupportsByteArraysOnInterface = false;
            SupportsStreamingCommands = false;
            SupportsLcsCommands = false;
        }

        #endregion

        #region internals & protected
        
        /// <summary>
        /// The first linked interface, or null when none is linked; every command path here
        /// dereferences it without a check, so a linked interface is a precondition for
        /// initialization and for commands.
        /// </summary>
        internal ICenInterface Interface
        {
            get { return Interfaces.FirstOrDefault(); }
        }
        
        #endregion

        #region Properties

        public bool SupportsByteArraysOnInterface { get; protected set; }
        public bool SupportsStreamingCommands { get; protected set; }
        public bool SupportsGetFeatureCommand { get; protected set; }
        public bool SupportsLcsCommands { get; protected set; }

        /// <summary>
        /// Sum of offset and logical address, cast to a byte; with the defaults 127 and 1 this is
        /// 128 (80h), and logical addresses 1 to 4 give 80h to 83h.
        /// </summary>
        public byte DestinationAddress
        {
            get
            {
                return (byte) (LogicalAddressOffset + LogicalAddress);
            }
        }

        /// <summary>
        /// A null cache and an empty one both count as no calibration, which makes
        /// LoadCalibrationData read from the device and makes WriteCalibrationData reset the device
        /// collection.
        /// </summary>
        private bool IsCalibrationAvailable
        {
            get { return (_calibrationRawData != null && _calibrationRawData.Count > 0); }
        }

        public string FwVersion
        {
            get { return _appVersionCmd.ApplicationVersion; }
        }

        public string FwName
        {
            get { return _appNameCmd.ApplicationName; }
        }

        public string FwDate
        {
            get { return _appDateCmd.ApplicationDate; }
        }

        #endregion

        #region ICenFrame members

        /// <summary>
        /// Get all speficic frame interfaces available <see cref="ICenInterface"/>
        /// </summary>
        [ComposableLink(ComposableKind.HardwareInterface, new[] { "Cen USB", "Cen libusb", "Cen Ethernet" }, 0, 1, 1)]
        public virtual IComposableCollection<ICenInterface> Interfaces { get; set; }

        [Property("logicalAddressOffset", "Logical Address Offset", "Hardware Reference", "Offset for logical address of frame", 127u, IsVisible = false)]
        public virtual uint LogicalAddressOffset { get; set; }

        /// <summary>
        /// The selected value from 1 to 4 is added to LogicalAddressOffset to form
        /// DestinationAddress.
        /// </summary>
        [Property("logicalAddress", "Logical address", "Hardware Reference",
            "Logical address of frame", 1u, AvailableValues = new object[] { 1u, 2u, 3u, 4u }, EditorType = EditorType.Selection)]
        public virtual uint LogicalAddress { get; set; }

        #endregion

        #region Callback methods

        /// <summary>
        /// Perform the necessary runtime initialization of the solution composable.
        /// This function will be called from <see cref="F:CALREFEN.Common.Constants.SystemFunction.OnPostDownload" />,
        /// before initializing any subcomponents.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            // Dropping the cache makes the next LoadCalibrationData read from the device instead
            // of reusing data from an earlier session.
            _calibrationRawData = null;

            // The handler is bound to this frame here, before PostSubcomponentsInit issues any
            // calibration service call.
            _descriptorAndDevicePropertyHandling.Init(this);
        }

        /// <summary>
        /// Perform the necessary initialization of the solution composable after initializing its subcomponents.
        /// Should be implemented by derived classes.
        /// </summary>
        /// <returns><see langword="true" /> if the function is performed without error.</returns>
        public override bool PostSubcomponentsInit()
        {
            // Init fails at once if the destination address is not among the interface's available
            // CAN addresses; the available-address list is reset before the exception is thrown.
            if (!Interface.IsCanAddressAvailable(DestinationAddress))
            {
                Interface.ResetAvailableCanAddresses();
                throw new NotInitializedException(UniqueID,
                    string.Format("Could not find component \"{0}\" ({1:X}h)!", Name, DestinationAddress), Name);
            }

            // Version, name and date are queried in this order, and any failed query stops
            // initialization; CenSpectrometerFrame later parses the version string to set the
            // capability flags.
            if (!ExecuteCmd(_appVersionCmd))
                throw new NotInitializedException(UniqueID,
                    string.Format("Could not get application version for component \"{0}\" ({1:X}h)!", Name, DestinationAddress),
                    Name);

            if (!ExecuteCmd(_appNameCmd))
            {
                throw new NotInitializedException(UniqueID,
                    string.Format("Could not get application name for component \"{0}\" ({1:X}h)!", Name, DestinationAddress),
                    Name);
            }

            if (!ExecuteCmd(_appDateCmd))
                throw new NotInitializedException(UniqueID,
                    string.Format("Could not get application date for component \"{0}\" ({1:X}h)!", Name, DestinationAddress), Name);

            // für CenSpectrometerFrame => check bootloader
            if (this is CenSpectrometerFrame)
            {
                int check;
                // The type test also matches LcsSpectrometerFrame. If any dot-separated part of
                // the application date parses to an integer from 1001 to 2013, init succeeds
                // without the download-state check; for example "15.03.2012" yields 2012 and
                // returns true, while "15.03.2016" falls through.
                if (_appDateCmd.ApplicationDate.Split('.').Any(teil => Int32.TryParse(teil, out check) && check > 1000 && check < 2014))
                {
                    return true;
                }

                // Without LCS commands, memory 1 is queried for its type and its download state,
                // and a nonzero download state stops init as bootloader mode; LcsSpectrometerFrame
                // sets SupportsLcsCommands during pre-init, so it skips this check.
                if (!SupportsLcsCommands)
                {
                    var cmdMemType = new GetMemTypeIdentifierCmd { MemNumber = 1 };
                    var cmdIsDownloadStateCmd = new GetDownloadStateCmd { MemNumber = 1 };
                    if (!ExecuteCmd(cmdMemType))
                        throw new NotInitializedException(UniqueID,
                            string.Format("Could not get memory type for component \"{0}\" ({1:X}h)!", Name, DestinationAddress),
                            Name);
                    if (!ExecuteCmd(cmdIsDownloadStateCmd))
                        throw new NotInitializedException(UniqueID,
                            string.Format("Could not get download state for component \"{0}\" ({1:X}h)!", Name, DestinationAddress),
                            Name);
                    if (cmdIsDownloadStateCmd.DownloadState != 0)
                        throw new NotInitializedException(UniqueID,
                            string.Format("Component \"{0}\" ({1:X}) seems to be in bootloader mode!", Name, DestinationAddress),
                            Name);
                }
            }


            return true;
        }

        /// <summary>
        /// Perform the necessary deinitialization of the solution composable before deinitializing its subcomponents.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            // Clearing the cache on deinit keeps this session's calibration from being reused
            // after a later init.
            _calibrationRawData = null;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Allows to execute a <see cref="IDeviceCmd"/> command on <see cref="ICenInterface"/> interface.
        /// </summary>
        /// <param name="cmd">The <see cref="IDeviceCmd"/> to be exectued by the <see cref="ICenInterface"/> interface.</param>
        /// <returns>Returns <see langword="true"/> on success, otherwise <see langword="false"/>.</returns>
        public bool ExecuteCmd(IDeviceCmd cmd)
        {
            // Overwrites any destination the caller set, so every command sent through this method
            // goes to this frame's address; ResetHardware sends its reset command without this
            // method so it can keep its own address.
            cmd.DestAddr = DestinationAddress;
            return Interface.ExecuteCmd(cmd);
        }

        #endregion

        #region IComposable Members

        /// <summary>
        /// Refreshes the configuration properties.
        /// </summary>
        /// <returns>Returns <see langword="true"/> on success, otherwise <see langword="false"/>.</returns>
        public override bool RefreshConfigurationProperties()
        {
            // Passes the hidden logicalAddressOffset property and ServiceMode to
            // ShowConfigurationProperty before the base refresh; the method returns true whatever
            // the base refresh does.
            ShowConfigurationProperty(((IComposable)this).ComposableProperties, "logicalAddressOffset", ComposableBase.ServiceMode);
            base.RefreshConfigurationProperties();
            return true;
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Allows to read calibration for camera or aqc (and ind) frames.
        /// </summary>
        /// <param name="forceReadFromHw">Allows to reread the calibration from hardware if alread cached in memory.</param>
        public void LoadCalibrationData(bool forceReadFromHw)
        {
            // The device is read only when byte arrays are supported and either nothing is cached
            // or a reread is forced; on a nonzero status the exception leaves the earlier cache in
            // place.
            if (SupportsByteArraysOnInterface && (!IsCalibrationAvailable | forceReadFromHw))
            {
                PropertyCollection properties;
                var returnState = _descriptorAndDevicePropertyHandling.ReadDeviceProperties(
                    DevicePropertyDefinitions.ServiceIds.CalibrationData, out properties);
                if (returnState != 0)
                {
                    throw new DataServiceException(UniqueID,
                        "Error loading calibration data (device properties) on device",
                        Name);
                }
                _calibrationRawData = properties;
            }

            if (IsCalibrationAvailable)
            {
                // Makes sure the cache holds a DeviceProfile entry, which
                // ConvertCalibrationParameterToRawCalibrationData later indexes directly.
                Check4SpecialCalibrationParameter(_calibrationRawData);
            }
        }

        /// <summary>
        /// Stores the calibration data back to hardware interface device.
        /// </summary>
        public void WriteCalibrationData()
        {
            if (!SupportsByteArraysOnInterface)
            {
                throw new NotSupportedException("Storing of calibration data on hardware interface not supported.");
            }

            // Lock property collection
            if (0 != _descriptorAndDevicePropertyHandling.LockDeviceProperties(DevicePropertyDefinitions.ServiceIds.CalibrationData))
                throw new DataServiceException(UniqueID, "Error locking calibration data", Name);

            // While the lock is held, the device collection is reset only if nothing is cached,
            // then cleared, read again with LoadCalibrationData(true), overlaid with the current
            // calibration parameters, written and updated; each nonzero status throws, and finally
            // releases the lock in every case.
            try
            {
                // Reset property collection
                if (!IsCalibrationAvailable &&
                    0 !=
                    _descriptorAndDevicePropertyHandling.ResetDeviceProperties(DevicePropertyDefinitions.ServiceIds.CalibrationData))
                {
                    throw new DataServiceException(UniqueID, "Error resetting calibration data", Name);
                }
                // Clear property collection
                if (0 !=
                    _descriptorAndDevicePropertyHandling.ClearDeviceProperties(DevicePropertyDefinitions.ServiceIds.CalibrationData, 1))
                    throw new DataServiceException(UniqueID, "Error clearing calibration data", Name);

                // Read Signatures
                LoadCalibrationData(true);

                // Convert signatures
                ConvertCalibrationParameterToRawCalibrationData();

                // Write new signatures
                if (0 !=
                    _descriptorAndDevicePropertyHandling.WriteDeviceProperties(DevicePropertyDefinitions.ServiceIds.CalibrationData,
                        _calibrationRawData))
                {
                    // At this point the raw collection holds the data read back after clearing,
                    // plus the DeviceProfile value copied from CalibrationParameter.
                    throw new DataServiceException(UniqueID, "Error writing calibration data", Name);
                }
                // Update property collection
                if (0 !=
                    _descriptorAndDevicePropertyHandling.UpdateDeviceProperties(DevicePropertyDefinitions.ServiceIds.CalibrationData))
                {
                    throw new DataServiceException(UniqueID, "Error updating calibration data", Name);
                }
            }
            finally
            {
                //Unlock property collection
                _descriptorAndDevicePropertyHandling.UnlockDeviceProperties(DevicePropertyDefinitions.ServiceIds.CalibrationData);
            }
        }

        /// <summary>
        /// Adds an empty NamedByteData DeviceProfile entry when the raw collection lacks one, so
        /// the profile always has a place to be written; it does nothing without byte-array
        /// support, the same condition under which LoadCalibrationData reads.
        /// </summary>
        protected void Check4SpecialCalibrationParameter(PropertyCollection calibrationRawData)
        {
            if (!SupportsByteArraysOnInterface)
            {
                return;
            }

            if (!calibrationRawData.Contains(DevicePropertyDefinitions.CalibrationDataDefinitions.EntityPropertyName.DeviceProfile))
            {
                calibrationRawData.Add(new Property(DevicePropertyDefinitions.CalibrationDataDefinitions.EntityPropertyName.DeviceProfile, typeof(NamedByteData), new NamedByteData()));
            }
        }

        /// <summary>
        /// Removing before adding leaves exactly one Calib_DeviceProfile entry holding a new empty
        /// NamedByteData, which drops any earlier profile value.
        /// </summary>
        protected void SetDefaultCalibrationParameter()
        {
            CalibrationParameter.Remove("Calib_DeviceProfile");
            CalibrationParameter.Add(new Property("Calib_DeviceProfile", typeof(NamedByteData), new NamedByteData()));
        }

        /// <summary>
        /// Allows to convert component specific calibration parameters to raw calibration parameters.
        /// </summary>
        protected void ConvertCalibrationParameterToRawCalibrationData()
        {
            // Only the DeviceProfile entry is copied from the parameters into the raw collection;
            // other parameters do not reach the raw data here.
            if (!IsCalibrationAvailable)
            {
                return;
            }

            foreach (var calibrationParameter in CalibrationParameter)
            {
                // Byte-array, NamedByteData and DateTime parameters are skipped without byte-array
                // support; Calib_DeviceProfile is NamedByteData, so it is copied only with that
                // support, which is also when Check4SpecialCalibrationParameter guarantees the
                // target entry.
                if (!(SupportsByteArraysOnInterface
                    || (calibrationParameter.Type != typeof(byte[])
                    && calibrationParameter.Type != typeof(NamedByteData)
                    && calibrationParameter.Type != typeof(DateTime))))
                {
                    continue;
                }

                if (calibrationParameter.Name.Equals("Calib_DeviceProfile"))
                {
                    _calibrationRawData[DevicePropertyDefinitions.CalibrationDataDefinitions.EntityPropertyName.DeviceProfile].Value = calibrationParameter.Value;
                }
            }
        }

        /// <summary>
        /// Allows to convert raw calibration parameters to component specific calibration parameters.
        /// </summary>
        protected void ConvertRawCalibrationDataToCalibrationParameter()
        {
            // Resetting the profile first means that a device without a DeviceProfile entry ends
            // up with an empty profile rather than the previous one; other parameters are not
            // reset.
            SetDefaultCalibrationParameter();

            if (!IsCalibrationAvailable)
            {
                return;
            }

            foreach (var property in _calibrationRawData)
            {
                // The device's DeviceProfile entry maps onto Calib_DeviceProfile, other names
                // overwrite a parameter with the same name, and unknown names are added as clones,
                // so the parameters grow to cover every raw entry.
                if (property.Name.Equals(DevicePropertyDefinitions.CalibrationDataDefinitions.EntityPropertyName.DeviceProfile))
                {
                    CalibrationParameter["Calib_DeviceProfile"].Value = property.Value;
                }
                else if (CalibrationParameter.Contains(property.Name))
                {
                    CalibrationParameter[property.Name].Value = property.Value;
                }
                else
                {
                    CalibrationParameter.Add(property.Clone());
                }
            }
        }

        #endregion
    }
}
