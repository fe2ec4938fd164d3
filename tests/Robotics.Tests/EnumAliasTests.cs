using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.Math.Calculation;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Calculation;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// Enum members added for the build whose values sent the referencing, compensation, file and
	/// trend code down the wrong branch.
	/// </summary>
	public class EnumAliasTests
	{
		/// <summary>
		/// The simulated single beam unit referenced internally (dark), then externally (maximum)
		/// with the reference averages set to <paramref name="externalAverage"/>. Without the exposure
		/// search the maximum is shot at the simulation's short default time, so the signal bands
		/// are opened down to it.
		/// </summary>
		private static SpectralMeasurementUnitBase ReferenceExternally(uint internalAverage, uint externalAverage, out CalrefenReferencingService service)
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			device.Init();
			var unit = (SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.AutomaticExternalReferenceMeasurement = false;
			unit.DetermineIntegrationTimeOnExternalReference = false;
			unit.ErrorMinSignalLevelPercent = 0;
			unit.WarningMinSignalLevelPercent = 0;
			unit.CriticalNettoSignalAtMaxLevelPercent = 0;
			unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.Never;
			service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
			service.Init();
			foreach (var ss in unit.SpectrumSources)
				ss.ReferenceMeasurementAverage = internalAverage;
			service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);
			foreach (var ss in unit.SpectrumSources)
				ss.ReferenceMeasurementAverage = externalAverage;
			var result = service.ExternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);
			Assert.True(result.Used, result.ExceptionMessage);
			return unit;
		}

		/// <summary>Item 1: a good internal reference rates OK, so no reference is needed afterwards.</summary>
		[Fact]
		public void InternalReference_Measured_RatesOkAndLeavesNoReferenceNeeded()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			device.Init();
			var unit = device.MeasurementUnits.OfType<ISpectralMeasurementUnit>().First();
			var service = new CalrefenReferencingService("Referencing", new IMeasurementUnit[] { unit });
			service.Init();

			var result = service.InternalReference(unit.Name, ReferencingServiceExecutionContextFlags.Normal);

			Assert.Equal(ToleranceLevel.OK, result.ToleranceLevel);
			Assert.False(service.CheckIfMeasurementUnitNeedsReferenceMeasurement(unit.Name, ReferenceMeasurementType.Internal, out _));
		}

		/// <summary>
		/// Item 3: the external maximum reference is one of the behaviours the age check runs on, so
		/// one older than its refresh time is reported too old and a new one is needed.
		/// </summary>
		[Fact]
		public void ExternalReference_OlderThanItsRefreshTime_IsTooOldAndNeeded()
		{
			var unit = ReferenceExternally(10, 10, out var service);
			unit.MaxRefreshTimeInSecondsForExternalReference = 1;
			unit.ApplyParameter();
			System.Threading.Thread.Sleep(1100);

			var behaviours = service.GetOperationBehaviorsForReferenceMeasurementType(unit, ReferenceMeasurementType.ExternalMax);
			var level = ReferencingServiceHelper.QualifySpectralReferenceResults(unit, behaviours, ReferenceMeasurementType.ExternalMax,
				out var flags, out _, out _, out _, unit.GetUnitParameter(), true);

			Assert.Equal(ToleranceLevel.Warning, level);
			Assert.True(flags.ReferenceFlags.Value.HasFlag(ReferenceStatusFlags.Reference_TooOldExternalMax));
			Assert.True(service.CheckIfMeasurementUnitNeedsReferenceMeasurement(unit.Name, ReferenceMeasurementType.ExternalMax, out _));
		}

		/// <summary>Item 7: an accepted external reference takes its average from the maximum, not from the dark.</summary>
		[Fact]
		public void ExternalReference_Accepted_TakesTheAverageOfTheMaximumReference()
		{
			var unit = ReferenceExternally(3, 10, out _);

			Assert.All(unit.SpectrumSources, ss => Assert.Equal(10u, ss.ReferenceMeasurementAverage.Value));
		}

		/// <summary>
		/// Item 10: a bypass reading above the error maximum is marked in the error range (the
		/// signal-level flag, which the ADC range check does not clear) besides the overflow.
		/// </summary>
		[Fact]
		public void BypassReading_AboveTheErrorMaximum_IsMarkedInTheErrorRange()
		{
			var device = SimCoronaVisNirDoubleBeamDevice.CreateInstance();
			device.Init();
			var unit = (SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.ErrorMinSignalLevelPercent = 0;
			unit.ErrorMaxSignalLevelPercent = 1;
			unit.ApplyParameter();
			unit.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
			unit.Read();
			unit.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
			unit.Read();

			var bypass = unit.SpectrumSources.Where(ss => ss.SpectralType == SpectralMeasurementChannelType.Bypass).Select(ss => ss.SourceCompensation.BufferMaxRef);
			Assert.All(bypass, b => Assert.True(b.StatusFlags.HasFlag(SpectralStatusFlags.Invalid_SignalLevel | SpectralStatusFlags.EnergyOverflow), b.StatusFlags.ToString()));
		}

		/// <summary>
		/// Item 14: absorbance ("A"/"Abs"), absorbance %, absorptance ("a") and absorptance % are
		/// written to and read back from Aspect files as themselves.
		/// </summary>
		[Fact]
		public void AbsorbanceAndAbsorptanceSpectra_SavedAsAspect_LoadBackWithTheirType()
		{
			foreach (var type in new[] { SpectrumType.Absorbance, SpectrumType.AbsorbancePercent, SpectrumType.Absorptance, SpectrumType.AbsorptancePercent })
			{
				var spectrum = new Spectrum(new[] { 0.5, 0.25 }, new[] { 400.0, 500.0 }) { Type = type, ExtendedInfo = new SpectrumInformation(CalrefenDateTime.UtcNow) };

				Assert.Equal(type, spectrum.SaveAsAspectStream().LoadFromAspectStream(out _).Type);
			}
			Assert.Equal(SpectrumType.Absorbance, "A".GetLabelType());
			Assert.Equal(SpectrumType.Absorptance, "a".GetLabelType());
		}

		/// <summary>
		/// Item 15: a trend of double results holds elements of the type the trend chart draws
		/// (TrendChartViewModel plots a trend whose ElementType is DoubleTrendElement).
		/// </summary>
		[Fact]
		public void TrendOfDoubleResults_HasTheElementTypeTheTrendChartDraws()
		{
			var output = new ResultDescription(System.Guid.NewGuid(), System.Guid.NewGuid(), "Thickness", "Unit1", "PC1");
			var calculation = new CalculationDescription();
			calculation.Outputs.Add(new OutputResultDefinition(ResultType.Double, true, output));
			var trends = new TrendService(new CalculationDescriptionCollection { calculation });
			trends.Init();

			var trend = Assert.IsAssignableFrom<ITrendResult>(trends.AddResult(new DoubleResult(4.2, output))).Value;

			Assert.Equal(ResultType.DoubleTrendElement, trend.ElementType);
			Assert.Single(trend.Elements);
		}

		/// <summary>
		/// A spectrum's information is written with each value's own name, the
		/// dark behaviour as "DarkMeasurementBehaviour" and the dark compensation step as "NettoSignal".
		/// </summary>
		[Fact]
		public void SpectrumInformation_WrittenAsXml_NamesBehaviourAndStepByTheirOwnNames()
		{
			var info = new SpectrumInformation(CalrefenDateTime.UtcNow) { OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour, ExecutionStep = ModuleCompensationFlags.NettoSignal };

			var xml = info.ToXml();

			Assert.Contains(">DarkMeasurementBehaviour<", xml);
			Assert.Contains(">NettoSignal<", xml);
		}
	}
}
