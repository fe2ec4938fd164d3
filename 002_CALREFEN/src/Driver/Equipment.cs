/*
 * Equipment is the root composable that groups devices, measurement units and input, output and
 * positioning channels, which are linked through the ComposableLink collections below. The "full
 * collection" properties merge what linked devices expose with the equipment's own links,
 * de-duplicating by UniqueID so that the first occurrence wins. Each of these getters builds a new
 * collection on every read. Parameter export and import, the events, index lookups and the control
 * object all read from these merged views. During initialization, subscription components are
 * cross-registered before sub-components start, measurement unit events are attached after they
 * start, and those events are detached again before de-initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.PositioningChannel;

namespace CALREFEN.Driver
{
    [ComposableType(ComposableKind.Equipment, "General")]
    public class Equipment : ParameterizableBase, IEquipment
    {
        [ComposableLink(ComposableKind.Device, 0)]
        public IComposableCollection<IDevice> Devices { get; set; }

        [ComposableLink(ComposableKind.MeasurementUnit, 1)]
        public IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

        [ComposableLink(ComposableKind.DigitalInputChannel, 3)]
        public IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 4)]
        public IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        [ComposableLink(ComposableKind.NumericalInputChannel, 5)]
        public IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }

        [ComposableLink(ComposableKind.NumericalOutputChannel, 6)]
        public IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; set; }

        [ComposableLink(ComposableKind.TextualInputChannel, 7)]
        public IComposableCollection<ITextualInputChannel> TextualInputChannels { get; set; }

        [ComposableLink(ComposableKind.TextualOutputChannel, 8)]
        public IComposableCollection<ITextualOutputChannel> TextualOutputChannels { get; set; }

        [ComposableLink(ComposableKind.PositioningSystem, 9, 1)]
        public IComposableCollection<IPositioningChannel> PositioningChannels { get; set; }

        [ComposableLink(ComposableKind.Diagnosis, new string[] { "CALREFEN Diagnostic OPC UA Server" }, 11, 0, 5)]
        public IComposableCollection<IComposable> DebugServer { get; set; }

        /// <summary>
        /// Returns collection from equipment devices measurement units and own measurement units
        /// </summary>
        public IComposableCollection<IMeasurementUnit> MeasurementUnitFullCollection
        {
            get
            {
                // A new collection is built on each read, so adding to or removing from the result
                // never changes the equipment's links, and repeated reads repeat the whole device
                // walk.
                IComposableCollection<IMeasurementUnit> destCollection = new ComposableCollection<IMeasurementUnit>();
                foreach (IDevice device in Devices)
                {
                    // Spectrometer devices supply their own MeasurementUnits list. Any other
                    // device is searched through its child components, filtered to
                    // IMeasurementUnit.
                    if (device is ISpectrometerDevice spectrometerDevice)
                    {
                        AddComposable(destCollection, spectrometerDevice.MeasurementUnits);
                    }
                    else
                    {
                        AddComposable(destCollection,
                            new ComposableCollection<IMeasurementUnit>(device.GetChildComponents().OfType<IMeasurementUnit>()));
                    }
                    
                }
                // The equipment's own units are appended last. A unit already reached through a
                // device keeps its device position and is not added again, so the order is device
                // units in Devices order, then own units. GetMeasurementUnit depends on this
                // order.
                AddComposable(destCollection, MeasurementUnits);
                return destCollection;
            }
        }

        public IComposableCollection<ISystemStatusChannel> SystemStatusChannelFullCollection
        {
            get
            {
                ComposableCollection<ISystemStatusChannel> destCollection = new ComposableCollection<ISystemStatusChannel>();
                // Only the equipment's direct child components are scanned here, with no walk into
                // devices. Passing them through AddComposable drops entries that repeat a
                // UniqueID.
                AddComposable(destCollection, new ComposableCollection<ISystemStatusChannel>(GetChildComponents().OfType<ISystemStatusChannel>()));
                return destCollection;
            }
        }

        /// <summary>
        /// Returns collection from equipment devices positioning channels and own positioning channels
        /// </summary>
        public IComposableCollection<IPositioningChannel> PositioningChannelFullCollection
        {
            get
            {
                IComposableCollection<IPositioningChannel> destCollection =
                    new ComposableCollection<IPositioningChannel>();
                // Only devices deriving from PositioningDeviceBase contribute channels. A
                // positioning channel on any other device is included only if it is linked
                // directly to the equipment.
                foreach (PositioningDeviceBase device in Devices.OfType<PositioningDeviceBase>())
                {
                    AddComposable(destCollection, device.PositioningChannels);
                }
                AddComposable(destCollection, PositioningChannels);
                return destCollection;
            }
        }

        /// <summary>
        /// Merges src into destUnits in order, adding an item only when its UniqueID is not already
        /// present. For example, dest [A] plus src [A, B] gives [A, B]. A null src is ignored, and
        /// OfType skips null entries inside src.
        /// </summary>
        private static void AddComposable<TType>(IComposableCollection<TType> destUnits, IComposableCollection<TType> src) where TType : IComposable
        {
            if (src == null)
            {
                return;
            }
            foreach (TType addUnit in src.OfType<TType>())
            {
                if (!destUnits.Contains(addUnit.UniqueID))
                {
                    destUnits.Add(addUnit);
                }
            }
        }

        public IList<ISpectralMeasurementUnit> SpectralMeasurementUnits
        {
            get
            {
                // Type filter over a freshly merged unit collection. The returned list is a
                // separate copy built on each read.
                return MeasurementUnitFullCollection
                    .Where((IMeasurementUnit mu) => mu is ISpectralMeasurementUnit)
                    .Select((IMeasurementUnit mu) => (ISpectralMeasurementUnit)mu)
                    .ToList();
            }
        }

        public IList<INumericalMeasurementUnit> NumericalMeasurementUnits
        {
            get
            {
                // Same filtering as SpectralMeasurementUnits. A unit that implements both spectral
                // and numerical interfaces appears in both lists.
                return MeasurementUnitFullCollection
                    .Where((IMeasurementUnit mu) => mu is INumericalMeasurementUnit)
                    .Select((IMeasurementUnit mu) => (INumericalMeasurementUnit)mu)
                    .ToList();
            }
        }

        /// <summary>
        /// Returns collection from equipment devices digital input channels and own digital input channels
        /// </summary>
        public IComposableCollection<IDigitalInputChannel> DigitalInputChannelFullCollection
        {
            get
            {
                ComposableCollection<IDigitalInputChannel> destCollection =
                    new ComposableCollection<IDigitalInputChannel>();
                foreach (IDevice device in Devices)
                {
                    if (device is ISpectrometerDevice spectrometerDevice)
                    {
                        AddComposable(destCollection, spectrometerDevice.DigitalInputChannels);
                    }
                    else
                    {
                        // Non-spectrometer devices are scanned child by child instead of through
                        // AddComposable, so a second type test can be applied first.
                        foreach (IComposable childComponent in device.GetChildComponents())
                        {
                            // A child that is a digital output is skipped even if it also
                            // implements IDigitalInputChannel. Such a channel therefore appears
                            // only in DigitalOutputChannelFullCollection.
                            if (childComponent is IDigitalOutputChannel)
                            {
                                continue;
                            }
                            // This check repeats AddComposable's UniqueID de-duplication for the
                            // manual loop.
                            if (!(childComponent is IDigitalInputChannel input)
                                || destCollection.Contains(input.UniqueID))
                            {
                                continue;
                            }
                            destCollection.Add(input);
                        }
                    }
                }
                // Own digital input links are merged last, so a channel already taken from a
                // device is not duplicated.
                AddComposable(destCollection, DigitalInputChannels);
                return destCollection;
            }
        }

        /// <summary>
        /// Returns collection from equipment devices digital output channels and own digital output channels
        /// </summary>
        public IComposableCollection<IDigitalOutputChannel> DigitalOutputChannelFullCollection
        {
            get
            {
                ComposableCollection<IDigitalOutputChannel> destCollection =
                    new ComposableCollection<IDigitalOutputChannel>();
                foreach (IDevice device in Devices)
                {
                    // As with measurement units, spectrometers provide a dedicated list, while
                    // other devices are filtered by type from their children.
                    if (device is ISpectrometerDevice spectrometerDevice)
                    {
                        AddComposable(destCollection, spectrometerDevice.DigitalOutputChannels);
                    }
                    else
                    {
                        AddComposable(destCollection,
                            new ComposableCollection<IDigitalOutputChannel>(
                                device.GetChildComponents().OfType<IDigitalOutputChannel>()));
                    }
                }
                AddComposable(destCollection, DigitalOutputChannels);
                return destCollection;
            }
        }

        /// <summary>
        /// Returns collection from equipment devices numerical input channels and own numerical input channels
        /// </summary>
        public IComposableCollection<INumericalInputChannel> NumericalInputChannelFullCollection
        {
            get
            {
                ComposableCollection<INumericalInputChannel> destCollection =
                    new ComposableCollection<INumericalInputChannel>();
                // Unlike the digital inputs, there is no spectrometer branch here: every device's
                // child components are scanned directly.
                foreach (IDevice device in Devices)
                {
                    foreach (IComposable childComponent in device.GetChildComponents())
                    {
                        // Numerical outputs are excluded even when they also implement
                        // INumericalInputChannel, which keeps a two-way channel out of the input
                        // list.
                        if (childComponent is INumericalOutputChannel)
                        {
                            continue;
                        }
                        if (!(childComponent is INumericalInputChannel input)
                            || destCollection.Contains(input.UniqueID))
                        {
                            continue;
                        }
                        destCollection.Add(input);
                    }
                }
                AddComposable(destCollection, NumericalInputChannels);
                return destCollection;
            }
        }

        /// <summary>
        /// Returns collection from equipment devices numerical output channels and own numerical output channels
        /// </summary>
        public IComposableCollection<INumericalOutputChannel> NumericalOutputChannelFullCollection
        {
            get
            {
                ComposableCollection<INumericalOutputChannel> destCollection =
                    new ComposableCollection<INumericalOutputChannel>();
                foreach (IDevice device in Devices)
                {
                    // Every device contributes its child components of type
                    // INumericalOutputChannel, whatever kind of device it is.
                    AddComposable(destCollection,
                        new ComposableCollection<INumericalOutputChannel>(
                            device.GetChildComponents().OfType<INumericalOutputChannel>()));
                }
                AddComposable(destCollection, NumericalOutputChannels);
                return destCollection;
            }
        }

        /// <summary>
        /// Cache for the PositioningChannel property. It is filled lazily and is never cleared in
        /// this class.
        /// </summary>
        private IPositioningChannel _positioningChannel;

        public IPositioningChannel PositioningChannel
        {
            // The ??= operator stores the first merged channel once it is non-null. When there are
            // no channels, null is returned and the lookup is retried on the next read. Once set,
            // the value does not follow later link changes.
            get { return _positioningChannel ??= PositioningChannelFullCollection.FirstOrDefault(); }
        }

        public IComposable this[Guid guid]
        {
            get
            {
                // Searches only the equipment's direct child components, not children reached
                // through devices. The result is null when no child has the given guid, and the
                // first match when several do.
                return GetChildComponents()
                    .Where(component => component.UniqueID == guid)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds a snapshot of parameters from the merged collections.
        /// </summary>
        public EquipmentParameter GetEquipmentParameter()
        {
            EquipmentParameter result = new EquipmentParameter();
            foreach (IMeasurementUnit measurementUnit in MeasurementUnitFullCollection)
            {
                result.UnitParameters.Add(measurementUnit.GetUnitParameter());
            }
            // Digital inputs and outputs share one list, with inputs first. Numerical channels
            // below follow the same layout.
            foreach (IDigitalInputChannel digitalInputChannel in DigitalInputChannelFullCollection)
            {
                result.DigitalChannelParameters.Add(digitalInputChannel.GetDigitalChannelParameter());
            }
            foreach (IDigitalOutputChannel digitalOutputChannel in DigitalOutputChannelFullCollection)
            {
                result.DigitalChannelParameters.Add(digitalOutputChannel.GetDigitalChannelParameter());
            }
            foreach (INumericalInputChannel numericalInputChannel in NumericalInputChannelFullCollection)
            {
                result.NumericalChannelParameters.Add(numericalInputChannel.GetNumericalChannelParameter());
            }
            foreach (INumericalOutputChannel numericalOutputChannel in NumericalOutputChannelFullCollection)
            {
                result.NumericalChannelParameters.Add(numericalOutputChannel.GetNumericalChannelParameter());
            }
            // Textual parameters come only from the equipment's own textual links, because there
            // is no merged textual collection.
            foreach (ITextualInputChannel textualInputChannel in TextualInputChannels)
            {
                result.TextualChannelParameters.Add(textualInputChannel.GetTextualChannelParameter());
            }
            foreach (ITextualOutputChannel textualOutputChannel in TextualOutputChannels)
            {
                result.TextualChannelParameters.Add(textualOutputChannel.GetTextualChannelParameter());
            }
            return result;
        }

        /// <summary>
        /// Applies parameters to measurement units only. The channel parameter lists of the
        /// argument are not read here.
        /// </summary>
        public void SetEquipmentParameter(EquipmentParameter equipmentParameter)
        {
            // Parameters can be applied only after initialization, which is when units are running
            // and event handlers are attached.
            if (IsInitialized == false)
            {
                throw new NotInitializedException(UniqueID, @"Please initialize the equipment before!", Name);
            }
            foreach (IMeasurementUnit measurementUnit in MeasurementUnitFullCollection)
            {
                // Parameters are looked up by the unit's UniqueID. When the lookup gives null,
                // that unit keeps its current settings.
                UnitParameter beunitparameter = equipmentParameter.UnitParameters[measurementUnit.UniqueID];
                if (beunitparameter != null)
                {
                    measurementUnit.SetUnitParameter(beunitparameter);
                }
            }
        }

        /// <summary>
        /// Subscribers are wired up before sub-components initialize, so registrations exist by the
        /// time they start.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            ConnectSubscribers();
        }

        /// <summary>
        /// Handlers are attached to the units present in the merged collection at this point. The
        /// method returns true unconditionally.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            foreach (IMeasurementUnit measurementUnit in MeasurementUnitFullCollection)
            {
                measurementUnit.DataReadEvent += OnMeasurementUnitDataReceived;
                measurementUnit.ErrorEvent += OnMeasurementUnitError;
            }
            return true;
        }

        /// <summary>
        /// Detaching walks the merged collection again. Each handler is removed only from units
        /// still reachable here, so the unit set should match the one seen at
        /// PostSubcomponentsInit.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            foreach (IMeasurementUnit measurementUnit in MeasurementUnitFullCollection)
            {
                measurementUnit.DataReadEvent -= OnMeasurementUnitDataReceived;
                measurementUnit.ErrorEvent -= OnMeasurementUnitError;
            }
        }

        private void ConnectSubscribers()
        {
            // With no child components there is nothing to connect, and AllComposables is not
            // queried.
            if (GetChildComponents().Count == 0)
            {
                return;
            }
            // Collects every subscription-capable composable in the tree into a mutable list.
            var subscriberComponents = AllComposables().OfType<ISubscriptionComponent>().ToList();
            // ToArray takes a snapshot because AddRange below grows subscriberComponents.
            // Enumerating a List while modifying it throws InvalidOperationException. Only
            // measurement units that are themselves subscription components are expanded this way.
            foreach (IMeasurementUnit measurementUnit in subscriberComponents.ToArray()
                .Where(component => component is IMeasurementUnit)
                .Select(component => (IMeasurementUnit)component))
            {
                subscriberComponents.AddRange(measurementUnit.GetChildComponents().Where(muChild => muChild is ISubscriptionComponent)
                    .Select(muChild => (ISubscriptionComponent)muChild));
            }
            if (subscriberComponents.Count > 0)
            {
                foreach (ISubscriptionComponent subComponent in subscriberComponents)
                {
                    // Every component is registered with every other component, and with itself.
                    // For n components this makes n×n RegisterSubscriber calls; for example, 3
                    // components give 9 calls.
                    foreach (ISubscriptionComponent registerComponent in subscriberComponents)
                    {
                        registerComponent.RegisterSubscriber(subComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Re-raises data from all measurement units attached in PostSubcomponentsInit.
        /// </summary>
        public event MeasurementUnitDataEvent DataReadEvent;
        public event MeasurementUnitErrorEvent ErrorEvent;

        private void OnMeasurementUnitDataReceived(IComposable sender, ChannelScan data)
        {
            // The sender passed on is the originating measurement unit, not the equipment.
            DataReadEvent?.Invoke(sender, data);
        }

        private void OnMeasurementUnitError(IComposable sender, DataServiceException error)
        {
            ErrorEvent?.Invoke(sender, error);
        }

        [ComposableAction("ConvertToSimulation", "://L/SConvert to simulation", null)]
        public ComposableActionResult ConvertToSimulation()
        {
            // The conversion is delegated to the ConvertToSimulationContext helper with this
            // equipment as input.
            return Actions.ConvertToSimulationContext.ConvertToSimulation(this);
        }

        [ComposableAction("LoadModuleCompensationsFromDirectory", "://L/SLoad module compensations from directory...", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult LoadModuleCompensationsFromDirectoryAction()
        {
            ComposableActionResult resultAction = null;
            // Asks the user for a folder. A cancelled or empty selection ends the action without
            // loading anything.
            string path = Spectrometer.SpectrometerDeviceBase.FolderBrowse("Select folder with module compensations...".Localize());
            if (string.IsNullOrEmpty(path))
            {
                return new ComposableActionResult(false, null, null, true);
            }

            foreach (Spectrometer.SpectrometerDeviceBase device in Devices.OfType<Spectrometer.SpectrometerDeviceBase>())
            {
                ComposableActionResult loadResult = device.LoadModuleCompensationsFromDirectoryHelper(path);
                // The first result is kept and is replaced only by the first failure while the
                // kept result is still a success. For results [ok1, fail2, fail3], the action
                // returns fail2. If all results succeed, it returns ok1.
                if (resultAction == null || (!loadResult.IsSuccessful && resultAction.IsSuccessful))
                {
                    resultAction = loadResult;
                }
            }

            // When no spectrometer device is linked, resultAction stays null and a successful
            // "Nothing to do" result is returned.
            return resultAction ?? new ComposableActionResult(true, "Nothing to do");
        }

        /// <summary>
        /// Convenience overload that keeps the device's current name.
        /// </summary>
        public static void AddDevice(IEquipment equipment, IDevice device, bool create)
        {
            AddDevice(equipment, device, create, null);
        }

        public static void AddDevice(IEquipment equipment, IDevice device, bool create, string deviceName)
        {
            // Child components are created before linking, so the loop below sees the new
            // children.
            if (create)
            {
                device.CreateChildComponents();
            }

            // A null, empty or whitespace-only name leaves the device name unchanged.
            if (!string.IsNullOrWhiteSpace(deviceName))
            {
                device.RenameComposite(deviceName);
            }

            // The device is linked first, then each of its children is linked directly to the
            // equipment.
            equipment.AddLink(device);
            foreach (IComposable component in device.GetChildComponents())
            {
                // Measurement units are not linked to the equipment itself. They stay reachable
                // through the device in MeasurementUnitFullCollection.
                if (component is IMeasurementUnit)
                {
                    continue;
                }

                equipment.AddLink(component);
            }
        }

        public IEquipmentControl GetEquipmentControl()
        {
            // A new EquipmentControl wrapping this equipment is created on each call.
            return new EquipmentControl(this);
        }

        public IMeasurementUnit GetMeasurementUnit(int index)
        {
            // Indexes a freshly merged collection ordered as device units first, then own units.
            // Its behaviour for an out-of-range index depends on ComposableCollection.
            return MeasurementUnitFullCollection[index];
        }

        enum EquipmentUnitType
        {
            /// <summary>
            /// As the first member, Unknown is the enum's default value 0.
            /// </summary>
            Unknown,
            MeasurementUnit,
            DigitalInputChannel,
            DigitalOutputChannel,
            NumericalInputChannel,
            NumericalOutputChannel,
        };
    }
}
