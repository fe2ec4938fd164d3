/*
 * Gives the spectrometer base class its linked child collections and the routines that work
 * through them: naming, lookup by index, parking, and importing compensations and certificates.
 * RenameComposite builds names for units, spectrum sources, modules, channels, frames and hardware
 * interfaces from one device name, and hands spectrum-source naming to RenameSsAndModule. Lookups
 * go from unit index to spectrum source to module or lamp, and return null as soon as a level is
 * missing. ImportCompensation either copies from a whole device profile through CopyCompensations,
 * stores a certificate on a reflection unit, or offers a file to each module of the first unit
 * until one accepts it. The directory action feeds it every .dat file it finds.
 */
namespace CALREFEN.Driver.Spectrometer
{
	using System;
	using System.Linq;
	using System.Reflection;
	using global::CALREFEN.Babel;
	using global::CALREFEN.Babel.Localization;
	using global::CALREFEN.Composables;
	using global::CALREFEN.Composables.Action;
	using global::CALREFEN.Common;
	using global::CALREFEN.Common.Constants;
	using global::CALREFEN.Common.Data;
	using global::CALREFEN.Common.Extensions;
	using global::CALREFEN.Common.IO;
	using global::CALREFEN.Driver.Core;
	using global::CALREFEN.Driver.Exceptions;
	using global::CALREFEN.Extensions;
	using global::CALREFEN.Interface;
	using IReflectionMeasurementUnit = global::CALREFEN.Driver.IReflectionMeasurementUnit;

	/// <summary>
	/// base class that can be used to implement a spectrometer device.
	/// <para>Remark: For standard CALREFEN instruments it is highly recommended to derive from this kind of base class instead of the primitive interfaces</para>
	/// </summary>
	public abstract partial class SpectrometerDeviceBase : DeviceBase, ISpectrometerDevice
	{
		/// <inheritdoc />
		[ComposableLink(ComposableKind.MeasurementUnit, 10, 1, 1)]
		public virtual IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

		/// <inheritdoc />
		[ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 1)]
		public virtual IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

		/// <inheritdoc />
		[ComposableLink(ComposableKind.DigitalOutputChannel, 40, 0, 1)]
		public virtual IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

