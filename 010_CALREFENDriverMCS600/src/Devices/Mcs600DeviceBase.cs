/*
 * Provides the common base for spectrometer devices built on MCS600 or Garmerio frames.
 * CreateDevice opens a FrameScan on a connection string, reads the slot info and EEPROMs, and
 * turns the detected type into a concrete subclass. It then builds that device's children, names
 * it, and assigns the address; the scan is closed on every path. The static CreateChildren, the
 * instance CreateChildrenWithFlashLamp and CreateDigitalChannels fill a measurement unit with
 * modules, lamp, optional multiplexer or armor, and DIO channels, and dispose the parts they
 * created if a step throws. The frame, slot and module-index helpers all resolve through GetModule
 * and return null, 0 or nothing when the expected module type is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Extensions;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Base class for devices on MCS600 or Garmerio frames; the address, frame, slot and module
    /// helpers all quietly do nothing or return defaults when the expected module is absent.
    /// </summary>
    public abstract class Mcs600DeviceBase : SpectrometerDeviceBase
    {
        #region Public methods

        /// <summary>
        /// Re-declared abstract so every concrete device must build its own children. CreateDevice
        /// calls it on the new device before assigning the address.
        /// </summary>
        public abstract override void CreateChildComponents();

        /// <summary>
        /// Defaults to the bare address. Subclasses may override it, as the triple-beam device does
        /// to show two addresses.
        /// </summary>
        [Property("DeviceInfo", "DeviceInfo", "General", "DeviceInfo_Description", IsPersisted = false, IsReadonly = true)]
        public override string DeviceInfo
        {
            get
            {
                return DeviceAddress;
            }
        }

        public virtual bool IsCoronaPlus
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the frame cannot be opened, when slot info or EEPROMs cannot be read,
        /// or when the detected type has no device class below.
        /// </summary>
        public override IDevice CreateDevice(DeviceConnectionType connectionType, string connectionString, bool useAvailableConfigFromDevice)
        {
            DeviceBase device = null;
            string productName = null;

            // The finally block closes the scan on each early null return, on the normal return
            // and on an exception.
            var frameScan = new FrameScan();
            try
            {
                if (!frameScan.Open(connectionString))
                {
                    return null;
                }
                if (!frameScan.ReadSlotInfo())
                {
                    return null; // can't get the basic device information
                }
                if (!frameScan.ReadEeproms())
                {
                    return null; // can't get the basic device information
                }

                // NotAvailable falls back to the 45 NIR device. Any type not listed leaves device
                // null.
                switch (frameScan.GetTypeCoronaPlus())
                {
                    case CoronaPlusType.Reflection45Nir1_9:
                    case CoronaPlusType.ReflectionRemoteNir2_2SB:
                    case CoronaPlusType.Spot_Reflection26_Remote_NIR2_2_SB_ID:
                    case CoronaPlusType.Spot_Reflection26_Remote_NIR2_2_SB_ID_45R:
                    case CoronaPlusType.NotAvailable:
                        device = new CoronaPlus45Device();
                        productName = "Corona Plus Reflection 45 NIR";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisSingleBeam:
                        device = new CoronaPlusRemoteVisSingleBeamADevice();
                        productName = "Corona Plus Reflection Remote VIS SB A";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisDoubleBeam:
                        device = new CoronaPlusRemoteVisDoubleBeamADevice();
                        productName = "Corona Plus Reflection Remote VIS DB A";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisSingleBeamBasexx:
                        device = new CoronaPlusRemoteVisSingleBeamDevice();
                        productName = "Corona Plus Reflection Remote VIS SB";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisDoubleBeamBasexx:
                        device = new CoronaPlusRemoteVisDoubleBeamDevice();
                        productName = "Corona Plus Reflection Remote VIS DB";
                        break;
                    case CoronaPlusType.Spot_Reflection26_Remote_VIS_SB_ID_45R:
                    case CoronaPlusType.Spot_Reflection26_Remote_VIS_SB_ID:
                        device = new CoronaPlusSpotDevice();
                        productName = "Corona Plus Reflection Spot";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisNirSingleBeamBasexx:
                        device = new CoronaPlusVisNirSingleBeamDevice();
                        productName = "Corona Plus Reflection Remote VIS-NIR SB";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisNirDoubleBeamBasexx:
                        device = new CoronaPlusVisNirDoubleBeamDevice();
                        productName = "Corona Plus Reflection Remote VIS-NIR DB";
                        break;
                    // The NIR 2,2 Id types and PelbeVelVisNirTriple set only a product name and
                    // leave the device null, so the method returns null for them.
                    case CoronaPlusType.ReflectionRemoteNir2_2SBId:
                        productName = "Corona Plus Reflection Remote NIR 2,2 SB";
                        break;
                    case CoronaPlusType.ReflectionRemoteNir2_2DBId:
                        productName = "Corona Plus Reflection Remote NIR 2,2 DB";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisNir2_2SBId:
                        device = new CoronaPlusVisNirSingleBeamDevice();
                        productName = "Corona Plus Reflection Remote VIS-NIR 2,2 SB";
                        break;
                    case CoronaPlusType.ReflectionRemoteVisNir2_2DBId:
                        device = new CoronaPlusVisNirDoubleBeamDevice();
                        productName = "Corona Plus Reflection Remote VIS-NIR 2,2 DB";
                        break;
                    case CoronaPlusType.PelbeVelVisNirTriple:
                        productName = "Corona Plus Reflection Remote VIS-NIR DB";
                        break;
                }

                // Order matters: the connection type is set first, then the children are created
                // so frames exist, then the connection string overwrites any default address that
                // CreateChildComponents assigned.
                if (device != null)
                {
                    device.ConnectionType = connectionType;
                    device.CreateChildComponents();
                    device.RenameComposite(productName);
                    device.DeviceAddress = connectionString;
                }

                return device;
            }
            finally
            {
                frameScan.Close();
            }
        }

        #endregion
        #region Public properties
        /// <summary>
        /// Overridden only to attach the property metadata; the value is kept by the base class.
        /// </summary>
        [Property("DeviceAddress", "IP address", "Hardware Settings", "DeviceNameEthernet_Description", IsPersisted = false, EditorType = EditorType.IpConfigurationEditor, SortOrder = 3, MayAffectOtherProperties = true)]
        public override string DeviceAddress
        {
            get
            {
                return base.DeviceAddress;
            }
            set
            {
                base.DeviceAddress = value;
            }
        }

        /// <summary>
        /// Takes the first frame of module (0,0), whether it is an MCS600 or an Garmerio module;
        /// returns an empty string otherwise.
        /// </summary>
        public static string GetDeviceAddress(SpectrometerDeviceBase device)
        {
            var module = device.GetModule(0, 0);
            var mcsModule = module as Mcs600SpectrometerModule;
            if (mcsModule != null)
            {
                var mcsFrame = mcsModule.Frames.FirstOrDefault();
                if (mcsFrame != null)
                {
                    return mcsFrame.IpAddress;
                }
            }
            else
            {
                var garmerioModule = module as GarmerioSpectrometerModule;
                if (garmerioModule != null)
                {
                    var garmerioFrame = garmerioModule.Frames.FirstOrDefault();
                    if (garmerioFrame != null)
                    {
                        return garmerioFrame.IpAddress;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Mirrors GetDeviceAddress. Only the first frame of module (0,0) is updated, and the value
        /// is dropped when there is no such module or frame.
        /// </summary>
        public static void SetDeviceAddress(SpectrometerDeviceBase device, string value)
        {
            var module = device.GetModule(0, 0);
            var mcsModule = module as Mcs600SpectrometerModule;
            if (mcsModule != null)
            {
                var mcsFrame = mcsModule.Frames.FirstOrDefault();
                if (mcsFrame != null)
                {
                    mcsFrame.IpAddress = value;
                }
            }
            else
            {
                var garmerioModule = module as GarmerioSpectrometerModule;
                if (garmerioModule != null)
                {
                    var garmerioFrame = garmerioModule.Frames.FirstOrDefault();
                    if (garmerioFrame != null)
                    {
                        garmerioFrame.IpAddress = value;
                    }
                }
            }
        }

        #endregion
        #region Protected properties

        /// <summary>
        /// Adds the "slotindex" property for the child composables that all children share. A
        /// refresh is flagged only when AppendMcsSlotProperties reports that it changed the list.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            var result = base.UpdateComposableProperties(properties);

            var allChildren = IntersectionOfChildComposables();
            var mcsProperties = new string[]
                {
                      "slotindex"
                };
            if (AppendMcsSlotProperties(result, allChildren, mcsProperties))
                _refreshRequired = true;

            return result;
        }

        /// <summary>
        /// Overridden to attach visible property metadata; the value itself is stored by the base
        /// class.
        /// </summary>
        [Property("StreamIsAcceleratedByHw", "Streaming accelerated", "Hardware Settings", "StreamIsAcceleratedByHw_Description", false, SortOrder = 10006, IsVisible = true)]
        public override bool StreamIsAcceleratedByHw
        {
            get
            {
                return base.StreamIsAcceleratedByHw;
            }
            set
            {
                base.StreamIsAcceleratedByHw = value;
            }
        }

        #endregion
        /// <summary>
        /// Address change and address scanning are enabled, and slot properties are hidden by
        /// default. CreateDevice later replaces ConnectionType with the type passed in.
        /// </summary>
        protected Mcs600DeviceBase()
        {
            _canChangeDeviceAddress = true;
            _canScanForDeviceAddress = true;
            _showSlotProperties = false;
            ConnectionType = DeviceConnectionType.Mpi4; // Mcs600 uses MPI4 although it is using its own ethernet protocol
        }
        #region Public methods

        /// <summary>
        /// Looks among the scanned MCS600 interfaces for the one matching the current address and
        /// writes the new IP to that hardware. The local DeviceAddress is updated only after
        /// ModifyIP; when no matching interface is found, nothing changes.
        /// </summary>
        public override void ChangeDeviceAddress(string newIpAddress)
        {
            var availableDevices = HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true);
            var ethDevice = GetDeviceToModify(availableDevices, DeviceAddress, newIpAddress);
            if (ethDevice == null) return;

            ethDevice.DeviceIPAddress = newIpAddress;
            HardwareAutoScan.ModifyIP(ethDevice);

            DeviceAddress = newIpAddress;
        }

        /// <summary>
        /// Lists the IP of each MCS600 interface found; the array is empty when the scan finds
        /// none.
        /// </summary>
        public override string[] GetAvailableDeviceAdresses()
        {
            return HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress).ToArray();
        }
        #endregion
        #region Public static methods
        /// <summary>
        /// Armor mode replaces the lamp: with internalMaximumReferenceByArmor, no MCS600 lamp is
        /// created even when createLamp is set. The armor is built from its own DIO pair.
        /// </summary>
        public static void CreateChildren(ISpectrometerDevice device, ISpectralMeasurementUnit unit, ModulesDescriptorType modulesDescriptorType, bool internalMaximumReferenceSupport, bool slot0Vis, bool isCoronaPlus, bool isTransmission, bool hasShutter, bool internalMaximumReferenceByArmor, bool isGarmerioSS, bool createLamp, bool createDio, bool isLampAlwaysOn)
        {
            // Only the two Garmerio single-beam descriptors count as Garmerio here; every other
            // descriptor, including Garmerio VIS-NIR 119, takes the MCS600 path and is cast to
            // Mcs600SpectrometerModule.
            var isGarmerio = modulesDescriptorType == ModulesDescriptorType.GarmerioPelbeVelSingleBeamNir118 || modulesDescriptorType == ModulesDescriptorType.GarmerioPelbeVelSingleBeamVisNir119;
            Mcs600SpectrometerFrame mcsModeFrame = null;
            GarmerioSpectrometerFrame garmerioModeFrame = null;
            Mcs600SpectrometerContinuousLamp mcsLamp = null;
            GarmerioSpectrometerContinuousLamp garmerioLamp = null;
            var multiplexers = new List<ISpectralMultiplexerControl>();
            var lamps = new List<ILampControl>();
            try
            {
                // A null result becomes a ComposableException naming the descriptor, before any
                // frame or lamp exists.
                var modules = Mcs600ComposableHelper.CreateMcs600Modules(modulesDescriptorType, internalMaximumReferenceSupport, slot0Vis);
                if (modules == null)
                {
                    throw new ComposableException(string.Format("Can not create spectrometer modules for {0}".Localize(), modulesDescriptorType));
                }
                if (isGarmerio)
                {
                    // The first frame of the sample module carries the lamp; Garmerio frames get
                    // neither a multiplexer nor DIO here.
                    garmerioModeFrame = ((GarmerioSpectrometerModule)modules.SampleModule).Frames[0];
                    if (createLamp)
                    {
                        garmerioLamp = (GarmerioSpectrometerContinuousLamp)Mcs600ComposableHelper.CreateContinuousLamp(garmerioModeFrame);
                        garmerioLamp.LampHasShutter = hasShutter;
                        garmerioLamp.InitOpensMeasuringbeam = !garmerioLamp.LampHasShutter; // init remote: open if no shutter is fitted
                        lamps.Add(garmerioLamp);
                    }
                }
                else
                {
                    // This frame is reused below for the lamp, the multiplexer or armor, and the
                    // DIO channels.
                    mcsModeFrame = ((Mcs600SpectrometerModule)modules.SampleModule).Frames[0];
                    if (createLamp && !internalMaximumReferenceByArmor)
                    {
                        mcsLamp = (Mcs600SpectrometerContinuousLamp)Mcs600ComposableHelper.CreateContinuousLamp(mcsModeFrame);
                        mcsLamp.LampHasShutter = hasShutter;
                        mcsLamp.InitOpensMeasuringbeam = !mcsLamp.LampHasShutter; // init remote: open if no shutter is fitted
                        lamps.Add(mcsLamp);
                    }

                    if (internalMaximumReferenceSupport)
                    {
                        ISpectralMultiplexerControl internalMaxRefElement;
                        if (internalMaximumReferenceByArmor)
                        {
                            IDigitalInputChannel dI;
                            IDigitalOutputChannel dO;
                            // The armor's DIO is always created with isCoronaPlus false, giving a
                            // 5-bit input and a 7-bit output. Both channels are linked to the
                            // device at once, which is why the later DIO step skips armor mode.
                            CreateDigitalChannels(mcsModeFrame, false, out dI, out dO);
                            internalMaxRefElement = Mcs600ComposableHelper.CreateArmor(dI, dO);
                            if (dI != null) device.AddLink(dI);
                            if (dO != null) device.AddLink(dO);
                        }
                        else
                        {
                            internalMaxRefElement = Mcs600ComposableHelper.CreateMultiplexer(mcsModeFrame);
                            var multiplexerMcs = internalMaxRefElement as Mcs600SpectrometerMultiplexer;
                            // The multiplexer takes the lamp's slot. When no MCS600 lamp was
                            // created, it keeps whatever slot CreateMultiplexer gave it.
                            if (multiplexerMcs != null && mcsLamp != null)
                            {
                                multiplexerMcs.SlotIndex = mcsLamp.SlotIndex;
                            }
                        }
                        multiplexers.Add(internalMaxRefElement);
                    }
                }

                unit.VerifyDeltaTemperature = false; //No thermometers available.

                // The factory wires the unit to the modules, lamps and multiplexers gathered
                // above; any of those lists may be empty.
                DriverComposableFactory.CreateSpectralMeasurementChannel(unit, modules, lamps, multiplexers, internalMaximumReferenceSupport, isTransmission, isGarmerioSS, isLampAlwaysOn, false);
            }
            catch (Exception)
            {
                // Disposes the frame and lamp created so far, then rethrows the original
                // exception.
                if (mcsModeFrame != null)
                    mcsModeFrame.Dispose();
                if (garmerioModeFrame != null)
                    garmerioModeFrame.Dispose();
                if (mcsLamp != null)
                    mcsLamp.Dispose();
                if (garmerioLamp != null)
                    garmerioLamp.Dispose();
                throw;
            }

            // DIO channels are created at most once: armor mode has already added them, and
            // Garmerio frames have none (mcsModeFrame is null there).
            if (!internalMaximumReferenceByArmor & createDio && !isGarmerio)
            {
                IDigitalInputChannel dI;
                IDigitalOutputChannel dO;
                // Example: the triple-beam device passes armor false, createDio true and a
                // non-Garmerio descriptor, so it reaches this point with isCoronaPlus true and
                // gets 4-bit input and output arrays.
                CreateDigitalChannels(mcsModeFrame, isCoronaPlus, out dI, out dO);
                if (dI != null) device.AddLink(dI);
                if (dO != null) device.AddLink(dO);
            }
        }

        /// <summary>
        /// Same as CreateChildren but with a flash lamp, with no multiplexer or internal reference,
        /// and with slot0Vis set to true; throws for the two Garmerio single-beam descriptors.
        /// </summary>
        protected void CreateChildrenWithFlashLamp(ISpectralMeasurementUnit unit, ModulesDescriptorType modulesDescriptorType, bool isTransmission, bool createLamp, bool createDio, bool isLampAlwaysOn)
        {
            // The check runs before anything is created, so the throw leaves nothing to dispose.
            if (modulesDescriptorType == ModulesDescriptorType.GarmerioPelbeVelSingleBeamNir118 || modulesDescriptorType == ModulesDescriptorType.GarmerioPelbeVelSingleBeamVisNir119)
            {
                throw new NotSupportedException("PelbeVel hardware does not support flash lamps");
            }

            Mcs600SpectrometerFrame mcsModeFrame = null;
            Mcs600SpectrometerFlashLamp mcsLamp = null;
            var multiplexers = new List<ISpectralMultiplexerControl>();
            var lamps = new List<ILampControl>();
            try
            {
                // No internal maximum reference, and slot0Vis is set to true.
                var modules = Mcs600ComposableHelper.CreateMcs600Modules(modulesDescriptorType, false, true);
                if (modules == null)
                {
                    throw new ComposableException(string.Format("Can not create spectrometer modules for {0}".Localize(), modulesDescriptorType));
                }

                mcsModeFrame = ((Mcs600SpectrometerModule)modules.SampleModule).Frames[0];
                if (createLamp)
                {
                    mcsLamp = (Mcs600SpectrometerFlashLamp)Mcs600ComposableHelper.CreateFlashLamp(mcsModeFrame);
                    lamps.Add(mcsLamp);
                }

                DriverComposableFactory.CreateSpectralMeasurementChannel(unit, modules, lamps, multiplexers, false, isTransmission, false, isLampAlwaysOn, false);
            }
            catch (Exception)
            {
                if (mcsModeFrame != null)
                    mcsModeFrame.Dispose();
                if (mcsLamp != null)
                    mcsLamp.Dispose();
                throw;
            }

            // The two settings are hidden on this device's own property list because a flash-lamp
            // setup has no multiplexer and no beam switching.
            var propertiesToHide = ((IComposable)this).ComposableProperties;

            ComposableBase.ShowConfigurationProperty(propertiesToHide, "DeviceSwitchingTimeMs", false);//No multiplexer
            ComposableBase.ShowConfigurationProperty(propertiesToHide, "DefaultMeasuringBeamState", false);

            // Unlike CreateChildren, the channels are linked to this device rather than to a
            // passed-in device, and always with non-CoronaPlus bit lengths: 5 in, 7 out.
            if (createDio)
            {
                IDigitalInputChannel dI;
                IDigitalOutputChannel dO;
                CreateDigitalChannels(mcsModeFrame, false, out dI, out dO);
                if (dI != null) AddLink(dI);
                if (dO != null) AddLink(dO);
            }
        }

        /// <summary>
        /// Both outputs are null when the frame is null. They are assigned only after both channels
        /// have been created and sized: 4 and 4 bits for CoronaPlus, otherwise 5 in and 7 out. If a
        /// step throws, any channel already created is disposed and the exception is rethrown.
        /// </summary>
        protected static void CreateDigitalChannels(Mcs600SpectrometerFrame frame, bool isCoronaPlus, out IDigitalInputChannel dI, out IDigitalOutputChannel dO)
        {
            Mcs600SpectrometerDigIn dIn = null;
            Mcs600SpectrometerDigOut dOut = null;
            dI = null;
            dO = null;

            if (frame == null) return;

            try
            {
                dIn = Mcs600ComposableHelper.CreateDigitalInputChannel(frame) as Mcs600SpectrometerDigIn;
                dIn.BitArrayLength = isCoronaPlus ? 4u : 5u;

                dOut = Mcs600ComposableHelper.CreateDigitalOutputChannel(frame) as Mcs600SpectrometerDigOut;
                dOut.BitArrayLength = isCoronaPlus ? 4u : 7u;

                dI = dIn;
                dO = dOut;
            }
            catch (Exception)
            {
                if (dIn != null)
                    dIn.Dispose();
                if (dOut != null)
                    dOut.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Calls Reset and then reports success with a localized message; an exception from Reset
        /// propagates instead.
        /// </summary>
        [ComposableAction("ResetConnections", "://L/SReset connection", "://L/SReset connection to hardware", IsServiceModeOnly = false)]
        public ComposableActionResult ResetConnectionToHw()
        {
            Reset();
            return new ComposableActionResult(true, "Connection reset successfully.".Localize());
        }
        #endregion
        #region Public properties

        /// <summary>
        /// Returns null when module (0,0) is a Garmerio module or is absent.
        /// </summary>
        public Mcs600SpectrometerFrame GetFrame()
        {
            var module = GetModule(0, 0) as Mcs600SpectrometerModule;
            if (module == null)
            {
                return null;
            }
            return module.Frames.FirstOrDefault();
        }

        public Mcs600SpectrometerFrame GetFrame(SpectralMeasurementChannelType spectralType)
        {
            return GetFrame(this, spectralType);
        }
        #endregion
        #region Public static properties

        /// <summary>
        /// Looks up the module by channel type with 0 as the second argument, and returns the first
        /// frame or null. The triple-beam address properties depend on this for the Db and
        /// Transmission channels.
        /// </summary>
        public static Mcs600SpectrometerFrame GetFrame(SpectrometerDeviceBase device, SpectralMeasurementChannelType spectralType)
        {
            var module = device.GetModule(spectralType, 0) as Mcs600SpectrometerModule;
            if (module == null)
            {
                return null;
            }
            return module.Frames.FirstOrDefault();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// A missing module or one that is not an ISlot yields 0, which callers cannot tell apart
        /// from a real slot 0.
        /// </summary>
        protected uint GetSlotIndex(int index)
        {
            var slot = GetModule(index, 0) as ISlot;
            if (slot == null)
            {
                return 0;
            }
            return slot.SlotIndex;
        }

        protected uint GetSlotIndex(SpectralRange spectralRange, SpectralMeasurementChannelType spectralType)
        {
            var slot = GetModule(spectralType, spectralRange) as ISlot;
            if (slot == null)
            {
                return 0;
            }
            return slot.SlotIndex;
        }

        /// <summary>
        /// Returns before touching the spectrum source when no slot module is found. Otherwise it
        /// writes the slot index, the module's spectral range, and the spectral type of spectrum
        /// source index, in that order.
        /// </summary>
        protected void SetSlotIndex(int index, uint slotIndex, SpectralRange range, SpectralMeasurementChannelType spectralType)
        {
            var slot = GetModule(spectralType, range) as ISlot;
            if (slot == null)
            {
                return;
            }
            slot.SlotIndex = slotIndex;
            var mod = slot as ISpectralModule;
            mod.SpectralRange = range;
            GetSpectrumSource(index, 0).SpectralType = spectralType;
        }

        /// <summary>
        /// Sets only the slot index; the range and the spectrum source are left unchanged.
        /// </summary>
        protected void SetSlotIndex(uint slotIndex, SpectralRange spectralRange, SpectralMeasurementChannelType spectralType)
        {
            var slot = GetModule(spectralType, spectralRange) as ISlot;
            if (slot == null)
            {
                return;
            }
            slot.SlotIndex = slotIndex;
        }

        /// <summary>
        /// Returns 0 when module index is not an MCS600 module.
        /// </summary>
        protected uint GetModuleIndex(int index)
        {
            var module = GetModule(index, 0) as Mcs600SpectrometerModule;
            if (module == null)
            {
                return 0;
            }
            return module.ModuleIndex;
        }

        protected uint GetModuleIndex(SpectralMeasurementChannelType spectralType, SpectralRange spectralRange)
        {
            var module = GetModule(spectralType, spectralRange) as Mcs600SpectrometerModule;
            if (module == null)
            {
                return 0;
            }
            return module.ModuleIndex;
        }

        /// <summary>
        /// The value is ignored when module index is not an MCS600 module.
        /// </summary>
        protected void SetModuleIndex(int index, uint moduleIndex)
        {
            var module = GetModule(index, 0) as Mcs600SpectrometerModule;
            if (module == null)
            {
                return;
            }
            module.ModuleIndex = moduleIndex;
        }

        protected void SetModuleIndex(SpectralMeasurementChannelType spectralType, SpectralRange spectralRange, uint moduleIndex)
        {
            var module = GetModule(spectralType, spectralRange) as Mcs600SpectrometerModule;
            if (module == null)
            {
                return;
            }
            module.ModuleIndex = moduleIndex;
        }

        /// <summary>
        /// Writes the frame's hardware info into the "Interface" section; the ini file is left
        /// untouched when module (0,0) has no MCS600 frame.
        /// </summary>
        public override void GetFrameInterfaceInfo(IIniFileWrapper ini)
        {
            var frame = GetFrame();
            if (frame == null)
            {
                return;
            }
            string iniSection = "Interface";
            frame.WriteHardwareInfoToIni(ini, iniSection);
        }

        #endregion
    }
}
