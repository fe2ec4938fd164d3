using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.Math.Calculation.Spectral;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Product;
using RalsaRo.CAN;
using RalsaRo.CAN.Data;
using Xunit;

namespace Robotics.Tests
{
	public class CalculationAndResultProcessingFaultTests
	{
		/// <summary>
		/// The EN 410 solar direct output of the ISO9050EN410 calculation, on a spectrum that starts
		/// half-way between whole nm (379.5) and on the same spectrum one point shorter (380): both
		/// are extended to 300 nm with the same constant and must give the same value.
		/// </summary>
		[Fact]
		public void SolarDirectEn410_SpectrumStartingOffTheWholeNm_IsExtendedWithoutShift()
		{
			double SolarDirectEn410(double first)
			{
				var wavelengths = Enumerable.Range(0, (int)((2500 - first) * 2) + 1).Select(i => first + i * 0.5).ToArray();
				var values = wavelengths.Select(x => x < 1000 ? 0.5 : 0.5 + (x - 1000) / 3000).ToArray();
				var spectrumId = Guid.NewGuid();

				var calculation = new ISO9050EN410Calculation();
				calculation.Init();
				var description = calculation.GetDescription();
				description.Inputs["Spectrum"].Output = new ResultDescription(spectrumId, "Spectrum", null, "Measurement");
				foreach (var output in description.Outputs)
				{
					output.IsEnabled = output.Output.ResultLabel == "Solar direct transmittance/reflectance (EN 410)";
				}
				calculation.SetDescription(description);

				var input = new SpectrumResult(new Spectrum(values, wavelengths) { Type = SpectrumType.T }, new ResultDescription { ResultID = spectrumId });
				var results = calculation.Calculate(new ResultCollection(input), CancellationToken.None);
				return Assert.IsAssignableFrom<IDoubleResult>(Assert.Single(results)).Value;
			}

			Assert.Equal(SolarDirectEn410(380), SolarDirectEn410(379.5), 9);
		}

		/// <summary>
		/// With its input and output typed, a formula of one expression gives a calculator; one of
		/// two statements gives an error and no calculator.
		/// </summary>
		[Theory]
		[InlineData("x * 2 + 1", true)]
		[InlineData("x; x = 0", false)]
		public void FormulaCalculatorFactory_OnlyASingleExpressionGivesACalculator(string formula, bool compiles)
		{
			var description = new CalculationDescription();
			description.Options.Add(new Property("Formula", formula));
			description.Inputs.Add(new InputResultDefinition("x", new[] { ResultType.Double }, new ResultDescription { ResultLabel = "x", ResultType = ResultType.Double }));
			description.Outputs.Add(new OutputResultDefinition(ResultType.Double, true, new ResultDescription { ResultLabel = "result" }));
			var factory = new FormulaCalculatorFactory();

			var info = factory.CreateFormulaCalculator(description);

			Assert.Equal(compiles, factory.Errors == null);
			Assert.Equal(compiles, info.Calculator != null);
		}

