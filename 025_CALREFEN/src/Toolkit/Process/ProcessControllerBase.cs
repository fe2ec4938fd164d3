/*
 * Provides the shared machinery of a process controller. It gathers measurement units and
 * input/output channels from its composable children, initializes, deinitializes and resets them
 * under a lock, and derives output result definitions from their parameters. A subclass supplies
 * ProcessMain, which Start runs repeatedly on a background thread until Stop or
 * WaitUntilProcessFinished clears RunProcess. The lifecycle runs PreSubcomponentsInit (name
 * checks, referencing service, child init), then PostSubcomponentsInit (referencing init,
 * services, result definitions), and PreSubcomponentsDeInit tears this down again. Many failures
 * are reported as system events on the event manager instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Process.Referencing;
using CALREFEN.Babel;

namespace CALREFEN.Toolkit.Process
{
    /// <summary>
    /// Concrete controllers derive from this class. It takes configuration handling from
    /// ConfigurableBase and overrides the init and deinit hooks of the composable lifecycle to
    /// drive its children itself.
    /// </summary>
    public abstract class ProcessControllerBase : ConfigurableBase, IProcessControllerInternal
    {
        /// <summary>
        /// Runs before any configuration or child linking, so only the diagnostic aggregate is set
        /// up here.
        /// </summary>
        protected ProcessControllerBase()
        {
            // The method group is passed rather than its result, so the provider sequence is built
            // whenever the aggregate invokes the delegate. It therefore reflects the child
            // components present at that time, not at construction.
            _diagnosticCaseProvider = new AggregateDiagnosticCaseProvider(GetDiagnosticCaseProviders);
        }

        /// <summary>
        /// Factory called once from PreSubcomponentsInit, before RegisterEventHandler subscribes to
        /// the service's events. Overrides can supply another service. The default one gets a
        /// snapshot of GetMeasurementUnits taken at that moment and an InputManager, if one is
        /// registered.
        /// </summary>
        protected virtual IReferencingService GetReferencingService()
        {
            return new ReferencingService(Name, GetMeasurementUnits(), EventManager,
                ServiceLocator.TryGet<InputManager>(), string.Empty);
        }

        /// <summary>
        /// A background thread does not keep the host process alive on shutdown. Naming it after
        /// the controller makes it identifiable in thread lists. Start creates a new thread for
        /// each run because a finished thread cannot be restarted.
        /// </summary>
        private Thread CreateProcessThread()
        {
            return new Thread(ThreadProcess)
            {
                IsBackground = true,
                Name = Name
            };
        }

        #region interface implementation

        #region IProcessController

        /// <summary>
        /// Until assigned, these auto-properties are null. The numerical and textual getters below
        /// treat null as empty, whereas GetMeasurementUnits enumerates MeasurementUnits and Devices
        /// directly.
        /// </summary>
        [ComposableLink(ComposableKind.MeasurementUnit, 0, 16)]
        public virtual IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

        [ComposableLink(ComposableKind.Device, 0, 0, 16)]
        public virtual IComposableCollection<IDevice> Devices { get; set; }

        [ComposableLink(ComposableKind.IOInterface, 11, 0, 1)]
        public virtual IComposableCollection<IIOInterface> IOInterfaces { get; set; }

        [ComposableLink(ComposableKind.DigitalInputChannel, 10, 0, 16)]
        public virtual IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 10, 0, 16)]
        public virtual IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        [ComposableLink(ComposableKind.NumericalInputChannel, 20, 0, 16)]
        public virtual IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }

        [ComposableLink(ComposableKind.NumericalOutputChannel, 20, 0, 16)]
        public virtual IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; set; }

        [ComposableLink(ComposableKind.TextualInputChannel, 30, 0, 16)]
        public virtual IComposableCollection<ITextualInputChannel> TextualInputChannels { get; set; }

        [ComposableLink(ComposableKind.TextualOutputChannel, 30, 0, 16)]
        public virtual IComposableCollection<ITextualOutputChannel> TextualOutputChannels { get; set; }

        /// <summary>
        /// Used as the category and subject in system events and log messages. The configuration
        /// hook sets Name from the configuration's DisplayName, not this property.
        /// </summary>
        [Property("DisplayName", "Display Name", "General",
             "The name that is displayed for this application controller.")]
        public string DisplayName { get; set; }

        [Property("RecentProductName", "Recent Product", "State",
            "The recently used product of this process controller", SortOrder = 100)]
        public virtual string RecentProductName { get; set; }

        /// <summary>
        /// Serializes Start and Stop so that checking the thread, creating it and clearing it
        /// happen as one step. Init and deinit use the separate InitDeInitLock.
        /// </summary>
        protected readonly object StartStopLock = new object();
        /// <summary>
        /// Replaced as a whole by SetProcessControllerSpecificProductProperties. It is not read by
        /// the base class itself.
        /// </summary>
        protected PropertyCollection ProductProperties = new PropertyCollection();

        /// <summary>
        /// Null while no product is set.
        /// </summary>
        public IProductDescription ProductDescription => Product?.Description;

        /// <summary>
        /// Inidicates whether the process controller can be asynchronously started (synchronous start via passing through transition state)
        /// </summary>
        public virtual bool CanStart => true;

        public EquipmentParameter EquipmentParameters { get; set; }

        /// <summary>
        /// Assigned in PreSubcomponentsInit. InitChildComponent, DeinitChildComponent,
        /// ResetChildComponent and RefreshHardware dereference it without a null check, so they
        /// rely on that step having run.
        /// </summary>
        public IReferencingService ReferencingService { get; protected set; }

        public IEquipmentControl EquipmentController { get; protected set; }

        /// <summary>
        /// Resolved from the service locator in PostSubcomponentsInit unless already set.
        /// InvokeRawResultAvailable and InvokeCycleFinished need it to be non-null.
        /// </summary>
        public XResultProcessingService ResultProcessingService { get; protected set; }

        /// <summary>
        /// Returned as is by GetCurrentProductDefiniton, and its Description is exposed through
        /// ProductDescription.
        /// </summary>
        protected IProductDefinition Product { get; set; }

        #endregion

        /// <summary>
        /// Each subclass reports its own state text. InvokeStateChanged logs the transitions.
        /// </summary>
        public abstract string State { get; }

        #endregion

        /// <summary>
        /// Units linked directly to the controller come first, followed by the units of each linked
        /// device that is a measurement device. This order defines the indexes returned by
        /// GetMeasurementUnitIndex. A unit reachable both ways appears twice.
        /// </summary>
        public IEnumerable<IMeasurementUnit> GetMeasurementUnits()
        {
            var list = new List<IMeasurementUnit>();
            list.AddRange(MeasurementUnits);
            foreach (var device in Devices.OfType<IMeasurementDevice>())
            {
                list.AddRange(device.MeasurementUnits);
            }

            return list;
        }

        /// <summary>
        /// The filter is lazy, so IsInitialized is read each time the result is enumerated, not
        /// when this method is called.
        /// </summary>
        public IEnumerable<IMeasurementUnit> GetInitializedMeasurementUnits()
        {
            return GetMeasurementUnits().Where(mu => mu.IsInitialized);
        }

        /// <summary>
        /// Searches the whole child tree instead of the linked collection. A channel that is also
        /// an output counts as an input only if it can be read. Distinct removes a channel found
        /// through more than one path.
        /// </summary>
        public IEnumerable<IDigitalInputChannel> GetDigitalInputChannels()
        {
            return this.FindChildComponentsOfTypeRecursive<IDigitalInputChannel>()
                .Where(x => !(x is IDigitalOutputChannel) || ((IDigitalOutputChannel)x).CanRead).Distinct();
        }

        public IEnumerable<IDigitalOutputChannel> GetDigitalOutputChannels()
        {
            return this.FindChildComponentsOfTypeRecursive<IDigitalOutputChannel>().Distinct();
        }

        /// <summary>
        /// Builds the readable numerical channels from the declared inputs plus every output whose
        /// CanRead is true. A null collection counts as empty. A readable output is therefore
        /// returned here and again by GetNumericalOutputChannels.
        /// </summary>
        public IEnumerable<INumericalInputChannel> GetNumericalInputChannels()
        {
            return (NumericalInputChannels ?? new ComposableCollection<INumericalInputChannel>())
                .Concat((NumericalOutputChannels ?? new ComposableCollection<INumericalOutputChannel>())
                    .Where(x => x.CanRead));
        }

        public IEnumerable<INumericalOutputChannel> GetNumericalOutputChannels()
        {
            return NumericalOutputChannels ?? new ComposableCollection<INumericalOutputChannel>();
        }

        /// <summary>
        /// Same rule as the numerical case: the textual inputs plus the readable textual outputs,
        /// with null collections treated as empty.
        /// </summary>
        public IEnumerable<ITextualInputChannel> GetTextualInputChannels()
        {
            return (TextualInputChannels ?? new ComposableCollection<ITextualInputChannel>())
                .Concat((TextualOutputChannels ?? new ComposableCollection<ITextualOutputChannel>())
                    .Where(x => x.CanRead));
        }

        public IEnumerable<ITextualOutputChannel> GetTextualOutputChannels()
        {
            return TextualOutputChannels ?? new ComposableCollection<ITextualOutputChannel>();
        }

        /// <summary>
        /// Returns the first unit in GetMeasurementUnits order whose name matches exactly
        /// (case-sensitive), or null if none does.
        /// </summary>
        public IMeasurementUnit GetMeasurementUnit(string name)
        {
            return GetMeasurementUnits().FirstOrDefault(x => x.Name == name);
        }

        public virtual IMeasurementUnit GetMeasurementUnit(Guid id)
        {
            return GetMeasurementUnits().FirstOrDefault(x => x.UniqueID == id);
        }

        /// <summary>
        /// Returns -1 when no unit has the name, because the lookup then yields null and IndexOf
        /// finds no null entry. Example: with units [A, B] in that order, "B" gives 1.
        /// </summary>
        public int GetMeasurementUnitIndex(string name)
        {
            return GetMeasurementUnits().ToList().IndexOf(GetMeasurementUnit(name));
        }

        /// <summary>
        /// Returns the position of this controller among the process controllers that are children
        /// of its first ApplicationControllerBase parent. It returns -1 when there is no such
        /// parent or this controller is not in that list.
        /// </summary>
        public int GetProcessControllerIndex()
        {
            var ac = ParentComponents.OfType<ApplicationControllerBase>().FirstOrDefault();
            return ac?.GetChildComponents().OfType<IProcessController>().ToList().IndexOf(this) ?? -1;
        }

        /// <summary>
        /// Determines <see cref="ToleranceLevel"/>
        /// </summary>
        public virtual void DetermineInitialToleranceLevelAndResultFlags(IResult result)
        {
            // A single spectrum result is examined directly. A spectrum array result is examined
            // through every element that has extended info. Other result types are left unchanged.
            // Flags are OR-ed in, so flags already set by the caller are kept.
            if (result is ISpectrumResult spectraResult)
            {
                // If the result has no value or no extended info, nothing can be judged, so the
                // result keeps its flags and error level.
                var extinfo = spectraResult.Value?.ExtendedInfo;
                if (extinfo == null)
                {
                    return;
                }

                // Whenever the reference-usage status flag is present, the measurement is marked
                // as yielded, independent of the validity checks below.
                if (extinfo.StatusFlags.HasFlag(SpectralStatusFlags.ReferenceUsageInCategory))
                {
                    result.ResultFlags |= ResultFlags.MeasurementYielded;
                }

                // An invalid result gets both the Error level and the Invalid flag. The else-if
                // means an invalid spectrum is never also flagged Unsafe.
                if (extinfo.IsInvalid)
                {
                    result.Error = ToleranceLevel.Error;
                    result.ResultFlags |= ResultFlags.Invalid;
                }
                else if (extinfo.IsUnsafe)
                {
                    result.ResultFlags |= ResultFlags.Unsafe;
                }
            }
            else if (result is ISpectrumArrayResult spectraArrayResult)
            {
                // Elements without extended info are dropped. If none remain, the early return
                // leaves the result untouched.
                var extInfos = spectraArrayResult.Value.Select(x => x.ExtendedInfo)
                    .Where(x => x != null).ToList();

                if (!extInfos.Any())
                {
                    return;
                }

                // A single element carrying the status flag marks the whole array result as
                // yielded.
                if (extInfos.Any(x => x.StatusFlags.HasFlag(SpectralStatusFlags.ReferenceUsageInCategory)))
                {
                    result.ResultFlags |= ResultFlags.MeasurementYielded;
                }

                // If any element is invalid, the method returns before the unsafe check. Example:
                // for two elements, one invalid and one unsafe, the result gets Error and Invalid
                // but not Unsafe. The yielded flag above may still have been set.
                if (extInfos.Any(x => x.IsInvalid))
                {
                    result.Error = ToleranceLevel.Error;
                    result.ResultFlags |= ResultFlags.Invalid;
                    return;
                }

                if (extInfos.Any(x => x.IsUnsafe))
                {
                    result.ResultFlags |= ResultFlags.Unsafe;
                }
            }
        }

        /// <summary>
        /// The name and Guid lookups below all return the first match in the order of the
        /// corresponding getter, or null if there is none. Name comparison is exact and
        /// case-sensitive.
        /// </summary>
        public IDigitalInputChannel GetDigitalInputChannel(string name)
        {
            return GetDigitalInputChannels().FirstOrDefault(x => x.Name == name);
        }

        public IDigitalInputChannel GetDigitalInputChannel(Guid id)
        {
            return GetDigitalInputChannels().FirstOrDefault(x => x.UniqueID == id);
        }

        public IDigitalOutputChannel GetDigitalOutputChannel(string name)
        {
            return GetDigitalOutputChannels().FirstOrDefault(x => x.Name == name);
        }

        public IDigitalOutputChannel GetDigitalOutputChannel(Guid id)
        {
            return GetDigitalOutputChannels().FirstOrDefault(x => x.UniqueID == id);
        }


        public INumericalInputChannel GetNumericalInputChannel(string name)
        {
            return GetNumericalInputChannels().FirstOrDefault(x => x.Name == name);
        }

        public INumericalInputChannel GetNumericalInputChannel(Guid id)
        {
            return GetNumericalInputChannels().FirstOrDefault(x => x.UniqueID == id);
        }

        public INumericalOutputChannel GetNumericalOutputChannel(string name)
        {
            return GetNumericalOutputChannels().FirstOrDefault(x => x.Name == name);
        }

        public INumericalOutputChannel GetNumericalOutputChannel(Guid id)
        {
            return GetNumericalOutputChannels().FirstOrDefault(x => x.UniqueID == id);
        }

        public ITextualInputChannel GetTextualInputChannel(string name)
        {
            return GetTextualInputChannels().FirstOrDefault(x => x.Name == name);
        }

        public ITextualInputChannel GetTextualInputChannel(Guid id)
        {
            return GetTextualInputChannels().FirstOrDefault(x => x.UniqueID == id);
        }

        public ITextualOutputChannel GetTextualOutputChannel(string name)
        {
            return GetTextualOutputChannels().FirstOrDefault(x => x.Name == name);
        }

        public ITextualOutputChannel GetTextualOutputChannel(Guid id)
        {
            return GetTextualOutputChannels().FirstOrDefault(x => x.UniqueID == id);
        }

        /// <summary>
        /// Gets the unitParameter of the currently connected units.
        /// </summary>
        public UnitParameterList GetCurrentUnitParameter()
        {
            // Uses only the units from GetMeasurementUnits (direct and device units).
            // GetEquipmentParameters adds a second list taken from a recursive search.
            return new UnitParameterList(GetMeasurementUnits()
                .Select(measurementUnit => measurementUnit.GetUnitParameter()));
        }

        /// <summary>
        /// The base has no controller-specific product properties and returns a new empty
        /// collection. Overrides add their own, and GetEquipmentParameters includes them in the
        /// grouped parameters.
        /// </summary>
        public virtual PropertyCollection GetProcessControllerSpecificProductProperties()
        {
            return new PropertyCollection();
        }

        public void SetProcessControllerSpecificProductProperties(PropertyCollection propertyCollection)
        {
            ProductProperties = propertyCollection;
        }

        public GroupedEquipmentParameters GetEquipmentParameters()
        {
            // The current unit parameters come from the linked and device units, while the
            // controller-specific properties come from the overridable getter.
            var equipmentParameters = new GroupedEquipmentParameters(Name, DisplayName, IsInitialized,
                GetCurrentUnitParameter(), GetProcessControllerSpecificProductProperties());

            // AllUnitParameters is filled from every measurement unit found anywhere in the child
            // tree, so it can hold units that GetCurrentUnitParameter does not reach.
            equipmentParameters.AllUnitParameters.AddRange(
                this.FindChildComponentsOfTypeRecursive<IMeasurementUnit>().Select(x => x.GetUnitParameter()));

            // Input parameters are added before output parameters for each channel kind. The
            // digital getters search the child tree recursively, while the numerical and textual
            // getters use the linked collections. A readable numerical or textual output is
            // returned by both its input and its output getter, so its parameter is added twice.
            foreach (var inputChannel in GetDigitalInputChannels())
            {
                equipmentParameters.DigitalChannelParameters.Add(inputChannel.GetDigitalChannelParameter());
            }

            foreach (var outputChannel in GetDigitalOutputChannels())
            {
                equipmentParameters.DigitalChannelParameters.Add(outputChannel.GetDigitalChannelParameter());
            }

            foreach (var inputChannel in GetNumericalInputChannels())
            {
                equipmentParameters.NumericalChannelParameters.Add(inputChannel.GetNumericalChannelParameter());
            }

            foreach (var outputChannel in GetNumericalOutputChannels())
            {
                equipmentParameters.NumericalChannelParameters.Add(outputChannel.GetNumericalChannelParameter());
            }

            foreach (var inputChannel in GetTextualInputChannels())
            {
                equipmentParameters.TextualChannelParameters.Add(inputChannel.GetTextualChannelParameter());
            }

            foreach (var outputChannel in GetTextualOutputChannels())
            {
                equipmentParameters.TextualChannelParameters.Add(outputChannel.GetTextualChannelParameter());
            }

            return equipmentParameters;
        }

        /// <summary>
        /// This is the write-back counterpart of GetEquipmentParameters, but it applies unit
        /// parameters only. The channel parameters in the argument are not read here.
        /// </summary>
        public void SetEquipmentParameters(GroupedEquipmentParameters parameters)
        {
            // Parameters may not change under a running process. This is the only case that
            // throws.
            if (IsInTransition || IsRunning)
            {
                throw new InvalidOperationException("Cannot set parameters while in transition or running!");
            }

            // An uninitialized controller ignores the call without any error.
            if (!IsInitialized)
            {
                return;
            }

            // Each parameter is routed by its SourceName to the unit with that name. If no unit
            // has that name, the null-conditional call skips it.
            foreach (var unitParameter in parameters.UnitParameters)
            {
                var measurementUnit = GetMeasurementUnit(unitParameter.SourceName);
                // Units that exist but are not initialized are skipped instead of being
                // configured.
                if (measurementUnit is { IsInitialized: false }) continue;
                measurementUnit?.SetUnitParameter(unitParameter);
            }
        }

        /// <summary>
        /// The body of the process thread. It announces the start, calls ProcessMain in a loop
        /// while RunProcess is set, and on any exit runs the stopped hook and announces the stop
        /// together with the exception that ended it, if there was one.
        /// </summary>
        protected void ThreadProcess(object parameter)
        {
            Exception threadAbortException = null;
            try
            {
                // RunProcess is set by Start before the thread starts, so a Stop that clears the
                // flag before the thread runs is not overwritten.
                OnProcessControllerStarted();
                InvokeEvent("topic://ApplicationController/ProcessControllerStartStop",
                    new ProcessControllerStartStopEventArgs(true, null, Name));
               
                while (RunProcess)
                {
                    // One iteration of subclass work. RunProcess is checked only between
                    // iterations, so Stop takes effect once the current ProcessMain call returns
                    // or the join times out.
                    ProcessMain(parameter);

                    // The 5 ms pause gives other threads time between iterations even when
                    // ProcessMain returns at once.
                    Thread.Sleep(5);
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when Stop aborts the thread after its timeout. No system event is raised
                // and the exception is not recorded, so the stop event carries null.
                Logger.Warning("Process controller " + DisplayName + " was killed!");
            }
            catch (Exception e)
            {
                // Any other exception ends the loop. It is kept for the stop event and raised as a
                // system event that must be acknowledged.
                const string abortText = "Process controller {0} was aborted due to an {1}: {2}";
                threadAbortException = e;
                InvokeSystemEvent(new SystemEvent(
                    string.Format(abortText, DisplayName, e.GetType().Name, e.GetLocalizableMessage()), LogLevel.Error,
                    DisplayName, e)
                {
                    NeedsAcknowledge = true
                });
            }
            finally
            {
                // The stopped hook runs on the process thread. An abort arriving inside it is
                // caught here so that the inner finally still resets the state and publishes the
                // stop event.
                try
                {
                    OnProcessControllerStopped();
                }
                catch (ThreadAbortException)
                {
                }
                finally
                {
                    // Clearing ProcessThread here makes IsRunning false even if the thread ended
                    // on its own, without Stop. The stop event is published last, after the state
                    // has been reset.
                    RunProcess = false;
                    ProcessThread = null;
                    InvokeEvent("topic://ApplicationController/ProcessControllerStartStop",
                        new ProcessControllerStartStopEventArgs(false, threadAbortException, Name));
                }
            }
        }

        /// <summary>
        /// Logs the source and destination states and then publishes them on the state-changed
        /// topic.
        /// </summary>
        protected void InvokeStateChanged(ProcessControllerStateChangedEventArgs stateChangedEventArgs)
        {
            Logger.Information(Name, "Changed State from " + stateChangedEventArgs.SourceState + " to " +
                                     stateChangedEventArgs.DestinationState);
            InvokeEvent("topic://ApplicationController/ProcessControllerStateChanged", stateChangedEventArgs);
        }

        /// <summary>
        /// Forwards the raw results of one cycle, tagged with the controller Name and the cycle
        /// identifier, to the queue of the result processing service.
        /// </summary>
        protected virtual void InvokeRawResultAvailable(ulong cycleIdentifier, List<IResult> results)
        {
            ResultProcessingService.InputQueue.OnRawResultsAvailable(Name, cycleIdentifier, results);
        }

        /// <summary>
        /// Marks the end of a cycle on the same queue. It uses the same Name and identifier as the
        /// raw results so they can be matched.
        /// </summary>
        protected void InvokeCycleFinished(ulong cycleIdentifier, XCycleLevel cycleLevel)
        {
            ResultProcessingService.InputQueue.OnCycleFinished(Name, cycleIdentifier, cycleLevel);
        }

        /// <summary>
        /// Without a registered event manager, nothing is published and no error is raised.
        /// </summary>
        protected void InvokeEvent(string eventTopicName, EventArgs eventArgs)
        {
            EventManager?.Fire(eventTopicName, this, eventArgs);
        }

        /// <summary>
        /// Decides whether ExecuteReading may run for the given unit names. It refuses while the
        /// process is starting, stopping or running, or while the referencing service is busy.
        /// </summary>
        public virtual bool CanExecuteReading(params string[] measurementUnitNames)
        {
            if (IsInTransition || IsRunning || (ReferencingService?.IsBusy ?? false))
            {
                return false;
            }

            // Each name must resolve to an initialized spectral or resistance unit. Spectral units
            // must also pass the normalization check. With an empty name list and no busy state,
            // the result is true.
            foreach (var name in measurementUnitNames)
            {
                var measurementUnit = GetMeasurementUnit(name);

                if (measurementUnit is ISpectralMeasurementUnit smu)
                {
                    if (!smu.IsInitialized || !smu.CheckNormalizationCanBeDone())
                        return false;
                }

                if (measurementUnit is IResistanceMeasurementUnit rmu)
                {
                    if (!rmu.IsInitialized)
                        return false;
                }

                // Unknown names resolve to null, which is neither type, so this branch also
                // rejects them. Example: ["MU1", "missing"] returns false even if MU1 is ready.
                if (measurementUnit is not ISpectralMeasurementUnit &&
                    measurementUnit is not IResistanceMeasurementUnit)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads each named unit once, in the given order, and collects the scans. It does not
        /// check CanExecuteReading itself.
        /// </summary>
        public virtual ChannelScanCollection ExecuteReading(params string[] measurementUnitNames)
        {
            var result = new ChannelScanCollection();
            foreach (var name in measurementUnitNames)
            {
                var unit = GetMeasurementUnit(name);
                // The compensation flags request automatic integration and skip the listed
                // corrections. They are assigned to spectral units before their read and are not
                // restored afterwards.
                const ModuleCompensationFlags flags = ModuleCompensationFlags.AutomaticIntegration |
                                                      ModuleCompensationFlags.SkipShortCircuitMeasurement |
                                                      ModuleCompensationFlags.SkipNonlinearityCorrection |
                                                      ModuleCompensationFlags.SkipStrayLightCorrection |
                                                      ModuleCompensationFlags.SkipTemperatureCorrection |
                                                      ModuleCompensationFlags.SkipSmearingCorrection;

                if (unit is ISpectralMeasurementUnit spectralMeasurementUnit)
                {
                    spectralMeasurementUnit.RequestedCompensations = flags;
                }
                // A failing read is reported through OnMeasurementUnitError and then rethrown.
                // Scans already collected for earlier names are not returned in that case.
                try
                {
                    result.Add(unit.ReadWithRetries());
                }
                catch (Exception e)
                {
                    if (unit != null) OnMeasurementUnitError(unit, e);
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Both conditions are needed: a thread object can exist after its body has finished, for
        /// example between the end of ThreadProcess and the reset of the field.
        /// </summary>
        public bool IsRunning => ProcessThread != null && ProcessThread.IsAlive;
        public bool IsStarting { get; protected set; }
        public bool IsStopping { get; protected set; }

        public bool IsInTransition => IsStarting || IsStopping;
        /// <summary>
        /// Looked up in the service locator on every access, so it is null whenever no
        /// IEventManager is registered.
        /// </summary>
        public IEventManager EventManager => ServiceLocator.TryGet<IEventManager>();

        /// <summary>
        /// Detaches exactly the handlers attached by RegisterEventHandler. PreSubcomponentsDeInit
        /// calls it last.
        /// </summary>
        protected virtual void UnRegisterEventHandler()
        {
            if (ReferencingService != null)
            {
                ReferencingService.ReferenceUpdated -= OnReferenceUpdated;
                ReferencingService.ReferenceMeasurementFinished -= OnReferenceMeasurementFinished;
                ReferencingService.AutoIntegrationTimeUpdate -= OnAutoIntegrationTimeUpdate;
                ReferencingService.AutoIntegrationTimeFinished -= OnAutoIntegrationTimeFinished;
            }

            if (EventManager != null)
            {
                EventManager.ProductChangeRequest -= OnProductChangeRequest;
            }
        }

        /// <summary>
        /// Called once from PreSubcomponentsInit, after the referencing service has been created,
        /// so that the referencing events reach the virtual handlers below.
        /// </summary>
        protected virtual void RegisterEventHandler()
        {
            if (ReferencingService != null)
            {
                ReferencingService.ReferenceUpdated += OnReferenceUpdated;
                ReferencingService.ReferenceMeasurementFinished += OnReferenceMeasurementFinished;
                ReferencingService.AutoIntegrationTimeUpdate += OnAutoIntegrationTimeUpdate;
                ReferencingService.AutoIntegrationTimeFinished += OnAutoIntegrationTimeFinished;
            }

            // The property is read once, so the null check and the subscription use the same
            // instance.
            var eventManager = EventManager;
            if (eventManager != null)
            {
                eventManager.ProductChangeRequest += OnProductChangeRequest;
            }
        }

        /// <summary>
        /// Section types other than a process controller configuration are ignored, which leaves
        /// Name unchanged.
        /// </summary>
        protected override void OnSetConfigurationProperties(ConfigurationSection configurationSection)
        {
            var processControllerConfiguration = configurationSection as ProcessControllerConfiguration;
            if (processControllerConfiguration == null)
            {
                return;
            }

            // The configured display name becomes the component Name. This Name keys the result
            // queue, log entries and the generated result channel keys.
            Name = processControllerConfiguration.DisplayName;
        }

        /// <summary>
        /// Starts the active application.
        /// </summary>
        /// <param name="parameter">An optional parameter which is passed to the internal application's <see cref="ProcessMain"/> method.</param>
        public virtual void Start(object parameter)
        {
            // The lock keeps a concurrent Stop from clearing ProcessThread between the running
            // check and the creation of the new thread.
            lock (StartStopLock)
            {
                // This check sits outside the try, so an uninitialized controller throws to the
                // caller instead of producing a system event.
                if (!IsInitialized)
                {
                    throw new NotInitializedException("Process Controller " + DisplayName +
                                                      " is not initialized and cannot be started. Call Init() before Start()!");
                }

                try
                {       
                    // check if already running
                    if (IsRunning)
                    {
                        // A second Start while the thread is alive returns quietly and ignores the
                        // new parameter.
                        return;
                    }

                    Logger.Information(Name, "Starting process controller \"" + Name + "\"...");

                    // IsStarting makes IsInTransition true, which blocks SetEquipmentParameters
                    // and CanExecuteReading until the finally block clears it.
                    IsStarting = true;
                    // A subclass can veto the start. A stop event with no exception is then
                    // published so listeners learn the start did not happen.
                    if (!OnProcessControllerStarting())
                    {
                        InvokeEvent("topic://ApplicationController/ProcessControllerStartStop",
                            new ProcessControllerStartStopEventArgs(false, null, Name));
                        return;
                    }

                    // RunProcess is set before the thread starts, so the loop condition is already
                    // true when ThreadProcess reaches it.
                    RunProcess = true;
                    ProcessThread = CreateProcessThread();
                    ProcessThread.Start(parameter);
                }
                catch (Exception e)
                {
                    // On a failed start, the stopped hook runs so that the subclass can undo what
                    // its starting hook did. Errors from that hook are ignored so the original
                    // failure is still reported.
                    try
                    {
                        OnProcessControllerStopped();
                    }
                    catch (Exception)
                    {
                    }

                    // The failure becomes a system event that must be acknowledged. Start itself
                    // does not throw in this case.
                    var ex = new SystemEvent("Cannot start process controller " + Name + ".", LogLevel.Error,
                        DisplayName, e)
                    {
                        NeedsAcknowledge = true
                    };

                    InvokeSystemEvent(ex);
                }
                finally
                {
                    // Cleared on every path, including early returns, so the controller never
                    // stays in transition after Start.
                    IsStarting = false;
                }
            }
        }

        /// <summary>
        /// Starts with a null parameter for ProcessMain.
        /// </summary>
        public void Start()
        {
            Start(null);
        }

        /// <summary>
        /// Stops the currently active application.
        /// This method call is blocking.
        /// </summary>
        public virtual void Stop(int waitGentlyTimeoutMs)
        {
            // Blocks the caller until the thread ends or is aborted. It holds StartStopLock the
            // whole time, so a concurrent Start waits.
            lock (StartStopLock)
            {
                try
                {
                    // Nothing to do without a thread or once it has ended. The finally block still
                    // clears IsStopping and the thread reference.
                    if (ProcessThread == null)
                    {
                        return;
                    }

                    if (!ProcessThread.IsAlive)
                    {
                        return;
                    }

                    Logger.Information(Name, "Stopping process controller \"" + Name + "\"...");

                    IsStopping = true;

                    // The stopping hook runs before RunProcess is cleared, while the loop may
                    // still be calling ProcessMain.
                    OnProcessControllerStopping();

                    // The loop sees the cleared flag after its current iteration and leaves
                    // normally, which lets ThreadProcess run its stopped hook and stop event.
                    RunProcess = false;
                    // Waits up to the given time for a normal exit. Example: Stop() passes 2000,
                    // so a ProcessMain call still busy after 2 s leads to the abort branch.
                    if (!ProcessThread.Join(waitGentlyTimeoutMs))
                    {
                        // The field is copied first because ThreadProcess sets ProcessThread to
                        // null when it ends, which can happen at this moment.
                        var thread = ProcessThread;
                        if (thread != null)
                        {
                            try
                            {
                                Logger.Warning(Name,
                                    $"Killing process controller {DisplayName} after timeout of {waitGentlyTimeoutMs} ms.");
                                // The abort is followed by an unbounded join so the thread's
                                // finally blocks finish before Stop returns. Errors from either
                                // call are ignored.
                                thread.Abort();
                                thread.Join();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors while stopping are only logged, not rethrown or raised as system
                    // events.
                    Logger.Information(Name,
                        "Error while stopping process controller \"" + Name + "\": " + e.GetWellFormatedExceptionTree());
                }
                finally
                {
                    // The thread reference is dropped even after a failed or timed-out stop, so
                    // IsRunning reports false afterwards.
                    IsStopping = false;
                    ProcessThread = null;
                }
            }
        }

        public virtual void Stop()
        {
            // The default stop waits 2000 ms for a normal exit before aborting.
            Stop(2000);
        }

        /// <summary>
        /// Returns true at once when there is no thread. Otherwise it reports whether the thread
        /// ended within the timeout.
        /// </summary>
        public virtual bool WaitUntilProcessFinished(int timeoutMs)
        {
            if (ProcessThread == null)
            {
                return true;
            }

            var success = ProcessThread.Join(timeoutMs);

            // The flag is cleared even after a timeout, so a wait that gives up still makes the
            // loop end after its current iteration. ProcessThread is not cleared here.
            RunProcess = false;

            return success;
        }

        /// <summary>
        /// This method shall be overridden to implement the process behavior of a measurement process. 
        /// </summary>
        /// <param name="parameter">The argument optionally passed to the <see cref="Start"/> method.</param>
        protected abstract void ProcessMain(object parameter);

        /// <summary>
        /// Reacts to the event manager's product change requests. RegisterEventHandler subscribes
        /// it and UnRegisterEventHandler unsubscribes it.
        /// </summary>
        protected abstract void OnProductChangeRequest(object sender, ProductChangeEventArgs args);

        /// <summary>
        /// All system events go through one topic. This overload publishes the given event
        /// unchanged.
        /// </summary>
        protected virtual void InvokeSystemEvent(SystemEvent systemEvent)
        {
            InvokeEvent("topic://ApplicationController/SystemEvent", new SystemEventArgs(systemEvent));
        }

        /// <summary>
        /// Wraps the message and its parameters as localizable text. The event always needs
        /// acknowledgement and is filed under DisplayName.
        /// </summary>
        protected virtual void InvokeSystemEvent(LogLevel loglevel, string message, params object[] parameters)
        {
            InvokeEvent("topic://ApplicationController/SystemEvent",
                new SystemEventArgs(new SystemEvent(new LocalizableText(message, parameters), loglevel)
                    { NeedsAcknowledge = true, Category = DisplayName }));
        }

        protected virtual void InvokeSystemEventAndAppendToCategory(LogLevel loglevel, string appendToCategory,
            string message, params object[] parameters)
        {
            // The category is DisplayName, with the extra part appended after a backslash.
            // Example: DisplayName "Line" and "Lamp" give "Line\Lamp". A null, empty or
            // whitespace-only part leaves just "Line".
            var category = DisplayName;
            if (!string.IsNullOrWhiteSpace(appendToCategory))
            {
                category += "\\" + appendToCategory;
            }

            InvokeEvent("topic://ApplicationController/SystemEvent",
                new SystemEventArgs(new SystemEvent(new LocalizableText(message, parameters), loglevel)
                    { NeedsAcknowledge = true, Category = category }));
        }

        /// <summary>
        /// Returning false from an override cancels Start before any thread is created.
        /// </summary>
        protected virtual bool OnProcessControllerStarting()
        {
            return true;
        }

        /// <summary>
        /// Runs on the new process thread, before the started event and before the first
        /// ProcessMain call.
        /// </summary>
        protected virtual void OnProcessControllerStarted()
        {
        }

        /// <summary>
        /// Runs on the calling thread inside Stop, while the process thread may still be running.
        /// </summary>
        protected virtual void OnProcessControllerStopping()
        {
        }

        /// <summary>
        /// Runs on the process thread when it ends and on the caller's thread when Start fails, so
        /// overrides must handle both.
        /// </summary>
        protected virtual void OnProcessControllerStopped()
        {
        }

        /// <summary>
        /// Serves both as the catch handler in ExecuteReading and as the ErrorEvent handler
        /// attached to each unit in InitChildComponent. It raises an error event that must be
        /// acknowledged.
        /// </summary>
        protected virtual void OnMeasurementUnitError(IComposable sender, Exception error)
        {
            const string errorText = "Error while measuring unit {0}: {1}";
            InvokeSystemEvent(new SystemEvent(
                string.Format(errorText.Localize(), sender.Name, error.GetLocalizableMessage()), LogLevel.Error,
                DisplayName, error)
            {
                NeedsAcknowledge = true
            });
        }


        /// <summary>
        /// The children are initialized explicitly by PreSubcomponentsInit through
        /// InitChildComponent.
        /// </summary>
        protected override bool InitSubComponents => false;

        /// <summary>
        /// Initializes the controller in this order: name checks, referencing service, event
        /// handlers, then each child. A duplicate input channel name throws before any child is
        /// initialized.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            var sw = Stopwatch.StartNew();

            CheckUniquenessOfInputChannelNames();

            // The service must exist before any child is initialized, because InitChildComponent
            // waits on it.
            ReferencingService = GetReferencingService();

            RegisterEventHandler();

            // Shared by all children in this pass. A channel reported as faulted by one child
            // makes every later child that contains it get skipped.
            var faultedComponentsGuidList = new List<Guid>();

            foreach (var initializableComponent in GetChildComponents().OfType<IInitializable>())
            {
                // Children that are not IO interfaces are always initialized. An IO interface is
                // initialized only if it is not initialized yet. An interface that is already
                // initialized is skipped entirely, including the start step below.
                if (!(initializableComponent is IIOInterface ioInterface) ||
                    !initializableComponent.IsInitialized)
                {
                    // isInitializing is true, so the per-child hardware refresh is skipped.
                    // PostSubcomponentsInit rebuilds the definitions once after all children are
                    // initialized.
                    InitChildComponent(initializableComponent, faultedComponentsGuidList, true);

                    // An interface that should start is started only when it is initialized and
                    // not yet started. A failure to start is only logged and does not stop the
                    // pass.
                    if ((initializableComponent is IIOInterface inputInterface &&
                         inputInterface.DoStart && !inputInterface.IsStarted && inputInterface.IsInitialized))
                    {
                        try
                        {
                            inputInterface.Start();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Unable to start interface: " + e.Message + " ");
                        }
                    }
                }
            }

            Logger.Trace(Name, $"Initialization before subcomponents in {sw.ElapsedMilliseconds}ms...");
        }

        protected virtual void CheckUniquenessOfInputChannelNames()
        {
            //check whether all digital input channels have unique names
            {
                // Groups channels by exact name and takes the first group with more than one
                // member. Example: two digital inputs named "Door" throw with key "Door". Readable
                // outputs count as inputs, so an output named like an input also collides.
                var firstDigitalInputChannelWithDoubleName = GetDigitalInputChannels().ToLookup(x => x.Name)
                    .FirstOrDefault(x => x.Count() > 1);
                if (firstDigitalInputChannelWithDoubleName != null)
                {
                    throw new LocalizableException("ERR_DIGITAL_INPUT_CHANNEL_NAME_NOT_UNIQUE {0}",
                        firstDigitalInputChannelWithDoubleName.Key);
                }
            }
            //check whether all numberical input channels have unique names
            {
                var firstNumericalInputChannelWithDoubleName =
                    GetNumericalInputChannels().ToLookup(x => x.Name)
                        .FirstOrDefault(x => x.Count() > 1);
                if (firstNumericalInputChannelWithDoubleName != null)
                {
                    throw new LocalizableException("ERR_NUMERICAL_INPUT_CHANNEL_NAME_NOT_UNIQUE {0}",
                        firstNumericalInputChannelWithDoubleName.Key);
                }
            }

            {
                //check whether all textual input channels have unique names
                var firstTextualInputChannelWithDoubleName =
                    GetTextualInputChannels().ToLookup(x => x.Name)
                        .FirstOrDefault(x => x.Count() > 1);
                if (firstTextualInputChannelWithDoubleName != null)
                {
                    throw new LocalizableException("ERR_TEXTUAL_INPUT_CHANNEL_NAME_NOT_UNIQUE {0}",
                        firstTextualInputChannelWithDoubleName.Key);
                }
            }
        }

        /// <summary>
        /// Finishes initialization after the children: the referencing service is initialized,
        /// services are resolved, and the result definitions are rebuilt from the now initialized
        /// units.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            var sw = Stopwatch.StartNew();

            // The service created in PreSubcomponentsInit is initialized only here, after the
            // children it measures with have been initialized.
            ReferencingService?.Init();

            Logger.Trace(Name, $"Initialized referencing service in {sw.ElapsedMilliseconds}ms...");

            // A service set earlier, for example by a subclass, is kept. The lookup happens only
            // when none is set and the locator has one.
            if ((ResultProcessingService == null) &&
                ServiceLocator.ContainsService(typeof(XResultProcessingService)))
            {
                ResultProcessingService = ServiceLocator.Get<XResultProcessingService>();
            }

            // Created only after the children are initialized, from the units available at this
            // point.
            EquipmentController = GetEquipmentControl();

            RebuildOutputResultDefinitions();

            Logger.Trace(Name, $"Initialization after sub components in{sw.ElapsedMilliseconds}ms");

            // Always reports success. Child failures were already reported as system events.
            return true;
        }

        /// <summary>
        /// Empty default handlers for the referencing service events. Subclasses override the ones
        /// they need.
        /// </summary>
        protected virtual void OnAutoIntegrationTimeUpdate(object sender, AutoIntegrationTimeUpdateEventArgs e)
        {
        }

        protected virtual void OnAutoIntegrationTimeFinished(object sender, AutoIntegrationTimeFinishedEventArgs e)
        {
        }

        protected virtual void OnReferenceUpdated(object sender, ReferenceUpdatedEventArgs e)
        {
        }

        protected virtual void OnReferenceMeasurementFinished(object sender, ReferenceMeasurementFinishedEventArgs e)
        {
        }

        #region EquipmentControl

        /// <summary>
        /// Factory for the equipment control, built from GetMeasurementUnits.
        /// </summary>
        protected virtual IEquipmentControl GetEquipmentControl()
        {
            return new EquipmentControl(GetMeasurementUnits());
        }

        #endregion

        /// <summary>
        /// Tears down in reverse order: the process is stopped with the default timeout, the
        /// referencing service is detached and deinitialized, and then the children and the event
        /// subscriptions follow.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            // Stop comes first, so ProcessMain cannot use units that are about to be
            // deinitialized.
            Stop();

            if (ReferencingService != null)
            {
                ReferencingService.ReferenceUpdated -= OnReferenceUpdated;
                ReferencingService.ReferenceMeasurementFinished -= OnReferenceMeasurementFinished;

                ReferencingService.AutoIntegrationTimeUpdate -= OnAutoIntegrationTimeUpdate;
                ReferencingService.AutoIntegrationTimeFinished -= OnAutoIntegrationTimeFinished;
            }

            // The referencing service is deinitialized before the children, matching its
            // initialization after them.
            ReferencingService?.DeInit();

            // isDeinitializing is true, so the per-child hardware refresh is skipped during
            // shutdown.
            foreach (var initializableComponent in GetChildComponents().OfType<IInitializable>())
            {
                DeinitChildComponent(initializableComponent, true);
            }

            // Also detaches the error handler from units outside the direct children, such as
            // units of linked devices.
            foreach (var measurementUnit in GetMeasurementUnits())
            {
                measurementUnit.ErrorEvent -= OnMeasurementUnitError;
            }

            UnRegisterEventHandler();
        }

        #region IAdvancedProcessController

        /// <summary>
        /// Only the measurement duration is recomputed. The integration time factors and averages
        /// in the signature are not read.
        /// </summary>
        public UnitParameter UpdateSpectralUnitParameter(UnitParameter unitParameter,
            double integrationTimeFactorReflection, double integrationTimeFactorTransmission, uint averageReflection,
            uint averageTransmission)
        {
            // Incomplete parameters are returned as they are.
            if (!unitParameter.IsComplete)
            {
                return unitParameter;
            }

            // The cast keeps the same object, so on success the caller's parameter is modified in
            // place and also returned.
            var updatedUnitParameter = unitParameter as SpectralUnitParameter;

            var spectral = GetMeasurementUnits().OfType<ISpectralMeasurementUnit>().FirstOrDefault(mu =>
                mu.Name.Equals(unitParameter.SourceName));
            // Non-spectral parameters, and names that match no spectral unit, are returned
            // unchanged.
            if (updatedUnitParameter == null || spectral == null)
            {
                return unitParameter;
            }

            updatedUnitParameter.MeasurementDurationMs =
                spectral.ComputeMeasureDuration(updatedUnitParameter);

            return updatedUnitParameter;
        }

        /// <summary>
        /// Flattens the per-unit collections into one, in the dictionary's enumeration order.
        /// </summary>
        public OutputResultDefinitionCollection GetOutputResultDefinitions()
        {
            var result = new OutputResultDefinitionCollection();
            foreach (var outputResultDefinition in OutputResultDefinitions)
            {
                foreach (var resultDefinition in outputResultDefinition.Value)
                {
                    result.Add(resultDefinition);
                }
            }

            return result;
        }

        /// <summary>
        /// Throws ArgumentException for names that have no entry after the last rebuild, including
        /// units added since then.
        /// </summary>
        public OutputResultDefinitionCollection GetOutputResultDefinitions(string measurementUnitName)
        {
            if (!OutputResultDefinitions.ContainsKey(measurementUnitName))
            {
                throw new ArgumentException("The measurement unit \"" + measurementUnitName +
                                            "\" is not available!");
            }

            return OutputResultDefinitions[measurementUnitName];
        }

        /// <summary>
        /// Two checks: the unit must have definitions at all, and it must have definitions for the
        /// requested spectral channel type.
        /// </summary>
        public OutputResultDefinitionCollection GetOutputResultDefinitionsForSpectralChannelType(
            string measurementUnitName,
            SpectralMeasurementChannelType spectralMeasurementChannelType)
        {
            if (!OutputResultDefinitions.ContainsKey(measurementUnitName))
            {
                throw new ArgumentException("The measurement unit \"" + measurementUnitName +
                                            "\" is not available!");
            }

            if (!OutputResultDefinitionsBySpectralChannelType[measurementUnitName]
                    .ContainsKey(spectralMeasurementChannelType))
            {
                throw new ArgumentException(
                    $"The measurement unit \"{measurementUnitName}\" and spectral channel result {spectralMeasurementChannelType} is not available!");
            }

            return OutputResultDefinitionsBySpectralChannelType[measurementUnitName][spectralMeasurementChannelType];
        }

        /// <summary>
        /// Same pattern for numerical types. Both spectral units with numerical channels and
        /// resistance units create entries in this map.
        /// </summary>
        public OutputResultDefinitionCollection GetOutputResultDefinitionsForNumericalChannelType(
            string measurementUnitName, NumericalMeasurementType numericalMeasurementChannelType)
        {
            if (!OutputResultDefinitions.ContainsKey(measurementUnitName))
            {
                throw new ArgumentException("The measurement unit \"" + measurementUnitName +
                                            "\" is not available!");
            }

            if (!OutputResultDefinitionsByNumericalChannelType[measurementUnitName]
                    .ContainsKey(numericalMeasurementChannelType))
            {
                throw new ArgumentException(
                    $"The measurement unit \"{measurementUnitName}\" and numerical channel result {numericalMeasurementChannelType} is not available!");
            }

            return OutputResultDefinitionsByNumericalChannelType[measurementUnitName][numericalMeasurementChannelType];
        }

        public IProductDefinition GetCurrentProductDefiniton() => Product;

        /// <summary>
        /// Maps each definition derived directly from a channel to that channel's name. Definitions
        /// taken from the referencing service are not added. It is replaced by a new dictionary on
        /// every rebuild.
        /// </summary>
        public Dictionary<OutputResultDefinition, string> ChannelNameByOutputResultDefinition { get; private set; } =
            new();

        /// <summary>
        /// Rebuilds all result definition maps from the current equipment parameters. It runs after
        /// init, through RefreshHardware after a single device init or deinit, and after a profile
        /// change.
        /// </summary>
        protected void RebuildOutputResultDefinitions()
        {
            // The fields are replaced with new empty dictionaries at once. Readers see empty maps
            // until the copy at the end of the method, while the channel name map fills up
            // gradually.
            var outputResultDefinitions = OutputResultDefinitions = new();
            var outputResultDefinitionsBySpectralChannelType =
                OutputResultDefinitionsBySpectralChannelType = new();
            var outputResultDefinitionsByNumericalChannelType =
                OutputResultDefinitionsByNumericalChannelType = new();
            var channelNameByOutputResultDefinition = ChannelNameByOutputResultDefinition = new();

            // Uses the full equipment parameter snapshot. Its unit parameter list supplies the
            // spectral and resistance groups below.
            var allUnitParameter = GetEquipmentParameters();

            #region determine channeltype and storage path for result channels

            // The definitions are first collected in local maps keyed by the unit's SourceName.
            // Two units with the same SourceName make the Add calls throw ArgumentException.
            var outputResultDefinitionsToAdd = new Dictionary<string, OutputResultDefinitionCollection>();
            var outputResultDefinitionsBySpectralChannelTypeToAdd =
                new Dictionary<string, Dictionary<SpectralMeasurementChannelType, OutputResultDefinitionCollection>>();
            var outputResultDefinitionsByNumericalChannelTypeToAdd =
                new Dictionary<string, Dictionary<NumericalMeasurementType, OutputResultDefinitionCollection>>();


            var spectralUnitParameters = allUnitParameter.GetSpectralUnitParameter();
            var resistanceUnitParameters = allUnitParameter.GetResistanceUnitParameter();

            foreach (var sup in spectralUnitParameters)
            {
                outputResultDefinitionsToAdd.Add(sup.SourceName, new OutputResultDefinitionCollection());
                outputResultDefinitionsBySpectralChannelTypeToAdd.Add(sup.SourceName,
                    new Dictionary<SpectralMeasurementChannelType, OutputResultDefinitionCollection>());
                foreach (var spectralResultChannelParameter in sup.SpectralChannelParameters)
                {
                    // The result Guid and the trend Guid are both generated from the spectral
                    // channel key. The trend key adds a literal double backslash and "trend". The
                    // label comes from the overridable label method.
                    var resultDescription = new ResultDescription(
                        GetSpectralResultChannelKey(sup.SourceName, spectralResultChannelParameter.Name, Name)
                            .GenerateFromString(),
                        (GetSpectralResultChannelKey(sup.SourceName, spectralResultChannelParameter.Name, Name) +
                         @"\\trend").GenerateFromString(),
                        GetResultChannelDefaultResultLabel(spectralResultChannelParameter, sup.DeviceName),
                        sup.SourceName, Name)
                    {
                        ResultType = ResultType.Spectral
                    };

                    var resultDefinition =
                        new OutputResultDefinition(resultDescription.ResultType, true, resultDescription);
                    outputResultDefinitionsToAdd[sup.SourceName].Add(resultDefinition);

                    // The per-type collection is created the first time a spectral channel type
                    // occurs, so several channels of one type share one collection.
                    if (!outputResultDefinitionsBySpectralChannelTypeToAdd[sup.SourceName]
                            .ContainsKey(spectralResultChannelParameter.SpectralChannelType))
                    {
                        outputResultDefinitionsBySpectralChannelTypeToAdd[sup.SourceName].Add(
                            spectralResultChannelParameter.SpectralChannelType, new());
                    }

                    outputResultDefinitionsBySpectralChannelTypeToAdd[sup.SourceName][
                        spectralResultChannelParameter.SpectralChannelType].Add(resultDefinition);

                    channelNameByOutputResultDefinition.Add(resultDefinition, spectralResultChannelParameter.Name);
                }


                // Numerical channels of a spectral unit are keyed by device instead of controller,
                // so units on different controllers share a Guid for the same device channel.
                foreach (var channelParameter in sup.ChannelParameters
                             .OfType<NumericalResultChannelParameter>())
                {
                    // This checks whether another spectral unit of the same device has a numerical
                    // channel with the same name and measurement type.
                    var moreThanOneUnitOfCurrentDevice = spectralUnitParameters.Where(x =>
                            x != sup && x.DeviceName == sup.DeviceName)
                        .SelectMany(x => x.ChannelParameters.OfType<NumericalResultChannelParameter>())
                        .Any(x => x.Name == channelParameter.Name &&
                                  x.NumericalMeasurementType == channelParameter.NumericalMeasurementType);

                    // Only in that case is the unit name appended without a separator. Example:
                    // device "D", channel "T" and type Temp give "D_T_Temp" for a single unit, but
                    // "D_T_TempU1" and "D_T_TempU2" for units U1 and U2.
                    var guidString = sup.DeviceName + "_" + channelParameter.Name + "_" +
                                     channelParameter.NumericalMeasurementType +
                                     (moreThanOneUnitOfCurrentDevice ? sup.SourceName : "");

                    var resultDescription = new ResultDescription(
                        guidString.GenerateFromString(),
                        (guidString + @"\\trend").GenerateFromString(),
                        GetResultChannelDefaultResultLabel(channelParameter, sup.DeviceName),
                        sup.SourceName, Name)
                    {
                        ResultType = ResultType.Numerical
                    };
                    var resultDefinition =
                        new OutputResultDefinition(resultDescription.ResultType, true, resultDescription);
                    outputResultDefinitionsToAdd[sup.SourceName].Add(resultDefinition);

                    // For spectral units, the numerical type map is created lazily, so units
                    // without numerical channels get no entry there.
                    if (!outputResultDefinitionsByNumericalChannelTypeToAdd.ContainsKey(sup.SourceName))
                    {
                        outputResultDefinitionsByNumericalChannelTypeToAdd.Add(sup.SourceName,
                            new());
                    }

                    if (!outputResultDefinitionsByNumericalChannelTypeToAdd[sup.SourceName].ContainsKey(
                            channelParameter.NumericalMeasurementType))
                    {
                        outputResultDefinitionsByNumericalChannelTypeToAdd[sup.SourceName].Add(
                            channelParameter.NumericalMeasurementType, new());
                    }

                    outputResultDefinitionsByNumericalChannelTypeToAdd[sup.SourceName][
                        channelParameter.NumericalMeasurementType].Add(resultDefinition);

                    channelNameByOutputResultDefinition.Add(resultDefinition, channelParameter.Name);
                }

                // Definitions from the referencing service are added only when a service exists
                // and the unit parameter is complete.
                if (ReferencingService is not { } || !sup.IsComplete)
                {
                    continue;
                }

                foreach (var resultDescription in ReferencingService.GetResultDescriptions(sup.SourceName))
                {
                    // The description is cloned so that setting the category to the unit name does
                    // not change the service's own description. These definitions are passed false
                    // where channel-derived ones pass true. They are kept out of the type maps and
                    // the channel name map.
                    var clonedDescription = resultDescription.Clone();
                    clonedDescription.ResultCategory = sup.SourceName;
                    var resultDefinitionReferenceBased = new OutputResultDefinition(clonedDescription.ResultType,
                        false, clonedDescription);
                    outputResultDefinitionsToAdd[sup.SourceName].Add(resultDefinitionReferenceBased);
                }
            }

            // Resistance units get a numerical type map up front. Each resistance channel adds a
            // definition keyed by the controller-based resistance key and filed under its
            // measurement type.
            foreach (var orup in resistanceUnitParameters)
            {
                outputResultDefinitionsToAdd.Add(orup.SourceName, new OutputResultDefinitionCollection());
                outputResultDefinitionsByNumericalChannelTypeToAdd.Add(orup.SourceName, new());
                foreach (var resistanceResultChannelParameter in
                         orup.ChannelParameters.OfType<ResistanceResultChannelParameter>())
                {
                    var resistanceType = resistanceResultChannelParameter.NumericalMeasurementType;
                    var resultDescription = new ResultDescription(
                        GetResistanceResultChannelKey(orup.SourceName, resistanceResultChannelParameter.Name,
                                resistanceType, Name)
                            .GenerateFromString(),
                        (GetResistanceResultChannelKey(orup.SourceName, resistanceResultChannelParameter.Name,
                            resistanceType, Name) + @"\\trend").GenerateFromString(),
                        GetResultChannelDefaultResultLabel(resistanceResultChannelParameter, orup.DeviceName),
                        orup.SourceName, Name)
                    {
                        ResultType = ResultType.Numerical
                    };

                    var resultDefinition =
                        new OutputResultDefinition(resultDescription.ResultType, true, resultDescription);
                    outputResultDefinitionsToAdd[orup.SourceName].Add(resultDefinition);

                    if (!outputResultDefinitionsByNumericalChannelTypeToAdd[orup.SourceName]
                            .ContainsKey(resistanceResultChannelParameter.NumericalMeasurementType))
                    {
                        outputResultDefinitionsByNumericalChannelTypeToAdd[orup.SourceName].Add(
                            resistanceResultChannelParameter.NumericalMeasurementType, new());
                    }

                    outputResultDefinitionsByNumericalChannelTypeToAdd[orup.SourceName][
                        resistanceResultChannelParameter.NumericalMeasurementType].Add(resultDefinition);
                    channelNameByOutputResultDefinition.Add(resultDefinition, resistanceResultChannelParameter.Name);
                }
            }

            // The local maps are copied into the new dictionaries assigned to the fields at the
            // start, so the rebuilt content becomes visible only here.
            if (outputResultDefinitions is not null)
            {
                foreach (var kvp in outputResultDefinitionsToAdd)
                {
                    outputResultDefinitions.Add(kvp.Key, kvp.Value);
                }
            }

            if (outputResultDefinitionsBySpectralChannelType is not null)
            {
                foreach (var kvp in outputResultDefinitionsBySpectralChannelTypeToAdd)
                {
                    outputResultDefinitionsBySpectralChannelType.Add(kvp.Key, kvp.Value);
                }
            }

            if (outputResultDefinitionsByNumericalChannelType is not null)
            {
                foreach (var kvp in outputResultDefinitionsByNumericalChannelTypeToAdd)
                {
                    outputResultDefinitionsByNumericalChannelType.Add(kvp.Key, kvp.Value);
                }
            }

            #endregion
        }

        /// <summary>
        /// The key combines the measurement type, controller, unit and channel, all lower-cased and
        /// joined with literal double backslashes. Example: a type named Value, controller "PC",
        /// unit "MU" and channel "R1" give "value:pc\\mu\\r1".
        /// </summary>
        protected string GetResistanceResultChannelKey(string measurementUnitName, string resistanceResultChannelName,
            NumericalMeasurementType numericalMeasurementType, string name)
        {
            return numericalMeasurementType.ToString().ToLower() + ":" + name.ToLower() + @"\\" +
                   measurementUnitName.ToLower() + @"\\" + resistanceResultChannelName.ToLower();
        }

        /// <summary>
        /// The fixed prefix keeps its mixed case, while the other parts are lower-cased. Example:
        /// unit "MU1", channel "Ch1" and controller "PC" give "spectralresultChannel:pc\\mu1\\ch1".
        /// Names that differ only in case therefore share a key.
        /// </summary>
        protected string GetSpectralResultChannelKey(string measurementUnitName, string spectralResultChannelName,
            string processControllerName)
        {
            return "spectralresultChannel:" + processControllerName.ToLower() + @"\\" +
                   measurementUnitName.ToLower() + @"\\" + spectralResultChannelName.ToLower();
        }

        /// <summary>
        /// The base uses the channel name as the label and ignores deviceName. Overrides can use
        /// the device name in the label.
        /// </summary>
        protected virtual string GetResultChannelDefaultResultLabel(ResultChannelParameter resultChannelParameter,
            string deviceName)
        {
            return resultChannelParameter.Name;
        }


        /// <summary>
        /// Refuses a spectrometer device or spectral unit that already has a connected spectrometer
        /// device parent found by the composable helper. Other targets are left to the base rules.
        /// </summary>
        public override bool CanAddExisting(IComposable target)
        {
            if (target is ISpectrometerDevice || target is ISpectralMeasurementUnit)
            {
                var spectrometerDevices = new List<ISpectrometerDevice>();
                ComposableBase.GetConnectedParentObjectsOfType<ISpectrometerDevice, IEquipment>(target,
                    spectrometerDevices);
                if (spectrometerDevices.Count != 0)
                {
                    return false;
                }
            }

            return base.CanAddExisting(target);
        }


        /// <summary>
        /// A profiled device among the direct children with the exact name comes first. Otherwise
        /// the spectral unit base type is searched recursively, matching DeviceName first and then
        /// Name. The result is null if nothing matches.
        /// </summary>
        public string GetDeviceProfile(string deviceName)
        {
            var device = GetChildComponents().OfType<ProfiledDevice>().FirstOrDefault(
                x => x.Name == deviceName);

            if (device != null)
            {
                return device.ActiveProfile;
            }
            else
            {
                var unit = (SpectralMeasurementUnitBase)this.FindChildComponentsOfTypeRecursive<GarmerioSpectralMeasurementUnitBase>()
                               .FirstOrDefault(x => x.DeviceName == deviceName) ??
                           this.FindChildComponentsOfTypeRecursive<GarmerioSpectralMeasurementUnitBase>()
                               .FirstOrDefault(x => x.Name == deviceName);

                if (unit == null)
                {
                    return null;
                }

                return unit.ProfileName;
            }
        }

        /// <summary>
        /// Resolves the target with the same precedence as GetDeviceProfile and then refreshes the
        /// hardware so the result definitions follow the new profile.
        /// </summary>
        public void ChangeDeviceProfile(string deviceName, string profileName)
        {
            var device = GetChildComponents().OfType<ProfiledDevice>().FirstOrDefault(
                x => x.Name == deviceName);

            var unit = this.FindChildComponentsOfTypeRecursive<GarmerioSpectralMeasurementUnitBase>()
                           .FirstOrDefault(x => x.DeviceName == deviceName) ??
                       this.FindChildComponentsOfTypeRecursive<GarmerioSpectralMeasurementUnitBase>()
                           .FirstOrDefault(x => x.Name == deviceName);

            if (device != null)
            {
                device.ActiveProfile = profileName;
                RefreshHardware();
            }
            else if (unit != null)
            {
                unit.ProfileName = profileName;
                RefreshHardware();
            }

            // The save request is published even when no device or unit matched and nothing
            // changed.
            InvokeEvent("topic://ApplicationController/SaveSystemConfiguration", EventArgs.Empty);
        }

        /// <summary>
        /// A direct child with the exact name must implement IInitializable, otherwise the cast
        /// throws. Otherwise a measurement unit anywhere in the tree is matched by DeviceName first
        /// and then by Name.
        /// </summary>
        protected IInitializable GetDevice(string deviceName)
        {
            var device = (IInitializable)GetChildComponents().FirstOrDefault(x => x.Name == deviceName);


            if (device == null)
            {
                device = this.FindChildComponentsOfTypeRecursive<IMeasurementUnit>()
                             .FirstOrDefault(x => x.DeviceName == deviceName) ??
                         this.FindChildComponentsOfTypeRecursive<IMeasurementUnit>()
                             .FirstOrDefault(x => x.Name == deviceName);
            }

            return device;
        }

        /// <summary>
        /// Uses a new faulted list, so faults from earlier runs do not block this device.
        /// isInitializing stays false, so RefreshHardware runs after a successful init.
        /// </summary>
        public void InitializeDevice(string deviceName)
        {
            var device = GetDevice(deviceName);

            if (device == null)
            {
                throw new InvalidOperationException("The specified device \"" + deviceName +
                                                    "\" is not available for initialization!");
            }

            InitChildComponent(device, new List<Guid>());
        }

        /// <summary>
        /// Before deinit, every initialized lamp control inside the device gets its measuring beam
        /// set from turnOffLamp and is switched. Example: turnOffLamp true closes the beam before
        /// switching.
        /// </summary>
        public void DeinitializeDevice(string deviceName, bool turnOffLamp)
        {
            var device = GetDevice(deviceName);

            if (device == null)
            {
                throw new InvalidOperationException("The specified device \"" + deviceName +
                                                    "\" is not available for deinitialization!");
            }

            foreach (var continuousLampControl in ((IComposable)device).AllComposables()
                         .OfType<ISpectralContinuousLampControl>()
                         .Where(l => l.IsInitialized).Distinct())
            {
                // A lamp that fails to switch is logged as a warning, and the device is still
                // deinitialized.
                continuousLampControl.MeasuringBeamOpen = !turnOffLamp;
                try
                {
                    continuousLampControl.Switch();
                }
                catch (Exception e)
                {
                    Logger.Warning(Name, "Unable to switch lamp during deinitialization of device " + deviceName +
                                         ": " + e.Message);
                }
            }

            // Runs with isDeinitializing false, so the hardware is refreshed afterwards.
            DeinitChildComponent(device);
        }

        /// <summary>
        /// Each initialized spectral unit is handled on its own parallel worker, so system events
        /// can be raised from several threads at once.
        /// </summary>
        public void SwitchLamps(bool off)
        {
            try
            {
                Parallel.ForEach(
                    AllComposables().OfType<ISpectralMeasurementUnit>().Distinct().Where(mu => mu.IsInitialized),
                    smu =>
                    {
                        try
                        {
                            foreach (var continuousLampControl in smu.AllComposables()
                                     .OfType<ISpectralContinuousLampControl>().Distinct())
                            {
                                // When switching off, every lamp control of the unit is closed and
                                // switched. When switching on, only the lamps the unit reports as
                                // switching lamps are opened and switched.
                                if (off || smu.IsSwitchingLamp(continuousLampControl))
                                {
                                    continuousLampControl.MeasuringBeamOpen = !off;
                                    continuousLampControl.Switch();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure affects only that unit. It is reported under the
                            // controller Name, and the other units go on.
                            InvokeSystemEvent(new SystemEvent(new LocalizableText("ERR_SWITCH_LAMP {0}{1}", smu.Name,
                                e.GetLocalizableMessage()), LogLevel.Error)
                            {
                                NeedsAcknowledge = true, Category = Name
                            });
                        }
                    });
            }
            catch (Exception e)
            {
                // Catches errors from the parallel loop itself. These are only logged.
                Logger.Error("Error switching lamps " + e.Message);
            }
        }

        /// <summary>
        /// Lets the referencing service pick up hardware changes before the result definitions are
        /// rebuilt from the updated parameters.
        /// </summary>
        public void RefreshHardware()
        {
            ReferencingService.Update();
            RebuildOutputResultDefinitions();
        }

        /// <summary>
        /// Initializes one child under InitDeInitLock. Errors are reported as system events and
        /// logged, the child is deinitialized, and nothing is rethrown.
        /// </summary>
        public void InitChildComponent(IInitializable childComponent, List<Guid> faultedGuids,
            bool isInitializing = false)
        {
            lock (InitDeInitLock)
            {
                try
                {
                    // Children that are not composables, that the subclass check rejects, or that
                    // are disabled are skipped silently.
                    if (childComponent is not IComposable cc)
                    {
                        return;
                    }

                    if (!CheckChildComponentBeforeInit(cc))
                    {
                        return;
                    }

                    if (!(childComponent.IsEnabled))
                    {
                        return;
                    }

                    // A child containing a channel already reported as faulted in this pass is
                    // skipped with an error log. Its own init is not attempted.
                    if (faultedGuids.Any(fg => cc.GetChild(fg) != null))
                    {
                        var message = string.Format(
                            StringExtensions.Localize(
                                "Skipping initializing of {0} because it contains subcomponents that could not be initialized!"),
                            childComponent);
                        Logger.Error(Name, message);

                        return;
                    }

                    // Waits up to 5000 ms for a running reference operation. On timeout, the
                    // generic catch below reports the error and deinitializes the child.
                    if (!ReferencingService.WaitUntilOperationCompleted(5000))
                    {
                        throw new TimeoutException(
                            "Cannot initialize while reference measurement is in progress!");
                    }

                    Logger.Information(Name, $"Initializing {childComponent} ....");

                    try
                    {
                        childComponent.Init();
                    }
                    catch (InitializationFailedException e) when (childComponent is IDevice needingReset)
                    {
                        // Devices get one retry: a reset followed by a second Init. A second
                        // failure goes to the outer catch blocks.
                        Logger.Warning(Name,
                            $"Initialization of {childComponent} failed. Trying again with reset before init. The original error was:\r\n{e}");
                        Logger.Information(Name, $"Resetting {childComponent} ....");

                        //First resetting device after a failed initialization, to ensure it is in a working state
                        needingReset.Reset();

                        Logger.Information(Name, $"Initializing {childComponent} ....");


                        //then initializing again
                        needingReset.Init();
                    }

                    // The hook runs before the per-unit events. In the default case it refreshes
                    // the hardware unless the bulk init is running.
                    OnInitChildComponentComplete(childComponent, faultedGuids, isInitializing);

                    foreach (var measurementUnit in ((ComposableBase)childComponent).AllComposables()
                                 .OfType<IMeasurementUnit>())
                    {
                        // Every unit inside the child announces its new initialized state, whether
                        // or not it actually became initialized.
                        EventManager?.Fire("topic://ApplicationController/DeviceInitializedStateChanged", this,
                            new MeasurementUnitInitializedStateChangedEventArgs(Name, measurementUnit.Name,
                                measurementUnit.IsInitialized));
                        // Removing the handler before adding it keeps repeated inits from
                        // attaching it more than once.
                        measurementUnit.ErrorEvent -= OnMeasurementUnitError;
                        measurementUnit.ErrorEvent += OnMeasurementUnitError;
                    }
                }
                catch (DataServiceException dsex)
                {
                    // Records the faulted channel so that later children in the same pass that
                    // contain it are skipped.
                    faultedGuids.Add(dsex.ChannelID);
                    Logger.Error(Name,
                        $"Unable to init {childComponent}: {dsex.GetWellFormatedExceptionTree()}");

                    InvokeSystemEvent(LogLevel.Error, "ERR_INIT {0}:\r\n{1}",
                        childComponent is ComposableBase cb ? cb.Name : childComponent.ToString(),
                        dsex.GetLocalizableMessage());
                    try
                    {
                        childComponent.DeInit();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(Name, $"Unable to deinitialize {childComponent}: {e.Message}");
                    }
                }
                catch (Exception e)
                {
                    // Any other failure is reported with the child's component name when it is a
                    // ComposableBase, and with its ToString text otherwise.
                    const string initError = "ERR_INIT {0}:\r\n{1}";
                    var name = childComponent is ComposableBase cb ? cb.Name : childComponent.ToString();
                    var localizedMessage = e.GetLocalizableMessage();
                    Logger.Error(Name, $"Unable to init {childComponent}: {e.GetWellFormatedExceptionTree()}");

                    InvokeSystemEvent(LogLevel.Error, initError, name, localizedMessage);
                    try
                    {
                        childComponent.DeInit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(Name, $"Unable to initialize {childComponent}: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Deinitializes one child under InitDeInitLock, after waiting up to 5000 ms for reference
        /// operations. Failures become warning system events and are not rethrown.
        /// </summary>
        public void DeinitChildComponent(IInitializable childComponent, bool isDeinitializing = false)
        {
            lock (InitDeInitLock)
            {
                try
                {
                    if (!ReferencingService.WaitUntilOperationCompleted(5000))
                    {
                        throw new TimeoutException(
                            "Cannot deinitialize while reference measurement is in progress!");
                    }

                    // The units are collected before DeInit, so the handler removal and the state
                    // events cover the same set even if DeInit changes the tree. The cast requires
                    // the child to be a ComposableBase.
                    var measurementUnitsOfChildComponent =
                        ((ComposableBase)childComponent).AllComposables().OfType<IMeasurementUnit>().ToList();

                    foreach (var measurementUnitOfChildComponent in measurementUnitsOfChildComponent)
                    {
                        measurementUnitOfChildComponent.ErrorEvent -= OnMeasurementUnitError;
                    }

                    childComponent.DeInit();

                    // The state is published after DeInit, so listeners receive each unit's
                    // resulting IsInitialized value.
                    foreach (var measurementUnitOfChildComponent in measurementUnitsOfChildComponent)
                    {
                        EventManager?.Fire("topic://ApplicationController/DeviceInitializedStateChanged", this,
                            new MeasurementUnitInitializedStateChangedEventArgs(Name,
                                measurementUnitOfChildComponent.Name,
                                measurementUnitOfChildComponent.IsInitialized));
                    }

                    // In the default case the hook refreshes the hardware unless a full deinit is
                    // in progress.
                    OnDeInitChildComponentComplete(childComponent, isDeinitializing);
                }
                catch (Exception e)
                {
                    const string deinitError = "Unable to deinitialize {0}: {1}";
                    var localizedMessage = e.GetLocalizableMessage();
                    var logMessage = string.Format(deinitError, childComponent, localizedMessage);
                    Logger.Error(Name, logMessage);
                    InvokeSystemEvent(new SystemEvent(logMessage, LogLevel.Warning));
                }
            }
        }

        /// <summary>
        /// Resets a device under the same lock and with the same 5000 ms wait for reference
        /// operations. Failures are reported as warnings.
        /// </summary>
        public void ResetChildComponent(IDevice childComponent)
        {
            lock (InitDeInitLock)
            {
                try
                {
                    if (!ReferencingService.WaitUntilOperationCompleted(5000))
                    {
                        throw new TimeoutException("Cannot reset while reference measurement is in progress!");
                    }

                    childComponent.Reset();
                }
                catch (Exception e)
                {
                    const string resetError = "Unable to reset {0}: {1}";
                    var localizedMessage = e.GetLocalizableMessage();
                    var logMessage = string.Format(resetError, childComponent, localizedMessage);
                    Logger.Error(Name, logMessage);
                    InvokeSystemEvent(new SystemEvent(logMessage, LogLevel.Warning));
                }
            }
        }

        /// <summary>
        /// Extension point that lets subclasses veto the init of a child. The base accepts every
        /// child.
        /// </summary>
        protected virtual bool CheckChildComponentBeforeInit(IComposable childComponent)
        {
            return true;
        }

        /// <summary>
        /// During the bulk init in PreSubcomponentsInit, the per-child refresh is skipped. Example:
        /// InitializeDevice passes false, so the referencing service updates and the definitions
        /// are rebuilt right away.
        /// </summary>
        protected virtual void OnInitChildComponentComplete(IInitializable childComponent, List<Guid> faultedGuids,
            bool isInitializing = false)
        {
            if (isInitializing)
            {
                return;
            }

            RefreshHardware();
        }

        /// <summary>
        /// Same rule for deinit: PreSubcomponentsDeInit passes true and skips the refresh, while
        /// DeinitializeDevice triggers it.
        /// </summary>
        protected virtual void OnDeInitChildComponentComplete(IInitializable childComponent, bool isDeinitializing = false)
        {
            if (isDeinitializing)
            {
                return;
            }

            RefreshHardware();
        }

        #endregion

        #region RunnableProcess

        /// <summary>
        /// Written by Start, Stop, WaitUntilProcessFinished and the thread's finally block, and
        /// read by the process loop before each iteration.
        /// </summary>
        protected bool RunProcess;

        #endregion

        #region IO-related methods

        /// <summary>
        /// Set by Start and cleared by Stop or by ThreadProcess when the thread ends. IsRunning
        /// derives from it.
        /// </summary>
        protected Thread ProcessThread;
        /// <summary>
        /// Shared by InitChildComponent, DeinitChildComponent and ResetChildComponent, so only one
        /// of them touches the children at a time.
        /// </summary>
        protected readonly object InitDeInitLock = new object();

        /// <summary>
        /// Keyed by the unit's SourceName. These maps are replaced as a whole by
        /// RebuildOutputResultDefinitions and read by the GetOutputResultDefinitions methods.
        /// </summary>
        protected Dictionary<string, OutputResultDefinitionCollection> OutputResultDefinitions = new();

        protected Dictionary<string, Dictionary<SpectralMeasurementChannelType, OutputResultDefinitionCollection>>
            OutputResultDefinitionsBySpectralChannelType = new();

        protected Dictionary<string, Dictionary<NumericalMeasurementType, OutputResultDefinitionCollection>>
            OutputResultDefinitionsByNumericalChannelType = new();

        #endregion

        #region DiagnosisCases

        /// <summary>
        /// All diagnostic calls below are forwarded to this aggregate, which draws its providers
        /// from GetDiagnosticCaseProviders.
        /// </summary>
        private readonly AggregateDiagnosticCaseProvider _diagnosticCaseProvider;
        /// <summary>
        /// Created on first use and then reused, so every enumeration returns the same provider
        /// instance for this controller.
        /// </summary>
        private ProcessControllerDiagnosticCaseProvider _processControllerDiagnosticCaseProvider;

        public DiagnosticCaseCollection GetSystemSummaryEntries() => _diagnosticCaseProvider.GetSystemSummaryEntries();
        public DiagnosticCaseCollection GetSystemSelfTestEntries() => _diagnosticCaseProvider.GetSystemSelfTestEntries();

        public DiagnosticCase GetDiagnosticCase(Guid id) => _diagnosticCaseProvider.GetDiagnosticCase(id);

        public NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id) =>
            _diagnosticCaseProvider.GetDiagnosticCasePersistentData(id);

        public void RunDiagnosticCase(Guid id) => _diagnosticCaseProvider.RunDiagnosticCase(id);
        public void StopDiagnosticCase(Guid id) => _diagnosticCaseProvider.StopDiagnosticCase(id);

        /// <summary>
        /// Gets a list of all underlying <see cref="IDiagnosticCaseProvider"/>s which will be queried if a diagnostic case id is requested from component.
        /// </summary>
        /// <returns>Returns the list of all underlying diagnostic case providers.</returns>
        protected virtual IEnumerable<IDiagnosticCaseProvider> GetDiagnosticCaseProviders()
        {
            // Lazy creation means the provider is built on the first enumeration, not in the
            // constructor, so it is not created before this controller is fully constructed.
            if (_processControllerDiagnosticCaseProvider is null)
            {
                _processControllerDiagnosticCaseProvider = new ProcessControllerDiagnosticCaseProvider(this);
            }
            // Always return the default diagnostic cases of this process controller as a base
            yield return _processControllerDiagnosticCaseProvider;

            // Return all additional diagnostic cases from all spectrometer devices
            var spectrometerDevices = this.GetChildComponents().OfType<ISpectrometerDevice>();
            foreach (var spectrometerDevice in spectrometerDevices)
            {
                yield return spectrometerDevice;
            }
        }

        #endregion
    }
}
