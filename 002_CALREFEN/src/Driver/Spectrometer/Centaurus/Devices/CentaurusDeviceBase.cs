/*
 * Builds and operates the measurement hardware of a CentaurusDeviceBase-derived spectrometer. The
 * static PopulateMeasurementUnit overloads take CentaurusCreationFlags and use
 * DriverComposableFactory to create, in order, the spectrometer frame and modules, lamp controls,
 * multiplexers, the measuring channel and optional digital I/O. If any step fails they dispose
 * what they built and rethrow. The static service routines RemoveWavelengthFrom3SOnHw and
 * CreateWavelengthDriftResult (wrapped by CheckWavelengthDrift) loosen certificate and profile
 * checks, call Init, change calibration data or measure references, and write their result files
 * into a zip. A finally block always restores the two settings and calls DeInit. The instance
 * members resolve frames and interfaces through module lookups and expose the service actions.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.DeviceHandling;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Extensions;
using CALREFEN.IO.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace - for historical reasons
namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Abstract base for these devices; the frame lookups below need module 0 (or the module for a
    /// channel type) to be a CenSpectrometerModule, and return null otherwise.
    /// </summary>
    public abstract class CentaurusDeviceBase : SpectrometerDeviceBase
    {
        /// <summary>
        /// The override only forwards to the base property, so the Property attribute can show it
        /// under "Hardware Settings" with sort order 10006.
        /// </summary>
        [Property("StreamIsAcceleratedByHw", "Streaming accelerated", "Hardware Settings", "StreamIsAcceleratedByHw_Description", false, SortOrder = 10006, IsVisible = true)]
        public override bool StreamIsAcceleratedByHw
        {
            get => base.StreamIsAcceleratedByHw;
            set => base.StreamIsAcceleratedByHw = value;
        }

        /// <summary>
        /// Delegates creation to the device scanner, which resolves the device from the connection
        /// type and connection string.
        /// </summary>
        public override IDevice CreateDevice(DeviceConnectionType connectionType, string connectionString, bool useAvailableConfigFromDevice)
            => DeviceScanner.GetCentaurusDevice(connectionType, connectionString, true);

        /// <summary>
        /// The frame is passed by ref: a null frame is created here from flags.ConnectionType, and
        /// on success the ref holds the sample module's frame, so callers can reuse it (see the
        /// overload below). On failure every object built so far is disposed, the ref is set to
        /// null and the exception is rethrown.
        /// </summary>
        public static void PopulateMeasurementUnit(ISpectralMeasurementUnit unit, ModulesDescriptorType modulesDescriptorType, 
            ref CenSpectrometerFrame spectrometerFrame, CentaurusCreationFlags flags)
        {
            // These locals start as null so the catch block can dispose whatever was created
            // before a failure, using null-conditional calls.
            CenSpectrometerInterfaceBase connection = null;
            CenFrameBase muxLampFrame = null;
            CenFrameBase muxFrame = null;
            CenFrameBase muxSpareFrame = null;
            CenLampFrame lampFrame = null;
            CenSpectrometerMultiplexerBase multiplexerStandard = null;
            CenSpectrometerMultiplexerBase multiplexerSpare = null;
            ISpectralContinuousLampControl lampControl = null;
            ISpectralContinuousLampControl lampControlSpare = null;

            // Both lists are handed to CreateSpectralMeasurementChannel at the end; an empty list
            // means no lamp or multiplexer of that kind.
            var multiplexerList = new List<ISpectralMultiplexerControl>();
            var lampControlList = new List<ILampControl>();
            try
            {
                // A caller-supplied frame is reused as it is; only a null frame makes this method
                // build a new frame with its interface.
                if (spectrometerFrame == null)
                    spectrometerFrame = DriverComposableFactory.CreateCentaurusFrameWithInterface(flags.ConnectionType);
                // Module creation depends on the flags (internal maximum reference, HasA10,
                // Mcs732, IsLcs); a null result becomes a ComposableException, which lands in the
                // catch cleanup.
                ModulesDescriptor modules = DriverComposableFactory.CreateCentaurusModules(spectrometerFrame,
                    modulesDescriptorType, flags.InternalMaximumReferenceSupport, flags.HasA10, flags.Mcs732, flags.IsLcs);
                if (modules == null)
                    throw new ComposableException(string.Format("Can not create spectrometer modules for {0}".Localize(), modulesDescriptorType));
                // The frame is reassigned from the sample module, so the ref parameter always ends
                // up holding the frame the modules actually use, even if it differs from the one
                // passed in.
                spectrometerFrame = ((CenSpectrometerModule)modules.SampleModule).Frame as CenSpectrometerFrame;

                // The lamp branches below are tested in a fixed order (SupportsExternLamp,
                // IsAuraHandheld, HasA10 or IsCombinedMuxLamp, HasClh711, otherwise standard), so
                // when several flags are set only the first match creates a lamp.
                connection = spectrometerFrame.Interface as CenSpectrometerInterfaceBase;

                // lamp control(s)
                if (flags.SupportsExternLamp)
                {
                    // external lamp-mux
                    lampControl = DriverComposableFactory.CreateContinuousLampExtern(spectrometerFrame);
                    // The external lamp takes the spectrometer frame, unlike the other lamps,
                    // which are built from the interface connection.
                    lampControlList.Add(lampControl);
                }
                else if (flags.IsAuraHandheld)
                {
                    // Aura handheld
                    var lamp = DriverComposableFactory.CreateContinuousLampAuraHandheld(connection);
                    lamp.Index = 1; // create special lamp
                    lampControl = lamp;
                    muxLampFrame = lamp.Frame as CenCombinedLampMuxFrame;
                    lampControlList.Add(lampControl);
                }
                else if (flags.HasA10 || flags.IsCombinedMuxLamp)
                {
                    // create a combined lamp- and mux-control
                    var lamp = DriverComposableFactory.CreateContinuousLampA10(connection);
                    lamp.Index = 1; // create special lamp
                    // Only the combined lamp gets UseLED; it comes straight from
                    // flags.UseLedOfCombinedMuxLamp.
                    lamp.UseLED = flags.UseLedOfCombinedMuxLamp;    
                    // A combined mux lamp without HasA10 gets its type switched to CLH; with
                    // HasA10 the factory's type is kept.
                    if (!flags.HasA10)
                        lamp.Type = SpectralContinuousLampBase.LampTypeContinousCen.CLH;
                    lampControl = lamp;
                    muxLampFrame = lamp.Frame as CenCombinedLampMuxFrame;
                    lampControlList.Add(lampControl);
                }
                else if (flags.HasClh711)
                {
                    // This lamp keeps its frame in lampFrame, not muxLampFrame, so the combined
                    // multiplexer branch below does not see it.
                    CenSpectrometerContinuousLampClh711 lamp = DriverComposableFactory.CreateContinuousLampClh711(connection);
                    lamp.Index = 1;
                    lamp.Type = SpectralContinuousLampBase.LampTypeContinousCLH711.CLH;
                    lampControl = lamp;
                    lampFrame = lamp.Frame as CenLampFrame;
                    lampControlList.Add(lampControl);
                }
                else
                {
                    // else create standard continuous lamp(s)
                    if (flags.IsLcs)
                    {
                        // no lamp control will be created! 
                    }
                    else
                    {
                        // create standard lamp
                        var lamp = DriverComposableFactory.CreateContinuousLampIntern(connection);
                        lamp.Index = 1;
                        lampControl = lamp;
                        lampFrame = lamp.Frame as CenLampFrame;
                        lampControlList.Add(lampControl);

                        // usually a continuous lamp for non-mux devices would not have a frame 
                        // so the initial lamp will also be used for the spare lamp
                        if (flags.TiltMirror)
                        {
                            // The appendices " Default" and " Spare" tell the two lamps apart,
                            // since both get the same generic name otherwise.
                            lampControl.GenericNameAppendix = " Default";

                            // The spare lamp is built on the first lamp's frame instead of the
                            // connection, so both lamps share one frame; its index is 2.
                            var lampSpare = DriverComposableFactory.CreateContinuousLampIntern(lampFrame);
                            lampSpare.Index = 2;
                            lampControlSpare = lampSpare;
                            lampControlSpare.GenericNameAppendix = " Spare";
                            lampControlList.Add(lampControlSpare);
                        }
                    }
                }

                // Only the primary lamp gets InitOpensMeasuringbeam; the spare lamp from the tilt
                // mirror branch keeps its default.
                if (lampControl != null && flags.IsLampAlwaysOn)
                    lampControl.InitOpensMeasuringbeam = true;

                // multiplexer
                if (flags.HasA10 || flags.IsCombinedMuxLamp)
                {
                    // one multiplexer with combined frame
                    multiplexerStandard = DriverComposableFactory.CreateA10Multiplexer(muxLampFrame, connection, 1);
                    // In this branch the combined multiplexer is built on muxLampFrame, which is
                    // still null when the lamp came from the Clh711, standard or LCS branches; the
                    // null check further down covers that case.
                    multiplexerStandard.MuxCanDark = true;

                    // DefaultChannels maps each operation behaviour to a channel number; for
                    // example, with HasA10, MaximumReferenceMeasurementBehaviour selects channel 3
                    // and MinimumReferenceMeasurementBehaviour channel 1.
                    multiplexerStandard.DefaultChannels = new Dictionary<CALREFEN.Common.Constants.SpectralOperationBehavior, uint>();
                    if (flags.HasA10)
                    {
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, 3);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, 1);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.InternalReferenceDynamic, 4);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, 2);
                    }
                    else
                    {
                        // Without HasA10, MaximumReferenceMeasurementBehaviour and
                        // InternalReferenceDynamic share channel 6.
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, 6);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, 3);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.InternalReferenceDynamic, 6);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, 5);
                    }

                    if (muxLampFrame == null)   // frame may be created by the multiplexer
                        muxLampFrame = multiplexerStandard.Frame as CenFrameBase;
                    // Only one multiplexer is added in this branch, and no spare multiplexer is
                    // created.
                    multiplexerList.Add(multiplexerStandard);
                }
                else if (flags.InternalMaximumReferenceSupport)
                {
                    // internal maximum reference is supported
                    if (flags.TiltMirror && !flags.HasA10) // revolver multiplexer for tilt-mirror models without A10
                    {
                        // The last argument is 1 with HasOssMotor and 3 without, and the name
                        // appendix follows the same flag, so the names match the chosen setting.
                        multiplexerStandard = DriverComposableFactory.CreateRevolverMultiplexer(connection, flags.HasOssMotor, flags.HasOssMotor ? 1u : 3);
                        ((IComposable)multiplexerStandard).GenericNameAppendix = flags.HasOssMotor ? " Reference D0" : " Reference D6";
                        // Each revolver gets its own behaviour-to-channel table; here,
                        // MaximumReferenceMeasurementBehaviourIntern selects channel 1 on the
                        // standard revolver and channel 2 on the spare revolver.
                        multiplexerStandard.DefaultChannels = new Dictionary<CALREFEN.Common.Constants.SpectralOperationBehavior, uint>();
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, 2);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, 2);
                        multiplexerStandard.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, 1);
                        // The standard revolver's frame is kept, because with HasOssMotor the
                        // spare revolver is relinked onto it below.
                        muxFrame = multiplexerStandard.Frame as CenFrameBase;
                        multiplexerList.Add(multiplexerStandard);

                        // The spare revolver uses 1 with HasOssMotor and 2 without, matching its "
                        // D0" or " D5" appendix.
                        multiplexerSpare = DriverComposableFactory.CreateRevolverMultiplexer(connection, flags.HasOssMotor, flags.HasOssMotor ? 1u : 2);

                        ((IComposable)multiplexerSpare).GenericNameAppendix = flags.HasOssMotor ? " Tilt mirror D0" : " Tilt mirror D5";
                        multiplexerSpare.DefaultChannels = new Dictionary<CALREFEN.Common.Constants.SpectralOperationBehavior, uint>();
                        multiplexerSpare.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, 2);
                        multiplexerSpare.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, 1);
                        multiplexerSpare.DefaultChannels.Add(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, 2);
                        // Only the spare revolver gets MuxCanDark in this branch; the standard
                        // revolver keeps its default.
                        multiplexerSpare.MuxCanDark = true;

                        muxSpareFrame = multiplexerSpare.Frame as CenFrameBase; // no frame (=> need another one)

                        // With HasOssMotor the spare revolver becomes index 2 and its frame link
                        // is replaced by the standard revolver's frame, so both revolvers run
                        // through one frame.
                        if (flags.HasOssMotor)
                        {
                            // the tilt mirror is not necessary here: that's why revolver with only one o-value makes no sense,
                            // we use the revovler as second multiplexer standard:
                            multiplexerSpare.Index = 2;
                            ((IComposable)multiplexerSpare).ReplaceLink(muxSpareFrame, muxFrame);
                        }

                        // The spare revolver is added in both cases; HasOssMotor only changes its
                        // index and frame link.
                        multiplexerList.Add(multiplexerSpare);
                    }
                    else
                    {
                        // one revolver for standard:
                        multiplexerStandard = DriverComposableFactory.CreateRevolverMultiplexer(connection, flags.HasOssMotor, flags.HasOssMotor ? 5u : 1);
                        // Without tilt mirror support, this single revolver handles the internal
                        // maximum reference and can dark; with neither this branch nor the
                        // combined branch, no multiplexer is created.
                        multiplexerStandard.MuxCanDark = true;
                        muxFrame = multiplexerStandard.Frame as CenFrameBase;
                        multiplexerList.Add(multiplexerStandard);
                    }
                }

                // create measuring channel 
                DriverComposableFactory.CreateSpectralMeasurementChannel(unit, modules, 
                    lampControlList, multiplexerList, 
                    flags.InternalMaximumReferenceSupport, flags.IsTransmission, flags.IsGarmerioSS, flags.IsLampAlwaysOn, flags.HasA10);
            }
            catch (Exception)
            {
                // Cleanup runs in a fixed order: the connection, then all frames, then the lamp
                // and multiplexer composables; setting the ref frame to null keeps a caller from
                // holding a disposed frame.
                connection?.Dispose();

                muxFrame?.Dispose();
                muxSpareFrame?.Dispose();
                lampFrame?.Dispose();
                muxLampFrame?.Dispose();
                spectrometerFrame?.Dispose();
                spectrometerFrame = null;

                lampControl?.Dispose();
                lampControlSpare?.Dispose();
                multiplexerStandard?.Dispose();
                multiplexerSpare?.Dispose();
                // The original exception is rethrown with its stack trace, after cleanup.
                throw;
            }
        }

        /// <summary>
        /// Device-level entry point: it fills the first spectral measurement unit of the device and
        /// then adds digital I/O on the same frame if flags.UseDio is set.
        /// </summary>
        public static void PopulateMeasurementUnit(ISpectrometerDevice dev, ModulesDescriptorType modulesDescriptorType, CentaurusCreationFlags flags)
        {
            // A device without an ISpectralMeasurementUnit is left unchanged, and no digital
            // channels are added either.
            var unit = dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            if (unit == null)
                return;

            // Passing null makes the inner overload create the frame; after the call the variable
            // holds the frame the modules use, which the digital channels need.
            CenSpectrometerFrame spectrometerFrame = null; 
            PopulateMeasurementUnit(unit, modulesDescriptorType, ref spectrometerFrame, flags);

            if (flags.UseDio)
                CreateDigitalChannels(dev, spectrometerFrame, flags.SeparateDioBoard, flags.ForcedDioLength, flags.IsAuraHandheld);
        }
        
        /// <summary>
        /// Adds a digital input channel and, unless inputOnly is set, a digital output channel,
        /// both on the given frame and linked to the device; if anything fails, any channel created
        /// here is disposed and the exception rethrown.
        /// </summary>
        protected static void CreateDigitalChannels(ISpectrometerDevice dev, CenSpectrometerFrame frame, bool separateBoard, uint forcedDioLength, bool inputOnly)
        {
            CenSpectrometerDigIn dioLink = null;
            CenSpectrometerDigOut dioOutLink = null;

            // Width rule: 4 bits for a separate board, 2 otherwise, and any nonzero
            // forcedDioLength overrides both; for example, forcedDioLength 8 gives 8, while 0 with
            // separateBoard gives 4.
            uint bitArrayLength = separateBoard ? 4u : 2u;
            if (forcedDioLength > 0u)
                bitArrayLength = forcedDioLength;

            try
            {
                dioLink = DriverComposableFactory.CreateDigitalInputChannel(frame) as CenSpectrometerDigIn;
                dioLink.BitArrayLength = bitArrayLength;
                // Channel index is 2 on a separate board and 1 otherwise; input and output
                // channels use the same index.
                dioLink.Index = (uint)(separateBoard ? 2 : 1);
                // The input channel is linked before the output channel is created, so if the
                // output creation fails the disposed input is already linked to the device.
                dev.AddLink(dioLink, false);

                // With IsAuraHandheld passed as inputOnly by the caller above, such devices get no
                // output channel.
                if (!inputOnly)
                {
                    dioOutLink = DriverComposableFactory.CreateDigitalOutputChannel(frame) as CenSpectrometerDigOut;
                    dioOutLink.BitArrayLength = bitArrayLength;
                    dioOutLink.Index = (uint)(separateBoard ? 2 : 1);
                    dev.AddLink(dioOutLink, false);
                }
            }
            catch (Exception)
            {
                // Disposal uses null-conditional calls because the as-casts yield null when the
                // factory returns another type.
                dioLink?.Dispose();

                dioOutLink?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Looks only at module 0; if that is not a CenSpectrometerModule, or its frame is not a
        /// CenSpectrometerFrame, the result is null.
        /// </summary>
        private CenSpectrometerFrame GetFrame()
        {
            if (!(GetModule(0) is CenSpectrometerModule orig))
                return null;
            return orig.Frame as CenSpectrometerFrame;
        }

        /// <summary>
        /// Static access to the private lookup, for callers that only hold a CentaurusDeviceBase
        /// reference.
        /// </summary>
        public static CenSpectrometerFrame GetFrame(CentaurusDeviceBase dev)
            => dev.GetFrame();

        /// <summary>
        /// Same lookup, but selected by channel type; a missing module or the wrong module type
        /// gives null instead of an exception.
        /// </summary>
        public CenSpectrometerFrame GetFrame(CALREFEN.Common.Constants.SpectralMeasurementChannelType spectralType)
            => (GetModule(spectralType) as CenSpectrometerModule)?.Frame as CenSpectrometerFrame;

        /// <summary>
        /// Returns null when module 0 has no usable frame.
        /// </summary>
        public ICenInterface GetInterfaceConnection()
            => GetFrame()?.Interface;

        /// <summary>
        /// The Calib_DeviceProfile property is shown only when the device is initialized and
        /// DeviceProfile holds data; the visibility is set before the base refresh runs.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            ComposableBase.ShowConfigurationProperty(((IComposable)this).ComposableProperties, "Calib_DeviceProfile", IsInitialized && CALREFEN.Common.Data.NamedByteData.HasData(DeviceProfile));
            return base.RefreshConfigurationProperties();
        }

        /// <summary>
        /// Starts from the base property list and then runs AppendMcsSlotProperties over the child
        /// composables.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            var temp = base.UpdateComposableProperties(properties);
            // The intersection keeps only the composables shared by all children, so slot
            // properties are appended just for those.
            var children = IntersectionOfChildComposables();
            // A true result from AppendMcsSlotProperties sets _refreshRequired.
            if (AppendMcsSlotProperties(temp, children, new[] { "index" }))
                _refreshRequired = true;
            return temp;
        }

        /// <summary>
        /// Returns an empty array instead of null when the supported connection composable is
        /// missing or does not implement IDeviceAddressHandling (the as-cast yields null in both
        /// cases).
        /// </summary>
        public override string[] GetAvailableDeviceAdresses()
        {
            var conn = GetSupportedConnectionComposable() as IDeviceAddressHandling;
            if (conn != null)
                return conn.GetAvailableDeviceAdresses(); 
            return Array.Empty<string>();
        }

        /// <summary>
        /// Writes nothing when module 0 has no CenSpectrometerFrame; otherwise the frame writes its
        /// hardware info into the ini.
        /// </summary>
        public override void GetFrameInterfaceInfo(CALREFEN.Common.IIniFileWrapper ini)
        {
            var frame = GetFrame();

            // Frame present?
            if (frame == null)
                return;

            // All frame hardware info goes into the single ini category "Interface".
            const string cat = "Interface";
            frame.WriteHardwareInfoToIni(ini, cat);
        }
        
        /// <summary>
        /// For each module with general compensation data, the wavelength column of the stored data
        /// is replaced by pixel indices 0, 1, 2, ..., the data arrays are reversed when needed, and
        /// the result is written back. Old and new copies are zipped into the device data dir.
        /// </summary>
        public static ComposableActionResult RemoveWavelengthFrom3SOnHw(ISpectrometerDevice device)
        {
            var caption = "Remove wavelength from 3S compensation on hardware".Localize();
            // The first three checks return a failed result before any device setting is changed,
            // so nothing needs restoring.
            if (!(device is SpectrometerDeviceBase dev))
                return new ComposableActionResult(false, caption, "Internal error".Localize(), true);

            // Only the first measurement unit is checked; it must be an ISpectralMeasurementUnit
            // and enabled.
            var unit = dev.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
            if (unit is null)
                return new ComposableActionResult(false, caption, "Missing configured measurement unit".Localize(), true);

            if (!unit.IsEnabled)
                return new ComposableActionResult(false, caption, "Configured measurement unit is not enabled".Localize(), true);

            // store calib settings and reset:
            var sCert = device.IgnoreCertificateErrors;
            // The values are saved before the try, so the finally block can restore them whether
            // the method returns early or throws.
            var sProf = device.CheckProfileCompatibility;
            var calibFiles = new List<string>();
            try
            {
                // These settings are relaxed only so Init can connect; the finally block puts the
                // saved values back and calls DeInit even if Init throws.
                device.IgnoreCertificateErrors = true;
                device.CheckProfileCompatibility = false;
                device.Init();

                // One timestamp is used for all file names of this run, so the old and new files
                // and the zip name share it.
                var dtNow = CALREFEN.Common.Utility.CalrefenDateTime.Now;
                var dsnUnit = unit.DeviceSerial;

                // Module indices are probed from 0 upward until GetModule returns null.
                int mIdx = 0;
                var processedModules = new List<ISpectralModule>();
                ISpectralModule mod;
                var hasChanged = false;
                // mIdx is incremented inside the condition, so every index is tried exactly once.
                while ((mod = dev.GetModule(mIdx++)) != null)
                {
                    // The same module can come back for several indices; the list makes sure each
                    // module's data is changed only once.
                    if (processedModules.Contains(mod))
                        continue;

                    processedModules.Add(mod);

                    // Modules without the Calib_ModuleCompensationsGeneral parameter, or with a
                    // non-byte value or empty data, are skipped and produce no files.
                    if (!mod.CalibrationParameter.Contains("Calib_ModuleCompensationsGeneral"))
                        continue;

                    // A value that is not NamedByteData becomes an empty instance, which the
                    // HasData check then skips.
                    var data = (mod.CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value
                                as CALREFEN.Common.Data.NamedByteData) ?? new CALREFEN.Common.Data.NamedByteData();
                    if (!CALREFEN.Common.Data.NamedByteData.HasData(data))
                        continue;

                    var dsnMod = mod.ModuleSerial;
                    var aspectMetaData = new CALREFEN.Common.Data.AspectMetaData();
                    // The parser reads from and later writes back into this same stream, which
                    // wraps the parameter's byte array.
                    var stream = new System.IO.MemoryStream(data.Data);
                    var parser = new CALREFEN.Common.Utility.AspectParser(stream, aspectMetaData);
                    parser.Parse();
                    // The first out value is the wavelength column (yWave) and the second the data
                    // arrays (yArrays); the third output is discarded.
                    parser.AspectRead(true, out double[] yWave, true, out double[][] yArrays, false, out _, -1);
                    var waveCount = yWave?.Length ?? 0;
                    // An empty wavelength column returns at once; the finally block still restores
                    // the settings and calls DeInit.
                    if (waveCount < 1)
                        return new ComposableActionResult(false, caption, "Invalid 3S compensation on hardware".Localize(), true);

                    // Each module file is named from the unit serial, the module serial and the
                    // run timestamp, with the suffix "(old)" or "(new)".
                    var fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                        $"SN{dsnUnit}_{dsnMod}_{dtNow:yyyyMMdd-HHmmss} (old).dat");

                    // The old copy is saved before the length check, so a mismatch that returns
                    // early still leaves this file in the temp folder.
                    data.Save(fileName);
                    calibFiles.Add(fileName);

                    // find if wave trace is inverted:
                    if (waveCount != mod.WavelengthArray.Length)
                        return new ComposableActionResult(false, caption, "Non matching 3S compensation on hardware".Localize(), true);

                    // do not manipulate abs. values:
                    if (System.Math.Abs(yWave[0]) < 0.00001 || System.Math.Abs(yWave[0] - 1.0) < 0.00001)
                        continue;

                    // check direction y values:
                    var inverted = yWave[1] > yWave[0];
                    // Arrays are reversed when the direction of yWave matches ReversedOrder; for
                    // example, yWave 900, 901 (ascending, so inverted is true) on a module with
                    // ReversedOrder true is reversed, and the same values with ReversedOrder false
                    // are kept.
                    if ((inverted && mod.ReversedOrder) ||
                        (!inverted && !mod.ReversedOrder))
                    {
                        CALREFEN.Common.Utility.ArrayExtensions.Reverse(yArrays);
                    }

                    // y -> 0, 1, 2, ...
                    for (int i = 0; i < waveCount; i++)
                        yWave[i] = i;

                    // Rewinding makes AspectWrite overwrite the original data from the start of
                    // the buffer.
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    // Writes the index column (for example, 0, 1, 2, 3 for four points) with the
                    // possibly reversed arrays.
                    parser.AspectWrite(yWave, yArrays);

                    // The new data keeps the original parameter name and is built from the
                    // rewritten stream.
                    var newData = new CALREFEN.Common.Data.NamedByteData(data.Name, stream);
                    fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                        $"SN{dsnUnit}_{dsnMod}_{dtNow:yyyyMMdd-HHmmss} (new).dat");
                    newData.Save(fileName);
                    calibFiles.Add(fileName);

                    // The new value is put into the parameter set, and SetParameter then applies
                    // the whole set to the module.
                    mod.CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value = newData;
                    mod.SetParameter(mod.CalibrationParameter);

                    // Set only for modules that were actually rewritten; modules skipped because
                    // yWave[0] is near 0 or 1 leave it false.
                    hasChanged = true;
                }

                // save output files:
                var displayMessage = string.Empty;
                // The zip includes old copies even of modules that were not changed, as long as at
                // least one file was written.
                if (calibFiles.Count > 0)
                {
                    // zip old and new calib in one file and store in device data dir:
                    string zipName = $"SN{dsnUnit}_3S_{dtNow:yyyyMMdd-HHmmss}.zip";
                    // If zipping fails and returns null, nothing is saved and the message stays
                    // empty, but the result still reports success.
                    var zipFile = CALREFEN.Common.Utility.ZipUtility.GetZipFileAsNamedByteData(zipName, calibFiles);
                    if (zipFile != null)
                    {
                        var fileName = System.IO.Path.Combine(CALREFEN.Common.Utility.FileSystemUtility.GetDeviceDataDir(dsnUnit), zipName);
                        zipFile.Save(fileName);
                        displayMessage += System.Environment.NewLine;
                        displayMessage += string.Format("Results are saved under '{0}'".Localize(), fileName);
                    }
                }

                // Success is true whenever no error occurred; hasChanged only picks the caption
                // and is passed as the last argument.
                return new ComposableActionResult(true, hasChanged ? "3S compensation adapted successfully.".Localize() : "Nothing to do".Localize(), displayMessage, hasChanged);
            }
            finally
            {
                // restore calib settings:
                device.IgnoreCertificateErrors = sCert;
                // The saved values are restored before DeInit.
                device.CheckProfileCompatibility = sProf;
                
                // Runs on every path, including early returns, so the device never stays in the
                // Init state this method created.
                device.DeInit();
            }
        }

        /// <summary>
        /// Wraps CreateWavelengthDriftResult for use as an action: ComposableExceptions become
        /// failed results with their message, while other exceptions propagate.
        /// </summary>
        public static ComposableActionResult CheckWavelengthDrift(ISpectrometerDevice device)
        {
            var caption = "Check wavelength drift".Localize();

            try
            {
                // The out drift value is discarded here; only the success flag, the zip data, the
                // serial and the message are used.
                var ret = CreateWavelengthDriftResult(device, out var resultData, out _, out var deviceSerial, out var displayMessage);
                // resultData is null only if zipping returned null; then nothing is saved and no
                // path is appended to the message.
                if (resultData != null)
                {
                    var fileName = System.IO.Path.Combine(CALREFEN.Common.Utility.FileSystemUtility.GetDeviceDataDir(deviceSerial), resultData.Name);
                    resultData.Save(fileName);
                    displayMessage += System.Environment.NewLine;
                    displayMessage += System.Environment.NewLine;
                    displayMessage += string.Format("Results are saved under '{0}'".Localize(), fileName);
                }
                // The success flag comes from the drift check, while the caption is the same
                // whether the check passed or failed.
                return new ComposableActionResult(ret, "Calculated wavelength drift".Localize(), displayMessage, false, resultData);
            }
            catch (ComposableException ex)
            {
                // Only ComposableExceptions are turned into a result; the caption here is "Check
                // wavelength drift".
                return new ComposableActionResult(false, caption, ex.Message, true);
            }
        }
        
        /// <summary>
        /// Measures fresh bypass references, finds the H2o peak in the old factory references and
        /// in the new ones, and sets retVal to false on each failed check. Every finding goes into
        /// displayMessage. drift stays NaN unless a reference position exists to compare against.
        /// </summary>
        public static bool CreateWavelengthDriftResult(ISpectrometerDevice device, out CALREFEN.Common.Data.NamedByteData resultData, 
            out double drift, out string deviceSerial, out string displayMessage)
        {
            resultData = null;

            // Precondition failures throw before the try, so no device setting has been changed
            // yet.
            if (!(device is SpectrometerDeviceBase dev))
                throw new ComposableException("Internal error".Localize());

            // Device and first unit must support wave trace detection, be enabled and offer the
            // internal maximum reference behaviour; each missing capability throws its own
            // ComposableException.
            if (!dev.SupportsWaveTrace)
                throw new ComposableException("WaveTrace detection not supported".Localize());

            var unit = dev.MeasurementUnits.FirstOrDefault() as SpectralMeasurementUnitBase;
            if (unit is null)
                throw new ComposableException("Missing configured measurement unit".Localize());

            if (!unit.IsEnabled)
                throw new ComposableException("Configured measurement unit is not enabled".Localize());

            if (!unit.AvailableOperationBehavior.Contains(CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern))
                throw new ComposableException("Internal maximum reference not supported".Localize());

            // ignore device configuration on software side:
            var retVal = true;
            // Two device settings and the unit's DetectWaveTrace are saved before the try; the
            // finally block restores all three.
            var sCert = device.IgnoreCertificateErrors;
            var sProf = device.CheckProfileCompatibility;
            // The other unit settings changed below (ReferenceVerification values,
            // DefaultMeasuringBeamState, OperationBehaviour, references) are not covered by this
            // save.
            var saveState = unit.DetectWaveTrace; 
            var files = new List<string>();
            drift = double.NaN;
            try
            {
                // enable wt detection:
                unit.DetectWaveTrace = true;

                device.IgnoreCertificateErrors = true;
                device.CheckProfileCompatibility = false;
                device.Init();

                // The first Bypass source whose range is NIR or UNKNOWN is used; the same rule
                // picks the factory bypass below.
                var bypass = unit.SpectrumSources.FirstOrDefault(x => x.SpectralType == CALREFEN.Common.Constants.SpectralMeasurementChannelType.Bypass && 
                                                                 (x.SpectralRange == CALREFEN.Common.Constants.SpectralRange.NIR 
                                                                  || x.SpectralRange == CALREFEN.Common.Constants.SpectralRange.UNKNOWN));
                // From here on, exceptions are thrown inside the try, so the finally block still
                // restores the settings and calls DeInit.
                if (bypass == null)
                    throw new ComposableException("Missing configured NIR bypass".Localize());

                // A bypass whose largest wavelength is below 1400 nm is rejected, for example a
                // range that ends at 1350 nm.
                if (bypass.WavelengthArray.GetMaxValue() < 1400) 
                    throw new ComposableException(string.Format("Configured NIR bypass has inappropriate wavelength range ({0:F2} - {1:F2} nm)",
                                                  bypass.WavelengthArray.GetMinValue(), bypass.WavelengthArray.GetMaxValue()).Localize());

                // This timestamp names the text result file; the zip name below takes a fresh
                // CalrefenDateTime.Now, so the two can differ.
                var dtNow = CALREFEN.Common.Utility.CalrefenDateTime.Now;
                deviceSerial = unit.DeviceSerial;
                var moduleSerial = bypass.ModuleSerial;

                // get old factory- and wavetrace-references:
                CALREFEN.Common.Data.Spectrum lastFactoryDark = null;
                CALREFEN.Common.Data.Spectrum lastFactoryRef = null;
                // get configuration from hardware as if we had switched the device profile
                var factoryDevice = unit.GetDeviceFromConfigStoredOnHardware(unit.ProfileName, out var isConsistent);
                ISpectrumSource factoryBypass = null;
                // No factory device means no old references, so lastFactoryDark and lastFactoryRef
                // stay null.
                if (factoryDevice != null)
                {
                    var factoryUnit = factoryDevice.MeasurementUnits?.FirstOrDefault() as ISpectralMeasurementUnit;
                    // A factory device without a spectral unit is an error, unlike a missing
                    // factory device.
                    if (factoryUnit == null)
                        throw new ComposableException("Invalid factory settings on hardware".Localize());

                    factoryBypass = factoryUnit.SpectrumSources.FirstOrDefault(x => x.SpectralType == CALREFEN.Common.Constants.SpectralMeasurementChannelType.Bypass &&
                                                                                    (x.SpectralRange == CALREFEN.Common.Constants.SpectralRange.NIR
                                                                                     || x.SpectralRange == CALREFEN.Common.Constants.SpectralRange.UNKNOWN));

                    // Old references are saved to a temp file and split into Dark and MaxRefInt
                    // only when the factory bypass has reference data.
                    if (CALREFEN.Common.Data.NamedByteData.HasData(factoryBypass?.ReferenceData))
                    {
                        var hwRefFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SN" + factoryBypass.DeviceSerial + "_" + factoryBypass.ModuleSerial + " HwRef.dat");
                        factoryBypass.ReferenceData.Save(hwRefFileName);
                        files.Add(hwRefFileName);
                        // These two old spectra are later dark-corrected and checked against the
                        // new pair.
                        lastFactoryDark = factoryBypass.ReferenceData.ExtractReference(ReferenceBufferIndex.Dark, factoryBypass.SpectralType);
                        lastFactoryRef = factoryBypass.ReferenceData.ExtractReference(ReferenceBufferIndex.MaxRefInt, factoryBypass.SpectralType);
                    }
                }

                // initialize results:
                CALREFEN.Common.Data.Spectrum hwDark = null;
                CALREFEN.Common.Data.Spectrum hwRef = null;
                // Target level is the midpoint and tolerance the half-width of the warning band,
                // as fractions; for example, max 80 and min 60 give (80+60)/200 = 0.7 and
                // (80-60)/200 = 0.1.
                var targetLevel = (unit.ReferenceVerification.WarningMaxSignalLevelPercent + unit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;
                var levelTolerance = (unit.ReferenceVerification.WarningMaxSignalLevelPercent - unit.ReferenceVerification.WarningMinSignalLevelPercent) / 200.0;

                // force integration time leveling:
                unit.ReferenceVerification.VerifyIntegrationTime = true;
                // With integration time checking forced on and the critical value set to 100, a
                // bypass that needs longer integration fails here.
                unit.ReferenceVerification.CriticalIntegrationTime = 100;
                unit.DefaultMeasuringBeamState = CALREFEN.Common.Constants.MeasuringBeamState.Off;
                // Any return value other than 1 throws, and the value is included in the message.
                int calc = unit.DetermineIntegrationTime(CALREFEN.Common.Constants.SpectralMeasurementChannelType.Bypass, 
                                                         targetLevel, 
                                                         levelTolerance, -1, 
                                                         10000, out _, false, false); 
                if (calc != 1)
                    throw new ComposableException(string.Format(
                        "Error getting optimal integration time <= {0} ms for bypass channel ({1})".Localize(),
                            unit.ReferenceVerification.CriticalIntegrationTime, calc));

                // measure results (internal max reference):
                unit.ClearReferences();
                // References are cleared, then the unit reads once with each behaviour, and
                // SaveReferences stores the result on the bypass source; this order fills the
                // buffers extracted below.
                unit.OperationBehaviour = CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                unit.Read();
                
                unit.OperationBehaviour = CALREFEN.Common.Constants.SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                unit.Read();

                // The new references go into bypass.ReferenceData; the copy saved as "NewRef.dat"
                // is added to the zip list.
                unit.SaveReferences();
                var fName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SN" + deviceSerial + "_" + moduleSerial + " NewRef.dat");
                bypass.ReferenceData.Save(fName);
                files.Add(fName);

                // The new pair comes from the same buffer indexes as the old pair, so
                // CalcH2oPeakDifference compares like with like.
                hwDark = bypass.ReferenceData.ExtractReference(ReferenceBufferIndex.Dark, bypass.SpectralType);
                hwRef = bypass.ReferenceData.ExtractReference(ReferenceBufferIndex.MaxRefInt, bypass.SpectralType);

                // --- Analysis

                // Write profile name and general result to file:
                displayMessage = string.Format("Profile: {0}".Localize(), device.ActiveProfile);
                displayMessage += System.Environment.NewLine;
                displayMessage += $"DSN: {deviceSerial} MSN: {moduleSerial}";
                displayMessage += System.Environment.NewLine;

                // mod is null if the bypass module is not a SpectralModuleBase; then wtOrig is
                // null and hasOrig is false.
                var mod = bypass.Module as CALREFEN.Driver.Core.SpectralModuleBase;
                var wtOrig = mod?.CheckWavelengthOrig;
                // Saves the four spectra to the temp folder, adds them to the zip list, and
                // returns the old and new peak positions (null where not found).
                var drifts = CalcH2oPeakDifference(files, lastFactoryDark, lastFactoryRef, hwDark, hwRef);
                // Three possible references: the original peak stored in the factory defaults, the
                // peak in the old factory references, and the peak in the new references.
                var hasOrig = wtOrig.HasValue;
                var hasOld  = drifts.OriginalSpectrumH2oPosition != null;
                var hasNew  = drifts.CurrentSpectrumH2oPosition != null;

                // create positions if available:
                if (hasOrig)
                {
                    displayMessage += System.Environment.NewLine;
                    displayMessage += string.Format("Peak saved as original in factory defaults: {0:F2} nm".Localize(), wtOrig.Value);
                }

                if (hasOld)
                {
                    displayMessage += System.Environment.NewLine;
                    displayMessage += string.Format("Peak detected from old references in factory defaults for module {0}: {1:F2} nm".Localize(), factoryBypass.ModuleSerial, drifts.Orig);
                }

                if (hasNew)
                {
                    displayMessage += System.Environment.NewLine;
                    displayMessage += string.Format("Peak detected from new measured references for module {0}: {1:F2} nm".Localize(), bypass.ModuleSerial, drifts.Current);
                    // The average of the first module meta info entry of the new reference
                    // decides, together with the second derivative at the peak, whether the new
                    // peak is taken as valid.
                    var avrNew = hwRef.ExtendedInfo.ListMetaInfoModule.First().Average;
                    var deriv2NewValue = drifts.CurrentSpectrumH2oPosition.Deriv2;
                    // A weak second derivative sets the result to failed, and the message shows
                    // both the value and the threshold.
                    if (!CALREFEN.Math.Compensation.WaveTrace.IsCheckWavelengthValid(deriv2NewValue, avrNew, out var deriv2ThresholdNew))
                    {
                        displayMessage += System.Environment.NewLine;
                        displayMessage += string.Format("-> new value maybe unsafe because second derivative {0:F5} < {1:F5}".Localize(), deriv2NewValue, deriv2ThresholdNew);
                        retVal = false;
                    }
                    // The check range is the first used bypass pixel range that strictly contains
                    // CheckWavelengthNominal; if none does, null is passed to the extrapolation
                    // check.
                    var checkRange = unit.BypassChannels.UsedPixelRanges().FirstOrDefault(x => x.StartWave < CALREFEN.Math.Compensation.WaveTrace.CheckWavelengthNominal
                                                                                               && CALREFEN.Math.Compensation.WaveTrace.CheckWavelengthNominal < x.EndWave);

                    if (hasOrig)
                    {
                        // With a stored original, that original is compared with the new peak; the
                        // old factory references are then only used for the wavelength match
                        // below.
                        if (!CALREFEN.Math.Compensation.WaveTrace.IsOriginalCheckWavelengthOk(wtOrig.Value, mod.CheckWavelengthToleranceOrig))
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> original value is outside of range {0:F3} +- {1:F3} nm".Localize(), CALREFEN.Math.Compensation.WaveTrace.CheckWavelengthNominal, mod.CheckWavelengthToleranceOrig);
                            retVal = false;
                        }

                        // Drift is the new peak minus the reference, sent through RoundValue; for
                        // example, 1400.25 - 1400.05 gives 0.20 before rounding.
                        drift = CalculationSource.RoundValue(drifts.Current - wtOrig.Value, 1000.0);

                        displayMessage += System.Environment.NewLine;
                        displayMessage += string.Format("Wavelength compensation (new - original): {0:F3} nm".Localize(), drift);

                        // The extrapolation check runs only when the shift is within
                        // MaxAllowedWavelengthShift, so at most one of these two messages appears.
                        if (System.Math.Abs(drift) > mod.MaxAllowedWavelengthShift)
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> Wavelength compensation too great: {0:F3} > {1:F3}".Localize(), drift, mod.MaxAllowedWavelengthShift);
                            retVal = false;
                        }

                        else if (!CALREFEN.Math.Compensation.WaveTrace.IsExtrapolationPossible(checkRange, drift, mod.MaxAllowedWavelengthExtrapolation, out var extrapolationValue))
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> Wavelength extrapolation too great: {0:F3} > {1:F3}".Localize(), extrapolationValue, mod.MaxAllowedWavelengthExtrapolation);
                            retVal = false;
                        }
                    }
                    else if (hasOld)
                    {
                        // Without a stored original, the old factory peak is the reference and
                        // must pass the same second-derivative and range checks as the new one.
                        var avr = lastFactoryRef.ExtendedInfo.ListMetaInfoModule.First().Average;
                        var deriv2Value = drifts.OriginalSpectrumH2oPosition.Deriv2;
                        if (!CALREFEN.Math.Compensation.WaveTrace.IsCheckWavelengthValid(deriv2Value, avr, out var deriv2Threshold))
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> old value maybe unsafe because second derivative {0:F5} < {1:F5}".Localize(), deriv2Value, deriv2Threshold);
                            retVal = false;
                        }
                        // The old peak is checked against CheckWavelengthNominal with the module's
                        // original tolerance.
                        if (!CALREFEN.Math.Compensation.WaveTrace.IsOriginalCheckWavelengthOk(drifts.Orig, mod.CheckWavelengthToleranceOrig))
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> old value is outside of range {0:F3} +- {1:F3} nm".Localize(), CALREFEN.Math.Compensation.WaveTrace.CheckWavelengthNominal, mod.CheckWavelengthToleranceOrig);
                            retVal = false;
                        }

                        // Same drift rule as above, with the old factory peak as the reference.
                        drift = CalculationSource.RoundValue(drifts.Current - drifts.Orig, 1000.0);

                        displayMessage += System.Environment.NewLine;
                        displayMessage += string.Format("Wavelength compensation (new - old): {0:F3} nm".Localize(), drift);

                        if (System.Math.Abs(drift) > mod.MaxAllowedWavelengthShift)
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> Wavelength compensation too great: {0:F3} > {1:F3}".Localize(), drift, mod.MaxAllowedWavelengthShift);
                            retVal = false;
                        }
                        else if (!CALREFEN.Math.Compensation.WaveTrace.IsExtrapolationPossible(checkRange, drift, mod.MaxAllowedWavelengthExtrapolation, out var extrapolationValue))
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> Wavelength extrapolation too great: {0:F3} > {1:F3}".Localize(), extrapolationValue, mod.MaxAllowedWavelengthExtrapolation);
                            retVal = false;
                        }

                        // Old references measured on another module (serials compared
                        // case-insensitively) fail the check even if the drift is small.
                        if (string.Compare(bypass.ModuleSerial, factoryBypass.ModuleSerial, true) != 0)
                        {
                            displayMessage += System.Environment.NewLine;
                            displayMessage += string.Format("-> References on hardware were measured for module {0} (current module is {1}).".Localize(), factoryBypass.ModuleSerial, bypass.ModuleSerial);
                            retVal = false;
                        }
                    }
                    else if (!CALREFEN.Math.Compensation.WaveTrace.IsOriginalCheckWavelengthOk(drifts.Current, mod.CheckWavelengthToleranceOrig))
                    {
                        displayMessage += System.Environment.NewLine;
                        displayMessage += string.Format("-> new value is outside of range {0:F3} +- {1:F3} nm".Localize(), CALREFEN.Math.Compensation.WaveTrace.CheckWavelengthNominal, mod.CheckWavelengthToleranceOrig);
                        retVal = false;
                    }
                }
                else
                {
                    // No new peak fails the check, and drift stays NaN.
                    retVal = false;
                }

                // measure reference and check for match with reference on HW:
                if (hasOld)
                {
                    // Runs whenever old references exist, even if no new peak was found; both dark
                    // spectra must have equally long first lines and every wavelength must agree
                    // within 0.01 nm.
                    int countLine = lastFactoryDark.WavelengthArray.Data[0].Length;
                    var doesMatch = (countLine == hwDark.WavelengthArray.Data[0].Length);
                    for (var i = 0; doesMatch && i < countLine; i++)
                    {
                        // For example, 1100.000 against 1100.015 differs by 0.015 and stops the
                        // comparison as a mismatch.
                        if (System.Math.Abs(lastFactoryDark.WavelengthArray[i] - hwDark.WavelengthArray[i]) > 0.01)
                        {
                            doesMatch = false;
                        }
                    }

                    // A mismatch fails the check, and the message lists both wavelength ranges.
                    if (!doesMatch)
                    {
                        displayMessage += System.Environment.NewLine;
                        displayMessage += string.Format("Reference wavelength values on hardware ({0:F2} - {1:F2} nm) does not match values of NIR module ({2:F2} - {3:F2} nm)!".Localize(),
                            lastFactoryDark.WavelengthArray[0], lastFactoryDark.WavelengthArray[countLine - 1], 
                            hwDark.WavelengthArray[0], hwDark.WavelengthArray[hwDark.WavelengthArray.GetLine(0).Length - 1]);
                        retVal = false;
                    }
                }

                // displayMessage is written as a text file and zipped along with the spectra and
                // reference files.
                var fileName = WriteResultAsTextFile(deviceSerial, displayMessage, dtNow, "DriftResult");
                files.Add(fileName);

                // zip files:
                resultData = CALREFEN.Common.Utility.ZipUtility.GetZipFileAsNamedByteData(string.Format("SN{0}_WavelengthDrift_{1:yyyyMMdd-HHmmss}.zip", deviceSerial, CALREFEN.Common.Utility.CalrefenDateTime.Now), files);
            }
            finally
            {
                // Restore runs on success and on every exception after the preconditions.
                device.IgnoreCertificateErrors = sCert;
                device.CheckProfileCompatibility = sProf;
                // ReSharper disable once AssignNullToNotNullAttribute
                unit.DetectWaveTrace = saveState; // save state can be NULL here!
                // DeInit is called even when Init itself threw.
                device.DeInit();
            }

            // retVal is returned only on normal completion; failures before the end throw
            // ComposableExceptions instead.
            return retVal;
        }

        /// <summary>
        /// Any null input spectrum is simply not saved; a missing dark or white makes its
        /// dark-corrected spectrum null, and CheckH2oDrift receives that null.
        /// </summary>
        private static CALREFEN.Math.Compensation.DriftCheckResult CalcH2oPeakDifference(List<string> filesToZip,
            CALREFEN.Common.Data.Spectrum darkOld, CALREFEN.Common.Data.Spectrum whiteOld,
            CALREFEN.Common.Data.Spectrum darkNew, CALREFEN.Common.Data.Spectrum whiteNew)
        {
            // Local helper that saves a spectrum as an aspect file in the temp folder and records
            // its path for zipping.
            void AddToZip(CALREFEN.Common.Data.Spectrum spectrum, string name)
            {
                if (spectrum == null)
                    return;
                var fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name);
                CALREFEN.Common.Extensions.SpectrumExtensions.SaveAsAspectFile(spectrum, fileName, null);
                filesToZip.Add(fileName);
            }

            AddToZip(darkOld, "DarkOld.dat");
            AddToZip(darkNew, "DarkNew.dat");
            AddToZip(whiteOld, "InternalWhiteOld.dat");
            AddToZip(whiteNew, "InternalWhiteNew.dat");

            // dark corrected internal white spectra:
            CALREFEN.Common.Data.Spectrum oldSpectrum = whiteOld != null && darkOld != null ? whiteOld - darkOld : null;
            // The dark-corrected spectrum is white minus dark, built with the Spectrum subtraction
            // operator.
            CALREFEN.Common.Data.Spectrum newSpectrum = whiteNew != null && darkNew != null ? whiteNew - darkNew : null;
            // Returns the DriftCheckResult with the positions of both peaks, which the caller
            // reads as Orig and Current.
            return CALREFEN.Math.Compensation.DriftCheck.CheckH2oDrift(oldSpectrum, newSpectrum);
        }
        
        /// <summary>
        /// These service-mode actions forward to static overloads that take the device, passing
        /// this instance.
        /// </summary>
        [ComposableAction("LoadDeviceCfgFromHw", "://L/SLoad device configuration from hardware", "://L/SLoad device configuration from hardware", IsServiceModeOnly = true)]
        public ComposableActionResult LoadDeviceCfgFromHw()
            => LoadDeviceCfgFromHw(this);

        /// <summary>
        /// Each of these actions is marked IsServiceModeOnly = true; ResetConnections below is not.
        /// </summary>
        [ComposableAction("SaveDeviceCfgToHw", "://L/SSave device configuration to hardware", "Save device configuration to hardware", IsServiceModeOnly = true)]
        public ComposableActionResult SaveDeviceCfgToHw()
            => SaveDeviceCfgToHw(this);

        [ComposableAction("SelectDeviceCfgAndSaveToHw", "://L/SSave configuration file to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndSaveToHw()
            => SelectDeviceCfgAndSaveToHw(this);

        [ComposableAction("SelectDeviceCfgAndPrepareFactoryDevice", "://L/SPrepare configuration file for saving to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndPrepareFactoryDevice()
            => SelectDeviceCfgAndPrepareFactoryDevice(this);
        
        [ComposableAction("DeleteDeviceCfgOnHw", "://L/SDelete device configuration on hardware", "://L/SDelete device configuration on hardware", IsServiceModeOnly = true)]
        public ComposableActionResult DeleteDeviceCfgOnHw()
            => DeleteDeviceCfgOnHw(this);
        
        /// <summary>
        /// Available outside service mode.
        /// </summary>
        [ComposableAction("ResetConnections", "://L/SReset connection", "://L/SReset connection to hardware", IsServiceModeOnly = false)]
        public ComposableActionResult ResetConnectionToHw()
        {
            // Any exception from Reset propagates; the success result is returned only when Reset
            // completes.
            Reset();
            return new ComposableActionResult(true, "Connection reset successfully.".Localize(), null, true);
        }
    }
}