		/// <summary>
		/// The RalsaRo controller ignores address claim and TLA requests whose data do not match the
		/// configured request data, and still answers matching ones. Each invalid request is followed
		/// by a valid request of the other kind, whose answer shows the invalid one was handled.
		/// </summary>
		[Fact]
		public void RalsaRoCANController_IgnoresInvalidAddressClaimAndTlaRequests()
		{
			var connection = new InMemoryCanConnection();
			var controller = new RalsaRoCANController(new BoardStandIn(), connection, 1, 2, new RalsaRoCANControllerConfiguration(true));
			Func<byte[], bool> isClaim = frame => frame[1] == 0xEE && frame[2] == 0xFF;
			Func<byte[], bool> isTlaResponse = frame => frame[1] == 0xFF && frame[2] == 0x09;
			byte[] Frame(byte pgnLow, byte d0, byte d1) => new byte[] { 0x18, 0xEA, pgnLow, 0x26, 0x00, 0x00, d0, d1, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
			var validTla = Frame(0xAF, 0x09, 0xFF);
			var validClaimRequest = Frame(0xFF, 0x00, 0xEE);
			Assert.True(controller.Init());
			try
			{
				Assert.True(connection.WaitForSent(isClaim, TimeSpan.FromSeconds(5)));
				Assert.True(SpinWait.SpinUntil(() =>
				{
					connection.Receive(validTla);
					return connection.WaitForSent(isTlaResponse, TimeSpan.FromMilliseconds(300));
				}, TimeSpan.FromSeconds(5)));
				var claims = connection.Sent.Count(isClaim);
				var tlaResponses = connection.Sent.Count(isTlaResponse);

				connection.Receive(Frame(0xAF, 0x01, 0x02));
				connection.Receive(validClaimRequest);
				Assert.True(SpinWait.SpinUntil(() => connection.Sent.Count(isClaim) > claims, TimeSpan.FromSeconds(5)));
				Assert.Equal(tlaResponses, connection.Sent.Count(isTlaResponse));

				connection.Receive(Frame(0xFF, 0x01, 0x02));
				connection.Receive(validTla);
				Assert.True(SpinWait.SpinUntil(() => connection.Sent.Count(isTlaResponse) > tlaResponses, TimeSpan.FromSeconds(5)));
				Assert.Equal(claims + 1, connection.Sent.Count(isClaim));
			}
			finally
			{
				controller.Deinit();
			}
		}

		/// <summary>
		/// Copying a view copies its value items' choice to hide the invalid/unsafe markers.
		/// </summary>
		[Fact]
		public void ViewSetting_Clone_KeepsHiddenValueMarkers()
		{
			var view = new ViewSetting();
			view.ViewItemSettings.Add(new ViewItemSetting { Settings = new DoubleViewItemSettings { Value_ShowInvalidOrUnsafeMarkers = false } });

			var copy = view.Clone();

			Assert.False(Assert.IsType<DoubleViewItemSettings>(copy.ViewItemSettings.Single().Settings).Value_ShowInvalidOrUnsafeMarkers);
		}
	

		/// <summary>
		/// Two calculations that read the same constant spectrum: the service initializes, and after
		/// DeInit it initializes again with a new worker thread.
		/// </summary>
		[Fact]
		public void CalculationService_ConstantSharedByTwoCalculations_InitsAndInitsAgainAfterDeInit()
		{
			var constant = new ConstantResultDescription { ResultType = ResultType.Spectrum, Data = new NamedByteData { Name = "reference.csv", Data = Encoding.UTF8.GetBytes("400;0.5\n410;0.6\n") } };
			var descriptions = new CalculationDescriptionCollection();
			for (var i = 0; i < 2; i++)
			{
				var description = new CalculationProviderStandIn().CreateCalculation(null).GetDescription();
				description.Inputs["Spectrum"].Output = constant;
				descriptions.Add(description);
			}
			var service = new CalculationService(new CalculationProviderStandIn(), new SimpleCalculationResultBuffer(), descriptions, new NoGroupResultFactory(), false);

			service.Init();
			Assert.True(service.IsInitialized);
			service.DeInit();
			service.Init();
			Assert.True(service.IsInitialized);
			service.DeInit();
		}

		/// <summary>Creates the EN 410 calculation for any calculation type.</summary>
		private class CalculationProviderStandIn : ICalculationProvider
		{
			public void AddCalculationFactory(ICalculationFactory factory) { }
			public ICalculation CreateCalculation(string calculationType)
			{
				var calculation = new ISO9050EN410Calculation();
				calculation.Init();
				return calculation;
			}
			public CalculationDescriptionCollection GetAvailableCalculations() => new CalculationDescriptionCollection();
			public CalculationDescriptionRefreshResult RefreshDescription(CalculationDescription calculationDescription, string idCacheId) => null;
		}

		private class NoGroupResultFactory : ResultFactoryBase
		{
			public override GroupInfoBase CreateGroupInfoFromResult(IResult result) => DefaultGroupInfo;
		}

		private class ProcessControllerStandIn : DispatchProxy
		{
			protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name == "get_Name" ? "PC1" : null;
		}

		/// <summary>
		/// Runs a product without calculations whose evaluation filters "Width" outside 0..10 and
		/// returns the values published as evaluated results.
		/// </summary>
		private static List<double> Publish(Action<XResultProcessingService, Guid> feed)
		{
			var product = new ProductDefinition();
			product.AddProduct(new ProductContainer());
			product.Current.EvaluationSetting.EvaluationDescriptions.Add(new NumericalEvaluationDescription { Result = Width, EvaluationRangeMin = 0, EvaluationRangeMax = 10, FilterOutsideEvaluationRange = true });
			var service = new XResultProcessingService(null, descriptions => new EvaluationService(descriptions), new[] { DispatchProxy.Create<IProcessController, ProcessControllerStandIn>() }, false, 1, new NoGroupResultFactory(), null, null);
			var published = new ConcurrentQueue<double>();
			service.OutputQueue.EvaluatedResultsAvailable += (sender, args) => args.Results.ToList().ForEach(x => published.Enqueue(((DoubleResult)x).Value));
			try
			{
				var runId = Guid.NewGuid();
				Assert.True(service.InputQueue.OnRunStarted("PC1", runId, product).Wait(5000));
				feed(service, runId);
				return published.ToList();
			}
			finally
			{
				service.Deinit();
			}
		}

		private static readonly ResultDescription Width = new ResultDescription(Guid.NewGuid(), "Width", "Unit1", "PC1") { ResultType = ResultType.Double };
		private static readonly ResultDescription Thickness = new ResultDescription(Guid.NewGuid(), "Thickness", "Unit1", "PC1") { ResultType = ResultType.Double };

		private static IResult Value(ResultDescription description, ulong cycle, double value) => new DoubleResult(value, description) { Identifier = cycle, ProcessControllerName = "PC1" };

		/// <summary>
		/// A measured value that its evaluation filters out, in a batch with another value, where the
		/// product calculates neither: the other value is still published.
		/// </summary>
		[Fact]
		public void ResultProcessing_FilteredRawValueWithoutCalculation_RestOfBatchIsPublished()
		{
			var published = Publish((service, runId) =>
			{
				var cycles = new BlockingCollection<XCycleCalculatedEventArgs>();
				service.OutputQueue.CycleCalculated += (sender, args) => cycles.Add(args);
				service.InputQueue.OnRawResultsAvailable("PC1", 1, new List<IResult> { Value(Width, 1, 20), Value(Thickness, 1, 4.2) });
				service.InputQueue.OnCycleFinished("PC1", 1, XCycleLevel.Cycle);
				Assert.True(cycles.TryTake(out _, 5000));
			});

			Assert.Equal(new[] { 4.2 }, published);
		}

		/// <summary>
		/// An evaluated value of cycle 1 that comes after the same result of cycle 2 is not published;
		/// the rest of its batch is.
		/// </summary>
		[Fact]
		public void ResultProcessing_EvaluatedValueOlderThanThePublishedOne_IsNotPublished()
		{
			var published = Publish((service, runId) =>
			{
				Assert.True(service.OutputQueue.OnEvaluatedResultsAvailable("PC1", runId, new List<IResult> { Value(Thickness, 2, 2.0) }).Wait(5000));
				Assert.True(service.OutputQueue.OnEvaluatedResultsAvailable("PC1", runId, new List<IResult> { Value(Thickness, 1, 1.0), Value(Width, 1, 3.0) }).Wait(5000));
			});

			Assert.Equal(new[] { 2.0, 3.0 }, published);
		}
	}
}
