/*
 * Builds and wires the driver object graph for spectrometers. It holds a catalogue of composable
 * type strings, a set of predicates that classify a composable by substrings of its
 * ComposableType, and factory methods that create frames, interfaces, modules, lamps, multiplexers
 * and I/O channels and connect them with AddLink. A typical chain starts with a frame and its
 * interface, from CreateCentaurusFrameWithInterface or a simulated frame. CreateCentaurusModules
 * or CreateSimModules then fills a ModulesDescriptor with spectral modules in its sample, NIR and
 * bypass slots. CreateSpectralMeasurementChannel turns that descriptor, plus the lamps and
 * multiplexers, into spectrum sources linked to a measurement unit. The class keeps no state
 * between calls; most factories dispose only what they created themselves before rethrowing a
 * failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Driver.Spectrometer.Centaurus.Interfaces;
using CALREFEN.Driver.Spectrometer.Simulation;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Contains only compile-time constants and static methods, so each method's result depends on
    /// its arguments alone, and calls can be made in any order.
    /// </summary>
    public static class DriverComposableFactory
    {
        #region Spectrometer

        /// <summary>
        /// Device type identifiers for simulated spectrometers. Each value begins with
        /// 'Spectrometer.Simulation.', so IsSimulationComponent returns true for a composable
        /// carrying one of them, because the uppercase form contains 'SIMUL'.
        /// </summary>
        public const string SimCoronaVisSingleBeamType = "Spectrometer.Simulation.VIS SB";
        public const string SimCoronaVisNirSingleBeamType = "Spectrometer.Simulation.VIS-NIR SB";
        public const string SimCoronaVisNirSingleBeamReflectionType = "Spectrometer.Simulation.VIS-NIR SB Reflection";
        public const string SimCoronaVisDoubleBeamType = "Spectrometer.Simulation.VIS DB";
        public const string SimCoronaVisNirDoubleBeamType = "Spectrometer.Simulation.VIS-NIR DB";
        public const string SimCoronaVisNirDoubleBeamTransmissionType = "Spectrometer.Simulation.VIS-NIR DB Transmission";
        public const string SimCoronaVisTripleBeamType = "Spectrometer.Simulation.VIS TF";
        public const string SimCoronaVisNirTripleBeamType = "Spectrometer.Simulation.VIS-NIR TF";
        public const string SimCoronaVisNirDoubleBeamSequentialType = "Spectrometer.Simulation.VIS-NIR DB Sequential";
        public const string SimCoronaVisNirDoubleBeamSequentialTransmissionType =
            "Spectrometer.Simulation.VIS-NIR DB Sequential Transmission";

        /// <summary>
        /// These device type values begin with 'Spectrometer.', not 'Cen'. IsCentaurusComponent
        /// tests only the start of the string, so it returns false for a composable carrying any of
        /// them.
        /// </summary>
        public const string AuraSingleBeamUsbType = "Spectrometer.Centaurus.Aura SB USB";
        public const string AuraSingleBeamEthernetType = "Spectrometer.Centaurus.Aura SB Ethernet";
        public const string AuraHandheldNirType = "Spectrometer.Centaurus.Aura Handheld NIR";

        public const string CoronaExtremeDeviceType = "Spectrometer.Centaurus.Xtrem NIR DB Ethernet";

        public const string CoronaExtremeProfiledDeviceType =
            "Spectrometer.Centaurus.Xtrem NIR DB Profiled Ethernet";

        public const string RalsaRo3000DeviceType = "Spectrometer.Centaurus.HLab3000 Ethernet";
        public const string RalsaRo3000Rev11DeviceType = "Spectrometer.Centaurus.HLab3000Rev11 Ethernet";
        public const string RalsaRo4000DeviceType = "Spectrometer.Centaurus.RalsaRo4000V1";
        public const string RalsaRo4000BridgeModeDeviceType = "Spectrometer.Centaurus.RalsaRo4000BridgeModeV1";
        public const string HalosDeviceType = "Spectrometer.Centaurus.HalosV1";
        public const string HalosBridgeModeDeviceType = "Spectrometer.Centaurus.HalosBridgeModeV1";

        public const string CoronaProcessDeviceType =
            "Spectrometer.Centaurus.Xtrem VIS-NIR DB Oss Motor Ethernet";

        /// <summary>
        /// Unlike its neighbours, this value has no 'Spectrometer.' prefix. It is the substring
        /// IsOfr104Mu searches for, and it contains a space, so a type such as
        /// 'Spectrometer.OFR104.MCS723' does not match it.
        /// </summary>
        public const string Ofr104_155MuType = "OFR 104";
        public const string Ofr104Mcs723Type = "Spectrometer.OFR104.MCS723";
        public const string Ofr104Mcs722Type = "Spectrometer.OFR104.MCS722";
        public const string Ofr155Mcs731Type = "Spectrometer.OFR155.MCS731";
        public const string Ofr155Mcs721Type = "Spectrometer.OFR155.MCS721";
        public const string OfrA10Mcs731Type = "Spectrometer.A10.MCS731";
        public const string OfrA10Mcs721Type = "Spectrometer.A10.MCS721";
        public const string OfrA10cMcs731Type = "Spectrometer.A10c.MCS731";
        public const string OfrA10cMcs721Type = "Spectrometer.A10c.MCS721";
        public const string OfrA10cMcs732Type = "Spectrometer.A10c.MCS732";
        public const string OfrA10cMcs722Type = "Spectrometer.A10c.MCS722";
        public const string OfrA8Mcs731Type = "Spectrometer.A8.MCS731";
        public const string OfrA8Mcs721Type = "Spectrometer.A8.MCS721";
        public const string Corona7CType = "Spectrometer.CORONA 7.C";
        public const string Corona7CFType = "Spectrometer.CORONA 7.CF";
        public const string Corona7visType = "Spectrometer.CORONA 7.VIS";
        public const string Mcs721Type = "Spectrometer.MCS7xx.MCS721";
        public const string Mcs722Type = "Spectrometer.MCS7xx.MCS722";
        public const string Mcs723Type = "Spectrometer.MCS7xx.MCS723";
        public const string Mcs721PelbeVelType = "Spectrometer.Garmerio.MCS721 for GARMERIO";
        public const string Mcs731Type = "Spectrometer.MCS7xx.MCS731";
        public const string Mcs732Type = "Spectrometer.MCS7xx.MCS732";
        public const string Mcs721Clh711Type = "Spectrometer.PelbeVel.MCS721 with CLH711";
        public const string Mcs731Clh711Type = "Spectrometer.PelbeVel.MCS731 with CLH711";
        public const string HLab1Type = "Spectrometer.HLab.HLab1";
        public const string UserDefinedType = "Spectrometer.Customized";
        public const string ProfiledDeviceType = "Spectrometer.Profiled";

        /// <summary>
        /// Resistance device types use a 'Resistance.' prefix, while the channel and interface
        /// entries in this group are plain labels without a dotted path.
        /// </summary>
        public const string NAGYEthernetDevice = "Resistance.NAGY.NAGYEthernet";
        public const string NAGYEthernetDevice2 = "Resistance.NAGY.NAGYEthernet2";
        public const string NAGYRS232Device = "Resistance.NAGY.NAGYRS232";
        public const string ResistanceNagySimType = "Resistance.NAGYSim";
        public const string NagySimulationChannel = "NAGY SRM-50 Simulation";
        public const string NagyProfibusChannel = "NAGY SRM-50 PB";
        public const string NagySerialChannel = "NAGY SRM-50 Serial/Ethernet";
        public const string NagyRS232Interface = "NAGY RS-232 Interface";
        public const string NagyEthernetInterface = "NAGY Ethernet Interface";
        public const string SuragusResistanceDevice = "Resistance.Suragus.SuragusOnEthernet";
        public const string SuragusResistanceChannel = "Suragus Resistance Channel";
        public const string SuragusEthernetInterface = "Suragus Ethernet Interface";

        /// <summary>
        /// PositioningSimulationType contains 'Simulation', so IsSimulationComponent also
        /// classifies a positioning composable of that type as simulated.
        /// </summary>
        public const string PositioningSimulationType = "Positioning.Simulation";
        public const string PositioningCecxType = "Positioning.CECX";

        /// <summary>
        /// Most simulated part types share the single value 'Simulation', so the string alone
        /// cannot tell a simulated interface, module, lamp, frame or channel apart. Only the file
        /// writer, the file module and the last module type in this group carry distinct strings,
        /// and every value in the group still contains 'Simulation'.
        /// </summary>
        public const string SpectrometerSimulationInterfaceType = "Simulation";
        public const string SpectrometerSimulationModuleType = "Simulation";
        public const string SpectrometerSimulationLampConnectionType = "Simulation";
        public const string SpectrometerSimulationFlashLampConnectionType = "Simulation";
        public const string SpectrometerSimulationMuxConnectionType = "Simulation";
        public const string SpectrometerSimulationFrameType = "Simulation";
        public const string SpectrometerSimulationDigitalInputType = "Simulation";
        public const string SpectrometerSimulationDigitalOutputType = "Simulation";
        public const string SpectrometerSimulationFileWriterDigitalOutputType = "Simulation File Writer";
        public const string SpectrometerSimulationFileModuleType = "Simulation File Module";
        public const string SpectrometerSimulationNumericInputType = "Simulation";
        public const string SpectrometerSimulationNumericOutputType = "Simulation";
        public const string SpectrometerSimulationTextualOutputType = "Simulation";
        /// <summary>
        /// This value satisfies both IsGarmerioComponent and IsSimulationComponent, because its
        /// uppercase form contains both substrings.
        /// </summary>
        public const string SpectrometerSimulationPelbeVelModuleType = "GARMERIO Simulation Module";

        /// <summary>
        /// Most values in this group start with 'Cen', so IsCentaurusComponent returns true for
        /// them. The 'Lcs' values and JdCentaurusFrameTypeFilter start otherwise and return false.
        /// </summary>
        public const string SpectrometerCentaurusInterfaceTypeUsb = "Cen USB";
        public const string SpectrometerCentaurusInterfaceTypeLibUsb = "Cen libusb";
        public const string SpectrometerCentaurusInterfaceTypeEthernet = "Cen Ethernet";
        public const string SpectrometerCentaurusModuleType = "Cen Module";
        public const string SpectrometerCentaurusLampTypeInternal = "Cen Lamp Internal";
        public const string SpectrometerCentaurusLampTypeExternal = "Cen Lamp External";
        public const string SpectrometerCentaurusLampTypeClh711 = "Cen Lamp CLH 711";
        public const string SpectrometerCentaurusLampTypeLampWithLed = "Cen Lamp with LED";
        public const string SpectrometerCentaurusLampTypePowersafe = "Cen Lamp Power safe";
        public const string SpectrometerCentaurusMuxType = "Cen Multiplexer";
        public const string SpectrometerCentaurusDigInType = "Cen Digital In";
        public const string SpectrometerCentaurusDigOutType = "Cen Digital Out";
        public const string SpectrometerCentaurusFrameTypeSpectrometer = "Cen Spectrometer Frame";
        public const string SpectrometerCentaurusFrameTypeLamp = "Cen Lamp Frame";
        public const string SpectrometerCentaurusFrameTypeClh711 = "Cen Clh711 Frame";
        public const string SpectrometerCentaurusFrameTypePeltier = "Cen Peltier Frame";
        public const string SpectrometerCentaurusFrameTypeRevolver = "Cen Revolver Frame";
        public const string SpectrometerCentaurusFrameTypeOssRevolver = "Cen OSS Revolver Frame";
        public const string SpectrometerCentaurusFrameTypeCombinedLampMuxLed = "Cen Combined LampMuxLed Frame";
        public const string SpectrometerCentaurusRevolverMuxType = "Cen Revolver Multiplexer";
        public const string SpectrometerCentaurusOssRevolverMuxType = "Cen OSS Revolver Multiplexer";
        public const string SpectrometerCentaurusCombinedWithLampRevolverMuxType = "Cen Combined with lamp Revolver Multiplexer";
        public const string SpectrometerLcsModuleType = "Lcs Module";
        public const string SpectrometerLcsFrameTypeSpectrometer = "Lcs Spectrometer Frame";
        public const string SpectrometerLcsInterfaceTypeRs232 = "Lcs RS232";
        public const string SpectrometerCentaurusLedType = "Cen LED";
        public const string SpectrometerCentaurusDioBoardTemperatureType = "CenDigitalIoBoardTemperatureChannel";
        public const string SpectrometerCentaurusLampTemperatureType = "CenLampControllerTemperatureChannel";
        public const string SpectrometerCentaurusLampVoltageType = "CenLampControllerVoltageChannel";
        public const string SpectrometerCentaurusLampCurrentType = "CenLampControllerCurrentChannel";
        public const string SpectrometerCentaurusLampPowerType = "CenLampControllerPowerChannel";
        public const string SpectrometerCentaurusInterfaceTemperatureType = "CenSpectrometerInterfaceTemperatureChannel";
        public const string SpectrometerCentaurusLampIntensityType = "CenLampIntensity";
        public const string CentaurusSystemPowerInputChannelType = "CenSystemPowerInputChannel";
        public const string CentaurusSystemTemperatureInputChannelType = "CenSystemTemperatureInputChannel";
        public const string CentaurusNumericalInputType = "CenNumericalInputChannel";
        public const string CentaurusNumericalOutputType = "CenNumericalOutputChannel";
        public const string CentaurusTextualInputType = "CenTextualInputChannel";
        public const string CentaurusTextualOutputType = "CenTextualOutputChannel";
        public const string JdCentaurusFrameTypeFilter = "TELVOVIO Filter Frame";

        /// <summary>
        /// None of these values start with 'Cen' or contain 'SIMUL', so the classifiers above
        /// return false for all of them.
        /// </summary>
        public const string SpectrometerHLab1ModuleType = "HLab1 Module";
        public const string SpectrometerHLab1LampType = "HLab1 Lamp";
        public const string SpectrometerHLab1MuxType = "HLab1 Multiplexer";
        public const string SpectrometerHLab1FrameType = "HLab1 Frame";
        public const string SpectrometerManualLampConnectionType = "Manual";
        public const string SpectrometerArmorType = "Armor";
        public const string SpectrometerAxiomMuxType = "Axiom";

        /// <summary>
        /// Each value in this group is identical to its constant name.
        /// </summary>
        public const string TTiPowerSupplyLampType = "TTiPowerSupplyLamp";
        public const string TTiPowerSupplyInterfaceType = "TTiPowerSupplyInterface";
        public const string TTiPowerSupplyNiChannel = "TTiPowerSupplyNiChannel";

        /// <summary>
        /// ComposableTypeSimulation has the same value as the simulated part types above, so it is
        /// indistinguishable from them by string.
        /// </summary>
        public const string ComposableTypeSimulation = "Simulation";
        public const string ComposableTypeSECAC = "SECAC";
        public const string ComposableTypeCECX = "CECX";
        public const string ComposableTypeLineSpeedChannel = "Linespeed";
        public const string ComposableTypePositioningSystemDigitalInputChannel = "PosSystemDigInChannel";
        public const string ComposableTypePositioningSystemDigitalOutputChannel = "PosSystemDigOutChannel";

        /// <summary>
        /// Several values in this group differ from their constant names; a name containing 'xx'
        /// can hold a value with concrete digits. Refer to the constant rather than rebuilding the
        /// string from its name.
        /// </summary>
        public const string FnlEthernetProfibusGateway = "FNL Ethernet Profibus Gateway";
        public const string HilscherCIF50PB = "Hilscher CIF 50-PB";
        public const string BeckhoffBk9000Interface = "BeckhoffBk9000Type";
        public const string BeckhoffKl1xx8DigitalInputChannel = "BeckhoffKl1408DigIn";
        public const string BeckhoffBuslinkDigitalInputChannel = "BeckhoffBuslinkDigIn";
        public const string BeckhoffKl2xx8DigitalOutputChannel = "BeckhoffKl2408DigOut";
        public const string BeckhoffBuslinkDigitalOutputChannel = "BeckhoffBuslinkDigOut";
        public const string BeckhoffKl4xx1Clamp = "BeckhoffKl4xx1AnalogOut";
        public const string BeckhoffKl4xx2Clamp = "BeckhoffKl4022AnalogOut";
        public const string BeckhoffKl4xx4Clamp = "BeckhoffKl4xx4AnalogOut";
        public const string BeckhoffKl4xxxNumericalOutputChannel = "BeckhoffKl4022AnalogOutPort";
        public const string BeckhoffBuslinkNumericalOutputChannel = "BeckhoffBuslinkAnalogOutPort";
        public const string BeckhoffBk9000BasedDevice = "BeckhoffBk9000BasedDevice";
        public const string BeckhoffKl3xx1Clamp = "BeckhoffKl3xx1AnalogIn";
        public const string BeckhoffKl3xx2Clamp = "BeckhoffKl3xx2AnalogIn";
        public const string BeckhoffKl3xx4Clamp = "BeckhoffKl3xx4AnalogIn";
        public const string BeckhoffKl3681Clamp = "BeckhoffKl3681AnalogIn";
        public const string BeckhoffKl3xxxNumericalInputChannel = "BeckhoffKl3xxxAnalogInPort";
        public const string BeckhoffKl3681VoltageInputChannel = "BeckhoffKl3681VoltageInPort";
        public const string BeckhoffKl3681CurrentInputChannel = "BeckhoffKl3681CurrentInPort";
        public const string BeckhoffBuslinkNumericalInputChannel = "BeckhoffBuslinkAnalogInPort";
        public const string BeckhoffProfibusInterface = "BeckhoffBuslinkInterface";
        public const string SimBeckhoffBuslinkInterface = "SimBeckhoffBuslinkInterface";
        public const string BeckhoffEtherCATInterface = "BeckhoffEtherCATInterface";
        public const string BeckhoffAmsLink = "BeckhoffAmsLink";

        /// <summary>
        /// Each of these three values is identical to its constant name.
        /// </summary>
        public const string SignalTowerSystemStatusChannel = "SignalTowerSystemStatusChannel";
        public const string DynamicSignalTowerSystemStatusChannel = "DynamicSignalTowerSystemStatusChannel";
        public const string DynamicSignalTowerSignalConfiguration = "DynamicSignalTowerSignalConfiguration";

        /// <summary>
        /// File and socket types use 'File.' and 'Socket.' prefixes. TcpSocketLoadIdInputInterface
        /// instead holds a fully dotted type-style name.
        /// </summary>
        public const string FileInputType = "File.Input";
        public const string FileOutputType = "File.Output";
        public const string CachingFileOutputType = "File.CachingOutput";
        public const string TextualSocketOutputType = "Socket.TextualOutput";
        public const string NorneviaTextualSocketOutputType = "Socket.NorneviaTextualOutput";
        public const string TextualSocketInputType = "Socket.TextualInput";
        public const string TcpSocketLoadIdInputInterface =
            "OMS.Process.Integration.LoadIdInput.TcpSocketLoadIdInputInterface";

        /// <summary>
        /// Test equipment and serial interface types, all plain labels without a dotted prefix.
        /// </summary>
        public const string TestCenterInstanceSlotComposableType = "TcSlot";
        public const string TestCenterEquipmentPowerConsumptionComposableType = "Power Consumption Equipment";
        public const string TestCenterEquipmentPressureTestComposableType = "Pressure Test Equipment";
        public const string TestCenterEquipmentRobotBraccioComposableType = "Robot Braccio Equipment";
        public const string TestEquipmentFilterChangerComposableType = "Filter Changer Equipment";
        public const string TestCenterEquipmentDioComposableType = "DIO Equipment";
        public const string TestCenterEquipmentLabelPrinterType = "Label Printer Equipment";
        public const string FilterChangerInterfaceTypeRs232 = "Filter Changer RS232";
        public const string AteqModbusInterfaceTypeRs232 = "AteqModbus RS232";

        /// <summary>
        /// A null composable gives false. Otherwise the type is uppercased and searched anywhere
        /// for 'GARMERIO', so 'Spectrometer.Garmerio.MCS721 for GARMERIO' and 'GARMERIO Simulation
        /// Module' both match. A non-null composable whose ComposableType is null throws
        /// NullReferenceException at ToUpper.
        /// </summary>
        public static bool IsGarmerioComponent(IComposable comp)
        {
            if (comp == null)
                return false;

            return comp.ComposableType.ToUpper().Contains("GARMERIO");
        }

        /// <summary>
        /// Uses the same null-then-substring pattern with 'MCS600'. For example,
        /// 'Spectrometer.MCS7xx.MCS721' does not match.
        /// </summary>
        public static bool IsMcs6xxComponent(IComposable comp)
        {
            if (comp == null)
                return false;

            return comp.ComposableType.ToUpper().Contains("MCS600");
        }

        /// <summary>
        /// The case-insensitive search for 'SIMUL' matches at any position.
        /// 'Spectrometer.Simulation.VIS SB', 'Simulation File Module' and 'Positioning.Simulation'
        /// all return true.
        /// </summary>
        public static bool IsSimulationComponent(IComposable comp)
        {
            if (comp == null)
                return false;

            return comp.ComposableType.ToUpper().Contains("SIMUL");
        }

        /// <summary>
        /// Unlike the other classifiers, this one tests the start of the uppercased type. 'Cen Lamp
        /// Internal' and 'CenLampIntensity' give true, while 'Spectrometer.Centaurus.HalosV1' gives
        /// false because it starts with 'SPECTROMETER'.
        /// </summary>
        public static bool IsCentaurusComponent(IComposable comp)
        {
            if (comp == null)
                return false;

            return comp.ComposableType.ToUpper().StartsWith("CEN");
        }

        /// <summary>
        /// This is the only classifier that does not uppercase. It is a case-sensitive search for
        /// Ofr104_155MuType, so 'ofr 104' and 'OFR104' (without the space) give false.
        /// </summary>
        public static bool IsOfr104Mu(IComposable comp)
        {
            if (comp == null)
                return false;

            return comp.ComposableType.Contains(Ofr104_155MuType);
        }

        /// <summary>
        /// A null composable gives false; otherwise the result is a case-insensitive substring test
        /// for 'CALLALIA'.
        /// </summary>
        public static bool IsTec5Component(IComposable comp)
        {
            if (comp == null)
                return false;

            return comp.ComposableType.ToUpper().Contains("CALLALIA");
        }


        /// <summary>
        /// Creates one spectrum source per optical path in modulesDescriptor. Each source is linked
        /// to its spectral module, to every non-null lamp and, when enabled, to every non-null
        /// multiplexer, then given default behaviours and linked to unit. Triple-beam layouts fix
        /// their own channel types, and bypass sources always use Bypass. Descriptor types without
        /// a case, such as MultiChannel, create no sources. If a case throws, its catch calls
        /// Dispose only on the sources that case created, then rethrows.
        /// </summary>
        public static void CreateSpectralMeasurementChannel(ISpectralMeasurementUnit unit,
            ModulesDescriptor modulesDescriptor, List<ILampControl> lamps, List<ISpectralMultiplexerControl> muxe,
            bool internalMaximumReferenceSupport, bool isTransmission,
            bool isGarmerioSS, bool isLampAlwaysOn, bool hasA10)
        {
            // Chooses the channel type for sample paths: isTransmission true gives Transmission,
            // false gives Reflection. This choice is used only by the single-beam and double-beam
            // cases.
            Common.Constants.SpectralMeasurementChannelType measurementType = isTransmission
                ? Common.Constants.SpectralMeasurementChannelType.Transmission
                : Common.Constants.SpectralMeasurementChannelType.Reflection;

            switch (modulesDescriptor.ModulesDescriptorType)
            {
                // Single-beam layouts get one source on SampleModule. Here the source is linked to
                // unit before its multiplexers are added and before SetDefaultBehaviours, unlike
                // the other cases. Multiplexers depend only on internalMaximumReferenceSupport;
                // hasA10 plays no part.
                case ModulesDescriptorType.VisSingleBeam:
                case ModulesDescriptorType.NirSingleBeam:
                case ModulesDescriptorType.UnspecifiedSingleBeam:
                case ModulesDescriptorType.OldVisSingleBeam:
                {
                    // Declared outside the try so the catch can reach it. It stays null if
                    // CreateSpectrumSource itself throws, which is why the catch uses a
                    // null-conditional Dispose.
                    ISpectrumSource spectrumSource = null;
                    try
                    {
                        spectrumSource = CreateSpectrumSource(isGarmerioSS, measurementType);
                        spectrumSource.AddLink(modulesDescriptor.SampleModule);
                        foreach (var lamp in lamps)
                            AddLamp(spectrumSource, lamp);

                        unit.AddLink(spectrumSource);

                        if (internalMaximumReferenceSupport)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(spectrumSource, mux);
                        }

                        (spectrumSource as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);
                    }
                    catch (Exception)
                    {
                        // By this point the source may already be linked to unit; it is disposed
                        // regardless before the exception propagates.
                        spectrumSource?.Dispose();
                        throw;
                    }
                }
                    break;
                // VIS-NIR single beam creates a VIS source on SampleModule and a NIR source on
                // SampleNirPartModuleOfWideRange, both with the same channel type and lamps.
                // Multiplexers are added when either internalMaximumReferenceSupport or hasA10 is
                // set, so an A10 setup gets them even without internal reference support.
                case ModulesDescriptorType.VisNirSingleBeam:
                {
                    ISpectrumSource source1 = null;
                    ISpectrumSource source2 = null;

                    try
                    {
                        source1 = CreateSpectrumSource(isGarmerioSS, measurementType);
                        source1.AddLink(modulesDescriptor.SampleModule);

                        foreach (var lamp in lamps)
                            AddLamp(source1, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(source1, mux);
                        }

                        (source1 as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);

                        // The NIR source is configured exactly like the VIS one; only its module
                        // differs.
                        source2 = CreateSpectrumSource(isGarmerioSS, measurementType);
                        source2.AddLink(modulesDescriptor.SampleNirPartModuleOfWideRange);

                        foreach (var lamp in lamps)
                            AddLamp(source2, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(source2, mux);
                        }

                        (source2 as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);


                        // Both sources are linked to unit only after both are fully configured,
                        // VIS first, then NIR.
                        unit.AddLink(source1);
                        unit.AddLink(source2);
                    }
                    catch (Exception)
                    {
                        // Either local may still be null, depending on how far construction got;
                        // the null-conditional calls skip the missing one.
                        source1?.Dispose();
                        source2?.Dispose();
                        throw;
                    }
                }

                    break;

                // Double-beam layouts create a sample source with the chosen channel type on
                // SampleModule and a Bypass source on BypassModule. With internal reference
                // support, the descriptor factories in this class put the same module object in
                // both slots, so both sources link to that one module.
                case ModulesDescriptorType.VisDoubleBeam:
                case ModulesDescriptorType.NirDoubleBeam:
                case ModulesDescriptorType.UnspecifiedDoubleBeam:
                case ModulesDescriptorType.OldVisDoubleBeam:
                {
                    ISpectrumSource spectrumSourceSample = null;
                    ISpectrumSource source2 = null;

                    try
                    {
                        spectrumSourceSample = CreateSpectrumSource(isGarmerioSS, measurementType);
                        spectrumSourceSample.AddLink(modulesDescriptor.SampleModule);

                        foreach (var lamp in lamps)
                            AddLamp(spectrumSourceSample, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(spectrumSourceSample, mux);
                        }

                        (spectrumSourceSample as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);

                        // The bypass path ignores isTransmission; its channel type is always
                        // Bypass.
                        source2 = CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Bypass);
                        source2.AddLink(modulesDescriptor.BypassModule);

                        foreach (var lamp in lamps)
                            AddLamp(source2, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(source2, mux);
                        }

                        (source2 as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);

                        // The sample source is linked to unit before the bypass source.
                        unit.AddLink(spectrumSourceSample);
                        unit.AddLink(source2);
                    }
                    catch (Exception)
                    {
                        spectrumSourceSample?.Dispose();
                        source2?.Dispose();
                        throw;
                    }
                }
                    break;
                // VIS-NIR double beam creates four sources: sample VIS and NIR with the chosen
                // type, and bypass VIS and NIR with Bypass. All four are set up alike, with
                // multiplexers when internalMaximumReferenceSupport or hasA10 is set.
                case ModulesDescriptorType.VisNirDoubleBeam:
                {
                    ISpectrumSource source1 = null;
                    ISpectrumSource source2 = null;
                    ISpectrumSource sourceBypassVis = null;
                    ISpectrumSource sourceBypassNir = null;

                    try
                    {
                        source1 = CreateSpectrumSource(isGarmerioSS, measurementType);
                        source1.AddLink(modulesDescriptor.SampleModule);

                        foreach (var lamp in lamps)
                            AddLamp(source1, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(source1, mux);
                        }

                        (source1 as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);

                        source2 = CreateSpectrumSource(isGarmerioSS, measurementType);
                        source2.AddLink(modulesDescriptor.SampleNirPartModuleOfWideRange);

                        foreach (var lamp in lamps)
                            AddLamp(source2, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(source2, mux);
                        }

                        (source2 as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);

                        // The bypass VIS source links to BypassModule. With internal reference
                        // support, that can be the same object as SampleModule.
                        sourceBypassVis = CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Bypass);
                        sourceBypassVis.AddLink(modulesDescriptor.BypassModule);

                        foreach (var lamp in lamps)
                            AddLamp(sourceBypassVis, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(sourceBypassVis, mux);
                        }

                        (sourceBypassVis as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);


                        // The bypass NIR source links to BypassNirPartModuleOfWideRange, which can
                        // likewise be the sample NIR module.
                        sourceBypassNir = CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Bypass);
                        sourceBypassNir.AddLink(modulesDescriptor.BypassNirPartModuleOfWideRange);

                        foreach (var lamp in lamps)
                            AddLamp(sourceBypassNir, lamp);

                        if (internalMaximumReferenceSupport || hasA10)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(sourceBypassNir, mux);
                        }

                        (sourceBypassNir as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, false, isLampAlwaysOn);


                        // Linking to unit follows a fixed order: sample VIS, sample NIR, bypass
                        // VIS, bypass NIR.
                        unit.AddLink(source1);
                        unit.AddLink(source2);
                        unit.AddLink(sourceBypassVis);
                        unit.AddLink(sourceBypassNir);
                    }
                    catch (Exception)
                    {
                        // Disposes, in creation order, whichever of the four sources exist; those
                        // still null are skipped.
                        source1?.Dispose();
                        source2?.Dispose();
                        sourceBypassVis?.Dispose();
                        sourceBypassNir?.Dispose();
                        throw;
                    }
                }

                    break;
                // VIS-NIR triple beam creates six sources: a Reflection, a Transmission and a
                // Bypass source for SampleModule, and the same three for
                // SampleNirPartModuleOfWideRange. isTransmission and hasA10 are not used here.
                // SetDefaultBehaviours receives true as its second argument instead of the false
                // used in the single-beam and double-beam cases.
                case ModulesDescriptorType.VisNirTripleBeam:
                {
                    // Lists are used so the catch can dispose however many sources exist at the
                    // moment of failure. Each entry comes from CreateSpectrumSource and is never
                    // null.
                    List<ISpectrumSource> sources1 = new List<ISpectrumSource>();
                    List<ISpectrumSource> sources2 = new List<ISpectrumSource>();

                    try
                    {
                        // Reflection
                        sources1.Add(CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Reflection));
                        // Transmission
                        sources1.Add(CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Transmission));
                        // Bypass
                        sources1.Add(CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Bypass));

                        // All three VIS sources link to the same SampleModule and differ only in
                        // SpectralType.
                        foreach (ISpectrumSource source1 in sources1)
                        {
                            source1.AddLink(modulesDescriptor.SampleModule);

                            foreach (var lamp in lamps)
                                AddLamp(source1, lamp);

                            if (internalMaximumReferenceSupport)
                            {
                                foreach (ISpectralMultiplexerControl mux in muxe)
                                    AddMultiplexer(source1, mux);
                            }

                            (source1 as SpectralSpectrumSource)
                                .SetDefaultBehaviours(internalMaximumReferenceSupport, true, isLampAlwaysOn);
                        }

                        // Reflection
                        sources2.Add(CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Reflection));
                        // Transmission
                        sources2.Add(CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Transmission));
                        // Bypass
                        sources2.Add(CreateSpectrumSource(isGarmerioSS, Common.Constants.SpectralMeasurementChannelType.Bypass));

                        // The NIR triple repeats the VIS setup against the NIR module.
                        foreach (ISpectrumSource source2 in sources2)
                        {
                            source2.AddLink(modulesDescriptor.SampleNirPartModuleOfWideRange);

                            foreach (var lamp in lamps)
                                AddLamp(source2, lamp);

                            if (internalMaximumReferenceSupport)
                            {
                                foreach (ISpectralMultiplexerControl mux in muxe)
                                    AddMultiplexer(source2, mux);
                            }

                            (source2 as SpectralSpectrumSource)
                                .SetDefaultBehaviours(internalMaximumReferenceSupport, true, isLampAlwaysOn);
                        }

                        // Nothing is linked to unit until all six sources are configured. The VIS
                        // triple goes first (Reflection, Transmission, Bypass), then the NIR
                        // triple in the same order.
                        foreach (ISpectrumSource source1 in sources1)
                            unit.AddLink(source1);

                        foreach (ISpectrumSource source2 in sources2)
                            unit.AddLink(source2);
                    }
                    catch (Exception)
                    {
                        // ForEach is a List<T> method, which is why the filtered sequence is
                        // materialised with ToList first.
                        sources1
                            .Where(ss => ss != null)
                            .ToList()
                            .ForEach(ss => ss.Dispose());

                        sources2
                            .Where(ss => ss != null)
                            .ToList()
                            .ForEach(ss => ss.Dispose());

                        throw;
                    }
                }

                    break;
                // VIS triple beam creates Reflection, Transmission and Bypass sources. Without
                // hasA10 they link to SampleModule, SampleModuleT and BypassModule, the three
                // modules CreateCentaurusModules fills for this type. With hasA10 all three link
                // to SampleModule, the only slot that method fills in that case.
                case ModulesDescriptorType.VisTripleBeam:
                {
                    ISpectrumSource reflectionSpectrumSource = null;
                    ISpectrumSource transmissionSpectrumSource = null;
                    ISpectrumSource bypassSpectrumSource = null;

                    try
                    {
                        reflectionSpectrumSource = CreateSpectrumSource(isGarmerioSS,
                            Common.Constants.SpectralMeasurementChannelType.Reflection);
                        reflectionSpectrumSource.AddLink(modulesDescriptor.SampleModule);

                        foreach (var lamp in lamps)
                            AddLamp(reflectionSpectrumSource, lamp);

                        if (internalMaximumReferenceSupport)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(reflectionSpectrumSource, mux);
                        }

                        (reflectionSpectrumSource as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, true, isLampAlwaysOn);

                        // The transmission source's channel type is fixed and does not come from
                        // isTransmission.
                        transmissionSpectrumSource = CreateSpectrumSource(isGarmerioSS,
                            Common.Constants.SpectralMeasurementChannelType.Transmission);
                        // legacy A9/A10 transmission case, must be slightly done differently in RalsaRo
                        transmissionSpectrumSource.AddLink(hasA10
                            ? modulesDescriptor.SampleModule
                            : modulesDescriptor.SampleModuleT);

                        foreach (var lamp in lamps)
                            AddLamp(transmissionSpectrumSource, lamp);

                        if (internalMaximumReferenceSupport)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(transmissionSpectrumSource, mux);
                        }

                        (transmissionSpectrumSource as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, true, isLampAlwaysOn);

                        bypassSpectrumSource = CreateSpectrumSource(isGarmerioSS,
                            Common.Constants.SpectralMeasurementChannelType.Bypass);
                        // Bypass follows the same rule as transmission: the sample module when
                        // hasA10 is set, BypassModule otherwise.
                        bypassSpectrumSource.AddLink(hasA10
                            ? modulesDescriptor.SampleModule
                            : modulesDescriptor.BypassModule);

                        foreach (var lamp in lamps)
                            AddLamp(bypassSpectrumSource, lamp);

                        if (internalMaximumReferenceSupport)
                        {
                            foreach (ISpectralMultiplexerControl mux in muxe)
                                AddMultiplexer(bypassSpectrumSource, mux);
                        }

                        (bypassSpectrumSource as SpectralSpectrumSource)
                            .SetDefaultBehaviours(internalMaximumReferenceSupport, true, isLampAlwaysOn);

                        // The sources are linked to unit in the order reflection, transmission,
                        // bypass, and only after all three are configured.
                        unit.AddLink(reflectionSpectrumSource);
                        unit.AddLink(transmissionSpectrumSource);
                        unit.AddLink(bypassSpectrumSource);
                    }
                    catch (Exception)
                    {
                        reflectionSpectrumSource?.Dispose();
                        transmissionSpectrumSource?.Dispose();
                        bypassSpectrumSource?.Dispose();
                        throw;
                    }
                }

                    break;
                // Other descriptor types create no sources, but the measuring-beam rule after the
                // switch still runs for them.
                default:
                    break;
            }

            //Open MeasuringBeam every time
            if (internalMaximumReferenceSupport && muxe.Count > 0 && lamps.Count == 1)
                lamps[0].InitOpensMeasuringbeam = true;
        }

        /// <summary>
        /// Returns the Garmerio variant when isGarmerioSS is set and the base type otherwise. Only
        /// SpectralType is set; all linking is left to the caller.
        /// </summary>
        public static SpectralSpectrumSource CreateSpectrumSource(bool isGarmerioSS, Common.Constants.SpectralMeasurementChannelType type)
        {
            // Both variants are SpectralSpectrumSource instances, which is why callers can cast
            // the result to that type and call SetDefaultBehaviours.
            SpectralSpectrumSource spectrumSource = isGarmerioSS ?
                new GarmerioSpectralSpectrumSource() :
                new SpectralSpectrumSource();

            spectrumSource.SpectralType = type;
            return spectrumSource;
        }

        /// <summary>
        /// Null entries in a lamp list are skipped rather than linked; for example, a list holding
        /// one lamp and one null adds a single link.
        /// </summary>
        private static void AddLamp(ISpectrumSource spectrumSource, ILampControl lamp)
        {
            if (lamp != null)
                spectrumSource.AddLink(lamp);
        }

        /// <summary>
        /// Multiplexer lists follow the same null-skipping rule.
        /// </summary>
        private static void AddMultiplexer(ISpectrumSource spectrumSource, ISpectralMultiplexerControl mux)
        {
            if (mux != null)
                spectrumSource.AddLink(mux);
        }

        /// <summary>
        /// Selects one of six presets in GetSimModule: VIS and NIR paths for reflection,
        /// transmission and bypass.
        /// </summary>
        private enum SpectralModuleType
        {
            ReflectionVis,
            ReflectionNir,
            TransmissionVis,
            TransmissionNir,
            BypassVis,
            BypassNir
        }

        /// <summary>
        /// Builds a descriptor of simulated modules on one new simulated frame and interface pair,
        /// but only for VisSingleBeam, VisNirSingleBeam, VisDoubleBeam and VisNirDoubleBeam.
        /// isTransmission selects the transmission presets for the sample slots. With
        /// internalMaximumReferenceSupport, the bypass slots reuse the sample module objects
        /// instead of creating bypass presets.
        /// </summary>
        public static ModulesDescriptor CreateSimModules(ModulesDescriptorType type, bool internalMaximumReferenceSupport,
            bool isTransmission)
        {
            // The frame is linked to its interface before any module is created, and every module
            // built below links to this same frame.
            var spectrometerFrame = new SimSpectrometerFrame();
            var spectrometerInterface = new SimSpectrometerInterface();
            spectrometerFrame.AddLink(spectrometerInterface);
            var modeDescriptor = new ModulesDescriptor(type);

            switch (type)
            {
                case ModulesDescriptorType.VisSingleBeam:
                    modeDescriptor.SampleModule = GetSimModule(
                        isTransmission
                            ? SpectralModuleType.TransmissionVis
                            : SpectralModuleType.ReflectionVis, spectrometerFrame);
                    // The presets do not set SpectralRange, so each slot gets its range right
                    // after the module is created.
                    modeDescriptor.SampleModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    break;
                case ModulesDescriptorType.VisNirSingleBeam:
                    modeDescriptor.SampleModule =
                        GetSimModule(
                            isTransmission
                                ? SpectralModuleType.TransmissionVis
                                : SpectralModuleType.ReflectionVis, spectrometerFrame);
                    modeDescriptor.SampleModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    modeDescriptor.SampleNirPartModuleOfWideRange = GetSimModule(
                        isTransmission
                            ? SpectralModuleType.TransmissionNir
                            : SpectralModuleType.ReflectionNir, spectrometerFrame);
                    modeDescriptor.SampleNirPartModuleOfWideRange.SpectralRange = Common.Constants.SpectralRange.NIR;
                    break;
                case ModulesDescriptorType.VisDoubleBeam:
                    modeDescriptor.SampleModule =
                        GetSimModule(
                            isTransmission
                                ? SpectralModuleType.TransmissionVis
                                : SpectralModuleType.ReflectionVis, spectrometerFrame);
                    modeDescriptor.SampleModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    // With internal reference support, BypassModule is the same object as
                    // SampleModule, so the following range assignment writes VIS to that shared
                    // module again. Otherwise a separate BypassVis preset on slot 2 is created.
                    modeDescriptor.BypassModule = internalMaximumReferenceSupport
                        ? modeDescriptor.SampleModule
                        : GetSimModule(
                            SpectralModuleType.BypassVis,
                            spectrometerFrame);
                    modeDescriptor.BypassModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    break;
                case ModulesDescriptorType.VisNirDoubleBeam:
                    modeDescriptor.SampleModule =
                        GetSimModule(
                            isTransmission
                                ? SpectralModuleType.TransmissionVis
                                : SpectralModuleType.ReflectionVis, spectrometerFrame);
                    modeDescriptor.SampleModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    modeDescriptor.SampleNirPartModuleOfWideRange =
                        GetSimModule(
                            isTransmission
                                ? SpectralModuleType.TransmissionNir
                                : SpectralModuleType.ReflectionNir, spectrometerFrame);
                    modeDescriptor.SampleNirPartModuleOfWideRange.SpectralRange = Common.Constants.SpectralRange.NIR;
                    modeDescriptor.BypassModule = internalMaximumReferenceSupport
                        ? modeDescriptor.SampleModule
                        : GetSimModule(
                            SpectralModuleType.BypassVis,
                            spectrometerFrame);
                    modeDescriptor.BypassModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    // The NIR bypass follows the same sharing rule: it reuses the sample NIR
                    // module, or otherwise creates a BypassNir preset on slot 3.
                    modeDescriptor.BypassNirPartModuleOfWideRange = internalMaximumReferenceSupport
                        ? modeDescriptor.SampleNirPartModuleOfWideRange
                        : GetSimModule(
                            SpectralModuleType.BypassNir,
                            spectrometerFrame);
                    modeDescriptor.BypassNirPartModuleOfWideRange.SpectralRange = Common.Constants.SpectralRange.NIR;
                    break;
                // Types without a simulated layout return null rather than a partly filled
                // descriptor.
                case ModulesDescriptorType.VisNirTripleBeam:
                case ModulesDescriptorType.VisTripleBeam:
                case ModulesDescriptorType.MultiChannel:
                case ModulesDescriptorType.NirDoubleBeam:
                case ModulesDescriptorType.NirSingleBeam:
                case ModulesDescriptorType.OldVisDoubleBeam:
                case ModulesDescriptorType.OldVisSingleBeam:
                case ModulesDescriptorType.Unspecified:
                case ModulesDescriptorType.UnspecifiedSingleBeam:
                case ModulesDescriptorType.UnspecifiedDoubleBeam:
                default:
                    return null;
            }

            return modeDescriptor;
        }

        /// <summary>
        /// Returns a SimSpectrometerModule with a fixed slot, wavelength range and simulated dark
        /// offset per preset. Each preset uses its own values; for example, ReflectionVis covers
        /// 300 to 1050 with offset 100, and TransmissionVis covers 301 to 1051 with offset 110. An
        /// unmatched enum value returns null. The serial and frame link are set only when both the
        /// module and the frame are non-null.
        /// </summary>
        private static ISpectralModule GetSimModule(SpectralModuleType moduleType, IComposable frame)
        {
            SimSpectrometerModule retVal = null;
            switch (moduleType)
            {
                // Slots used by the presets: 0 for both VIS sample presets, 1 for both NIR sample
                // presets, 2 for bypass VIS and 3 for bypass NIR.
                case SpectralModuleType.ReflectionVis:
                    retVal = new SimSpectrometerModule
                    {
                        SlotIndex = 0,
                        MinWavelength = 300,
                        MaxWavelength = 1050,
                        SimulatedDarkOffset = 100.0
                    };
                    break;
                case SpectralModuleType.ReflectionNir:
                    retVal = new SimSpectrometerModule
                    {
                        SlotIndex = 1,
                        MinWavelength = 900,
                        MaxWavelength = 2200,
                        SimulatedDarkOffset = 130.0
                    };
                    break;
                case SpectralModuleType.TransmissionVis:
                    retVal = new SimSpectrometerModule
                    {
                        SlotIndex = 0,
                        MinWavelength = 301,
                        MaxWavelength = 1051,
                        SimulatedDarkOffset = 110.0
                    };
                    break;
                case SpectralModuleType.TransmissionNir:
                    retVal = new SimSpectrometerModule
                    {
                        SlotIndex = 1,
                        MinWavelength = 901,
                        MaxWavelength = 2201,
                        SimulatedDarkOffset = 120.0
                    };
                    break;
                case SpectralModuleType.BypassVis:
                    retVal = new SimSpectrometerModule
                    {
                        SlotIndex = 2,
                        MinWavelength = 302,
                        MaxWavelength = 1049,
                        SimulatedDarkOffset = 140.0
                    };
                    break;
                case SpectralModuleType.BypassNir:
                    retVal = new SimSpectrometerModule
                    {
                        SlotIndex = 3,
                        MinWavelength = 899,
                        MaxWavelength = 2202,
                        SimulatedDarkOffset = 150.0
                    };
                    break;

                default:
                    break;
            }

            if (retVal != null && frame != null)
            {
                // The serial is the decimal text of the instance's GetHashCode result. It is
                // assigned before the module is linked to the frame.
                retVal.ModuleSerial = retVal.GetHashCode().ToString();
                retVal.AddLink(frame);
            }
            return retVal;
        }

        /// <summary>
        /// Creates a simulated continuous lamp and links it to the given frame. If linking throws,
        /// only the new lamp is disposed, since the frame belongs to the caller.
        /// </summary>
        public static ISpectralContinuousLampControl CreateContinuousLamp(SimSpectrometerFrame frame)
        {
            ISpectralContinuousLampControl lamp = null;
            try
            {
                lamp = new SimSpectrometerContinuousLamp() as ISpectralContinuousLampControl;
                lamp.AddLink(frame);

                return lamp;
            }
            catch (Exception)
            {
                lamp?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Same create, link, or dispose-and-rethrow pattern, this time for a simulated
        /// multiplexer.
        /// </summary>
        public static ISpectralMultiplexerControl CreateMultiplexer(SimSpectrometerFrame frame)
        {
            ISpectralMultiplexerControl mux = null;
            try
            {
                mux = new SimSpectrometerMultiplexer() as ISpectralMultiplexerControl;
                mux.AddLink(frame);

                return mux;
            }
            catch (Exception)
            {
                mux?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Simulated digital input, built with the same pattern; the frame is never disposed here.
        /// </summary>
        public static IDigitalInputChannel CreateDigitalInputChannel(SimSpectrometerFrame frame)
        {
            IDigitalInputChannel digIn = null;
            try
            {
                digIn = new SimSpectrometerDigitalInput() as IDigitalInputChannel;
                digIn.AddLink(frame);

                return digIn;
            }
            catch (Exception)
            {
                digIn?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Simulated digital output, built with the same pattern; the frame is never disposed here.
        /// </summary>
        public static IDigitalOutputChannel CreateDigitalOutputChannel(SimSpectrometerFrame frame)
        {
            IDigitalOutputChannel digOut = null;
            try
            {
                digOut = new SimSpectrometerDigitalOutput() as IDigitalOutputChannel;
                digOut.AddLink(frame);

                return digOut;
            }
            catch (Exception)
            {
                digOut?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Chooses the interface from connectionType. Tcp gives the Ethernet interface and LibUsb
        /// the libusb one. RS232 and CzCanRS232 both give LcsSpectrometerInterfaceRs232, differing
        /// only in UseCzCanServer. Every other value falls back to the USB interface.
        /// </summary>
        public static CenSpectrometerFrame CreateCentaurusFrameWithInterface(DeviceConnectionType connectionType)
        {
            CenSpectrometerInterfaceBase spectrometerInterface;
            if (connectionType == DeviceConnectionType.Tcp)
            {
                spectrometerInterface = new CenSpectrometerInterfaceEthernet();
            }
            else if (connectionType == DeviceConnectionType.LibUsb)
            {
                spectrometerInterface = new CenSpectrometerInterfaceLibUsb();
            }
            else if (connectionType == DeviceConnectionType.RS232)
            {
                spectrometerInterface = new LcsSpectrometerInterfaceRs232
                {
                    UseCzCanServer = false
                };
            }
            else if (connectionType == DeviceConnectionType.CzCanRS232)
            {
                spectrometerInterface = new LcsSpectrometerInterfaceRs232
                    {UseCzCanServer = true};
            }
            else
            {
                spectrometerInterface = new CenSpectrometerInterfaceUsb();
            }

            // The two RS-232 connection types get an LcsSpectrometerFrame and all others a
            // CenSpectrometerFrame. The Lcs frame is cast to the base type so both branches of the
            // conditional have the same type.
            var spectrometerFrame = connectionType == DeviceConnectionType.RS232 ||
                                    connectionType == DeviceConnectionType.CzCanRS232
                ? new LcsSpectrometerFrame() as CenSpectrometerFrame
                : new CenSpectrometerFrame();
            spectrometerFrame.AddLink(spectrometerInterface);
            return spectrometerFrame;
        }

        /// <summary>
        /// Creates CenSpectrometerModule objects, each with an Index and a SpectralRange, links
        /// each to frame and places it in a descriptor slot. isLcs matters only for VisSingleBeam.
        /// mcs732 affects only VisNirDoubleBeam. hasA10 changes indices or the set of modules for
        /// VisNirDoubleBeam, VisTripleBeam and VisNirTripleBeam. The old and unspecified types
        /// return null.
        /// </summary>
        public static ModulesDescriptor CreateCentaurusModules(ICenFrame frame, ModulesDescriptorType type,
            bool internalMaximumReferenceSupport, bool hasA10, bool mcs732, bool isLcs)
        {
            var modeDescriptor = new ModulesDescriptor(type);
            switch (type)
            {
                case ModulesDescriptorType.VisSingleBeam:
                {
                    // Only this case honours isLcs, swapping in an LcsSpectrometerModule; every
                    // other case creates plain CenSpectrometerModule objects.
                    CenSpectrometerModule simpleModule = isLcs ? new LcsSpectrometerModule() : new CenSpectrometerModule();
                    simpleModule.Index = 1;
                    simpleModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    simpleModule.AddLink(frame);
                    modeDescriptor.SampleModule = simpleModule;
                    break;
                }
                // The NIR module (Index 2) is created and linked before the VIS module (Index 1);
                // isLcs is not consulted here.
                case ModulesDescriptorType.VisNirSingleBeam:
                    var secondSimpleModule = new CenSpectrometerModule {Index = 2};
                    secondSimpleModule.SpectralRange = Common.Constants.SpectralRange.NIR;
                    secondSimpleModule.AddLink(frame);
                    modeDescriptor.SampleNirPartModuleOfWideRange = secondSimpleModule;

                    var firstSimpleModule = new CenSpectrometerModule {Index = 1};
                    firstSimpleModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    firstSimpleModule.AddLink(frame);
                    modeDescriptor.SampleModule = firstSimpleModule;
                    break;
                case ModulesDescriptorType.VisDoubleBeam:
                    var first = new CenSpectrometerModule {Index = 1};
                    first.SpectralRange = Common.Constants.SpectralRange.VIS;
                    first.AddLink(frame);
                    modeDescriptor.SampleModule = first;
                    // With internal reference support, the bypass slot reuses the sample module,
                    // so no Index 2 module is created.
                    if (internalMaximumReferenceSupport)
                    {
                        modeDescriptor.BypassModule = first;
                    }
                    else
                    {
                        var second = new CenSpectrometerModule {Index = 2};
                        second.SpectralRange = Common.Constants.SpectralRange.VIS;
                        second.AddLink(frame);
                        modeDescriptor.BypassModule = second;
                    }

                    break;
                case ModulesDescriptorType.VisNirDoubleBeam:
                {
                    // Index table, with mcs732 taking precedence over hasA10. mcs732 gives VIS 3,
                    // NIR 2, bypass VIS 4, bypass NIR 1. hasA10 alone gives VIS 1, NIR 2, bypass
                    // VIS 4, bypass NIR 3. Neither gives VIS 2, NIR 1, bypass VIS 4, bypass NIR 3.
                    // The u suffixes keep both branches of each conditional unsigned.
                    var firstModule = new CenSpectrometerModule {Index = mcs732 ? 3u : hasA10 ? 1u : 2u};
                    firstModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                    firstModule.AddLink(frame);
                    modeDescriptor.SampleModule = firstModule;

                    var secondModule = new CenSpectrometerModule {Index = mcs732 ? 2u : hasA10 ? 2u : 1u};
                    secondModule.SpectralRange = Common.Constants.SpectralRange.NIR;
                    secondModule.AddLink(frame);
                    modeDescriptor.SampleNirPartModuleOfWideRange = secondModule;

                    // Internal reference support reuses the two sample modules for bypass. That
                    // case creates two modules; the other case creates four.
                    if (internalMaximumReferenceSupport)
                    {
                        modeDescriptor.BypassModule = firstModule;
                        modeDescriptor.BypassNirPartModuleOfWideRange = secondModule;
                    }
                    else
                    {
                        var thirdModule = new CenSpectrometerModule {Index = 4};
                        thirdModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                        thirdModule.AddLink(frame);
                        modeDescriptor.BypassModule = thirdModule;

                        // Only mcs732 changes the NIR bypass index (1 instead of 3); hasA10 has no
                        // effect on it.
                        var forthModule = new CenSpectrometerModule {Index = mcs732 ? 1u : 3u};
                        forthModule.SpectralRange = Common.Constants.SpectralRange.NIR;
                        forthModule.AddLink(frame);
                        modeDescriptor.BypassNirPartModuleOfWideRange = forthModule;
                    }

                    break;
                }
                // Differs from VisSingleBeam only in its NIR range; isLcs is not applied.
                case ModulesDescriptorType.NirSingleBeam:
                {
                    var simpleModule = new CenSpectrometerModule {Index = 1};
                    simpleModule.SpectralRange = Common.Constants.SpectralRange.NIR;
                    simpleModule.AddLink(frame);
                    modeDescriptor.SampleModule = simpleModule;

                    break;
                }
                // Same sharing rule as VisDoubleBeam, with NIR ranges: bypass is the sample module
                // under internal reference support, otherwise a separate module with Index 2.
                case ModulesDescriptorType.NirDoubleBeam:
                {
                    var firstModule = new CenSpectrometerModule {Index = 1};
                    firstModule.SpectralRange = Common.Constants.SpectralRange.NIR;
                    firstModule.AddLink(frame);
                    modeDescriptor.SampleModule = firstModule;
                    if (internalMaximumReferenceSupport)
                    {
                        modeDescriptor.BypassModule = firstModule;
                    }
                    else
                    {
                        var secondModule = new CenSpectrometerModule {Index = 2};
                        secondModule.SpectralRange = Common.Constants.SpectralRange.NIR;
                        secondModule.AddLink(frame);
                        modeDescriptor.BypassModule = secondModule;
                    }

                    break;
                }
                case ModulesDescriptorType.VisTripleBeam:
                {
                    // internalMaximumReferenceSupport is not used here. With hasA10, only
                    // SampleModule is filled, and CreateSpectralMeasurementChannel links all three
                    // triple-beam sources to it. Without hasA10, Index 1, 2 and 3 fill
                    // SampleModule, SampleModuleT and BypassModule.
                    if (hasA10)
                    {
                        var firstModule = new CenSpectrometerModule {Index = 1};
                        firstModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                        firstModule.AddLink(frame);
                        modeDescriptor.SampleModule = firstModule;
                    }
                    else
                    {
                        var thirdModule = new CenSpectrometerModule {Index = 1};
                        thirdModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                        thirdModule.AddLink(frame);
                        modeDescriptor.SampleModule = thirdModule;

                        var secondModule = new CenSpectrometerModule {Index = 2};
                        secondModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                        secondModule.AddLink(frame);
                        modeDescriptor.SampleModuleT = secondModule;

                        var fourthModule = new CenSpectrometerModule {Index = 3};
                        fourthModule.SpectralRange = Common.Constants.SpectralRange.VIS;
                        fourthModule.AddLink(frame);
                        modeDescriptor.BypassModule = fourthModule;
                    }

                    break;
                }
                case ModulesDescriptorType.VisNirTripleBeam:
                {
                    // Only the hasA10 layout exists: a NIR module with Index 2 and a VIS module
                    // with Index 1, with no bypass slots. CreateSpectralMeasurementChannel links
                    // all six VIS-NIR triple-beam sources to just these two modules.
                    if (!hasA10)
                        throw new NotImplementedException("VisNirTripleBeam");


                    CenSpectrometerModule module1 = new CenSpectrometerModule {Index = 2};
                    module1.SpectralRange = Common.Constants.SpectralRange.NIR;
                    module1.AddLink(frame);
                    modeDescriptor.SampleNirPartModuleOfWideRange = module1;

                    CenSpectrometerModule module2 = new CenSpectrometerModule {Index = 1};
                    module2.SpectralRange = Common.Constants.SpectralRange.VIS;
                    module2.AddLink(frame);
                    modeDescriptor.SampleModule = module2;

                    break;
                }
                // These types yield null, and the descriptor created above is not returned.
                case ModulesDescriptorType.OldVisSingleBeam:
                case ModulesDescriptorType.OldVisDoubleBeam:
                case ModulesDescriptorType.Unspecified:
                case ModulesDescriptorType.UnspecifiedSingleBeam:
                case ModulesDescriptorType.UnspecifiedDoubleBeam:

                    return null;
                default:
                    return null;
            }

            return modeDescriptor;
        }
        /// <summary>
        /// Creates a new CenLampFrame on the given interface and an internal lamp on that frame.
        /// Because this method created the frame, a failure disposes both the lamp and the frame;
        /// the interface is never disposed here.
        /// </summary>
        public static CenSpectrometerContinuousLampIntern CreateContinuousLampIntern(
            CenSpectrometerInterfaceBase cenInterface)
        {
            CenSpectrometerContinuousLampIntern lamp = null;
            ICenFrame lampFrame = null;
            try
            {
                lampFrame = new CenLampFrame();
                lampFrame.AddLink(cenInterface);

                lamp = new CenSpectrometerContinuousLampIntern();
                lamp.AddLink(lampFrame);

                return lamp;
            }
            catch (Exception)
            {
                lamp?.Dispose();
                lampFrame?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Same as the interface overload of CreateContinuousLampIntern, but with a
        /// CenCombinedLampMuxFrame, the frame type CreateA10Multiplexer creates when it owns its
        /// frame.
        /// </summary>
        public static CenSpectrometerContinuousLampA10 CreateContinuousLampA10(
            CenSpectrometerInterfaceBase cenInterface)
        {
            CenSpectrometerContinuousLampA10 lamp = null;
            ICenFrame lampFrame = null;
            try
            {
                lampFrame = new CenCombinedLampMuxFrame();
                lampFrame.AddLink(cenInterface);

                lamp = new CenSpectrometerContinuousLampA10();
                lamp.AddLink(lampFrame);

                return lamp;
            }
            catch (Exception)
            {
                lamp?.Dispose();
                lampFrame?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns a power-safe lamp on a combined frame whose LogicalAddress is fixed to 0x04. The
        /// address is assigned before the frame is linked to the interface. Both the lamp and the
        /// frame are disposed on failure.
        /// </summary>
        public static CenSpectrometerContinuousLampPowerSafe CreateContinuousLampAuraHandheld(
            CenSpectrometerInterfaceBase cenInterface)
        {
            CenSpectrometerContinuousLampPowerSafe lamp = null;
            CenCombinedLampMuxFrame lampFrame = null;
            try
            {
                lampFrame = new CenCombinedLampMuxFrame();
                lampFrame.LogicalAddress = 0x04;
                lampFrame.AddLink(cenInterface);

                lamp = new CenSpectrometerContinuousLampPowerSafe();
                lamp.AddLink(lampFrame);

                return lamp;
            }
            catch (Exception)
            {
                lamp?.Dispose();
                lampFrame?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// This overload takes an existing CenLampFrame, so only the lamp is created, and only the
        /// lamp is disposed on failure.
        /// </summary>
        public static CenSpectrometerContinuousLampIntern CreateContinuousLampIntern(CenLampFrame frame)
        {
            CenSpectrometerContinuousLampIntern lamp = null;
            try
            {
                lamp = new CenSpectrometerContinuousLampIntern();
                lamp.AddLink(frame);

                return lamp;
            }
            catch (Exception)
            {
                lamp?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The external lamp links directly to the spectrometer frame rather than to a dedicated
        /// lamp frame; only the lamp is disposed on failure.
        /// </summary>
        public static CenSpectrometerContinuousLampExtern CreateContinuousLampExtern(CenSpectrometerFrame frame)
        {
            CenSpectrometerContinuousLampExtern lamp = null;
            try
            {
                lamp = new CenSpectrometerContinuousLampExtern();
                lamp.AddLink(frame);

                return lamp;
            }
            catch (Exception)
            {
                lamp?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates its own CenClh711LampFrame on the interface, then the lamp on it; both are
        /// disposed if anything throws.
        /// </summary>
        public static CenSpectrometerContinuousLampClh711 CreateContinuousLampClh711(
            CenSpectrometerInterfaceBase cenInterface)
        {
            CenSpectrometerContinuousLampClh711 lamp = null;
            ICenFrame lampFrame = null;
            try
            {
                lampFrame = new CenClh711LampFrame();
                lampFrame.AddLink(cenInterface);

                lamp = new CenSpectrometerContinuousLampClh711();
                lamp.AddLink(lampFrame);

                return lamp;
            }
            catch (Exception)
            {
                lamp?.Dispose();
                lampFrame?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// hasOssMotor selects the OSS frame and multiplexer pair; otherwise the plain revolver
        /// pair is used. A logicalAddress of 0 keeps the frame's own address, and any positive
        /// value replaces it before the frame is linked. The frame is created here, so both it and
        /// the multiplexer are disposed on failure.
        /// </summary>
        public static CenSpectrometerMultiplexerBase CreateRevolverMultiplexer(CenSpectrometerInterfaceBase cenInterface, bool hasOssMotor, uint logicalAddress)
        {
            CenSpectrometerMultiplexerBase mux = null;
            CenFrameBase lampFrame = null;
            try
            {
                if (hasOssMotor)
                {
                    lampFrame = new CenRevolverMultiplexerOssFrame();
                    if(logicalAddress > 0)
                        lampFrame.LogicalAddress = logicalAddress;
                    lampFrame.AddLink(cenInterface);

                    mux = new CenSpectrometerRevolverMultiplexerOss();
                }
                else
                {
                    lampFrame = new CenRevolverMultiplexerFrame();
                    if(logicalAddress > 0)
                        lampFrame.LogicalAddress = logicalAddress;
                    lampFrame.AddLink(cenInterface);

                    mux = new CenSpectrometerRevolverMultiplexer();
                }
                
                // In both branches, the multiplexer is linked last, after its frame is already
                // connected to the interface.
                mux.AddLink(lampFrame);
                return mux;
            }
            catch (Exception)
            {
                mux?.Dispose();
                lampFrame?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// With a null frame, this method creates a CenCombinedLampMuxFrame, applies a positive
        /// logicalAddress, links it to cenInterface and owns it. With a supplied frame, that frame
        /// is used as it is, and cenInterface and logicalAddress are ignored; this lets the
        /// multiplexer join a combined frame already in use.
        /// </summary>
        public static CenSpectrometerMultiplexerBase CreateA10Multiplexer(CenFrameBase frame, CenSpectrometerInterfaceBase cenInterface, uint logicalAddress)
        {
            CenSpectrometerMultiplexerBase mux = null;
            // Ownership is decided before frame is reassigned, because afterwards frame is no
            // longer null and the distinction would be lost.
            bool isOwner = frame == null;
            try
            {
                
                if (isOwner)
                {
                    frame = new CenCombinedLampMuxFrame();
                    if (logicalAddress > 0)
                        frame.LogicalAddress = logicalAddress;
                    frame.AddLink(cenInterface);
                }

                mux = new CenSpectrometerRevolverMultiplexerA10();
                mux.AddLink(frame);
                return mux;
            }
            catch (Exception)
            {
                mux?.Dispose();
                // A supplied frame is never disposed here, since isOwner is false for it; only a
                // frame this call created is disposed.
                if(frame != null && isOwner)
                    frame.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates a digital input on the spectrometer frame; on failure only the channel is
        /// disposed and the exception is rethrown.
        /// </summary>
        public static IDigitalInputChannel CreateDigitalInputChannel(CenSpectrometerFrame frame)
        {
            IDigitalInputChannel digIn = null;
            try
            {
                digIn = new CenSpectrometerDigIn() as IDigitalInputChannel;
                digIn.AddLink(frame);

                return digIn;
            }
            catch (Exception)
            {
                digIn?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates a digital output on the spectrometer frame, with the same dispose-and-rethrow
        /// handling as the input channel.
        /// </summary>
        public static IDigitalOutputChannel CreateDigitalOutputChannel(CenSpectrometerFrame frame)
        {
            IDigitalOutputChannel digOut = null;
            try
            {
                digOut = new CenSpectrometerDigOut() as IDigitalOutputChannel;
                digOut.AddLink(frame);

                return digOut;
            }
            catch (Exception)
            {
                digOut?.Dispose();
                throw;
            }
        }

        #endregion
    }
}
