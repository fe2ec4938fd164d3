/*
 * Runs one process controller: it composes measurement units, devices, IO interfaces and channels,
 * initializes and deinitializes them itself, and runs a subclass-defined process loop on a
 * background thread. Start and Stop, serialized by StartStopLock, create and tear down that
 * thread, which calls ProcessMain repeatedly while RunProcess is true and announces start and stop
 * through the event manager. Initialization goes through PreSubcomponentsInit (channel name check,
 * referencing service creation, child init) and then PostSubcomponentsInit (referencing init,
 * output result definitions rebuilt from current unit parameters, parking). Child init, deinit and
 * reset share InitDeInitLock, and outside bulk init or deinit they end with RefreshHardware, which
 * updates referencing and rebuilds the definition maps. Diagnostic requests are forwarded to an
 * aggregate provider.
 */
namespace CALREFEN.Toolkit.Process
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using CALREFEN.Babel;
	using CALREFEN.Common.Constants;
	using CALREFEN.Common.Data;
	using CALREFEN.Common.Extensions;
	using CALREFEN.Common.Logging;
	using CALREFEN.Common.Utility;
	using CALREFEN.Composables;
	using CALREFEN.Driver;
	using CALREFEN.Driver.Data;
	using CALREFEN.Math.Calculation;
	using CALREFEN.Referencing;
	using CALREFEN.Toolkit.Calculation;
	using CALREFEN.Toolkit.Product;

	/// <summary>
	/// Base for process controllers; subclasses supply State, ProcessMain and the product-change
	/// handler, and may hook the start, stop and init steps through the virtual On... methods.
	/// </summary>
	public abstract class ProcessControllerBase : ConfigurableBase, IProcessControllerInternal
	{
		/// <summary>
		/// Thread running ThreadProcess; assigned by Start and set to null both by the thread's own
		/// finally block and by Stop, so readers must allow it to become null at any time.
		/// </summary>
		protected Thread ProcessThread;

		/// <summary>
		/// Loop flag for ThreadProcess: Start sets it before the thread starts, and Stop or
		/// WaitUntilProcessFinished clears it so the loop exits after the current ProcessMain call.
		/// </summary>
		protected bool RunProcess;

		/// <summary>
		/// Built in the constructor around GetDiagnosticCaseProviders; all diagnostic methods at
		/// the end of the class forward to it.
		/// </summary>
		private readonly CALREFEN.Interface.AggregateDiagnosticCaseProvider _diagnosticCaseProvider;

		/// <summary>
		/// Created on first enumeration of GetDiagnosticCaseProviders and reused afterwards.
		/// </summary>
		private ProcessControllerDiagnosticCaseProvider _processControllerDiagnosticCaseProvider;

		protected ProcessControllerBase()
		{
			// The method group is handed over rather than its result, so the provider list is
			// built from whatever children exist when the aggregate asks for it.
			_diagnosticCaseProvider = new CALREFEN.Interface.AggregateDiagnosticCaseProvider(GetDiagnosticCaseProviders);
		}

		public abstract string State { get; }

		[ComposableLinkAttribute(ComposableKind.MeasurementUnit, 0, 16)]
		public virtual IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

		[ComposableLinkAttribute(ComposableKind.Device, 0, 0, 16)]
		public virtual IComposableCollection<IDevice> Devices { get; set; }

		[ComposableLinkAttribute(ComposableKind.IOInterface, 11, 0, 1)]
		public virtual IComposableCollection<IIOInterface> IOInterfaces { get; set; }

		[ComposableLinkAttribute(ComposableKind.DigitalInputChannel, 10, 0, 16)]
		public virtual IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

		[ComposableLinkAttribute(ComposableKind.DigitalOutputChannel, 10, 0, 16)]
		public virtual IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

		[ComposableLinkAttribute(ComposableKind.NumericalInputChannel, 20, 0, 16)]
		public virtual IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }

		[ComposableLinkAttribute(ComposableKind.NumericalOutputChannel, 20, 0, 16)]
		public virtual IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; set; }

		[ComposableLinkAttribute(ComposableKind.TextualInputChannel, 30, 0, 16)]
		public virtual IComposableCollection<ITextualInputChannel> TextualInputChannels { get; set; }

		[ComposableLinkAttribute(ComposableKind.TextualOutputChannel, 30, 0, 16)]
		public virtual IComposableCollection<ITextualOutputChannel> TextualOutputChannels { get; set; }

		/// <summary>
		/// The name that is displayed for this application controller.
		/// </summary>
		[CALREFEN.Composables.Property("DisplayName", "Display Name", "General", "The name that is displayed for this application controller.")]
		public string DisplayName { get; set; }

		/// <summary>
		/// The recently used product of this process controller
		/// </summary>
		[CALREFEN.Composables.Property("RecentProductName", "Recent Product", "State", "The recently used product of this process controller", SortOrder = 100)]
		public virtual string RecentProductName { get; set; }

		/// <summary>
		/// Composable action that hands this controller to the driver's simulation conversion and
		/// returns its result unchanged.
		/// </summary>
		[CALREFEN.Composables.Action.ComposableAction("ConvertToSimulation", "://L/SConvert to simulation", null)]
		public CALREFEN.Composables.Action.ComposableActionResult ConvertToSimulation()
		{
			return CALREFEN.Driver.Actions.ConvertToSimulationContext.ConvertToSimulation(this);
		}

		public IProductDescription ProductDescription
		{
			// Null while no product is set.
			get { return Product?.Description; }
		}

		/// <summary>
		/// The base allows starting unconditionally; Start itself does not read this property.
		/// </summary>
		public virtual bool CanStart
		{
			get { return true; }
		}

		public EquipmentParameter EquipmentParameters { get; set; }

		public IReferencingService ReferencingService { get; protected set; }

		public IEquipmentControl EquipmentController { get; protected set; }

		public XResultProcessingService ResultProcessingService { get; protected set; }

		#region Directly implement/override certain parent members.
		/// <summary>
		/// Currently active product definition; GetCurrentProductDefiniton returns it as is.
		/// </summary>
		protected CALREFEN.Toolkit.Product.IProductDefinition Product { get; set; }

		/// <summary>
		/// One pass of the process; ThreadProcess calls it in a loop with the object given to
		/// Start, sleeping 5 ms between passes.
		/// </summary>
		protected abstract void ProcessMain(object parameter);

		/// <summary>
		/// Subscribed to the event manager's ProductChangeRequest in RegisterEventHandler.
		/// </summary>
		protected abstract void OnProductChangeRequest(object sender, ProductChangeEventArgs args);

		/// <summary>
		/// Serializes Start and Stop so the thread is never created and torn down at the same time.
		/// </summary>
		protected readonly object StartStopLock = new object();

		/// <summary>
		/// Replaced wholesale by SetProcessControllerSpecificProductProperties.
		/// </summary>
		protected CALREFEN.Common.Data.PropertyCollection ProductProperties = new CALREFEN.Common.Data.PropertyCollection();

		/// <summary>
		/// Shared by InitChildComponent, DeinitChildComponent and ResetChildComponent, so parallel
		/// callers such as ApplyDeviceProfilesFromProduct run these one at a time.
		/// </summary>
		protected object InitDeInitLock = new object();

		/// <summary>
		/// Output result definitions keyed by measurement unit source name; replaced as a whole by
		/// RebuildOutputResultDefinitions.
		/// </summary>
		protected Dictionary<string, CALREFEN.Math.Calculation.OutputResultDefinitionCollection> OutputResultDefinitions = new Dictionary<string, CALREFEN.Math.Calculation.OutputResultDefinitionCollection>();

		/// <summary>
		/// Per unit source name, spectral definitions grouped by spectral channel type; only
		/// spectral units get an entry here.
		/// </summary>
		protected Dictionary<string, Dictionary<CALREFEN.Common.Constants.SpectralMeasurementChannelType, CALREFEN.Math.Calculation.OutputResultDefinitionCollection>> OutputResultDefinitionsBySpectralChannelType = new Dictionary<string, Dictionary<CALREFEN.Common.Constants.SpectralMeasurementChannelType, CALREFEN.Math.Calculation.OutputResultDefinitionCollection>>();

		/// <summary>
		/// Per unit source name, numerical definitions grouped by measurement type; spectral units
		/// appear only if they have numerical channels, resistance units always do.
		/// </summary>
		protected Dictionary<string, Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, CALREFEN.Math.Calculation.OutputResultDefinitionCollection>> OutputResultDefinitionsByNumericalChannelType = new Dictionary<string, Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, CALREFEN.Math.Calculation.OutputResultDefinitionCollection>>();

		/// <summary>
		/// Maps each spectral, numerical and resistance definition to its channel parameter name;
		/// reference definitions from the referencing service are not in it.
		/// </summary>
		public Dictionary<CALREFEN.Math.Calculation.OutputResultDefinition, string> ChannelNameByOutputResultDefinition { get; private set; } = new Dictionary<CALREFEN.Math.Calculation.OutputResultDefinition, string>();

		/// <summary>
		/// Factory used once per PreSubcomponentsInit; it receives the measurement units present at
		/// that moment and an InputManager only if one is registered.
		/// </summary>
		protected virtual IReferencingService GetReferencingService()
		{
			return new CALREFEN.Toolkit.Process.Referencing.ToolkitReferencingService(Name, GetMeasurementUnits(), EventManager, CALREFEN.Common.ServiceLocator.TryGet<InputManager>());
		}

		private Thread CreateProcessThread()
		{
			// Background thread, so it does not keep the process alive on exit; named after the
			// controller to identify it in logs and debuggers.
			return new Thread(ThreadProcess) { IsBackground = true, Name = this.Name };
		}

		/// <summary>
		/// Collects the directly linked units followed by the units of every linked measurement
		/// device; no de-duplication is done.
		/// </summary>
		public IEnumerable<CALREFEN.Driver.IMeasurementUnit> GetMeasurementUnits()
		{
			List<IMeasurementUnit> measurementUnits = new List<IMeasurementUnit>();
			measurementUnits.AddRange(MeasurementUnits);
			foreach (IMeasurementDevice measurementDevice in Devices.OfType<IMeasurementDevice>())
			{
				measurementUnits.AddRange(measurementDevice.MeasurementUnits);
			}
			return measurementUnits;
		}

		public IEnumerable<CALREFEN.Driver.IMeasurementUnit> GetInitializedMeasurementUnits()
		{
			return GetMeasurementUnits().Where(mu => mu.IsInitialized);
		}

		/// <summary>
		/// Readable view of all digital channels: pure input channels are kept, and output channels
		/// only when CanRead is true.
		/// </summary>
		public IEnumerable<CALREFEN.Driver.IDigitalInputChannel> GetDigitalInputChannels()
		{
			return GetAllDigitalChannels().Where(x =>
			{
				IDigitalOutputChannel outputChannel = x as IDigitalOutputChannel;
				return outputChannel == null || outputChannel.CanRead;
			});
		}

		/// <summary>
		/// Every digital channel that is an output channel, readable or not; a readable output
		/// therefore appears here and in GetDigitalInputChannels.
		/// </summary>
		public IEnumerable<CALREFEN.Driver.IDigitalOutputChannel> GetDigitalOutputChannels()
		{
			return GetAllDigitalChannels().OfType<IDigitalOutputChannel>();
		}

		/// <summary>
		/// Combines statically composed channels found anywhere below this controller with the
		/// channels produced by dynamic channel providers for both directions; Distinct removes a
		/// channel reached by both routes.
		/// </summary>
		protected IEnumerable<CALREFEN.Driver.IDigitalInputChannel> GetAllDigitalChannels()
		{
			return this.FindChildComponentsOfTypeRecursive<IDigitalInputChannel>()
				.Concat(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<IDigitalInputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Concat<IDigitalInputChannel>(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<IDigitalOutputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Distinct();
		}

		/// <summary>
		/// Unlike the digital and spectral getters, this reads only the linked
		/// NumericalInputChannels and NumericalOutputChannels collections, not dynamic providers;
		/// null collections count as empty.
		/// </summary>
		public virtual IEnumerable<CALREFEN.Driver.INumericalInputChannel> GetNumericalInputChannels()
		{
			IEnumerable<INumericalInputChannel> inputChannels = NumericalInputChannels ?? Enumerable.Empty<INumericalInputChannel>();
			IEnumerable<INumericalOutputChannel> outputChannels = NumericalOutputChannels ?? Enumerable.Empty<INumericalOutputChannel>();
			return inputChannels.Concat<INumericalInputChannel>(outputChannels.Where(x => x.CanRead));
		}

		public virtual IEnumerable<CALREFEN.Driver.INumericalOutputChannel> GetNumericalOutputChannels()
		{
			return NumericalOutputChannels ?? Enumerable.Empty<INumericalOutputChannel>();
		}

		/// <summary>
		/// Full set including dynamic providers, with every output channel regardless of CanRead.
		/// </summary>
		protected IEnumerable<CALREFEN.Driver.INumericalInputChannel> GetAllNumericalChannels()
		{
			IEnumerable<INumericalInputChannel> inputChannels = NumericalInputChannels ?? Enumerable.Empty<INumericalInputChannel>();
			IEnumerable<INumericalOutputChannel> outputChannels = NumericalOutputChannels ?? Enumerable.Empty<INumericalOutputChannel>();
			return inputChannels
				.Concat<INumericalInputChannel>(outputChannels)
				.Concat(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<INumericalInputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Concat<INumericalInputChannel>(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<INumericalOutputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Distinct();
		}

		/// <summary>
		/// Same filtering as the digital input getter: pure inputs plus output channels that can be
		/// read.
		/// </summary>
		public virtual IEnumerable<CALREFEN.Driver.ISpectralInputChannel> GetSpectralInputChannels()
		{
			return GetAllSpectralChannels().Where(x =>
			{
				ISpectralOutputChannel outputChannel = x as ISpectralOutputChannel;
				return outputChannel == null || outputChannel.CanRead;
			});
		}

		public virtual IEnumerable<CALREFEN.Driver.ISpectralOutputChannel> GetSpectralOutputChannels()
		{
			return GetAllSpectralChannels().OfType<ISpectralOutputChannel>();
		}

		protected IEnumerable<CALREFEN.Driver.ISpectralInputChannel> GetAllSpectralChannels()
		{
			return this.FindChildComponentsOfTypeRecursive<ISpectralInputChannel>()
				.Concat(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<ISpectralInputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Concat<ISpectralInputChannel>(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<ISpectralOutputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Distinct();
		}

		/// <summary>
		/// Built only from the linked collections; output channels are added when they can be read,
		/// and null collections count as empty.
		/// </summary>
		public virtual IEnumerable<CALREFEN.Driver.ITextualInputChannel> GetTextualInputChannels()
		{
			IEnumerable<ITextualInputChannel> inputChannels = TextualInputChannels ?? Enumerable.Empty<ITextualInputChannel>();
			IEnumerable<ITextualOutputChannel> outputChannels = TextualOutputChannels ?? Enumerable.Empty<ITextualOutputChannel>();
			return inputChannels.Concat<ITextualInputChannel>(outputChannels.Where(x => x.CanRead));
		}

		public virtual IEnumerable<CALREFEN.Driver.ITextualOutputChannel> GetTextualOutputChannels()
		{
			// Returns a new empty collection instead of null when nothing is linked, so callers
			// can enumerate without checks.
			IEnumerable<ITextualOutputChannel> outputChannels = TextualOutputChannels;
			if (outputChannels == null)
			{
				outputChannels = new ComposableCollection<ITextualOutputChannel>();
			}
			return outputChannels;
		}

		/// <summary>
		/// Name lookups below return the first match or null; CheckUniquenessOfInputChannelNames
		/// keeps input channel names unique per kind during init.
		/// </summary>
		public CALREFEN.Driver.IDigitalInputChannel GetDigitalInputChannel(string name)
		{
			return GetDigitalInputChannels().FirstOrDefault(x => x.Name == name);
		}

		public CALREFEN.Driver.IDigitalInputChannel GetDigitalInputChannel(Guid id)
		{
			return GetDigitalInputChannels().FirstOrDefault(x => x.UniqueID == id);
		}

		public CALREFEN.Driver.IDigitalOutputChannel GetDigitalOutputChannel(string name)
		{
			return GetDigitalOutputChannels().FirstOrDefault(x => x.Name == name);
		}

		public CALREFEN.Driver.IDigitalOutputChannel GetDigitalOutputChannel(Guid id)
		{
			return GetDigitalOutputChannels().FirstOrDefault(x => x.UniqueID == id);
		}

		public CALREFEN.Driver.INumericalInputChannel GetNumericalInputChannel(string name)
		{
			return GetNumericalInputChannels().FirstOrDefault(x => x.Name == name);
		}

		public CALREFEN.Driver.INumericalInputChannel GetNumericalInputChannel(Guid id)
		{
			return GetNumericalInputChannels().FirstOrDefault(x => x.UniqueID == id);
		}

		public CALREFEN.Driver.INumericalOutputChannel GetNumericalOutputChannel(string name)
		{
			return GetNumericalOutputChannels().FirstOrDefault(x => x.Name == name);
		}

		public CALREFEN.Driver.INumericalOutputChannel GetNumericalOutputChannel(Guid id)
		{
			return GetNumericalOutputChannels().FirstOrDefault(x => x.UniqueID == id);
		}

		public CALREFEN.Driver.ITextualInputChannel GetTextualInputChannel(string name)
		{
			return GetTextualInputChannels().FirstOrDefault(x => x.Name == name);
		}

		public CALREFEN.Driver.ITextualInputChannel GetTextualInputChannel(Guid id)
		{
			return GetTextualInputChannels().FirstOrDefault(x => x.UniqueID == id);
		}

		public CALREFEN.Driver.ITextualOutputChannel GetTextualOutputChannel(string name)
		{
			return GetTextualOutputChannels().FirstOrDefault(x => x.Name == name);
		}

		public CALREFEN.Driver.ITextualOutputChannel GetTextualOutputChannel(Guid id)
		{
			return GetTextualOutputChannels().FirstOrDefault(x => x.UniqueID == id);
		}

		protected IEnumerable<CALREFEN.Driver.ITextualInputChannel> GetAllTextualChannels()
		{
			return this.FindChildComponentsOfTypeRecursive<ITextualInputChannel>()
				.Concat(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<ITextualInputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Concat<ITextualInputChannel>(this.FindChildComponentsOfTypeRecursive<IDynamicMeasurementChannelProvider<ITextualOutputChannel>>().SelectMany(x => x.GetDynamicChannels(this)))
				.Distinct();
		}

		public CALREFEN.Driver.IMeasurementUnit GetMeasurementUnit(string name)
		{
			return GetMeasurementUnits().FirstOrDefault(x => x.Name == name);
		}

		public virtual CALREFEN.Driver.IMeasurementUnit GetMeasurementUnit(Guid id)
		{
			return GetMeasurementUnits().FirstOrDefault(x => x.UniqueID == id);
		}

		/// <summary>
		/// Position of the named unit in GetMeasurementUnits order, or -1 when no unit has that
		/// name.
		/// </summary>
		public int GetMeasurementUnitIndex(string name)
		{
			return GetMeasurementUnits().ToList().IndexOf(GetMeasurementUnit(name));
		}

		/// <summary>
		/// Index of this controller among the parent application controller's process controller
		/// children, or -1 when there is no such parent.
		/// </summary>
		public int GetProcessControllerIndex()
		{
			ApplicationControllerBase applicationController = base.ParentComponents.OfType<ApplicationControllerBase>().FirstOrDefault();
			if (applicationController == null)
			{
				return -1;
			}
			return applicationController.GetChildComponents().OfType<IProcessController>().ToList().IndexOf(this);
		}

		/// <summary>
		/// Sets initial flags from driver status: spectrum results use their extended info,
		/// spectrum arrays combine the info of all spectra, and double results use their
		/// invalid/unsafe reason.
		/// </summary>
		public virtual void DetermineInitialToleranceLevelAndResultFlags(CALREFEN.Math.Calculation.IResult result)
		{
			ISpectrumResult spectrumResult = result as ISpectrumResult;
			if (spectrumResult != null)
			{
				SpectrumInformation information = spectrumResult.Value?.ExtendedInfo;
				if (information == null)
				{
					// No extended info means no status to interpret, so the result keeps its
					// flags.
					return;
				}
				// Saturation is recorded before the invalid check, so an invalid result can still
				// carry the Saturated flag.
				if (information.StatusFlags.HasFlag(SpectralStatusFlags.EnergyOverflow))
				{
					result.ResultFlags |= ResultFlags.Saturated;
				}
				if (information.IsInvalid)
				{
					result.Error = ToleranceLevel.Invalid;
					result.ResultFlags |= ResultFlags.Invalid;
					// Invalid takes precedence; Unsafe is not added to an invalid spectrum.
					return;
				}
				if (information.IsUnsafe)
				{
					result.ResultFlags |= ResultFlags.Unsafe;
				}
				return;
			}

			ISpectrumArrayResult spectrumArrayResult = result as ISpectrumArrayResult;
			if (spectrumArrayResult != null)
			{
				// Spectra without extended info are ignored; an array with none at all leaves the
				// result unchanged.
				List<SpectrumInformation> informations = spectrumArrayResult.Value.Select(x => x.ExtendedInfo).Where(x => x != null).ToList();
				if (!informations.Any())
				{
					return;
				}
				if (informations.Any(x => x.StatusFlags.HasFlag(SpectralStatusFlags.EnergyOverflow)))
				{
					result.ResultFlags |= ResultFlags.Saturated;
				}
				// One invalid spectrum marks the whole array invalid; Unsafe is set only when no
				// spectrum is invalid.
				if (informations.Any(x => x.IsInvalid))
				{
					result.Error = ToleranceLevel.Invalid;
					result.ResultFlags |= ResultFlags.Invalid;
				}
				else if (informations.Any(x => x.IsUnsafe))
				{
					result.ResultFlags |= ResultFlags.Unsafe;
				}
			}

			// The spectrum array branch does not return, so a result implementing both interfaces
			// also goes through this double check.
			IDoubleResult doubleResult = result as IDoubleResult;
			if (doubleResult != null)
			{
				InvalidOrUnsafeReasonFromCalculation reason = doubleResult.InvalidOrUnsafeReason;
				// Reasons not above 1000000 leave the result untouched; only larger values are
				// converted to resistance status flags.
				if ((int)reason <= 1000000)
				{
					return;
				}
				ResistanceStatusFlags statusFlags = reason.ToResistanceStatusFlags();
				if (statusFlags.HasFlag(ResistanceStatusFlags.Saturated))
				{
					result.ResultFlags |= ResultFlags.Saturated;
				}
				if (statusFlags.HasFlag(ResistanceStatusFlags.Invalid))
				{
					result.Error = ToleranceLevel.Invalid;
					result.ResultFlags |= ResultFlags.Invalid;
					return;
				}
				if (statusFlags.HasFlag(ResistanceStatusFlags.Unsafe))
				{
					result.ResultFlags |= ResultFlags.Unsafe;
				}
			}
		}

		/// <summary>
		/// One unit parameter per unit from GetMeasurementUnits, in that order.
		/// </summary>
		public CALREFEN.Driver.Data.UnitParameterList GetCurrentUnitParameter()
		{
			return new UnitParameterList(GetMeasurementUnits().Select(measurementUnit => measurementUnit.GetUnitParameter()));
		}

		/// <summary>
		/// Empty in the base; subclasses can supply properties that end up in
		/// GetEquipmentParameters.
		/// </summary>
		public virtual CALREFEN.Common.Data.PropertyCollection GetProcessControllerSpecificProductProperties()
		{
			return new CALREFEN.Common.Data.PropertyCollection();
		}

		public void SetProcessControllerSpecificProductProperties(CALREFEN.Common.Data.PropertyCollection propertyCollection)
		{
			ProductProperties = propertyCollection;
		}

		/// <summary>
		/// Snapshot of all equipment settings: current unit parameters, parameters of every unit
		/// found recursively, and channel parameters of every kind. A readable output channel is
		/// returned by both its input and its output getter, so its parameter is added once per
		/// getter.
		/// </summary>
		public virtual GroupedEquipmentParameters GetEquipmentParameters()
		{
			GroupedEquipmentParameters parameters = new GroupedEquipmentParameters(Name, DisplayName, IsInitialized, GetCurrentUnitParameter(), GetProcessControllerSpecificProductProperties());
			parameters.AllUnitParameters.AddRange(this.FindChildComponentsOfTypeRecursive<IMeasurementUnit>().Select(x => x.GetUnitParameter()));
			foreach (IDigitalInputChannel inputChannel in GetDigitalInputChannels())
			{
				parameters.DigitalChannelParameters.Add(inputChannel.GetDigitalChannelParameter());
			}
			foreach (IDigitalOutputChannel outputChannel in GetDigitalOutputChannels())
			{
				parameters.DigitalChannelParameters.Add(outputChannel.GetDigitalChannelParameter());
			}
			foreach (INumericalInputChannel inputChannel in GetNumericalInputChannels())
			{
				parameters.NumericalChannelParameters.Add(inputChannel.GetNumericalChannelParameter());
			}
			foreach (INumericalOutputChannel outputChannel in GetNumericalOutputChannels())
			{
				parameters.NumericalChannelParameters.Add(outputChannel.GetNumericalChannelParameter());
			}
			foreach (ISpectralInputChannel inputChannel in GetSpectralInputChannels())
			{
				parameters.SpectralChannelParameters.Add(inputChannel.GetSpectralChannelParameter());
			}
			foreach (ISpectralOutputChannel outputChannel in GetSpectralOutputChannels())
			{
				parameters.SpectralChannelParameters.Add(outputChannel.GetSpectralChannelParameter());
			}
			foreach (ITextualInputChannel inputChannel in GetTextualInputChannels())
			{
				parameters.TextualChannelParameters.Add(inputChannel.GetTextualChannelParameter());
			}
			foreach (ITextualOutputChannel outputChannel in GetTextualOutputChannels())
			{
				parameters.TextualChannelParameters.Add(outputChannel.GetTextualChannelParameter());
			}
			return parameters;
		}

		public void SetEquipmentParameters(GroupedEquipmentParameters parameters)
		{
			// Parameters may only change while no thread is running and no start or stop is in
			// progress.
			if (IsInTransition || IsRunning)
			{
				throw new InvalidOperationException("Cannot set parameters while in transition or running!");
			}
			if (!IsInitialized)
			{
				// An uninitialized controller ignores the call instead of throwing.
				return;
			}
			// Each parameter is routed by SourceName; parameters for unknown or uninitialized
			// units are skipped silently. Output result definitions are not rebuilt here.
			foreach (UnitParameter unitParameter in parameters.UnitParameters)
			{
				IMeasurementUnit measurementUnit = GetMeasurementUnit(unitParameter.SourceName);
				if (measurementUnit != null && measurementUnit.IsInitialized)
				{
					measurementUnit.SetUnitParameter(unitParameter);
				}
			}
		}

		protected void ThreadProcess(object parameter)
		{
			Exception error = null;
			try
			{
				// RunProcess is set by Start before the thread starts, so a Stop that clears it
				// before this line runs is not overwritten.
				OnProcessControllerStarted();
				// Announces the start only after OnProcessControllerStarted returned; if that hook
				// throws, only the stop event below is sent.
				InvokeEvent("topic://ApplicationController/ProcessControllerStartStop", new ProcessControllerStartStopEventArgs(true, null, Name));
				while (RunProcess)
				{
					ProcessMain(parameter);
					Thread.Sleep(5);
				}
			}
			catch (ThreadAbortException)
			{
				// Reached when Stop aborts the thread after its timeout; error stays null, so the
				// stop event reports no error.
				Logger.Warning("Process controller " + DisplayName + " was killed!");
			}
			catch (Exception ex)
			{
				// Kept so the stop event in the finally block can carry the failure; the system
				// event needs acknowledgement.
				error = ex;
				InvokeSystemEvent(new SystemEvent(string.Format("Process controller {0} was aborted due to an {1}: {2}", DisplayName, error.GetType().Name, error.GetLocalizableMessage()), LogLevel.Error, DisplayName, error) { NeedsAcknowledge = true });
			}
			finally
			{
				// The stop hook runs on every exit path, including an abort, and an abort raised
				// inside it is swallowed so the cleanup below still runs.
				try
				{
					OnProcessControllerStopped();
				}
				catch (ThreadAbortException)
				{
				}
				finally
				{
					// Clears the state that IsRunning and Stop read, then reports the stop with
					// the captured error, if any.
					RunProcess = false;
					ProcessThread = null;
					InvokeEvent("topic://ApplicationController/ProcessControllerStartStop", new ProcessControllerStartStopEventArgs(false, error, Name));
				}
			}
		}

		protected void InvokeStateChanged(ProcessControllerStateChangedEventArgs stateChangedEventArgs)
		{
			// States are rendered with the invariant culture so the log text does not depend on
			// the UI language.
			Logger.Information(Name, "Changed State from " + stateChangedEventArgs.SourceState.LocalizeIfIsEncodedLocalizableText(CultureInfo.InvariantCulture) + " to " + stateChangedEventArgs.DestinationState.LocalizeIfIsEncodedLocalizableText(CultureInfo.InvariantCulture), false);
			InvokeEvent("topic://ApplicationController/ProcessControllerStateChanged", stateChangedEventArgs);
		}

		/// <summary>
		/// Forwards results to the result processing queue tagged with this controller's name;
		/// ResultProcessingService is only set in PostSubcomponentsInit when the service is
		/// registered.
		/// </summary>
		protected virtual void InvokeRawResultAvailable(ulong cycleIdentifier, List<CALREFEN.Math.Calculation.IResult> results)
		{
			ResultProcessingService.InputQueue.OnRawResultsAvailable(Name, cycleIdentifier, results);
		}

		protected void InvokeCycleFinished(ulong cycleIdentifier, CALREFEN.Toolkit.Calculation.XCycleLevel cycleLevel)
		{
			ResultProcessingService.InputQueue.OnCycleFinished(Name, cycleIdentifier, cycleLevel, null);
		}

		protected void InvokeEvent(string eventTopicName, EventArgs eventArgs)
		{
			// Events are dropped silently when no event manager is registered.
			EventManager?.Fire(eventTopicName, this, eventArgs);
		}

		/// <summary>
		/// False while starting, stopping, running or while referencing is busy. Each named unit
		/// must be either spectral (initialized and able to normalize without compensations) or
		/// resistance (initialized); any other unit kind makes the result false. No names gives
		/// true.
		/// </summary>
		public virtual bool CanExecuteReading(params string[] measurementUnitNames)
		{
			if (IsInTransition || IsRunning || ReferencingService != null && ReferencingService.IsBusy)
			{
				return false;
			}
			foreach (string measurementUnitName in measurementUnitNames)
			{
				IMeasurementUnit measurementUnit = GetMeasurementUnit(measurementUnitName);
				UnitParameter unitParameter = measurementUnit.GetUnitParameter();
				ISpectralMeasurementUnit spectralUnit = measurementUnit as ISpectralMeasurementUnit;
				if (spectralUnit != null)
				{
					if (!spectralUnit.IsInitialized || !spectralUnit.CheckNormalizationCanBeDone(null, ModuleCompensationFlags.None, unitParameter))
					{
						return false;
					}
				}
				IResistanceMeasurementUnit resistanceUnit = measurementUnit as IResistanceMeasurementUnit;
				if (resistanceUnit != null && !resistanceUnit.IsInitialized)
				{
					return false;
				}
				if (spectralUnit == null && resistanceUnit == null)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads each named unit in turn and collects the scans; spectral units have their
		/// requested compensations cleared first. On a failure the error is reported and rethrown,
		/// so scans already read are not returned.
		/// </summary>
		public virtual CALREFEN.Common.Data.ChannelScanCollection ExecuteReading(params string[] measurementUnitNames)
		{
			ChannelScanCollection channelScans = new ChannelScanCollection();
			foreach (string measurementUnitName in measurementUnitNames)
			{
				IMeasurementUnit measurementUnit = GetMeasurementUnit(measurementUnitName);
				ISpectralMeasurementUnit spectralUnit = measurementUnit as ISpectralMeasurementUnit;
				if (spectralUnit != null)
				{
					spectralUnit.RequestedCompensations = ModuleCompensationFlags.None;
				}
				try
				{
					// Passes 3 as the retry argument of the shared retry helper.
					channelScans.Add(IOWithRetries.ReadWithRetries(GetMeasurementUnit(measurementUnitName), 3u));
				}
				catch (Exception ex)
				{
					if (measurementUnit != null)
					{
						OnMeasurementUnitError(measurementUnit, ex);
					}
					throw;
				}
			}
			return channelScans;
		}

		public bool IsRunning
		{
			// True only while a thread exists and has not finished; the thread clears the field
			// itself when it ends.
			get { return ProcessThread != null && ProcessThread.IsAlive; }
		}

		public bool IsStarting { get; protected set; }

		public bool IsStopping { get; protected set; }

		public bool IsInTransition
		{
			// True during Start or Stop; SetEquipmentParameters and CanExecuteReading use it to
			// refuse work.
			get { return IsStarting || IsStopping; }
		}

		public IEventManager EventManager
		{
			// Resolved from the service locator on every access, so it can be null and may change
			// between calls.
			get { return CALREFEN.Common.ServiceLocator.TryGet<IEventManager>(); }
		}

		/// <summary>
		/// Mirror of RegisterEventHandler; removing a handler that is not subscribed has no effect
		/// on a .NET event.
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

		protected virtual void RegisterEventHandler()
		{
			if (ReferencingService != null)
			{
				ReferencingService.ReferenceUpdated += OnReferenceUpdated;
				ReferencingService.ReferenceMeasurementFinished += OnReferenceMeasurementFinished;
				ReferencingService.AutoIntegrationTimeUpdate += OnAutoIntegrationTimeUpdate;
				ReferencingService.AutoIntegrationTimeFinished += OnAutoIntegrationTimeFinished;
			}
			// Read once into a local because the property does a lookup on every access.
			IEventManager eventManager = EventManager;
			if (eventManager != null)
			{
				eventManager.ProductChangeRequest += OnProductChangeRequest;
			}
		}

		protected override void OnSetConfigurationProperties(CALREFEN.Toolkit.Configuration.ConfigurationSection configurationSection)
		{
			// Other section types are ignored; for the controller's section the composable Name is
			// taken from the configured display name.
			ProcessControllerConfiguration configuration = configurationSection as ProcessControllerConfiguration;
			if (configuration == null)
			{
				return;
			}
			Name = configuration.DisplayName;
		}

		/// <summary>
		/// Starts the process thread once. Not being initialized throws; being already running
		/// returns; a hook returning false or any exception ends the start attempt without a
		/// thread. Exceptions are not rethrown but reported as a system event that needs
		/// acknowledgement.
		/// </summary>
		public virtual void Start(object parameter)
		{
			lock (StartStopLock)
			{
				if (!IsInitialized)
				{
					// Thrown before the try block, so this error reaches the caller instead of
					// becoming a system event.
					throw new CALREFEN.Driver.Exceptions.NotInitializedException("Process Controller " + DisplayName + " is not initialized and cannot be started. Call Init() before Start()!");
				}
				try
				{
					if (IsRunning)
					{
						return;
					}
					Logger.Information(Name, "Starting process controller \"" + Name + "\"...", false);
					IsStarting = true;
					// A subclass can veto the start; the stop event with no error tells listeners
					// the start did not happen.
					if (!OnProcessControllerStarting())
					{
						InvokeEvent("topic://ApplicationController/ProcessControllerStartStop", new ProcessControllerStartStopEventArgs(false, null, Name));
						return;
					}
					// Set before the thread starts so the loop cannot see a stale false from an
					// earlier stop.
					RunProcess = true;
					ProcessThread = CreateProcessThread();
					ProcessThread.Start(parameter);
				}
				catch (Exception ex)
				{
					try
					{
						// Gives subclasses the same cleanup as a normal stop (the base parks
						// spectrometers); errors there are ignored so the start failure is what
						// gets reported.
						OnProcessControllerStopped();
					}
					catch (Exception)
					{
					}
					InvokeSystemEvent(new SystemEvent("Cannot start process controller " + Name + ".", LogLevel.Error, DisplayName, ex) { NeedsAcknowledge = true });
				}
				finally
				{
					// Runs on every path, including the early return when already running.
					IsStarting = false;
				}
			}
		}

		public void Start()
		{
			Start(null);
		}

		/// <summary>
		/// Asks the loop to end and waits up to the given time; if the thread is still alive it is
		/// aborted and joined without a limit. Errors are only logged, and in all cases the
		/// transition flag and thread field are reset.
		/// </summary>
		public virtual void Stop(int waitGentlyTimeoutMs)
		{
			lock (StartStopLock)
			{
				try
				{
					if (ProcessThread == null || !ProcessThread.IsAlive)
					{
						return;
					}
					Logger.Information(Name, "Stopping process controller \"" + Name + "\"...", false);
					IsStopping = true;
					// The stopping hook runs before RunProcess is cleared, while ProcessMain may
					// still be executing.
					OnProcessControllerStopping();
					RunProcess = false;
					if (!ProcessThread.Join(waitGentlyTimeoutMs))
					{
						// The thread clears ProcessThread in its own finally block, so it is
						// copied to a local before use.
						Thread processThread = ProcessThread;
						if (processThread != null)
						{
							try
							{
								Logger.Warning(Name, string.Format("Killing process controller {0} after timeout of {1} ms.", DisplayName, waitGentlyTimeoutMs));
								processThread.Abort();
								processThread.Join();
							}
							catch (Exception)
							{
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Information(Name, "Error while stopping process controller \"" + Name + "\": " + ex.GetWellFormatedExceptionTree(), false);
				}
				finally
				{
					IsStopping = false;
					ProcessThread = null;
				}
			}
		}

		public virtual void Stop()
		{
			// Default gentle wait of 2000 ms before the thread is aborted.
			Stop(2000);
		}

		/// <summary>
		/// Waits for the thread without aborting it; returns true at once when no thread exists.
		/// RunProcess is cleared afterwards, so a thread still running after the timeout leaves its
		/// loop after the current pass.
		/// </summary>
		public virtual bool WaitUntilProcessFinished(int timeoutMs)
		{
			if (ProcessThread == null)
			{
				return true;
			}
			bool finished = ProcessThread.Join(timeoutMs);
			RunProcess = false;
			return finished;
		}

		protected virtual void InvokeSystemEvent(SystemEvent systemEvent)
		{
			InvokeEvent("topic://ApplicationController/SystemEvent", new SystemEventArgs(systemEvent));
		}

		protected virtual void InvokeSystemEvent(CALREFEN.Common.Logging.LogLevel loglevel, string message, params object[] parameters)
		{
			// Message and parameters are combined into localizable text; the category is this
			// controller's display name and the event needs acknowledgement.
			InvokeEvent("topic://ApplicationController/SystemEvent", new SystemEventArgs(new SystemEvent((string)new LocalizableText(message, parameters), loglevel) { NeedsAcknowledge = true, Category = DisplayName }));
		}

		protected virtual void InvokeSystemEventAndAppendToCategory(CALREFEN.Common.Logging.LogLevel loglevel, string appendToCategory, string message, params object[] parameters)
		{
			// Example: display name "Line A" and appendToCategory "Lamp" give category "Line
			// A\Lamp"; a blank value keeps just the display name.
			string category = DisplayName;
			if (!string.IsNullOrWhiteSpace(appendToCategory))
			{
				category = category + "\\" + appendToCategory;
			}
			InvokeEvent("topic://ApplicationController/SystemEvent", new SystemEventArgs(new SystemEvent((string)new LocalizableText(message, parameters), loglevel) { NeedsAcknowledge = true, Category = category }));
		}

		/// <summary>
		/// Start vetoes the start when this returns false.
		/// </summary>
		protected virtual bool OnProcessControllerStarting()
		{
			return true;
		}

		protected virtual void OnProcessControllerStarted()
		{
		}

		protected virtual void OnProcessControllerStopping()
		{
		}

		protected virtual void OnProcessControllerStopped()
		{
			// The base behaviour is to park spectrometers whenever the thread stops or a start
			// fails.
			ParkSpectrometers();
		}

		/// <summary>
		/// Subscribed to each initialized unit's ErrorEvent in InitChildComponent and used directly
		/// by ExecuteReading.
		/// </summary>
		protected virtual void OnMeasurementUnitError(IComposable sender, Exception error)
		{
			InvokeSystemEvent(new SystemEvent(string.Format("Error while measuring unit {0}: {1}".Localize(), sender.Name, error.GetLocalizableMessage()), LogLevel.Error, DisplayName, error) { NeedsAcknowledge = true });
		}

		/// <summary>
		/// Children are not initialized by the base init; PreSubcomponentsInit and
		/// InitChildComponent do it instead.
		/// </summary>
		protected override bool InitSubComponents
		{
			get { return false; }
		}

		/// <summary>
		/// First init phase. Channel names are validated (a duplicate throws and aborts init), then
		/// the referencing service is created and its handlers attached, then every initializable
		/// child is initialized with isInitializing set, so no hardware refresh runs per child.
		/// </summary>
		public override void PreSubcomponentsInit()
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			CheckUniquenessOfInputChannelNames();
			ReferencingService = GetReferencingService();
			RegisterEventHandler();
			// Shared across all children so that a channel that failed in one child makes later
			// children containing it be skipped.
			List<Guid> faultedGuids = new List<Guid>();
			foreach (CALREFEN.Common.IInitializable childComponent in base.GetChildComponents().OfType<CALREFEN.Common.IInitializable>())
			{
				IIOInterface ioInterface = childComponent as IIOInterface;
				// IO interfaces that are already initialized are left alone; everything else,
				// including uninitialized interfaces, goes through InitChildComponent.
				if (ioInterface == null || !childComponent.IsInitialized)
				{
					InitChildComponent(childComponent, faultedGuids, true, false);
					// Interfaces marked DoStart are started only after a successful init; a start
					// failure is logged and does not stop the remaining children.
					if (ioInterface != null && ioInterface.DoStart && !ioInterface.IsStarted && childComponent.IsInitialized)
					{
						try
						{
							ioInterface.Start();
						}
						catch (Exception ex)
						{
							Logger.Error("Unable to start interface: " + ex.Message + " ");
						}
					}
				}
			}
			Logger.Trace(Name, string.Format("Initialization before subcomponents in {0}ms...", stopwatch.ElapsedMilliseconds));
		}

		protected virtual void CheckUniquenessOfInputChannelNames()
		{
			// Only the first duplicated name of each kind is reported. Example: two numerical
			// input channels named "T1" throw with key "T1" before the textual channels are
			// checked. Spectral channels are not checked.
			IGrouping<string, IDigitalInputChannel> duplicateDigitalChannels = GetDigitalInputChannels().ToLookup(x => x.Name).FirstOrDefault(x => x.Count() > 1);
			if (duplicateDigitalChannels != null)
			{
				throw new LocalizableException("ERR_DIGITAL_INPUT_CHANNEL_NAME_NOT_UNIQUE {0}", new object[] { duplicateDigitalChannels.Key });
			}
			IGrouping<string, INumericalInputChannel> duplicateNumericalChannels = GetNumericalInputChannels().ToLookup(x => x.Name).FirstOrDefault(x => x.Count() > 1);
			if (duplicateNumericalChannels != null)
			{
				throw new LocalizableException("ERR_NUMERICAL_INPUT_CHANNEL_NAME_NOT_UNIQUE {0}", new object[] { duplicateNumericalChannels.Key });
			}
			IGrouping<string, ITextualInputChannel> duplicateTextualChannels = GetTextualInputChannels().ToLookup(x => x.Name).FirstOrDefault(x => x.Count() > 1);
			if (duplicateTextualChannels != null)
			{
				throw new LocalizableException("ERR_TEXTUAL_INPUT_CHANNEL_NAME_NOT_UNIQUE {0}", new object[] { duplicateTextualChannels.Key });
			}
		}

		/// <summary>
		/// Init action for after subcomponents. Any implementations must call this!!
		/// </summary>
		/// <returns>True if successful. False to cancel the overall init.</returns>
		public override bool PostSubcomponentsInit()
		{
			// The stopwatch keeps running, so the second trace reports the total time of this
			// phase.
			Stopwatch stopwatch = Stopwatch.StartNew();
			ReferencingService?.Init();
			Logger.Trace(Name, string.Format("Initialized referencing service in {0}ms...", stopwatch.ElapsedMilliseconds));
			// The result processing service is looked up only once and only if it is registered.
			if (ResultProcessingService == null && CALREFEN.Common.ServiceLocator.ContainsService(typeof(XResultProcessingService)))
			{
				ResultProcessingService = CALREFEN.Common.ServiceLocator.Get<XResultProcessingService>();
			}
			// Runs after the referencing service is initialized, since the build includes its
			// result descriptions; this is the single rebuild for the whole init because per-child
			// refreshes were skipped.
			RebuildOutputResultDefinitions();
			Logger.Trace(Name, string.Format("Initialization after sub components in{0}ms", stopwatch.ElapsedMilliseconds));
			if (IsSpectrometerParkingSupported)
			{
				ParkSpectrometers();
			}
			return true;
		}

		public override bool DeInit()
		{
			// The referencing service reference is dropped after the base deinit;
			// PreSubcomponentsInit creates a new one on the next init.
			bool result = base.DeInit();
			ReferencingService = null;
			return result;
		}

		/// <summary>
		/// Empty referencing hooks; subscribed in RegisterEventHandler for subclasses to override.
		/// </summary>
		protected virtual void OnAutoIntegrationTimeUpdate(object sender, CALREFEN.Referencing.AutoIntegrationTimeUpdateEventArgs e)
		{
		}

		protected virtual void OnAutoIntegrationTimeFinished(object sender, CALREFEN.Referencing.AutoIntegrationTimeFinishedEventArgs e)
		{
		}

		protected virtual void OnReferenceUpdated(object sender, CALREFEN.Referencing.ReferenceUpdatedEventArgs e)
		{
		}

		protected virtual void OnReferenceMeasurementFinished(object sender, CALREFEN.Referencing.ReferenceMeasurementFinishedEventArgs e)
		{
		}

		/// <summary>
		/// Stops the process thread first (2000 ms gentle wait), then detaches and deinitializes
		/// referencing, deinitializes every initializable child with isDeinitializing set so no
		/// hardware refresh runs, and finally removes all remaining handlers.
		/// </summary>
		public override void PreSubcomponentsDeInit()
		{
			Stop();
			if (ReferencingService != null)
			{
				ReferencingService.ReferenceUpdated -= OnReferenceUpdated;
				ReferencingService.ReferenceMeasurementFinished -= OnReferenceMeasurementFinished;
				ReferencingService.AutoIntegrationTimeUpdate -= OnAutoIntegrationTimeUpdate;
				ReferencingService.AutoIntegrationTimeFinished -= OnAutoIntegrationTimeFinished;
			}
			ReferencingService?.DeInit();
			foreach (CALREFEN.Common.IInitializable childComponent in base.GetChildComponents().OfType<CALREFEN.Common.IInitializable>())
			{
				DeinitChildComponent(childComponent, true);
			}
			// Error handlers are removed again here from every unit, including units that were
			// never initialized.
			foreach (IMeasurementUnit measurementUnit in GetMeasurementUnits())
			{
				measurementUnit.ErrorEvent -= OnMeasurementUnitError;
			}
			UnRegisterEventHandler();
		}

		/// <summary>
		/// Fills in MeasurementDurationMs for a complete spectral parameter whose SourceName
		/// matches a spectral unit; anything else is returned unchanged. The cast does not copy, so
		/// the passed object itself is modified and returned.
		/// </summary>
		public CALREFEN.Driver.Data.UnitParameter UpdateSpectralUnitParameter(CALREFEN.Driver.Data.UnitParameter unitParameter, uint[] sampleAveragesOverride)
		{
			if (!unitParameter.IsComplete)
			{
				return unitParameter;
			}
			SpectralUnitParameter spectralUnitParameter = unitParameter as SpectralUnitParameter;
			ISpectralMeasurementUnit spectralUnit = GetMeasurementUnits().OfType<ISpectralMeasurementUnit>().FirstOrDefault(mu => mu.Name.Equals(unitParameter.SourceName));
			if (spectralUnitParameter == null || spectralUnit == null)
			{
				return unitParameter;
			}
			spectralUnitParameter.MeasurementDurationMs = spectralUnit.GetMeasureDuration(spectralUnitParameter, sampleAveragesOverride);
			return spectralUnitParameter;
		}

		/// <summary>
		/// Flattens the per-unit definitions in the dictionary's enumeration order.
		/// </summary>
		public CALREFEN.Math.Calculation.OutputResultDefinitionCollection GetOutputResultDefinitions()
		{
			OutputResultDefinitionCollection definitions = new OutputResultDefinitionCollection();
			foreach (KeyValuePair<string, OutputResultDefinitionCollection> unitDefinitions in OutputResultDefinitions)
			{
				foreach (OutputResultDefinition definition in unitDefinitions.Value)
				{
					definitions.Add(definition);
				}
			}
			return definitions;
		}

		public CALREFEN.Math.Calculation.OutputResultDefinitionCollection GetOutputResultDefinitions(string measurementUnitName)
		{
			// Unknown unit names throw instead of returning an empty collection.
			if (!OutputResultDefinitions.ContainsKey(measurementUnitName))
			{
				throw new ArgumentException("The measurement unit \"" + measurementUnitName + "\" is not available!");
			}
			return OutputResultDefinitions[measurementUnitName];
		}

		public CALREFEN.Math.Calculation.OutputResultDefinitionCollection GetOutputResultDefinitionsForSpectralChannelType(string measurementUnitName, CALREFEN.Common.Constants.SpectralMeasurementChannelType spectralMeasurementChannelType)
		{
			// The unit must exist first; a known unit without the requested channel type also
			// throws.
			if (!OutputResultDefinitions.ContainsKey(measurementUnitName))
			{
				throw new ArgumentException("The measurement unit \"" + measurementUnitName + "\" is not available!");
			}
			if (!OutputResultDefinitionsBySpectralChannelType[measurementUnitName].ContainsKey(spectralMeasurementChannelType))
			{
				throw new ArgumentException(string.Format("The measurement unit \"{0}\" and spectral channel result {1} is not available!", measurementUnitName, spectralMeasurementChannelType));
			}
			return OutputResultDefinitionsBySpectralChannelType[measurementUnitName][spectralMeasurementChannelType];
		}

		public CALREFEN.Math.Calculation.OutputResultDefinitionCollection GetOutputResultDefinitionsForNumericalChannelType(string measurementUnitName, CALREFEN.Driver.Constants.NumericalMeasurementType numericalMeasurementChannelType)
		{
			if (!OutputResultDefinitions.ContainsKey(measurementUnitName))
			{
				throw new ArgumentException("The measurement unit \"" + measurementUnitName + "\" is not available!");
			}
			if (!OutputResultDefinitionsByNumericalChannelType[measurementUnitName].ContainsKey(numericalMeasurementChannelType))
			{
				throw new ArgumentException(string.Format("The measurement unit \"{0}\" and numerical channel result {1} is not available!", measurementUnitName, numericalMeasurementChannelType));
			}
			return OutputResultDefinitionsByNumericalChannelType[measurementUnitName][numericalMeasurementChannelType];
		}

		public CALREFEN.Toolkit.Product.IProductDefinition GetCurrentProductDefiniton()
		{
			return Product;
		}

		/// <summary>
		/// Builds all output result definitions from unit parameters: spectral units yield
		/// spectral, numerical and reference definitions, Garmerio resistance units yield
		/// resistance definitions, and other parameter types are ignored. The four out dictionaries
		/// are new each call; the return value is every per-unit definition flattened. A SourceName
		/// used twice makes Dictionary.Add throw.
		/// </summary>
		public CALREFEN.Math.Calculation.OutputResultDefinitionCollection BuildOutputResultDefinitions(IList<CALREFEN.Driver.Data.UnitParameter> unitParameters, out Dictionary<string, CALREFEN.Math.Calculation.OutputResultDefinitionCollection> outputResultDefinitionsByUnit, out Dictionary<string, Dictionary<CALREFEN.Common.Constants.SpectralMeasurementChannelType, CALREFEN.Math.Calculation.OutputResultDefinitionCollection>> outputResultDefinitionsBySpectralChannelTypeByUnit, out Dictionary<string, Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, CALREFEN.Math.Calculation.OutputResultDefinitionCollection>> outputResultDefinitionsByNumericalChannelTypeByUnit, out Dictionary<CALREFEN.Math.Calculation.OutputResultDefinition, string> channelNameByOutputResultDefinition)
		{
			List<SpectralUnitParameter> spectralUnitParameters = unitParameters.OfType<SpectralUnitParameter>().ToList();
			List<GarmerioResistanceUnitParameter> resistanceUnitParameters = unitParameters.OfType<GarmerioResistanceUnitParameter>().ToList();
			outputResultDefinitionsByUnit = new Dictionary<string, OutputResultDefinitionCollection>();
			outputResultDefinitionsBySpectralChannelTypeByUnit = new Dictionary<string, Dictionary<SpectralMeasurementChannelType, OutputResultDefinitionCollection>>();
			outputResultDefinitionsByNumericalChannelTypeByUnit = new Dictionary<string, Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, OutputResultDefinitionCollection>>();
			channelNameByOutputResultDefinition = new Dictionary<OutputResultDefinition, string>();

			foreach (SpectralUnitParameter spectralUnitParameter in spectralUnitParameters)
			{
				string sourceName = spectralUnitParameter.SourceName;
				// Every spectral unit gets an entry here and in the spectral type map, even with
				// no channels.
				outputResultDefinitionsByUnit.Add(sourceName, new OutputResultDefinitionCollection());
				outputResultDefinitionsBySpectralChannelTypeByUnit.Add(sourceName, new Dictionary<SpectralMeasurementChannelType, OutputResultDefinitionCollection>());

				foreach (SpectralResultChannelParameter spectralChannelParameter in spectralUnitParameter.SpectralChannelParameters)
				{
					// Example: unit "MU", channel "Ch", controller "PC1" give
					// "spectralresultChannel:pc1\\mu\\ch" (two backslashes at each join); the
					// result and trend ids are generated from this key and the key plus a trend
					// suffix.
					string spectralKey = GetSpectralResultChannelKey(sourceName, spectralChannelParameter.Name, Name);
					ResultDescription spectralDescription = new ResultDescription(GuidExtensions.GenerateFromString(spectralKey), GuidExtensions.GenerateFromString(spectralKey + "\\\\trend"), GetResultChannelDefaultResultLabel(spectralChannelParameter, spectralUnitParameter.DeviceName), sourceName, Name) { ResultType = ResultType.Spectrum };
					// Spectral and numerical definitions start enabled; reference definitions
					// below start disabled.
					OutputResultDefinition spectralDefinition = new OutputResultDefinition(spectralDescription.ResultType, true, spectralDescription);
					outputResultDefinitionsByUnit[sourceName].Add(spectralDefinition);

					Dictionary<SpectralMeasurementChannelType, OutputResultDefinitionCollection> bySpectralChannelType = outputResultDefinitionsBySpectralChannelTypeByUnit[sourceName];
					if (!bySpectralChannelType.ContainsKey(spectralChannelParameter.SpectralChannelType))
					{
						bySpectralChannelType.Add(spectralChannelParameter.SpectralChannelType, new OutputResultDefinitionCollection());
					}
					bySpectralChannelType[spectralChannelParameter.SpectralChannelType].Add(spectralDefinition);
					channelNameByOutputResultDefinition.Add(spectralDefinition, spectralChannelParameter.Name);
				}

				foreach (NumericalResultChannelParameter numericalChannelParameter in spectralUnitParameter.ChannelParameters.OfType<NumericalResultChannelParameter>())
				{
					// Checks whether another spectral unit of the same device has a numerical
					// channel with the same name and type; only then is the unit name appended, so
					// the two keys differ.
					bool isSharedByOtherUnitOfDevice = spectralUnitParameters
						.Where(x => !ReferenceEquals(x, spectralUnitParameter) && x.DeviceName == spectralUnitParameter.DeviceName)
						.SelectMany(x => x.ChannelParameters.OfType<NumericalResultChannelParameter>())
						.Any(x => x.Name == numericalChannelParameter.Name && x.NumericalMeasurementType == numericalChannelParameter.NumericalMeasurementType);
					// Example: device "D" with units "A" and "B" both having channel "Temp" of the
					// same type gives keys "D_Temp_<type>A" and "D_Temp_<type>B"; if only A has
					// it, the key is "D_Temp_<type>". This key is not lower-cased.
					string numericalKey = spectralUnitParameter.DeviceName + "_" + numericalChannelParameter.Name + "_" + numericalChannelParameter.NumericalMeasurementType.ToString() + (isSharedByOtherUnitOfDevice ? sourceName : "");
					ResultDescription numericalDescription = new ResultDescription(GuidExtensions.GenerateFromString(numericalKey), GuidExtensions.GenerateFromString(numericalKey + "\\\\trend"), GetResultChannelDefaultResultLabel(numericalChannelParameter, spectralUnitParameter.DeviceName), sourceName, Name) { ResultType = ResultType.Double };
					OutputResultDefinition numericalDefinition = new OutputResultDefinition(numericalDescription.ResultType, true, numericalDescription);
					outputResultDefinitionsByUnit[sourceName].Add(numericalDefinition);

					// The numerical type map for a spectral unit is created lazily, so units
					// without numerical channels have no entry in it.
					if (!outputResultDefinitionsByNumericalChannelTypeByUnit.ContainsKey(sourceName))
					{
						outputResultDefinitionsByNumericalChannelTypeByUnit.Add(sourceName, new Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, OutputResultDefinitionCollection>());
					}
					Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, OutputResultDefinitionCollection> byNumericalType = outputResultDefinitionsByNumericalChannelTypeByUnit[sourceName];
					if (!byNumericalType.ContainsKey(numericalChannelParameter.NumericalMeasurementType))
					{
						byNumericalType.Add(numericalChannelParameter.NumericalMeasurementType, new OutputResultDefinitionCollection());
					}
					byNumericalType[numericalChannelParameter.NumericalMeasurementType].Add(numericalDefinition);
					channelNameByOutputResultDefinition.Add(numericalDefinition, numericalChannelParameter.Name);
				}

				if (ReferencingService != null)
				{
					// Referencing results are cloned before their category is changed to the unit
					// name, so the service's descriptions stay untouched; they go only into the
					// per-unit list, not into the type or channel name maps.
					foreach (ResultDescription referenceDescription in ReferencingService.GetResultDescriptions(spectralUnitParameter.SourceID))
					{
						ResultDescription clonedDescription = referenceDescription.Clone();
						clonedDescription.ResultCategory = sourceName;
						OutputResultDefinition referenceDefinition = new OutputResultDefinition(clonedDescription.ResultType, false, clonedDescription);
						outputResultDefinitionsByUnit[sourceName].Add(referenceDefinition);
					}
				}
			}

			foreach (GarmerioResistanceUnitParameter resistanceUnitParameter in resistanceUnitParameters)
			{
				string sourceName = resistanceUnitParameter.SourceName;
				outputResultDefinitionsByUnit.Add(sourceName, new OutputResultDefinitionCollection());
				// Resistance units always get a numerical type map entry, created with Add, so a
				// spectral unit with the same SourceName and numerical channels makes this throw.
				outputResultDefinitionsByNumericalChannelTypeByUnit.Add(sourceName, new Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, OutputResultDefinitionCollection>());

				foreach (ResistanceResultChannelParameter resistanceChannelParameter in resistanceUnitParameter.ChannelParameters.OfType<ResistanceResultChannelParameter>())
				{
					CALREFEN.Driver.Constants.NumericalMeasurementType measurementType = resistanceChannelParameter.NumericalMeasurementType;
					string resistanceKey = GetResistanceResultChannelKey(sourceName, resistanceChannelParameter.Name, measurementType, Name);
					ResultDescription resistanceDescription = new ResultDescription(GuidExtensions.GenerateFromString(resistanceKey), GuidExtensions.GenerateFromString(resistanceKey + "\\\\trend"), GetResultChannelDefaultResultLabel(resistanceChannelParameter, resistanceUnitParameter.DeviceName), sourceName, Name) { ResultType = ResultType.Double };
					// Unlike the other kinds, the enabled state comes from a virtual hook that
					// defaults to true.
					OutputResultDefinition resistanceDefinition = new OutputResultDefinition(resistanceDescription.ResultType, GetResistanceResultChannelDefaultEnabledState(resistanceChannelParameter), resistanceDescription);
					outputResultDefinitionsByUnit[sourceName].Add(resistanceDefinition);

					Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, OutputResultDefinitionCollection> byNumericalType = outputResultDefinitionsByNumericalChannelTypeByUnit[sourceName];
					if (!byNumericalType.ContainsKey(measurementType))
					{
						byNumericalType.Add(measurementType, new OutputResultDefinitionCollection());
					}
					byNumericalType[measurementType].Add(resistanceDefinition);
					channelNameByOutputResultDefinition.Add(resistanceDefinition, resistanceChannelParameter.Name);
				}
			}

			return new OutputResultDefinitionCollection(outputResultDefinitionsByUnit.Values.SelectMany(x => x));
		}

		/// <summary>
		/// Rebuilds from the current equipment parameters and assigns all four fields only after
		/// the build succeeded, so a failing build leaves the previous definitions in place.
		/// </summary>
		protected void RebuildOutputResultDefinitions()
		{
			BuildOutputResultDefinitions(GetEquipmentParameters().UnitParameters,
				out Dictionary<string, OutputResultDefinitionCollection> definitionsByUnit,
				out Dictionary<string, Dictionary<SpectralMeasurementChannelType, OutputResultDefinitionCollection>> definitionsBySpectralChannelType,
				out Dictionary<string, Dictionary<CALREFEN.Driver.Constants.NumericalMeasurementType, OutputResultDefinitionCollection>> definitionsByNumericalChannelType,
				out Dictionary<OutputResultDefinition, string> channelNames);
			OutputResultDefinitions = definitionsByUnit;
			OutputResultDefinitionsBySpectralChannelType = definitionsBySpectralChannelType;
			OutputResultDefinitionsByNumericalChannelType = definitionsByNumericalChannelType;
			ChannelNameByOutputResultDefinition = channelNames;
		}

		protected static string GetResistanceResultChannelKey(string measurementUnitName, string resistanceResultChannelName, CALREFEN.Driver.Constants.NumericalMeasurementType numericalMeasurementType, string name)
		{
			// Example: type Voltage, controller "PC1", unit "R1", channel "Ch" give
			// "voltage:pc1\\r1\\ch" (two backslashes at each join), all lower-case.
			return numericalMeasurementType.ToString().ToLower() + ":" + name.ToLower() + "\\\\" + measurementUnitName.ToLower() + "\\\\" + resistanceResultChannelName.ToLower();
		}

		protected static string GetSpectralResultChannelKey(string measurementUnitName, string spectralResultChannelName, string processControllerName)
		{
			return "spectralresultChannel:" + processControllerName.ToLower() + "\\\\" + measurementUnitName.ToLower() + "\\\\" + spectralResultChannelName.ToLower();
		}

		/// <summary>
		/// Default label is the channel name; subclasses can add the device name.
		/// </summary>
		protected virtual string GetResultChannelDefaultResultLabel(CALREFEN.Driver.Data.ResultChannelParameter resultChannelParameter, string deviceName)
		{
			return resultChannelParameter.Name;
		}

		protected virtual bool GetResistanceResultChannelDefaultEnabledState(CALREFEN.Driver.Data.ResultChannelParameter resultChannelParameter)
		{
			return true;
		}
		#endregion

		/// <summary>
		/// Spectrometer devices and spectral units are refused when GetConnectedParentObjectsOfType
		/// finds any spectrometer they are already connected to; everything else defers to the base
		/// rule.
		/// </summary>
		public override bool CanAddExisting(IComposable target)
		{
			if (target is ISpectrometerDevice || target is ISpectralMeasurementUnit)
			{
				List<ISpectrometerDevice> connectedSpectrometers = new List<ISpectrometerDevice>();
				ComposableBase.GetConnectedParentObjectsOfType<ISpectrometerDevice, IEquipment>(target, connectedSpectrometers);
				if (connectedSpectrometers.Count != 0)
				{
					return false;
				}
			}
			return base.CanAddExisting(target);
		}

		#region Device profiles
		public virtual string GetDeviceProfile(string deviceName)
		{
			// Only direct children of type ProfiledDevice are searched; an empty string means no
			// such device.
			CALREFEN.Driver.Spectrometer.ProfiledDevice device = base.GetChildComponents().OfType<CALREFEN.Driver.Spectrometer.ProfiledDevice>().FirstOrDefault(x => x.Name == deviceName);
			if (device != null)
			{
				return device.ActiveProfile;
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns false when no direct ProfiledDevice has the name. Otherwise the profile is set,
		/// hardware is refreshed so definitions reflect the new profile, and a save of the system
		/// configuration is requested.
		/// </summary>
		public virtual bool ChangeDeviceProfile(string deviceName, string profileName)
		{
			CALREFEN.Driver.Spectrometer.ProfiledDevice device = base.GetChildComponents().OfType<CALREFEN.Driver.Spectrometer.ProfiledDevice>().FirstOrDefault(x => x.Name == deviceName);
			if (device == null)
			{
				return false;
			}
			device.ActiveProfile = profileName;
			RefreshHardware();
			InvokeEvent("topic://ApplicationController/SaveSystemConfiguration", EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Applies the product's per-device profiles in parallel; devices without a configured
		/// profile, unknown devices and devices already on that profile are skipped.
		/// </summary>
		protected virtual void ApplyDeviceProfilesFromProduct(CALREFEN.Toolkit.Product.ProductContainer productContainer)
		{
			DeviceConfigurationList deviceConfigurations = productContainer.ChannelsSetting?.DeviceConfigurations;
			if (deviceConfigurations == null)
			{
				return;
			}
			Parallel.ForEach(deviceConfigurations.Where(x => x.ActiveProfileName != null), deviceConfiguration =>
			{
				string deviceName = deviceConfiguration.DeviceName;
				string profileName = deviceConfiguration.ActiveProfileName;
				if (GetDevice(deviceName) == null)
				{
					return;
				}
				if (GetDeviceProfile(deviceName) == profileName)
				{
					return;
				}
				// The device is deinitialized with lamps left on, switched, then reinitialized;
				// the init and deinit calls take InitDeInitLock, so parallel devices do that part
				// one at a time.
				DeinitializeDevice(deviceName, false);
				ChangeDeviceProfile(deviceName, profileName);
				InitializeDevice(deviceName, false);
			});
		}
		#endregion

		#region Init/Deinit related stuff
		/// <summary>
		/// Lookup order: a direct child with that name, then a unit anywhere below whose DeviceName
		/// matches, then a unit with that Name; null when none match.
		/// </summary>
		protected CALREFEN.Common.IInitializable GetDevice(string deviceName)
		{
			CALREFEN.Common.IInitializable device = (CALREFEN.Common.IInitializable)base.GetChildComponents().FirstOrDefault(x => x.Name == deviceName);
			if (device == null)
			{
				device = this.FindChildComponentsOfTypeRecursive<IMeasurementUnit>().FirstOrDefault(x => x.DeviceName == deviceName);
				if (device == null)
				{
					device = this.FindChildComponentsOfTypeRecursive<IMeasurementUnit>().FirstOrDefault(x => x.Name == deviceName);
				}
			}
			return device;
		}

		public void InitializeDevice(string deviceName, bool throwException = false)
		{
			CALREFEN.Common.IInitializable device = GetDevice(deviceName);
			if (device == null)
			{
				throw new InvalidOperationException("The specified device \"" + deviceName + "\" is not available for initialization!");
			}
			// A fresh faulted list and isInitializing false, so RefreshHardware runs once the
			// device is initialized; errors are thrown only if requested.
			InitChildComponent(device, new List<Guid>(), false, throwException);
		}

		/// <summary>
		/// Optionally powers off initialized lamps below the device first; lamp errors are logged
		/// as warnings and do not stop the deinit, which then refreshes hardware.
		/// </summary>
		public void DeinitializeDevice(string deviceName, bool turnOffLamp)
		{
			CALREFEN.Common.IInitializable device = GetDevice(deviceName);
			if (device == null)
			{
				throw new InvalidOperationException("The specified device \"" + deviceName + "\" is not available for deinitialization!");
			}
			if (turnOffLamp)
			{
				foreach (ISpectralContinuousLampControl lamp in ((IComposable)device).AllComposables().OfType<ISpectralContinuousLampControl>().Where(l => l.IsInitialized).Distinct())
				{
					try
					{
						lamp.PowerOff();
					}
					catch (Exception ex)
					{
						Logger.Warning(Name, "Unable to switch lamp during deinitialization of device " + deviceName + ": " + ex.Message);
					}
				}
			}
			DeinitChildComponent(device, false);
		}

		/// <summary>
		/// Handles each initialized spectral unit in parallel: off powers off every lamp below it,
		/// on powers on only lamps the unit reports as switching lamps. A failure stops that unit's
		/// loop and becomes a system event; other units continue.
		/// </summary>
		public void SwitchLamps(bool off)
		{
			try
			{
				Parallel.ForEach(base.AllComposables().OfType<ISpectralMeasurementUnit>().Distinct().Where(mu => mu.IsInitialized), spectralUnit =>
				{
					try
					{
						foreach (ISpectralContinuousLampControl lamp in spectralUnit.AllComposables().OfType<ISpectralContinuousLampControl>().Distinct())
						{
							if (off || spectralUnit.IsSwitchingLamp(lamp))
							{
								if (off)
								{
									lamp.PowerOff();
								}
								else
								{
									lamp.PowerOn();
								}
							}
						}
					}
					catch (Exception ex)
					{
						InvokeSystemEvent(new SystemEvent((string)new LocalizableText("ERR_SWITCH_LAMP {0}{1}", spectralUnit.Name, ex.GetLocalizableMessage()), LogLevel.Error) { NeedsAcknowledge = true, Category = Name });
					}
				});
			}
			catch (Exception ex)
			{
				// Catches errors outside the per-unit handler, such as those from enumerating the
				// units.
				Logger.Error("Error switching lamps " + ex.Message);
			}
		}

		/// <summary>
		/// Lets referencing pick up hardware changes, then rebuilds the output result definitions
		/// from the new unit parameters.
		/// </summary>
		public virtual void RefreshHardware()
		{
			ReferencingService.Update();
			RebuildOutputResultDefinitions();
		}

		/// <summary>
		/// Initializes one child under InitDeInitLock. Skipped when a subclass check rejects it,
		/// when it is not composable or is disabled, or when it contains a channel already in
		/// faultedGuids. A device failing with InitializationFailedException gets one deinit, reset
		/// and init; a test reading follows. Failures are reported, the child is deinitialized, and
		/// the exception is rethrown only when throwException is true.
		/// </summary>
		public void InitChildComponent(CALREFEN.Common.IInitializable childComponent, List<Guid> faultedGuids, bool isInitializing = false, bool throwException = false)
		{
			lock (InitDeInitLock)
			{
				try
				{
					IComposable composable = childComponent as IComposable;
					if (!CheckChildComponentBeforeInit(composable))
					{
						return;
					}
					if (composable == null || !childComponent.IsEnabled)
					{
						return;
					}
					if (faultedGuids.Any(faultedGuid => composable.GetChild(faultedGuid) != null))
					{
						string message = string.Format("Skipping initializing of {0} because it contains subcomponents that could not be initialized!".Localize(), childComponent);
						Logger.Error(Name, message);
						return;
					}
					// Waits up to 5000 ms for a running reference operation; a timeout becomes a
					// TimeoutException handled by the general catch below.
					if (!ReferencingService.WaitUntilOperationCompleted(5000))
					{
						throw new TimeoutException("Cannot initialize while reference measurement is in progress!");
					}
					Logger.Information(Name, string.Format("Initializing {0} ....", childComponent), false);
					try
					{
						childComponent.Init();
					}
					catch (CALREFEN.Driver.Exceptions.InitializationFailedException ex) when (childComponent is IDevice device)
					{
						Logger.Warning(Name, string.Format("Initialization of {0} failed. Trying again with reset before init. The original error was:\r\n{1}", childComponent, ex.GetWellFormatedExceptionTree()));
						Logger.Information(Name, string.Format("Deinitializing {0} ....", childComponent), false);
						device.DeInit();
						Logger.Information(Name, string.Format("Resetting {0} ....", childComponent), false);
						device.Reset();
						Logger.Information(Name, string.Format("Reinitializing {0} ....", childComponent), false);
						device.Init();
					}
					ExecuteTestReadingAndTryResetOnce(childComponent);
					// With isInitializing false the base hook refreshes hardware before the units
					// are announced.
					OnInitChildComponentComplete(childComponent, faultedGuids, isInitializing);
					foreach (IMeasurementUnit measurementUnit in ((ComposableBase)childComponent).AllComposables().OfType<IMeasurementUnit>().Where(mu => mu.IsInitialized))
					{
						EventManager?.Fire("topic://ApplicationController/DeviceInitializedStateChanged", this, new MeasurementUnitInitializedStateChangedEventArgs(Name, measurementUnit.Name, measurementUnit.IsInitialized));
						// Removing before adding keeps exactly one subscription when a unit is
						// initialized again.
						measurementUnit.ErrorEvent -= OnMeasurementUnitError;
						measurementUnit.ErrorEvent += OnMeasurementUnitError;
					}
				}
				catch (CALREFEN.Driver.Exceptions.DataServiceException ex)
				{
					// Recording the failing channel makes later calls sharing this list skip
					// components that contain it.
					faultedGuids.Add(ex.ChannelID);
					Logger.Error(Name, string.Format("Unable to init {0}: {1}", childComponent, ex.GetWellFormatedExceptionTree()));
					ComposableBase composableBase = childComponent as ComposableBase;
					InvokeSystemEvent(LogLevel.Error, "ERR_INIT {0}:\r\n{1}", composableBase != null ? composableBase.Name : childComponent.ToString(), ex.GetLocalizableMessage());
					try
					{
						childComponent.DeInit();
					}
					catch (Exception deInitException)
					{
						Logger.Error(Name, string.Format("Unable to deinitialize {0}: {1}", childComponent, deInitException.Message));
					}
					if (throwException)
					{
						throw;
					}
				}
				catch (Exception ex)
				{
					ComposableBase composableBase = childComponent as ComposableBase;
					object localizableMessage = ex.GetLocalizableMessage();
					Logger.Error(Name, string.Format("Unable to init {0}: {1}", childComponent, ex.GetWellFormatedExceptionTree()));
					InvokeSystemEvent(LogLevel.Error, "ERR_INIT {0}:\r\n{1}", composableBase != null ? composableBase.Name : childComponent.ToString(), localizableMessage);
					try
					{
						childComponent.DeInit();
					}
					catch (Exception deInitException)
					{
						Logger.Error(Name, string.Format("Unable to initialize {0}: {1}", childComponent, deInitException.Message));
					}
					if (throwException)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Runs one read on each initialized real spectral unit below the component and restores
		/// its parameters afterwards; a component with no initialized units is skipped. If a read
		/// fails and the component is a device, it is deinitialized, reset, reinitialized and read
		/// once more, and a warning is raised.
		/// </summary>
		private void ExecuteTestReadingAndTryResetOnce(CALREFEN.Common.IInitializable childComponent)
		{
			IMeasurementUnit[] measurementUnits = ((ComposableBase)childComponent).AllComposables().OfType<IMeasurementUnit>().ToArray();
			IMeasurementUnit[] initializedUnits = ArrayExtensions.Where(measurementUnits, mu => mu.IsInitialized);

			// Parallel.ForEach wraps read failures in an AggregateException, which the caller's
			// filter still matches.
			void TestReadInternal(IMeasurementUnit[] unitsToRead)
			{
				Parallel.ForEach(unitsToRead, mu =>
				{
					CALREFEN.Driver.Spectrometer.SpectralMeasurementUnitBase spectralUnit = mu as CALREFEN.Driver.Spectrometer.SpectralMeasurementUnitBase;
					// Simulated units and units of other types are not test-read.
					if (spectralUnit == null || spectralUnit.IsSimulated)
					{
						return;
					}
					UnitParameter previousParameter = mu.GetUnitParameter();
					// Shortest setup for the test: integration time set through the extension with
					// an average of 1, internal trigger, no compensations, and raw sample
					// behaviour where available.
					CALREFEN.Extensions.SpectralMeasurementUnitExtensions.SetIntegrationTimeAndAverage(spectralUnit, null, 1u, false);
					spectralUnit.TriggerMode = TriggerMode.Internal;
					bool supportsRawOperation = spectralUnit.AvailableOperationBehavior.Contains(SpectralOperationBehavior.SampleMeasurementBehaviour);
					// References are saved only when the unit is switched to raw operation,
					// because they are reloaded only in that case.
					IEnumerable<CALREFEN.Driver.Spectrometer.SpectrumSourceCompensationData> references = supportsRawOperation ? spectralUnit.GetReferences() : null;
					if (supportsRawOperation)
					{
						spectralUnit.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
					}
					spectralUnit.RequestedCompensations = ModuleCompensationFlags.None;
					try
					{
						spectralUnit.Read();
					}
					finally
					{
						// Restores the saved parameter and references even when the read throws,
						// so the test leaves the unit as it was.
						spectralUnit.SetUnitParameter(previousParameter);
						if (supportsRawOperation)
						{
							spectralUnit.LoadReferences(references);
						}
					}
				});
			}

			if (!initializedUnits.Any())
			{
				return;
			}
			Logger.Information(Name, "Executing test measurement(s) for " + string.Join(", ", measurementUnits.Select(m => m.Name)) + " ....", false);
			try
			{
				TestReadInternal(initializedUnits);
			}
			catch (Exception ex) when (childComponent is IDevice device)
			{
				Logger.Warning(Name, string.Format("Test reading of {0} failed. Trying again with reset before init. The original error was:\r\n{1}", childComponent, ex.GetWellFormatedExceptionTree()));
				Logger.Information(Name, string.Format("Deinitializing {0} ....", childComponent), false);
				device.DeInit();
				Logger.Information(Name, string.Format("Resetting {0} ....", childComponent), false);
				device.Reset();
				Logger.Information(Name, string.Format("Reinitializing {0} ....", childComponent), false);
				device.Init();
				Logger.Information(Name, "Retrying test measurement/s for " + string.Join(", ", measurementUnits.Select(m => m.Name)) + " ....", false);
				// The retry reuses the units captured before the reset; if it fails again the
				// exception propagates to InitChildComponent.
				TestReadInternal(initializedUnits);
				InvokeSystemEvent(LogLevel.Warning, "WRN_DEVICE_RESET_ON_INIT {0}", device.Name);
			}
		}

		/// <summary>
		/// Deinitializes one child under InitDeInitLock. Error handlers are removed before DeInit
		/// and state events fire afterwards with each unit's new state. Failures, including a
		/// referencing timeout, become a warning system event and are never thrown.
		/// </summary>
		public void DeinitChildComponent(CALREFEN.Common.IInitializable childComponent, bool isDeinitializing = false)
		{
			lock (InitDeInitLock)
			{
				try
				{
					// Unlike init and reset, this tolerates a missing referencing service, since
					// it also runs during teardown.
					if (ReferencingService != null && !ReferencingService.WaitUntilOperationCompleted(5000))
					{
						throw new TimeoutException("Cannot deinitialize while reference measurement is in progress!");
					}
					List<IMeasurementUnit> measurementUnits = ((ComposableBase)childComponent).AllComposables().OfType<IMeasurementUnit>().ToList();
					foreach (IMeasurementUnit measurementUnit in measurementUnits)
					{
						measurementUnit.ErrorEvent -= OnMeasurementUnitError;
					}
					childComponent.DeInit();
					foreach (IMeasurementUnit measurementUnit in measurementUnits)
					{
						EventManager?.Fire("topic://ApplicationController/DeviceInitializedStateChanged", this, new MeasurementUnitInitializedStateChangedEventArgs(Name, measurementUnit.Name, measurementUnit.IsInitialized));
					}
					// With isDeinitializing false the base hook refreshes hardware.
					OnDeInitChildComponentComplete(childComponent, isDeinitializing);
				}
				catch (Exception ex)
				{
					string message = string.Format("Unable to deinitialize {0}: {1}", childComponent, ex.GetLocalizableMessage());
					Logger.Error(Name, message);
					InvokeSystemEvent(new SystemEvent(message, LogLevel.Warning));
				}
			}
		}

		/// <summary>
		/// Resets a device under InitDeInitLock after waiting up to 5000 ms for referencing;
		/// failures are reported as warnings, not thrown, and no hardware refresh follows.
		/// </summary>
		public void ResetChildComponent(CALREFEN.Driver.IDevice childComponent)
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
				catch (Exception ex)
				{
					string message = string.Format("Unable to reset {0}: {1}", childComponent, ex.GetLocalizableMessage());
					Logger.Error(Name, message);
					InvokeSystemEvent(new SystemEvent(message, LogLevel.Warning));
				}
			}
		}

		/// <summary>
		/// Subclass hook that can veto a child's init; the base accepts every child.
		/// </summary>
		protected virtual bool CheckChildComponentBeforeInit(IComposable childComponent)
		{
			return true;
		}

		/// <summary>
		/// Skips the refresh during bulk init, where PostSubcomponentsInit rebuilds the definitions
		/// once.
		/// </summary>
		protected virtual void OnInitChildComponentComplete(CALREFEN.Common.IInitializable childComponent, List<Guid> faultedGuids, bool isInitializing = false)
		{
			if (isInitializing)
			{
				return;
			}
			RefreshHardware();
		}

		/// <summary>
		/// Skips the refresh during bulk deinit, where the referencing service has already been
		/// deinitialized.
		/// </summary>
		protected virtual void OnDeInitChildComponentComplete(CALREFEN.Common.IInitializable childComponent, bool isDeinitializing = false)
		{
			if (isDeinitializing)
			{
				return;
			}
			RefreshHardware();
		}
		#endregion

		#region Spectrometer parking stuff
		/// <summary>
		/// Looks only at the direct units of linked spectrometer devices; true if any of them
		/// supports parking.
		/// </summary>
		public bool IsSpectrometerParkingSupported
		{
			get
			{
				return Devices.OfType<ISpectrometerDevice>()
					.SelectMany(d => d.MeasurementUnits)
					.OfType<ISpectralMeasurementUnit>()
					.Any(mu => mu.IsParkingSupported);
			}
		}

		/// <summary>
		/// Parks, in parallel per device, every initialized unit found below it that supports
		/// parking and is not yet parked; each failure becomes a system event and the others
		/// continue.
		/// </summary>
		public void ParkSpectrometers()
		{
			Logger.Information(Name, "Parking devices...", false);
			Parallel.ForEach(Devices, device =>
			{
				foreach (ISpectralMeasurementUnit spectralUnit in device.FindChildComponentsOfTypeRecursive<ISpectralMeasurementUnit>().Where(mu => mu.IsInitialized && mu.IsParkingSupported && !mu.IsParked))
				{
					try
					{
						spectralUnit.ParkDevices();
					}
					catch (Exception ex)
					{
						InvokeSystemEvent(LogLevel.Error, "ERR_PARKOUT {0}{1}", spectralUnit.Name, ex.Message);
					}
				}
			});
		}

		/// <summary>
		/// True if all parkable, initialized units are parked. False when there are none.
		/// </summary>
		public bool AreSpectrometersParked
		{
			// Considers only the direct units of linked spectrometer devices.
			get
			{
				List<ISpectralMeasurementUnit> parkableUnits = Devices.OfType<ISpectrometerDevice>()
					.SelectMany(d => d.MeasurementUnits)
					.OfType<ISpectralMeasurementUnit>()
					.Where(mu => mu.IsInitialized && mu.IsParkingSupported)
					.ToList();
				if (parkableUnits.Count > 0)
				{
					return parkableUnits.All(mu => mu.IsParked);
				}
				return false;
			}
		}

		/// <summary>
		/// Unparks devices one after another, handling each device's units in reverse discovery
		/// order; units are unparked whether or not they report being parked, and each failure
		/// becomes a system event.
		/// </summary>
		public virtual void UnparkSpectrometers()
		{
			foreach (IDevice device in Devices)
			{
				foreach (ISpectralMeasurementUnit spectralUnit in device.FindChildComponentsOfTypeRecursive<ISpectralMeasurementUnit>().Where(mu => mu.IsInitialized && mu.IsParkingSupported).Reverse())
				{
					try
					{
						Logger.Information(Name, "Preparing " + spectralUnit.Name + " for measurement (parking out)...", false);
						spectralUnit.UnparkDevices();
					}
					catch (Exception ex)
					{
						InvokeSystemEvent(LogLevel.Error, "ERR_PARKOUT {0}{1}", spectralUnit.Name, ex.Message);
					}
				}
			}
		}
		#endregion

		#region Diagnostic Service related stuff
		/// <summary>
		/// The diagnostic members forward to the aggregate provider built in the constructor.
		/// </summary>
		public CALREFEN.Interface.DiagnosticCaseCollection GetSystemSummaryEntries()
		{
			return _diagnosticCaseProvider.GetSystemSummaryEntries();
		}

		public CALREFEN.Interface.DiagnosticCaseCollection GetSystemSelfTestEntries()
		{
			return _diagnosticCaseProvider.GetSystemSelfTestEntries();
		}

		public CALREFEN.Interface.DiagnosticCase GetDiagnosticCase(Guid id)
		{
			return _diagnosticCaseProvider.GetDiagnosticCase(id);
		}

		public CALREFEN.Common.Data.NamedByteDataCollection GetDiagnosticCasePersistentData(Guid id)
		{
			return _diagnosticCaseProvider.GetDiagnosticCasePersistentData(id);
		}

		public void RunDiagnosticCase(Guid id)
		{
			_diagnosticCaseProvider.RunDiagnosticCase(id);
		}

		public void StopDiagnosticCase(Guid id)
		{
			_diagnosticCaseProvider.StopDiagnosticCase(id);
		}

		/// <summary>
		/// Yields this controller's own provider first, then every direct child spectrometer
		/// device.
		/// </summary>
		protected virtual IEnumerable<CALREFEN.Interface.IDiagnosticCaseProvider> GetDiagnosticCaseProviders()
		{
			if (_processControllerDiagnosticCaseProvider == null)
			{
				_processControllerDiagnosticCaseProvider = new ProcessControllerDiagnosticCaseProvider(this);
			}
			yield return _processControllerDiagnosticCaseProvider;
			foreach (ISpectrometerDevice spectrometerDevice in base.GetChildComponents().OfType<ISpectrometerDevice>())
			{
				yield return spectrometerDevice;
			}
		}
		#endregion
	}
}
