using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Nagy;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// Faults of the driver core, positioning and resistance units.
	/// </summary>
	public class DriverCoreFaultTests
	{
		/// <summary>
		/// Stored spectral unit properties hold the offsets under their old keys ParallelOffset and
		/// OrthogonalOffset; reading them fills LateralOffset and LongitudinalOffset.
		/// </summary>
		[Fact]
		public void GarmerioSpectralUnitProperties_OffsetsStoredUnderTheOldKeys_AreRead()
		{
			const string stored = "<GarmerioSpectralUnitProperties xmlns=\"http://schemas.datacontract.org/2004/07/CALREFEN.Driver.Data\">" +
				"<OrthogonalOffset>2.5</OrthogonalOffset><ParallelOffset>1.5</ParallelOffset></GarmerioSpectralUnitProperties>";
			var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(GarmerioSpectralUnitProperties));

			using var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(stored));
			var properties = (GarmerioSpectralUnitProperties)serializer.ReadObject(reader);

			Assert.Equal(1.5, properties.LateralOffset);
			Assert.Equal(2.5, properties.LongitudinalOffset);
		}

		/// <summary>
		/// A positioning channel that stands at the given positions, is ready, and keeps each pattern
		/// it is told to run.
		/// </summary>
		public class ChannelStandIn : DispatchProxy
		{
			public List<int> Positions = new List<int>();
			public List<Pattern> Patterns = new List<Pattern>();

			protected override object Invoke(MethodInfo targetMethod, object[] args)
			{
				switch (targetMethod.Name)
				{
					case "get_IsInitialized":
					case "get_IsReadyToMove":
					case "WaitUntilRunFinishes":
						return true;
					case "get_CurrentPositions":
						return Positions;
					case "SetPattern":
						Patterns.Add((Pattern)args[0]);
						return null;
				}
				return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
			}
		}

		private static IPositioningChannel Channel(params int[] positions)
		{
			var channel = DispatchProxy.Create<IPositioningChannel, ChannelStandIn>();
			((ChannelStandIn)(object)channel).Positions.AddRange(positions);
			return channel;
		}

		[Fact]
		public void DriveToPositions_OnTheSecondChannel_MovesThatChannelFromItsOwnPositions()
		{
			var first = Channel(0, 0);
			var second = Channel(100, 200);
			var control = new EquipmentControl(new IMeasurementUnit[0], first);
			control.PositioningChannels.Add(second);

			control.DriveToPosition(second, new[] { 50.0, 200.0 });

			Assert.Empty(((ChannelStandIn)(object)first).Patterns);
			var move = Assert.Single(Assert.Single(((ChannelStandIn)(object)second).Patterns).Moves);
			Assert.Equal(new[] { 50.0, 200.0 }, move.PositioningTasks.Select(t => t.EndPosition));
		}

		private static PelbeVelNagyMeasurementUnit NagyUnit()
		{
			var unit = new PelbeVelNagyMeasurementUnit
			{
				DeviceNativeResultUnit = ResistanceResultUnit.OhmsPerSquare,
				OutputResistanceResultUnit = ResistanceResultUnit.MilliSiemens,
				DistanceChannelIndex = -1
			};
			unit.AddLink(new NagyChannelSimulation());
			Assert.True(unit.Init());
			return unit;
		}

		[Fact]
		public void NagyUnit_OhmDeviceWithMilliSiemensOutput_ReadsTheConductanceInMilliSiemens()
		{
			var unit = NagyUnit();

			// The simulated head reads 42001 to 42999 at three digits: 0.042001 to 0.042999 Ohm.
			var value = unit.Read().GetResistanceChannelDataArray().Single(x => x.NumericalMeasurementType == NumericalMeasurementType.SheetResistance).Data;

			Assert.InRange(value, 1e6 / 43, 1e6 / 42);
		}

		[Fact]
		public void NagyUnit_ReadWaitingForASoftwareTrigger_ReturnsWhenStopped()
		{
			var unit = NagyUnit();
			unit.TriggerMode = TriggerMode.Software;
			ChannelScan scan = new ChannelScan(Guid.Empty, "none");
			var reader = new Thread(() => scan = unit.Read()) { IsBackground = true };
			reader.Start();
			Assert.True(SpinWait.SpinUntil(() => unit.IsReading, 30000));

			// Stopped from another thread, as a screen does; a Read that keeps the lock blocks it too.
			new Thread(unit.StopReading) { IsBackground = true }.Start();

			Assert.True(reader.Join(30000));
			Assert.Null(scan);
		}

		[Fact]
		public void TemperatureCompensation_ModuleLineAfterAnotherModulesLine_IsRead()
		{
			var notes = "Det-temp_123=1;2;3;4" + MyExtension.NOTES_LINE_SEPERATOR + "Det-temp_0456=0.5;900;1000;0.1";

			var info = new TemperatureCompensationInfo("456", null, notes, true);

			Assert.True(info.IsAvailable);
			Assert.Equal(0.5, info.Eps0);
		}

		/// <summary>
		/// A stored reference whose cycle is marked invalid but carries no invalid flag bits (as in a
		/// file without the flags lines) loads as invalid.
		/// </summary>
		[Fact]
		public void SpectrumSourceCompensation_CycleMarkedInvalidWithoutFlagBits_LoadsInvalid()
		{
			var device = CALREFEN.Driver.Spectrometer.Simulation.Devices.SimCoronaVisNirDoubleBeamDevice.CreateInstance();
			device.Init();
			var unit = (CALREFEN.Driver.Spectrometer.SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
			unit.Read();
			var compensation = unit.SpectrumSources.First().SourceCompensation;
			var text = System.Text.Encoding.Latin1.GetString(compensation.SaveReferences().Data);
			Assert.Contains("Invalid=False;", text);
			Assert.Contains("InvalidFlags=0000000000000000;", text);

			var stored = System.Text.Encoding.Latin1.GetBytes(text.Replace("Invalid=False;", "Invalid=True;"));
			Assert.True(compensation.LoadReferences(new NamedByteData("reference.dat", stored)));

			Assert.True(compensation.BufferDarkTimeLast.RawSpectrum.ExtendedInfo.IsInvalid);

			// A calculation source reads the same file.
			var source = compensation.SpectrumSource;
			var calculationSource = new CALREFEN.Driver.Spectrometer.CalculationSource(Guid.NewGuid(), compensation.Wavelengths, false, source.ResultRows, compensation.ModuleSerial, "source", 0,
				source.AdcMax, 0, source.SpectralType, source.SpectralRange, false, false, null, null, null, null);
			Assert.True(calculationSource.LoadReferences(new NamedByteData("reference.dat", stored), out _));
			Assert.True(calculationSource.GetReferences()[0].ExtendedInfo.IsInvalid);
		}

		/// <summary>
		/// A reference buffer holding a dark takes raw data measured with another integration time
		/// and no dark: the dark no longer matches and is dropped, as when a spectrum is set.
		/// </summary>
		[Fact]
		public void ModuleCompensationBuffer_CloneRawDataWithAnotherIntegrationTime_DropsTheDark()
		{
			var device = CALREFEN.Driver.Spectrometer.Simulation.Devices.SimCoronaVisNirDoubleBeamDevice.CreateInstance();
			device.Init();
			var unit = (CALREFEN.Driver.Spectrometer.SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
			unit.Read();
			var compensation = unit.SpectrumSources.First().SourceCompensation;
			var reference = compensation.GetCompensationBuffer(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour);
			reference.Dark = compensation.BufferDarkTimeLast.RawSpectrum;
			Assert.NotNull(reference.Dark);
			var longer = compensation.BufferDarkTimeLast.RawSpectrum;
			longer.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs *= 2;
			var source = compensation.GetCompensationBuffer(SpectralOperationBehavior.SampleMeasurementBehaviour);
			source.SetSpectrum(longer);
			Assert.Null(source.Dark);

			reference.CloneRawData(source);

			Assert.Equal(longer.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs, reference.LastIntegrationTimeMs);
			Assert.Null(reference.Dark);
		}

		/// <summary>
		/// A signal rule that requires all its conditions is active only while every one of them is
		/// in the status.
		/// </summary>
		[Theory]
		[InlineData(SystemStatusEnum.WarningLimit, false)]
		[InlineData(SystemStatusEnum.WarningLimit | SystemStatusEnum.ErrorLimit, true)]
		[InlineData(SystemStatusEnum.WarningLimit | SystemStatusEnum.ErrorLimit | SystemStatusEnum.NormalRunning, true)]
		public void DynamicSignalTowerSignalConfiguration_AllConditionsRequired_NeedsEveryCondition(SystemStatusEnum status, bool active)
		{
			var configuration = new CALREFEN.Driver.SystemStatus.DynamicSignalTowerSignalConfiguration
			{
				IsEnabled = true,
				AllConditionsRequired = true,
				Conditions = SystemStatusEnum.WarningLimit | SystemStatusEnum.ErrorLimit
			};

			Assert.Equal(active, configuration.IsActive(status));
		}

		/// <summary>
		/// Settings made without integration time and average, as the parameterless constructor
		/// leaves them, are still written out, with those two lines empty.
		/// </summary>
		[Fact]
		public void SpectrumSourceParameter_WithoutIntegrationTimeAndAverage_IsWritten()
		{
			var text = new SpectrumSourceParameter().ToString();

			Assert.Contains("Integration Time [ms]: \r\n", text);
			Assert.EndsWith("Average              : \r\n", text);
		}

		/// <summary>
		/// Clearing the wavelength trace flags while the dark carries only an invalid flag leaves the
		/// dark not unsafe, so the channel keeps its own warning that the dark is too old.
		/// </summary>
		[Fact]
		public void ModuleCompensationBuffer_WaveTraceClearedWithInvalidDark_KeepsDarkTooOldWarning()
		{
			var device = CALREFEN.Driver.Spectrometer.Simulation.Devices.SimCoronaVisNirDoubleBeamDevice.CreateInstance();
			device.Init();
			var unit = (CALREFEN.Driver.Spectrometer.SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
			unit.Read();
			var compensation = unit.SpectrumSources.First().SourceCompensation;
			var dark = compensation.BufferDarkTimeLast.RawSpectrum;
			dark.ExtendedInfo.SetInvalidFlag(SpectralOperationBehavior.DarkMeasurementBehaviour, SpectralStatusFlags.Invalid_SignalLevel);
			var sample = compensation.GetCompensationBuffer(SpectralOperationBehavior.SampleMeasurementBehaviour);
			sample.Dark = dark;
			sample.Apply(compensation.BufferDarkTimeLast.RawSpectrum, ModuleCompensationFlags.NettoSignal);
			sample.CheckMaxRefreshTime(DateTime.UtcNow, DateTime.UtcNow.AddHours(-1), 60, 0, SpectralStatusFlags.Unsafe_DarkMeasurementTooOld);

			sample.SetWaveTraceFlag(null);

			var info = sample.CompensationStepExtendedInfo(ModuleCompensationFlags.NettoSignal);
			Assert.True(info.IsInvalid);
			Assert.True(info.StatusFlags.HasFlag(SpectralStatusFlags.Unsafe_DarkMeasurementTooOld));
		}
	}
}
