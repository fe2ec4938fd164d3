using System;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.Spectral;
using CALREFEN.Toolkit.Product;
using RalsaRo.CAN;
using RalsaRo.CAN.Data;
using Xunit;

namespace Robotics.Tests
{
	public class FrameworkFaultTests2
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
	}
}
