namespace CALREFEN.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using CALREFEN.Common;
	using CALREFEN.Common.Constants;
	using CALREFEN.Common.Data;
	using CALREFEN.Common.Devices.Data;
	using CALREFEN.Common.Extensions;
	using CALREFEN.Common.IO;
	using CALREFEN.Composables;
	using CALREFEN.Composables.Data;
	using CALREFEN.Driver;
	using CALREFEN.Driver.Core;
	using CALREFEN.Driver.Data;
	using CALREFEN.Driver.MeasurementUnits;
	using CALREFEN.Driver.Spectrometer;
	using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
	using CALREFEN.Driver.Spectrometer.Simulation;

	/// <summary>
	/// Extension methods for <see cref="ISpectralMeasurementUnit"/>
	/// </summary>
	public static class SpectralMeasurementUnitExtensions
	{
		/// <summary>
		/// Sets integration time and average for all spectrum sources.
		/// Can handle null values as argument. Either argument can be null.
		/// </summary>
		/// <param name="spectralMeasurementUnit"><see cref="ISpectralMeasurementUnit"/></param>
		/// <param name="integrationTime">Integration time in ms</param>
		/// <param name="average">Number of average</param>
		/// <param name="makePersistent">If true spectrums sources are also setup to remember integration time and average. If false just set the current integration time and average.</param>
		public static void SetIntegrationTimeAndAverage(this ISpectralMeasurementUnit spectralMeasurementUnit, double? integrationTime, uint? average, bool makePersistent = true)
		{
			// Each spectrum source receives the same values; a null argument leaves that setting
			// unchanged on every source.
			foreach (var spectrumSource in spectralMeasurementUnit.SpectrumSources)
			{
				if (integrationTime.HasValue)
				{
					// in case of non step widths IntegrationTimeMs will throw an Exception.
					// Anyway this makes sense. If no step width is provided setting the integration time is not possible,
					// because the stepwidth would be crucial for setting the integration time.
					spectrumSource.IntegrationTimeMs = integrationTime.Value;
				}

				if (average.HasValue)
				{
					spectrumSource.Average = average.Value;
				}
			}

			// The persistent sample values are written after all current values were set, so an
			// exception from a missing step width stops the call before anything is persisted.
			if (makePersistent)
			{
				if (average.HasValue)
					spectralMeasurementUnit.SpectrumSources.ForEach(ss => ss.SampleMeasurementAverage = average.Value);
				if (integrationTime.HasValue)
					spectralMeasurementUnit.SpectrumSources.ForEach(ss => ss.SampleMeasurementModuleIntegrationTimeMs = integrationTime.Value);
			}
		}

		/// <summary>
		/// Detects ARMOR
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if ARMOR. False if not.</returns>
		public static bool IsArmor(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// An empty multiplexer list does not count, so a source without multiplexers makes the
			// unit not an ARMOR. A unit without any spectrum sources counts as one, because All is
			// true on an empty set.
			return spectralMeasurementUnit.SpectrumSources.All(x => x.Multiplexers.Any() && x.Multiplexers.All(y => y is Armor));
		}

		/// <summary>
		/// Detects OFR-A10
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if OFR-A10. False if not.</returns>
		public static bool IsOfrA10(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			return spectralMeasurementUnit is IOfrA10;
		}

		/// <summary>
		/// Detects all single beam transmission devices
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if a transmission device. False if not.</returns>
		public static bool IsSingleBeamTransmission(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// A unit without spectrum sources also counts as single beam transmission here,
			// because All on an empty set is true.
			return spectralMeasurementUnit.SpectrumSources.All(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission);
		}

		/// <summary>
		/// Detects all single beam emission devices
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		public static bool IsSingleBeamEmission(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			return spectralMeasurementUnit.SpectrumSources.All(ss => ss.SpectralType == SpectralMeasurementChannelType.Emission);
		}

		/// <summary>
		/// Detects all single beam reflection devices (deprecated !)
		/// In case of single beam with switchable measuring beam return true
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if a reflection device. False if not.</returns>
		public static bool IsSingleBeamReflectionWithSwitchableMeasuringBeam(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// not all SpectrumSources are single beam
			if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType != SpectralMeasurementChannelType.Reflection))
				return false;

			// units with automatic dark reference read the dark ref themselves
			if (spectralMeasurementUnit.AutoDarkReference == true)
				return true;

			// No lamps switchable
			foreach (var spectrumSource in spectralMeasurementUnit.SpectrumSources)
			{
				// A single lamp that cannot be switched is enough to rule out a switchable
				// measuring beam.
				if (spectrumSource.ContinuousLamps.Any(ll => !ll.LampIsSwitchable))
					return false;
			}

			// if some lamps are "measuring and dark reference" single beam
			foreach (var spectrumSource in spectralMeasurementUnit.SpectrumSources)
			{
				// check if measuring beam is switchable
				if (spectrumSource.OperationBehaviourMapping.LampSettings.Any(ls => ls.MeasuringBeamOpen(SpectralOperationBehavior.MeasurementAndDarkReference)))
					return false;
			}

			// Reached only when every lamp is switchable and no lamp setting keeps the measuring
			// beam open during a combined measurement and dark reference.
			return true;
		}

		/// <summary>
		/// Detects all single beam reflection devices
		/// In case of single beam without switchable measuring beam return true (PG-311)
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if a reflection device. False if not.</returns>
		public static bool IsSingleBeamReflectionWithNonSwitchableMeasuringBeam(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// not all SpectrumSources are single beam
			if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType != SpectralMeasurementChannelType.Reflection))
				return false;

			// measuring beam is switchable
			if (spectralMeasurementUnit.IsSingleBeamReflectionWithSwitchableMeasuringBeam())
				return false;

			// This is the exact complement of the switchable check among units whose sources are
			// all reflection sample sources.
			return true;
		}

		/// <summary>
		/// Detects all double beam transmission devices
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if a transmission device. False if not.</returns>
		public static bool IsDoubleBeamTransmission(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// no single beam device
			if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
				return false;

			// Parallel double beam requires that no source has a multiplexer; sequential units are
			// handled by the sequential variants.
			if (!spectralMeasurementUnit.IsSequential())
			{
				// in case of double beam all spectrum sources must have a reference
				// reference measurment is not present in case of CLD 5xx
				if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
				{
					return spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass);
				}
			}

			return false;
		}

		/// <summary>
		/// Detects all double beam reflection devices
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if a reflection device. False if not.</returns>
		public static bool IsDoubleBeamReflection(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// no single beam device
			if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
				return false;

			if (!spectralMeasurementUnit.IsSequential())
			{
				// in case of double beam all spectrum sources must have a reference
				// reference measurment is not present in case of CLD 5xx
				if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
				{
					// A reflection double beam also counts its reference as Bypass,
					// which is the only reference channel type.
					return spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass);
				}
			}

			return false;
		}

		/// <summary>
		/// Detects all sequential double beam reflection devices
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if a sequential double beam reflection device. False if not.</returns>
		public static bool IsSequentialDoubleBeamReflection(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// no single beam device
			if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
				return false;

			if (spectralMeasurementUnit.IsSequential())
			{
				// in case of double beam all spectrum sources must have a reference
				// reference measurment is not present in case of CLD 5xx
				if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
				{
					return spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass);
				}
			}

			return false;
		}

		/// <summary>
		/// Detects all sequential double beam transmission devices
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if a sequential double beam transmission device. False if not.</returns>
		public static bool IsSequentialDoubleBeamTransmission(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// no reflection (sample) device
			if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
				return false;

			if (spectralMeasurementUnit.IsSequential())
			{
				// in case of double beam all spectrum sources must have a reference
				// reference measurment is not present in case of CLD 5xx
				if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
				{
					return spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass);
				}
			}

			return false;
		}

		/// <summary>
		/// Detects triple beam device
		/// </summary>
		/// <param name="spectralMeasurementUnit">Unit</param>
		/// <returns>True if triple beam device. False if not.</returns>
		public static bool IsTripleBeam(this ISpectralMeasurementUnit spectralMeasurementUnit)
		{
			// Triple beam needs all three channel types at once: reflection sample, transmission
			// sample and reference.
			if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection))
			{
				if (spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission))
				{
					return spectralMeasurementUnit.SpectrumSources.Any(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass);
				}
			}

			return false;
		}

		/// <summary>
		/// Detects device that measure transmission
		/// </summary>
		/// <param name="unit">Unit</param>
		/// <returns>True if transmission device. False if not.</returns>
		public static bool IsTransmission(this ISpectralMeasurementUnit unit)
		{
			return unit.SpectrumSources.Any(x => x.SpectralType == SpectralMeasurementChannelType.Transmission);
		}

		/// <summary>
		/// Detects device that measure transmission only.
		/// Internal additional measuring channels don't count
		/// </summary>
		/// <param name="unit">Unit</param>
		/// <returns>True if transmission and no reflectance device. False if not.</returns>
		public static bool IsTransmissionOnly(this ISpectralMeasurementUnit unit)
		{
			if (unit.IsTransmission())
			{
				// A Bypass source does not break transmission only, since
				// it belongs to the transmission measurement.
				return unit.SpectrumSources.All(x => x.SpectralType == SpectralMeasurementChannelType.Transmission || x.SpectralType == SpectralMeasurementChannelType.Bypass);
			}

			return false;
		}

		/// <summary>
		/// Detects device that measure reflection
		/// </summary>
		/// <param name="unit">Unit</param>
		/// <returns>True if reflection device. False if not.</returns>
		public static bool IsReflection(this ISpectralMeasurementUnit unit)
		{
			return unit.SpectrumSources.Any(x => x.SpectralType == SpectralMeasurementChannelType.Reflection);
		}

		/// <summary>
		/// Detects device that measure reflection only
		/// </summary>
		/// <param name="unit">Unit</param>
		/// <returns>True if reflection device and no transmission. False if not.</returns>
		public static bool IsReflectionOnly(this ISpectralMeasurementUnit unit)
		{
			if (unit.IsReflection())
			{
				// A Bypass source is allowed here too, because it is the reference
				// for reflection double beam devices.
				return unit.SpectrumSources.All(x => x.SpectralType == SpectralMeasurementChannelType.Reflection || x.SpectralType == SpectralMeasurementChannelType.Bypass);
			}

			return false;
		}

		/// <summary>
		/// Detects if a device has a bypass (reference) channel.
		/// </summary>
		/// <param name="unit"><see cref="ISpectralMeasurementUnit"/></param>
		/// <returns>Return <c>true</c> if the unit has a bypass</returns>
		public static bool HasBypass(this ISpectralMeasurementUnit unit)
		{
			return unit.SpectrumSources.Any(x =>
				x.SpectralType == SpectralMeasurementChannelType.Bypass);
		}

		/// <summary>
		/// Detects if a device is has sequential measurement (Armor)
		/// </summary>
		/// <param name="unit"><see cref="ISpectralMeasurementUnit"/></param>
		/// <returns>Return <c>true</c> if the unit has sequential measurements</returns>
		public static bool IsSequential(this ISpectralMeasurementUnit unit)
		{
			// One multiplexed source is enough to make the whole unit sequential.
			return unit.SpectrumSources.Any(ss => ss.Multiplexers.Count > 0);
		}

		/// <summary>
		/// Detects devices that have more than one module in a sample channel.
		/// </summary>
		/// <param name="unit"><see cref="ISpectralMeasurementUnit"/></param>
		/// <returns>Return <c>true</c> if the unit has multiple sample modules of one type</returns>
		public static bool HasMultiModuleSampleChannel(this ISpectralMeasurementUnit unit)
		{
			// Counts are checked per sample type, so one transmission and one reflection module
			// together do not count as multi module.
			if (unit.SpectrumSources.Count(ss => ss.SpectralType == SpectralMeasurementChannelType.Transmission) > 1)
			{
				return true;
			}

			if (unit.SpectrumSources.Count(ss => ss.SpectralType == SpectralMeasurementChannelType.Reflection) > 1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Set spectral channel to not measure in the operation behaviour mapping of the specified unit
		/// </summary>
		/// <param name="unit"><see cref="ISpectralMeasurementUnit"/></param>
		/// <param name="operationBehaviour"><see cref="SpectralOperationBehavior"/></param>
		/// <param name="spectralType"><see cref="SpectralMeasurementChannelType"/></param>
		/// <param name="set">If true set spectral channel to not measure</param>
		public static void BehaviourMappingSetDontMeasure(this ISpectralMeasurementUnit unit, SpectralOperationBehavior operationBehaviour, SpectralMeasurementChannelType spectralType, bool set)
		{
			foreach (var ss in unit.SpectrumSources.Where(x => x.SpectralType == spectralType))
			{
				ss.OperationBehaviourMapping.SpectrumSourceSettings.DontMeasure(operationBehaviour, set);
			}
		}

		/// <summary>
		/// Retrieves the spectrometer hardware implementation of the <paramref name="smu"/> by using the device profile stored on the hardware
		/// </summary>
		/// <param name="smu">the spectral measurement unit to read the configuration from</param>
		/// <param name="profileName">optional the name of a profile to return</param>
		/// <param name="supportsProfiles">Indicates whether the hardware object supports profiles (ProfiledDevice)</param>
		/// <param name="fallbackConfig">Configuration used if no device profile is stored on the hardware</param>
		/// <returns>returns a spectrometer instance, if failed null</returns>
		public static ISpectrometerDevice GetDeviceFromConfigStoredOnHardware(this ISpectralMeasurementUnit smu, string profileName, out bool supportsProfiles,
			NamedByteData fallbackConfig = null)
		{
			// The profile on the hardware always wins; the fallback is used only when the hardware
			// returns none.
			var profile = SpectralMeasurementUnitExtensions.GetDeviceProfileOnHardware(smu) ?? fallbackConfig;
			return SpectralMeasurementUnitExtensions.GetDeviceFromDeviceProfile(profile, profileName, out supportsProfiles);
		}

		/// <summary>
		/// Read device profile from hardware
		/// </summary>
		/// <param name="smu">the spectral measurement unit to read the configuration from</param>
		/// <returns>the NamedByteDataColleciton or null of not found</returns>
		public static NamedByteData GetDeviceProfileOnHardware(this IComposable smu)
		{
			var specFrames = new List<SpectralFrameBase>();
			ComposableBase.GetConnectedChildObjectsOfType<SpectralFrameBase, SpectralFrameBase>(smu, specFrames);

			// Only the first connected spectral frame is examined; frames of other types yield
			// null.
			SpectralFrameBase frame = specFrames.FirstOrDefault();

			CenSpectrometerFrame cenFrame;
			SimSpectrometerFrame simFrame;

			if ((cenFrame = frame as CenSpectrometerFrame) != null)
			{
				return cenFrame.DeviceProfile;
			}
			else if ((simFrame = frame as SimSpectrometerFrame) != null)
			{
				return simFrame.DeviceProfile;
			}

			return null;
		}

		/// <summary>
		/// Search device inside collection of devices for the spectrometer
		/// If multiple spectrometers are contained only one is returned.
		/// It currently prefers devices which support profiles
		/// </summary>
		/// <param name="profile">Noamed data collection of opx file</param>
		/// <param name="profileName">optional the name of a profile to return</param>
		/// <param name="supportsProfiles">Indicates whether the hardware object supports profiles (ProfiledDevice)</param>
		/// <returns>Collection of <see cref="ISpectrometerDevice"/></returns>
		public static ISpectrometerDevice GetDeviceFromDeviceProfile(this NamedByteData profile, string profileName, out bool supportsProfiles)
		{
			supportsProfiles = false;
			// Without profile data supportsProfiles stays false and null is returned.
			if (!NamedByteData.HasData(profile))
				return null;

			// Only the first spectrometer among the loaded devices is used; other devices in the
			// profile are ignored.
			var device = SpectralMeasurementUnitExtensions.GetDevicesFromOscx(profile.GetStream(), out _)?.OfType<ISpectrometerDevice>().FirstOrDefault();

			if (device == null)
				return null;

			ProfiledDevice profiled;
			if ((profiled = device as ProfiledDevice) != null)
			{
				supportsProfiles = true;
				// With no profile name requested the profiled device itself is returned, with
				// whatever profile is active.
				if (String.IsNullOrEmpty(profileName))
					return device;

				// An unknown profile name returns null, while supportsProfiles remains true.
				if (!profiled.ActiveProfileList.Contains(profileName))
					return null;

				profiled.ActiveProfile = profileName;
				device = profiled.ActiveProfileDevice;
			}

			return device;
		}

		/// <summary>
		/// Read device configraution from osc file and create devices
		/// </summary>
		/// <param name="path">Path to osc file</param>
		/// <param name="rootComposable">Root <see cref="IComposable"/></param>
		/// <param name="createNewGuids">If true new guids are created while loading the configuration</param>
		/// <returns>Devices found in configuration</returns>
		public static IList<IDevice> GetDevicesFromOscx(this string path, out IComposable rootComposable, bool createNewGuids = true)
		{
			// A missing file raises an exception rather than returning an empty list.
			if (!CalrefenFile.Exists(path))
			{
				throw new FileNotFoundException(path);
			}

			var configurationStore = path.LoadComposableConfigurationStore(createNewGuids);
			if (configurationStore == null)
			{
				throw new ComposableBuilderException("Wrong configuration");
			}

			return GetDevicesFromStore(configurationStore, out rootComposable);
		}

		/// <summary>
		/// Read device configuraition from osc file stream and creates devices
		/// </summary>
		/// <param name="stream">Stream for the osc file</param>
		/// <param name="rootComposable">Root <see cref="IComposable"/></param>
		/// <returns>Devices found in configuration</returns>
		public static IList<IDevice> GetDevicesFromOscx(Stream stream, out IComposable rootComposable)
		{
			var configurationStore = stream.LoadComposableConfigurationStore(true);
			if (configurationStore == null)
			{
				throw new ComposableBuilderException("Wrong configuration");
			}

			return GetDevicesFromStore(configurationStore, out rootComposable);
		}

		/// <summary>
		/// Reads the device configuration from the <paramref name="configurationStore"/> and build a hirarchical objekt structure (<see cref="IComposable"/>)
		/// </summary>
		/// <param name="configurationStore">Configuration</param>
		/// <param name="rootComposable">Root <see cref="IComposable"/></param>
		/// <returns>Devices found in configuration</returns>
		private static IList<IDevice> GetDevicesFromStore(ComposableConfigurationStore configurationStore, out IComposable rootComposable)
		{
			var builder = new ComposableBuilder(configurationStore, true /* reduce children collections */);

			rootComposable = builder.Build();
			if (rootComposable == null)
			{
				throw new ComposableBuilderException("No root element in configuration");
			}

			// Devices nested below another device are skipped, so each device appears once, at its
			// top level.
			var devices = rootComposable.GetAllChildComponents().OfType<IDevice>().Where(dev => !dev.HasDeviceAsParent()).ToList();

			// When no device is at the root, the first equipment reference that has targets is
			// built as the new root and the devices are read again from it.
			if (devices?.Count == 0)
			{
				// PG-902
				// If there was no device we search for an device equipment, because IDevice does not support connection to an device.
				// In case the unit manager opens a physical MDU it will build the MDU and search for an unconnected equipment which is associated to this MDU.
				// This equipment will then be build as rootElement and we reread the devices. This is of course just a workaround, but this allows us to save every equipment as a file
				var idEquipment = rootComposable.ConfigurationProperties
					.Where(x => x.Value is ComposableConfigurationReferences)
					.Select(y => y.Value)
					.OfType<ComposableConfigurationReferences>()
					.FirstOrDefault(z => z.ComposableKind == ComposableKind.Equipment && z.References.Count > 0);

				if (idEquipment != null)
				{
					rootComposable = builder.Build(idEquipment.References.First());

					// we have to ensure that we don't find the same device twice
					devices = rootComposable.GetAllChildComponents().OfType<IDevice>().Where(dev => !dev.HasDeviceAsParent()).ToList();
				}
			}

			// PG-901
			// There might be composables with multiple parents, leave just one
			foreach (var device in devices)
			{
				// The parent list is copied first, because RemoveLink changes the collection being
				// iterated; all parent links of each returned device are removed.
				foreach(var parent in device.ParentComponents.Values.ToList())
				{
					parent.RemoveLink(device, false);
				}
			}

			return devices;
		}

		/// <summary>
		/// Resets the integration times of the specified <paramref name="unitParameters"/> and
		/// determines the integration times for the sample measurement (use manual integration times).
		/// in case of manual integration time the factor is consulted.
		/// </summary>
		/// <param name="smu">The smu.</param>
		/// <param name="ignoreChannelTypes">A spectral channel type which will not be considered for the determination of the integration times.</param>
		/// <returns>The new <see cref="SpectralUnitParameter"/></returns>
		public static SpectralUnitParameter DetermineIntegrationTimesForSampleMeasurement(
			this ISpectralMeasurementUnit smu,
			SpectralMeasurementChannelType[] ignoreChannelTypes = null)
		{
			SpectralUnitParameter unitParameters = smu.GetUnitParameter().ToSpectralUnitParameter();
			bool sequentialDoubleBeam = smu.IsSequentialDoubleBeamReflection() || smu.IsSequentialDoubleBeamTransmission();
			DetermineIntegrationTimesForSampleMeasurement(unitParameters, sequentialDoubleBeam, true, ignoreChannelTypes);
			return unitParameters;
		}
		/// <summary>
		/// Resets the integration times of the specified <paramref name="unitParameters"/> and
		/// determines the integration times for the sample measurement (use manual integration times).
		/// in case of manual integration time the factor is consulted.
		/// </summary>
		/// <param name="unitParameters">The <see cref="UnitParameters"/> to determine the integration times for.</param>
		/// <param name="isSequentialDoubleBeamDevice">If <c>true</c>, the device is a sequential double beam device which is relevant for the sync-measurement feature.</param>
		/// <param name="setAsCurrentModulePara">Indicate whether the values should also be set in the modulePara.</param>
		/// <param name="ignoreChannelTypes">A spectral channel type which will not be considered for the determination of the integration times.</param>
		public static void DetermineIntegrationTimesForSampleMeasurement(
			this SpectralUnitParameter unitParameters,
			bool isSequentialDoubleBeamDevice,
			bool setAsCurrentModulePara,
			SpectralMeasurementChannelType[] ignoreChannelTypes = null)
		{
			// The reference times are first brought into line with dependent modules, because the
			// automatic path below derives sample times from them; sample times are then taken
			// from a shallow copy, so the stored array is only replaced at the end.
			unitParameters.AdjustIntegrationTimesOfDependentModules(unitParameters.ReferenceMeasurementModuleIntegrationTimesMs, ignoreChannelTypes);
			double[] sampleIntegrationTimes =
				unitParameters.SampleMeasurementModuleIntegrationTimesMs.ShallowCopy();

			// With manual integration time the stored sample times are kept as they are. Only in
			// automatic mode is each sample time derived from the reference time of the same
			// module times the factor of its channel group.
			if (!unitParameters.SampleMeasurementUseManualIntegrationTime)
			{
				// sample measurement not dependend on reference measurement
				var factors = unitParameters.SampleMeasurementIntegrationTimeFactors.ShallowCopy();
				// Factors are applied only when there is exactly one factor per spectral channel
				// group; any other count leaves the copied sample times unchanged without an
				// error.
				if (factors != null && factors.Length == unitParameters.SpectralChannelParameters.Count)
				{
					for (int group = 0; group < unitParameters.SpectralChannelParameters.Count; group++)
					{
						if ((ignoreChannelTypes == null) ||
							!ignoreChannelTypes.Contains(unitParameters.SpectralChannelParameters[group].SpectralChannelType))
						{
							foreach (SpectrumSourceParameter ss in unitParameters.SpectralChannelParameters[group].SpectrumSourceParameters)
							{
								// modules may be switched...
								var modulIndex = unitParameters.ModuleParameters.IndexOf(ss);

								// is a reference measurement
								if (ss.ModuleType == SpectralMeasurementChannelType.Bypass)
								{
									// A bypass module measures the same light in sample and
									// reference runs, so it keeps its reference time unscaled and
									// no factor is applied to it.
									sampleIntegrationTimes[modulIndex] = unitParameters.ReferenceMeasurementModuleIntegrationTimesMs[modulIndex];
								}
								else if ((ignoreChannelTypes == null) || !ignoreChannelTypes.Contains(ss.ModuleType))
								{
									// apply integration factor (PG-319)
									sampleIntegrationTimes[modulIndex] = unitParameters.ReferenceMeasurementModuleIntegrationTimesMs[modulIndex] * factors[group];
								}
							}
						}
					}
				}
			}

			// Handle sync sample measurements (PG-891)
			if (unitParameters.SynchronizeMeasurements)
			{		
				// Synchronized measurement gives every considered module the shortest sample time
				// among them. Example: times of 100, 60 and 80 ms all become 60 ms. Min throws if
				// every module is filtered out, so at least one module must remain considered.
				double minMeasureTimeMs = sampleIntegrationTimes.Where((x, i) =>
				{
					// Remove any Reference Measurement in case of sequential double beam (PG-891)
					if (isSequentialDoubleBeamDevice && unitParameters.ModuleParameters[i].ModuleType == SpectralMeasurementChannelType.Bypass)
					{
						return false;
					}

					// remove all modules that should be ignored
					if (ignoreChannelTypes != null && ignoreChannelTypes.Contains(unitParameters.ModuleParameters[i].ModuleType))
					{
						return false;
					}

					// otherwise consider it!
					return true;
				}).ToList().Min();

				// The exclusion rules here must match the filter above, otherwise a module that
				// did not take part in finding the minimum would still be forced onto it.
				for (int i = 0; i < unitParameters.ModuleParameters.Count; i++)
				{
					if (!(unitParameters.ModuleParameters[i].ModuleType == SpectralMeasurementChannelType.Bypass && isSequentialDoubleBeamDevice))
					{
						if ((ignoreChannelTypes == null) || !ignoreChannelTypes.Contains(unitParameters.ModuleParameters[i].ModuleType))
						{
							sampleIntegrationTimes[i] = minMeasureTimeMs;
						}
					}
				}
			}

			// Dependent modules are adjusted again, since the factor and synchronization steps may
			// have moved the sample times away from what those modules require.
			unitParameters.AdjustIntegrationTimesOfDependentModules(sampleIntegrationTimes, ignoreChannelTypes);
			unitParameters.SampleMeasurementModuleIntegrationTimesMs = sampleIntegrationTimes;

			if (setAsCurrentModulePara)
			{
				// Passing null for the average changes only the integration times of the current
				// module parameters.
				unitParameters.SetIntegrationTimeAndAverage(sampleIntegrationTimes, null);
			}
		}

		/// <summary>
		/// Returns the sample measurement integration time factor for a specific spectral channel type
		/// </summary>
		/// <param name="unitParameters">The <see cref="UnitParameters"/> which contains the SampleMeasurementIntegrationTimeFactors to extract the factor from.</param>
		/// <param name="type">The type of spectral channel to query for its integration time factor.</param>
		/// <returns>The sample measurement integration time factor.</returns>
		public static double GetSampleMeasurementIntegrationTimeFactor(this SpectralUnitParameter unitParameters, SpectralMeasurementChannelType type)
		{
			// Without factors every channel type uses a factor of 1.
			var factors = unitParameters.SampleMeasurementIntegrationTimeFactors.ShallowCopy();

			if (factors == null)
			{
				return 1;
			}

			for (int group = 0; group < unitParameters.SpectralChannelParameters.Count; group++)
			{
				if (unitParameters.SpectralChannelParameters[group].SpectralChannelType == type)
				{
					return factors[group];
				}
			}

			// A type with no matching channel group is reported as an argument error.
			throw new ArgumentException("type");
		}

		public static void CheckIntegAverageConsistency(this ISpectralMeasurementUnit smu,
			SpectralUnitParameter unitParameters,
			bool forceUseManualSample)
		{
			// The sequential flag decides whether reference modules take part in synchronization;
			// both reflection and transmission variants count.
			bool sequentialDoubleBeam = smu.IsSequentialDoubleBeamReflection() || smu.IsSequentialDoubleBeamTransmission(); ;
			// The computed sample times become the current module settings only when the unit does
			// nothing but sample measurements; other behaviours keep their current values until
			// set below.
			bool setAsCurrentModulePara = unitParameters.OperationBehaviour == SpectralOperationBehavior.SampleMeasurementBehaviour;

			// The manual flag is forced only for the length of the calculation and then restored,
			// so a forced recalculation keeps the user's stored times and does not change the
			// saved mode.
			var useManualSampleTime = unitParameters.SampleMeasurementUseManualIntegrationTime;
			if (forceUseManualSample)
			{
				unitParameters.SampleMeasurementUseManualIntegrationTime = true;
			}

			DetermineIntegrationTimesForSampleMeasurement(unitParameters, sequentialDoubleBeam, setAsCurrentModulePara);

			unitParameters.SampleMeasurementUseManualIntegrationTime = useManualSampleTime;

			// When sample and reference are measured together, bypass modules must use one
			// integration time for both, so the reference time is copied from the computed sample
			// time.
			if (unitParameters.OperationBehaviour == SpectralOperationBehavior.MeasurementAndReference)
			{
				for (int i = 0; i < unitParameters.SampleMeasurementModuleIntegrationTimesMs.Length; i++)
				{
					if (unitParameters.ModuleParameters[i].ModuleType == SpectralMeasurementChannelType.Bypass)
					{
						unitParameters.ReferenceMeasurementModuleIntegrationTimesMs[i] = unitParameters.SampleMeasurementModuleIntegrationTimesMs[i];
					}
				}
			}

			// Pure dark or reference runs work with the reference times, so those become the
			// current module settings.
			if (unitParameters.OperationBehaviour == SpectralOperationBehavior.DarkReferenceOnly ||
				unitParameters.OperationBehaviour == SpectralOperationBehavior.ReferenceOnly)
			{
				unitParameters.SetIntegrationTimeAndAverage(unitParameters.ReferenceMeasurementModuleIntegrationTimesMs, null);
			}

			var numMods = smu.SpectrumSources.Count;
			for (int index = 0; index < numMods; index++)
			{
				var stepWidth = smu.SpectrumSources[index].IntegrationTimeMsWithRange.StepWidth;

				// Snapping to the step width needs arrays that line up one to one with the
				// spectrum sources; an array that is null or of another length is left untouched.
				if ((unitParameters.SampleMeasurementModuleIntegrationTimesMs?.Length ?? 0) == numMods)
				{
					// The hardware accepts only multiples of its step width, so every time,
					// including factored or synchronized ones such as 100 ms, is brought onto that
					// grid.
					unitParameters.SampleMeasurementModuleIntegrationTimesMs[index] = IntegrationTime.EnsureStepWidth(unitParameters.SampleMeasurementModuleIntegrationTimesMs[index], stepWidth);
				}

				if ((unitParameters.ReferenceMeasurementModuleIntegrationTimesMs?.Length ?? 0) == numMods)
				{
					unitParameters.ReferenceMeasurementModuleIntegrationTimesMs[index] = IntegrationTime.EnsureStepWidth(unitParameters.ReferenceMeasurementModuleIntegrationTimesMs[index], stepWidth);
				}
			}
		}
	}
}