		/// <inheritdoc />
		[ComposableLink(ComposableKind.NumericalInputChannel, 50, 0, 10)]
		public virtual IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }

		/// <inheritdoc />
		[ComposableLink(ComposableKind.NumericalOutputChannel, 60, 0, 10)]
		public virtual IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; set; }

		/// <summary>
		/// Names each spectrum source "SS …" and its Module "SM …", adding the spectral type and
		/// range only where they are needed to tell sources apart. A first pass counts sources per
		/// range and the distinct modules per range. A second pass builds the names. For example,
		/// with subname "Dev" and two sources whose first modules share one range: the range is
		/// left out because only one range exists, and the count of 2 adds the spectral type,
		/// giving "SS Dev {type}". If both sources share the same module object, that range holds
		/// one distinct module, so the module name stays "SM Dev".
		/// </summary>
		protected static void RenameSsAndModule(string subname, ISpectralMeasurementUnit unit)
		{
			// Only sources without modules use this counter, so they become "Dev 1", "Dev 2" and
			// so on, in iteration order.
			int itemIndex = 1; // used to create unique spectrum source names
			// Number of spectrum sources whose first module has a given range; a count above one
			// means the spectral type must be added to the source name.
			var ranges = new System.Collections.Generic.Dictionary<SpectralRange, int>();
			// Distinct first-module objects per range; more than one means the module names need
			// the spectral type.
			var ssWithRange = new System.Collections.Generic.Dictionary<SpectralRange, System.Collections.Generic.List<ISpectralModule>>();
			// Distinct ranges in order of first appearance; only its count is used, to decide
			// whether ranges appear in names.
			var allRanges = new System.Collections.Generic.List<SpectralRange>();

			// collect module ranges and check if modules with same type and range exist
			foreach (ISpectrumSource spectrumSource in unit.SpectrumSources.Where(x => x.Modules != null && x.Modules.Count > 0))
			{
				// Only the first module of each source is taken into account, both here and in the
				// naming pass.
				ISpectralModule module = spectrumSource.Modules.First();
				SpectralRange range = module.SpectralRange;

				if (!allRanges.Contains(range))
				{
					allRanges.Add(range);
				}

				if (!ranges.ContainsKey(range))
				{
					ranges.Add(range, 0);
				}

				ranges[range]++;

				if (!ssWithRange.ContainsKey(range))
				{
					ssWithRange.Add(range, new System.Collections.Generic.List<ISpectralModule>());
				}

				if (!ssWithRange[range].Contains(module))
				{
					ssWithRange[range].Add(module);
				}
			}

			var isDifferentRangeApplicable = allRanges.Count > 1;

			// rename spectrum sources to distinguish each source
			foreach (ISpectrumSource spectrumSource in unit.SpectrumSources)
			{
				string ret, retMod;
				if (spectrumSource.Modules != null && spectrumSource.Modules.Count > 0)
				{
					ISpectralModule module = spectrumSource.Modules.First();
					// The key is always present, because the first pass visited every source that
					// has modules.
					bool isDifferentModelUnique = ssWithRange[module.SpectralRange].Count > 1;

					bool isDifferentSsApplicable = ranges[module.SpectralRange] > 1;

					if (isDifferentRangeApplicable)
					{
						if (isDifferentSsApplicable)
						{
							ret = $"{subname} {spectrumSource.SpectralType} {module.SpectralRange}";
						}
						else
						{
							ret = $"{subname} {module.SpectralRange}";
						}

						if (isDifferentModelUnique)
						{
							retMod = $"{subname} {spectrumSource.SpectralType} {module.SpectralRange}";
						}
						else
						{
							retMod = $"{subname} {module.SpectralRange}";
						}
					}
					else
					{
						if (isDifferentSsApplicable)
						{
							ret = $"{subname} {spectrumSource.SpectralType}";
						}
						else
						{
							// subname may be null here, and a lone source then gets an empty base
							// name instead of null.
							ret = subname ?? "";
						}

						if (isDifferentModelUnique)
						{
							retMod = $"{subname} {spectrumSource.SpectralType}";
						}
						else
						{
							retMod = subname ?? "";
						}
					}
				}
				else
				{
					if (isDifferentRangeApplicable)
					{
						ret = $"{subname} {spectrumSource.SpectralType} {itemIndex++}";
					}
					else
					{
						ret = $"{subname} {itemIndex++}";
					}
					// A source without modules gives its module the same suffix as the source
					// itself.
					retMod = ret;
				}

				// Module is a separate property from Modules and is dereferenced for every source,
				// including those with no entries in Modules.
				spectrumSource.Module.Name = "SM " + retMod;
				spectrumSource.Name = "SS " + ret;
			}
		}


		/// <inheritdoc />
		[ComposableAction("LoadModuleCompensationsFromDirectory", "Load module compensations from directory...", "", IsServiceModeOnly = true)]
		public ComposableActionResult LoadModuleCompensationsFromDirectoryAction()
		{
			// Returns an unsuccessful result without any message when the folder dialog yields
			// null or an empty path.
			var path = FolderBrowse("Select folder with module compensations...".Localize());
			if (string.IsNullOrEmpty(path))
			{
				return new ComposableActionResult(false);
			}
			return LoadModuleCompensationsFromDirectoryHelper(path);
		}

		/// <inheritdoc />
		public virtual bool ParkDevices()
		{
			// Starts as true, so a device with no initialized spectral units reports success.
			var retVal = true;

			// Uninitialized units are skipped. The &= operator does not short-circuit, so every
			// unit is still asked to park after an earlier one fails.
			foreach (var unit in MeasurementUnits.OfType<ISpectralMeasurementUnit>().Where(m => m.IsInitialized))
			{
				retVal &= unit.ParkDevices();
			}
			return retVal;
		}

		/// <inheritdoc />
		public virtual bool UnparkDevices()
		{
			// Same pattern as ParkDevices: the result is true only if every initialized unit
			// unparks, and it is also true when there are none.
			var retVal = true;

			foreach (var unit in MeasurementUnits.OfType<ISpectralMeasurementUnit>().Where(m => m.IsInitialized))
			{
				retVal &= unit.UnparkDevices();
			}

			return retVal;
		}

		/// <inheritdoc />
		public bool IsParkingSupported => MeasurementUnits.OfType<ISpectralMeasurementUnit>().Any(smu => smu.IsParkingSupported);

		/// <inheritdoc />
		public virtual bool IsParked => MeasurementUnits.OfType<ISpectralMeasurementUnit>().Where(m => m.IsInitialized).All(x => x.IsParked);

		/// <inheritdoc />
		public virtual ComposableActionResult LoadModuleCompensationsFromDirectoryHelper(string directoryPath)
		{
			// Records the state before the call so the device is de-initialized afterwards only if
			// this method initialized it.
			var isInitialized = IsInitialized;

			if (!isInitialized)
			{
				Init();
			}

			// Order of attempts per file: TryLoadCertificate tries these types in sequence, and
			// the first one ImportCompensation accepts wins.
			var compensationTypes = new[] { "DirectedStraylight", "3S", "SpectralSensitivity" };
			var searchPattern = "*.dat";
			var wasSuccess = TryLoadCertificate(compensationTypes, directoryPath, searchPattern);
			// Searches the chosen folder and its direct subfolders only, not deeper levels. A
			// single successful file anywhere makes the whole action report success.
			foreach (var subPath in System.IO.Directory.GetDirectories(directoryPath))

			{
				if (TryLoadCertificate(compensationTypes, subPath, searchPattern))
				{
					wasSuccess = true;
				}
			}


			if (!isInitialized)
			{
				DeInit();
			}

			// The final true is passed along with the captions; the success text asks the user to
			// save, because imported data changes the configuration.
			return new ComposableActionResult(
				wasSuccess,
				wasSuccess ? "GalmeDor.ImportSettingsDialog.ImportSuccessfulDialogCaption".Localize() : "GalmeDor.ImportSettingsDialog.ImportFailedDialogCaption".Localize(),
				wasSuccess ? "Please save the changed configuration permanently".Localize() : "No matching module compensations found".Localize(),
				true);
		}

		/// <summary>
		/// Offers each matching file to ImportCompensation once per compensation type, stopping at
		/// the first type that does not throw. Every exception counts as "not this type", so
		/// failures stay silent. It returns true if at least one file was imported. A null
		/// searchPattern matches all files.
		/// </summary>
		private bool TryLoadCertificate(System.Collections.Generic.IEnumerable<string> compensationTypes, string directoryPath, string searchPattern)
		{
			var retVal = false;
			var compensationTypesList = compensationTypes.ToList();
			foreach (var file in System.IO.Directory.GetFiles(directoryPath, searchPattern ?? "*"))
			{
				foreach (var compensationType in compensationTypesList)
				{
					try
					{
						// A null delegate is passed; that is enough for module compensation types,
						// because only the device-profile path uses it.
						ImportCompensation(compensationType, file, null);
						retVal = true;
						break;
					}
					// ReSharper disable once UncatchableException
					catch (Exception)
					{
						// ignored
					}
				}
			}

			return retVal;
		}

		[ComposableAction("ClearDeviceSpecificData", "Remove device specific settings", "Remove device specific settings", IsServiceModeOnly = false)]
		public ComposableActionResult ClearDeviceSpecificDataAction()
		{
			// Always reports success; RemoveHardwareSpecificData does not signal failure back to
			// this action.
			RemoveHardwareSpecificData();
			return new ComposableActionResult(true);
		}

		/// <inheritdoc />
		public override void RemoveHardwareSpecificData()
		{
			// The device serial is cleared first; then every descendant that implements
			// IRemoveHardwareSpecificData clears its own data, found recursively under each direct
			// child.
			DeviceSerial = string.Empty;
			foreach (var component in GetChildComponents())
			{
				component.FindChildComponentsOfTypeRecursive<IRemoveHardwareSpecificData>().ForEach(x => x.RemoveHardwareSpecificData());
			}
		}

		/// <inheritdoc />
		public override void RenameComposite(string name)
		{
			// The base rename runs first; everything below overwrites child names derived from the
			// same name.
			base.RenameComposite(name);

			if (MeasurementUnits == null)
			{
				return;
			}

			// create unique names for measurement units
			var measUnits = MeasurementUnits.OfType<ISpectralMeasurementUnit>().ToList();
			// Units get " 1", " 2", … only when there are several spectral units; a single unit
			// takes the device name unchanged.
			var idx = 1;
			foreach (var unit in measUnits)
			{
				var subname = measUnits.Count > 1 ? $"{name} {idx++}" : name;
				unit.Name = subname;

				// Triple-beam units keep their result channel names; every other unit uses the
				// unit name for both reflection and transmission channels.
				if (!unit.IsTripleBeam())
				{
					unit.ReflectionResultChannelName = subname;
					unit.TransmissionResultChannelName = subname;
				}

				if (unit.SpectrumSources != null)
				{
					RenameSsAndModule(subname, unit);
				}
			}

			// A single channel takes the plain device name; several get numbered suffixes starting
			// at 1; none leaves nothing to rename.
			if (DigitalInputChannels.Count == 1)
			{
				DigitalInputChannels[0].Name = name;
			}
			else
			{
				for (var i = 0; i < DigitalInputChannels.Count; i++)
				{
					DigitalInputChannels[i].Name = $"{name} DigitalIn {i + 1}";
				}
			}

			if (DigitalOutputChannels.Count == 1)
			{
				DigitalOutputChannels[0].Name = name;
			}
			else
			{
				for (var i = 0; i < DigitalOutputChannels.Count; i++)
				{
					DigitalOutputChannels[i].Name = $"{name} DigitalOut {i + 1}";
				}
			}

			// Frames and hardware interfaces are renamed only when there are more than one; a
			// single one keeps its current name.
			var frames = GetChildComponents().Where(x => x.ComposableKind == ComposableKind.SpectrometerFrame).ToArray();
			if (frames.Length > 1)
			{
				for (int i = 0; i < frames.Length; i++)
				{
					frames[i].Name = $"SF {name} {i + 1}";
				}
			}

			var his = GetChildComponents().Where(x => x.ComposableKind == ComposableKind.HardwareInterface).ToArray();
			if (his.Length > 1)
			{
				for (int i = 0; i < his.Length; i++)
				{
					his[i].Name = $"HI {name} {i + 1}";
				}
			}
		}

		/// <inheritdoc />
		public ISpectralMeasurementUnit GetSpectralUnit(int index = 0)
		{
			// Returns null when the collection is missing, the index is past the end, or the unit
			// at that index is not a spectral unit.
			if (MeasurementUnits == null || index >= MeasurementUnits.Count)
			{
				return null;
			}

			return MeasurementUnits[index] as ISpectralMeasurementUnit;
		}

		/// <inheritdoc />
		protected ISpectrumSource GetSpectrumSource(int indexSs, int indexUnit = 0)
		{
			var unit = GetSpectralUnit(indexUnit);

			// Null on a missing unit, missing sources or an index past the end, so callers can
			// probe indices upward until null.
			if (unit?.SpectrumSources == null || unit.SpectrumSources.Count <= indexSs)
			{
				return null;
			}

			return unit.SpectrumSources[indexSs];
		}

		/// <inheritdoc />
		protected ISpectrumSource GetSpectrumSource(int indexSs, ISpectralMeasurementUnit unit)
		{
			if (unit?.SpectrumSources == null || unit.SpectrumSources.Count <= indexSs)
			{
				return null;
			}

			return unit.SpectrumSources[indexSs];
		}

		/// <inheritdoc />
		protected ISpectrumSource GetSpectrumSource(SpectralMeasurementChannelType spectralType, SpectralRange rangeType, bool exactRangeType = false, int indexUnit = 0)
		{
			var spectralUnit = GetSpectralUnit(indexUnit);
			// Matching by type and range is handed to the unit's own GetSpectrumSource; a missing
			// unit gives null.
			return spectralUnit == null ? null : spectralUnit.GetSpectrumSource(spectralType, rangeType, exactRangeType);
		}

		/// <inheritdoc />
		public ISpectralModule GetModule(int indexSs, int indexUnit = 0)
		{
			// GetModule returns null whenever the spectrum source can't be found.
			return GetSpectrumSource(indexSs, indexUnit)?.Module;
		}

		/// <inheritdoc />
		public ISpectralModule GetModule(int indexSs, ISpectralMeasurementUnit unit)
		{
			return GetSpectrumSource(indexSs, unit)?.Module;
		}

		/// <summary>
		/// itemIndex counts lamps across all spectrum sources of the unit in source order. For
		/// example, with two lamps in source 0 and one in source 1, index 2 gives source 1's lamp
		/// 0: i takes 0 and 1 in source 0, then equals 2 at j = 0 of source 1. The loop ends with
		/// null once GetSpectrumSource runs out of sources.
		/// </summary>
		protected ISpectralContinuousLampControl GetContinousLamp(int itemIndex = 0, int indexUnit = 0)
		{
			ISpectralContinuousLampControl lamp = null;
			var i = 0;
			var indexSs = 0;

			do
			{
				var ssource = GetSpectrumSource(indexSs++, indexUnit);
				if (ssource == null)
				{
					break;
				}

				if (ssource.ContinuousLamps != null)
				{
					for (var j = 0; j < ssource.ContinuousLamps.Count; j++)
					{
						if (itemIndex == i)
						{
							lamp = ssource.ContinuousLamps[j];
							// This break leaves only the inner for loop; the non-null lamp then
							// ends the outer do-while.
							break;
						}

						i++;
					}
				}
			}
			while (lamp == null);

			return lamp;
		}

		/// <summary>
		/// Same flattened lamp indexing as the overload above, but over a unit passed by the caller
		/// instead of one looked up by index.
		/// </summary>
		protected ISpectralContinuousLampControl GetContinousLamp(int itemIndex, ISpectralMeasurementUnit unit)
		{
			ISpectralContinuousLampControl lamp = null;
			var i = 0;
			var indexSs = 0;

			do
			{
				var ssource = GetSpectrumSource(indexSs++, unit);
				if (ssource == null)
				{
					break;
				}

				if (ssource.ContinuousLamps != null)
				{
					for (var j = 0; j < ssource.ContinuousLamps.Count; j++)
					{
						if (itemIndex == i)
						{
							lamp = ssource.ContinuousLamps[j];
							break;
						}

						i++;
					}
				}
			}
			while (lamp == null);

			return lamp;
		}

		/// <summary>
		/// Flash-lamp counterpart of GetContinousLamp, using the same flattened index across
		/// spectrum sources.
		/// </summary>
		protected ISpectralFlashLampControl GetFlashLamp(int itemIndex = 0, int indexUnit = 0)
		{
			ISpectralFlashLampControl lamp = null;
			var i = 0;
			var indexSs = 0;

			do
			{
				var ssource = GetSpectrumSource(indexSs++, indexUnit);
				if (ssource == null)
				{
					break;
				}

				if (ssource.FlashLamps != null)
				{
					for (var j = 0; j < ssource.FlashLamps.Count; j++)
					{
						if (itemIndex == i)
						{
							lamp = ssource.FlashLamps[j];
							break;
						}

						i++;
					}
				}
			}
			while (lamp == null);

			return lamp;
		}

		/// <summary>
		/// Null for a missing collection or an index past the end.
		/// </summary>
		protected IDigitalInputChannel GetDigin(int index)
		{
			if (DigitalInputChannels == null || index >= DigitalInputChannels.Count)
			{
				return null;
			}

			return DigitalInputChannels[index];
		}

		protected IDigitalOutputChannel GetDigout(int index)
		{
			if (DigitalOutputChannels == null || index >= DigitalOutputChannels.Count)
			{
				return null;
			}

			return DigitalOutputChannels[index];
		}

		/// <summary>
		/// Multiplexer counterpart of the lamp lookups, using the same flattened index across
		/// spectrum sources.
		/// </summary>
		protected ISpectralMultiplexerControl GetMultiplexer(int itemIndex = 0, int indexUnit = 0)
		{
			ISpectralMultiplexerControl lamp = null;
			var i = 0;
			var indexSs = 0;

			do
			{
				var ssource = GetSpectrumSource(indexSs++, indexUnit);
				if (ssource == null)
				{
					break;
				}

				if (ssource.Multiplexers != null)
				{
					for (var j = 0; j < ssource.Multiplexers.Count; j++)
					{
						if (itemIndex == i)
						{
							lamp = ssource.Multiplexers[j];
							break;
						}

						i++;
					}
				}
			}
			while (lamp == null);

			return lamp;

		}

		/// <inheritdoc />
		public ISpectralModule GetModule(SpectralMeasurementChannelType spectralType, SpectralRange rangeType, bool exactRangeType = false, int indexUnit = 0)
		{
			return GetSpectrumSource(spectralType, rangeType, exactRangeType, indexUnit)?.Module;
		}

		/// <summary>
		/// The module of the first spectrum source of the given type in the first unit, whatever its spectral range.
		/// </summary>
		public ISpectralModule GetModule(SpectralMeasurementChannelType spectralType)
		{
			// UNKNOWN is passed with exactRangeType left false, which the unit's own
			// GetSpectrumSource receives as the range criterion.
			return GetModule(spectralType, SpectralRange.UNKNOWN);
		}

		/// <summary>
		/// Finds the first composable property whose name contains "LampHwType" and checks whether
		/// its type name contains T's name. A null lamp or a lamp without that property gives
		/// false.
		/// </summary>
		private static bool IsLampeOfType<T>(IComposable lamp) => (lamp?.ComposableProperties.FirstOrDefault(p => p.Name.Contains("LampHwType"))?.PropertyType.Name ?? string.Empty).Contains(typeof(T).Name);

		/// <summary>
		/// Reads the lamp's LampHwType property as T when its type name matches, and otherwise
		/// returns fallback, including when lamp is null.
		/// </summary>
		private static T GetLampType<T>(IComposable lamp, T fallback)
		{
			var lampProp = lamp?.ComposableProperties.FirstOrDefault(p => p.Name.Contains("LampHwType"));
			if ((lampProp?.PropertyType.Name ?? string.Empty).Contains(typeof(T).Name))
			{
				return (T)lampProp.GetValue();
			}

			return fallback;
		}

		/// <summary>
		/// Writes value only when the lamp has a LampHwType property whose type name matches T;
		/// otherwise it does nothing.
		/// </summary>
		private static void SetLampType<T>(IComposable lamp, T value)
		{
			var lampProp = lamp?.ComposableProperties.FirstOrDefault(p => p.Name.Contains("LampHwType"));
			if ((lampProp?.PropertyType.Name ?? string.Empty).Contains(typeof(T).Name))
			{
				lampProp.SetValue(value);
			}
		}

		/// <inheritdoc />
		public override bool RefreshConfigurationProperties()
		{

			var compositeProperties = ((IComposable)this).ComposableProperties;
			var unit = GetSpectralUnit();
			// Lamp type settings are shown only for the first unit when it interpolates result
			// wavelengths with auto-detection turned on.
			var showInterpolation = unit is IInterpolationSettings && ((IInterpolationSettings)unit).UseInterpolatedResultWavelengths && ((IInterpolationSettings)unit).InterpolatedWaveAutoDetect;

			if (DriverComposableFactory.IsOfr104Mu(unit))
			{
				showInterpolation = false;
			}

            // The first continuous lamp is preferred, with the first flash lamp as fallback. The
            // cast gives both operands of ?? a common type.
            var firstLamp = (ILampControl)GetContinousLamp(0) ?? GetFlashLamp(0);
            var isEma620 = IsLampeOfType<SpectralContinuousLampBase.LampTypeContinousCLH711>(firstLamp);
			var showLampHwTypeCen = IsLampeOfType<SpectralContinuousLampBase.LampTypeContinousCen>(firstLamp);
			// The Cen setting is also hidden when the lamp's property type matches the CLH711
			// type.
			compositeProperties.ShowConfigurationProperty("LampHwTypeCen", showInterpolation && showLampHwTypeCen && !isEma620);

			var showLampHwType600 = IsLampeOfType<SpectralContinuousLampBase.LampTypeContinous600>(firstLamp);
			compositeProperties.ShowConfigurationProperty("LampHwType600", showInterpolation && showLampHwType600);

			var showLampHwTypeGarmerio = IsLampeOfType<SpectralContinuousLampBase.LampTypeContinousGarmerio>(firstLamp);
			compositeProperties.ShowConfigurationProperty("LampHwTypeGarmerio", showInterpolation && showLampHwTypeGarmerio);

			var showLampHwTypeManual = IsLampeOfType<SpectralContinuousLampBase.LampTypeContinousManual>(firstLamp);
			compositeProperties.ShowConfigurationProperty("LampHwTypeManual", showInterpolation && showLampHwTypeManual);

			var showLampHwTypeFlash600 = IsLampeOfType<SpectralFlashLampBase.LampTypeFlash600>(firstLamp);
			compositeProperties.ShowConfigurationProperty("LampHwTypeFlash600", showInterpolation && showLampHwTypeFlash600);

			// These three switching settings are hidden for Flash600 lamps whether or not
			// interpolation applies.
			compositeProperties.ShowConfigurationProperty("DefaultMeasuringBeamState", !showLampHwTypeFlash600);
			compositeProperties.ShowConfigurationProperty("DeviceSwitchingOffTimeMs", !showLampHwTypeFlash600);
			compositeProperties.ShowConfigurationProperty("DeviceSwitchingTimeMs", !showLampHwTypeFlash600);
			var baseResult = base.RefreshConfigurationProperties();

			// A pending refresh request makes this call report true once and then clears the flag.
			if (_refreshRequired == true)
			{
				_refreshRequired = false;
				baseResult = true;
			}

			return baseResult;
		}

		/// <inheritdoc />
		public override void CopyCompensations(IDevice src, bool ignoreComposableType)
		{
			// Checks run in this order: source kind, unit count, composable type
			// (case-insensitive, skipped when ignoreComposableType is set), then initialization.
			// Each failure throws before anything is copied.
			var instSrc = src as SpectrometerDeviceBase;

			if (!(src is SpectrometerDeviceBase))
			{
				throw new NotSupportedException(string.Format("'{0}' is not a spectrometer device".Localize(), src.ComposableType));
			}

			var dst = this;

			if (instSrc.MeasurementUnits.Count != MeasurementUnits.Count)
			{
				throw new ComposableException(string.Format("Number of measurement units does not fit for device '{0}'".Localize(), dst.ComposableType));
			}

			if (!ignoreComposableType && string.Compare(src.ComposableType, dst.ComposableType, true) != 0)
			{
				throw new ComposableException(string.Format("Import device must be a '{0}' instead of a '{1}'".Localize(),
					dst.ComposableType, src.ComposableType));
			}

			if (!IsInitialized)
			{
				throw new NotInitializedException(UniqueID, dst.ComposableType, Name);
			}

			// Compensations, then references, then certificates are copied from the source into
			// this device.
			CopyCompensationsOnly(instSrc, this);
			CopyReferencesOnly(instSrc, this);
			CopyCertificatesOnly(instSrc, this);
		}

		/// <summary>
		/// Without a file, the device's stored profile bytes are written to a temporary file,
		/// parsed, and the temp file is deleted in the finally block even when parsing throws. With
		/// a file, that file is parsed directly. Either way only the first device found is
		/// returned; an empty result throws a ComposableException for the stored profile and an
		/// OmcCmdlineException for a file.
		/// </summary>
		protected ISpectrometerDevice GetSourceForDeviceProfileImport(string file, GetSpectrometerDevices getSpectrometerDevices)
		{

			System.Collections.Generic.IList<ISpectrometerDevice> devices;
			if (string.IsNullOrEmpty(file))
			{
				if (!NamedByteData.HasData(DeviceProfile))
				{
					throw new ComposableException("No usable device profile information available on device " + Name);
				}

				var tmpfile = DeviceProfile.SaveToTempDir();
				try
				{
					devices = getSpectrometerDevices(tmpfile, false, out _);
					if (devices.Count == 0)
					{
						throw new ComposableException("No usable device profile information available on device " + Name);
					}
				}
				finally
				{
					CalrefenFile.Delete(tmpfile);
				}
			}
			else
			{
				devices = getSpectrometerDevices(file, false, out _);
				if (devices.Count == 0)
				{
					throw new OmcCmdlineException("No usable device available in " + file, OmcCmdlineErrors.NoDevices);
				}
			}

			return devices[0];
		}

		/// <inheritdoc />
		public virtual void ImportCompensation(string type, string file, GetSpectrometerDevices getSpectrometerDevices)
		{
			/*
			 * Import a device compensations file. Available compensations:
			 * - GalmeDor
			 *   - DeviceProfile - Device profile with module compensations and digital calibration
			 * - DeviceCalibration
			 *   - FactoryConfiguration - Device profile for factory configuration restore (special type for F20/F30)
			 *   - 3S - Module compensation
			 *   - SpectralSensitivity - Module compensation
			 *   - DirectedStraylight - Module compensation
			 *   - MaxRefCert - Certificate file
			 *   - MinRefCert - Certificate file
			 *   - Rfb - Certificate file
			 */

			// Import as device profile file
			if (string.Compare(type, "DeviceProfile", true) == 0 || string.Compare(type, "FactoryConfiguration", true) == 0)
			{
				// The profile path needs an initialized device and the delegate. CopyCompensations
				// is called with ignoreComposableType set, so a profile from another device type
				// is accepted as long as the unit count matches.
				if (!IsInitialized)
				{
					throw new NotInitializedException(UniqueID, "", Name);
				}
				var sourceDevice = GetSourceForDeviceProfileImport(file, getSpectrometerDevices);
				CopyCompensations(sourceDevice, true);
				return;
			}

			// Import as certificate file
			if (string.Compare(type, "MaxRefCert", true) == 0 ||
				string.Compare(type, "MinRefCert", true) == 0 ||
				string.Compare(type, "Rfb", true) == 0)
			{
				// Certificate import does not require initialization.
				if (string.IsNullOrEmpty(file))
				{
					throw new System.IO.FileNotFoundException("File name not specified");
				}

				// If SpectralUnit is not a reflection unit, the file is not loaded and the method
				// returns without error.
				if (SpectralUnit is IReflectionMeasurementUnit refUnit)
				{
					var cert = NamedByteData.Load(file, false);
					if (string.Compare(type, "MaxRefCert", true) == 0)
					{
						refUnit.MaximumCertificateData = cert;
					}
					else if (string.Compare(type, "MinRefCert", true) == 0)
					{
						refUnit.MinimumCertificateData = cert;
					}
					else if (string.Compare(type, "Rfb", true) == 0)
					{
						refUnit.RfbCertificateData = cert;
					}
				}

				return;
			}
			
			// Import as module compensation file
			if (!IsInitialized)
			{
				throw new NotInitializedException(UniqueID, "", Name);
			}

			if (string.IsNullOrEmpty(file))
			{
				throw new System.IO.FileNotFoundException("File name not specified");
			}

			// The file is loaded once and the same data is offered to each module in turn.
			var compensation = NamedByteData.Load(file, false);
			var indexModuleStart = 0;
			var fileProcessed = false;
			ISpectralModule module;
			// Holds modules already tried, so a module shared by several spectrum sources is
			// checked only once.
			var knownSerials = new System.Collections.Generic.List<ISpectralModule>();

			// Walks the modules of unit 0 by spectrum-source index until GetModule returns null or
			// one module accepts the file.
			while ((module = GetModule(indexModuleStart++)) != null && !fileProcessed)
			{
				if (!knownSerials.Contains(module))
				{
					knownSerials.Add(module);
					var smodule = module as SpectralModuleBase;
					// The check methods compare the file against this module's serial, wavelength
					// array, ADC maximum, order and, for SpectralModuleBase, its check
					// wavelengths. A mismatch throws and moves on to the next module.
					var compensationInfo = new ModuleCompensationInfo(module.ModuleSerial, module.WavelengthArray, module.AdcMax, module.ReversedOrder, smodule?.CheckWavelengthOrig, smodule?.CheckWavelengthCurrent);
					try
					{
						if (string.Compare(type, "3S", true) == 0)
						{
							compensationInfo.CheckGeneralCompensation(compensation, false, true);
							module.CompensationInfoData = compensation;
						}
						else if (string.Compare(type, "DirectedStraylight", true) == 0)
						{
							compensationInfo.CheckMatrixCompensation(compensation, false);
							module.CompensationMatrixData = compensation;
						}
						else if (string.Compare(type, "SpectralSensitivity", true) == 0)
						{
							compensationInfo.CheckSpectralSensitivityCompensation(compensation, false);
							module.SpectralSensitivityInfoData = compensation;
						}
						else
						{
							// This throw lands in the catch below like a mismatch, so an unknown
							// type ends in the "does not fit" exception after all modules have
							// been tried.
							throw new DataServiceException(UniqueID, "Unknown compensation type '" + type + "'", Name);
						}

						fileProcessed = true;
					}
					// ReSharper disable once UncatchableException
					catch (Exception)
					{
						// Module compensation file dont't match this module
					}
				}
			}

			// No module accepted the file. TryLoadCertificate relies on this exception to move on
			// to the next compensation type.
			if (!fileProcessed)
			{
				throw new OmcCmdlineException(UniqueID, "File '" + file + "' does not fit any available module.", Name, OmcCmdlineErrors.NoMatchingModule);
			}
		}
	}
}
