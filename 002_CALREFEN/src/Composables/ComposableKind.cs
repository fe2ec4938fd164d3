/*
 * Lists the kinds of components in the composable tree, each with a fixed number from 0 to 53,
 * plus many aliases. An alias shares its target's number, so the two compare equal. ToString on
 * such a value may return any of the names with that number. A switch can't have a case for both
 * an alias and its target.
 */
namespace CALREFEN.Composables
{
    public enum ComposableKind
    {
        Unknown = 0,

        Application = 1,

        ApplicationController = 2,

        Equipment = 3,

        SpectralMeasurementChannel = 4,

        TransmissionMeasurementChannel = 5,

        ReflectionMeasurementChannel = 6,

        DigitalInputChannel = 7,

        DigitalOutputChannel = 8,

        NumericalInputChannel = 9,

        NumericalOutputChannel = 10,

        TextualInputChannel = 11,

        TextualOutputChannel = 12,

        SpectrumSource = 13,

        SpectrometerModule = 14,

        SpectrometerContinuousLamp = 15,

        SpectrometerFlashLamp = 16,

        SpectrometerMultiplexer = 17,

        SpectrometerFrame = 18,

        HardwareInterface = 19,

        PositioningSystem = 20,

        TraversingService = 21,

        Device = 22,

        MeasurementUnit = 23,

        ProcessController = 24,

        IOInterface = 25,

        IOOpcInterface = 26,

        DeviceCollection = 27,

        ResultQueue = 28,

        OPCLink = 29,

        EventHistory = 30,

        DatabaseHistory = 31,

        AuthenticationService = 32,

        SystemStatusChannel = 33,

        ProcessPerformanceMonitor = 34,

        Feature = 35,

        DynamicSignalTowerSignalConfiguration = 36,

        Network = 37,

        TestEquipment = 38,

        Diagnosis = 39,

        IOConfiguration = 40,

        TagMappedIOInterface = 41,

        IOFunction = 42,

        ManagedApplication = 43,

        Axis = 44,

        BusLink = 45,

        Clamp = 46,

        Service = 47,

        Generic = 48,

        AccessComponent = 49,

        ManagedProcessLinker = 50,

        // Other names that callers use for the kinds above; a link takes a child only of its own kind.
        DigitalInput = DigitalInputChannel,

        DigitalInChannel = DigitalInputChannel,

        DigitalOutput = DigitalOutputChannel,

        DigitalOutChannel = DigitalOutputChannel,

        NumericalInput = NumericalInputChannel,

        NumericalInChannel = NumericalInputChannel,

        /// <summary>
        /// Channel equals NumericalInputChannel (9), so a check against Channel matches numerical
        /// input channels only.
        /// </summary>
        Channel = NumericalInputChannel,

        NumericalOutput = NumericalOutputChannel,

        CommunicationDevice = BusLink,

        BusCoupler = BusLink,

        /// <summary>
        /// Component, InitializationDependency and the three Source names all equal BusLink (45).
        /// </summary>
        Component = BusLink,

        InitializationDependency = BusLink,

        DigitalInputSource = BusLink,

        DigitalOutputSource = BusLink,

        NumericalInputSource = BusLink,

        Ioc = Clamp,

        TagMappedIOFunction = IOFunction,

        DriverComponent = IOFunction,

        EventHistoryTagMappedIOFunction = IOFunction,

        NumericalInputChannelTagMappedIOFunction = IOFunction,

        CommunicationComponent = TagMappedIOInterface,

        HardwareLink = TagMappedIOInterface,

        CALREFEN_STACK = Service,

        /// <summary>
        /// ActUnit and SpectrometerGroup both equal Equipment (3).
        /// </summary>
        ActUnit = Equipment,

        Interface = Generic,

        Controller = ApplicationController,

        LabelPrinterEquipment = TestEquipment,

        ProcessTool = ProcessPerformanceMonitor,

        Tool = ProcessPerformanceMonitor,

        Monitoring = ProcessPerformanceMonitor,

        /// <summary>
        /// General, None and Undefined all equal Unknown (0), the default value of the enum.
        /// </summary>
        General = Unknown,

        // Kinds the configuration program creates from its menus, and its names for kinds above.
        Configuration = 51,

        /// <summary>
        /// Configuration, Action and Object take the new numbers 51 to 53 after the last base kind,
        /// 50; the names that follow are aliases again.
        /// </summary>
        Action = 52,

        Object = 53,

        None = Unknown,

        Driver = Device,

        DigitalChannel = DigitalInputChannel,

        SpectrometerGroup = Equipment,

        Linked = OPCLink,

        /// <summary>
        /// OldSpectrometer and Driver both equal Device (22), so they can't be told apart from it.
        /// </summary>
        OldSpectrometer = Device,

        Undefined = Unknown
    }
}
