using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Interface;
using CALREFEN.IO;
using CALREFEN.IO.Csv;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.BasicMath;
using CALREFEN.Math.Calculation.Formula;
using CALREFEN.Math.Calculation.Spectral;
using CALREFEN.Math.Color.Algorithms;
using CALREFEN.Math.Film.FFT;
using CALREFEN.Math.Interpolation;
using Xunit;

namespace Robotics.Tests
{
	public class SpectrometerIoMathFaultTests
	{
		/// <summary>
		/// A minimum search window that lies between two sampled wavelengths finds no sample: the
		/// minimum and both distances come out NaN and flagged invalid, while the maximum is still
		/// found.
		/// </summary>
		[Fact]
		public void MinMax_MinimumWindowBetweenSamples_IsFlaggedInvalid()
		{
			var wavelengths = Enumerable.Range(0, 31).Select(i => 400.0 + i * 10).ToArray();
			var values = wavelengths.Select(x => 100 - (x - 550) * (x - 550) / 500).ToArray();
			var spectrumId = Guid.NewGuid();

			var calculation = new MinMaxCalculation();
			calculation.Init();
			calculation.MinimumRangeStart = 401;
			calculation.MinimumRangeEnd = 409;
			calculation.MaximumRangeStart = 450;
			calculation.MaximumRangeEnd = 650;
			var description = calculation.GetDescription();
			description.Inputs["Spectrum"].Output = new ResultDescription(spectrumId, "Spectrum", null, "Measurement");
			foreach (var output in description.Outputs)
			{
				output.IsEnabled = true;
			}
			calculation.SetDescription(description);

			var input = new SpectrumResult(new Spectrum(values, wavelengths), new ResultDescription { ResultID = spectrumId });
			var results = calculation.Calculate(new ResultCollection(input), CancellationToken.None).Cast<IDoubleResult>().ToDictionary(r => r.Info.ResultLabel);

			Assert.True(double.IsNaN(results[MinMaxCalculation.OutputMinimumYName].Value));
			Assert.Equal(550, results[MinMaxCalculation.OutputMaximumXName].Value, 1);
			Assert.Equal(InvalidOrUnsafeReasonFromCalculation.Invalid_MinMax_SearchRangeOutsideMeasurementRange, results[MinMaxCalculation.OutputMinimumYName].InvalidOrUnsafeReason);
			Assert.Equal(InvalidOrUnsafeReasonFromCalculation.Invalid_MinMax_SearchRangeOutsideMeasurementRange, results["ΔX"].InvalidOrUnsafeReason);
		}

		/// <summary>
		/// A diagnostic case whose run fails can be run again: the second run takes place and
		/// completes the case.
		/// </summary>
		[Fact]
		public void DiagnosticCase_RunAfterFailedRun_RunsAgain()
		{
			var provider = new FailingOnceProvider();
			var id = provider.GetSystemSummaryEntries().Single().Id;

			provider.RunDiagnosticCase(id);
			Assert.True(SpinWait.SpinUntil(() => provider.GetDiagnosticCase(id).State == DiagnosticCaseState.Failed, TimeSpan.FromSeconds(30)));

			provider.RunDiagnosticCase(id);
			Assert.True(SpinWait.SpinUntil(() => provider.GetDiagnosticCase(id).State == DiagnosticCaseState.Completed, TimeSpan.FromSeconds(30)));
			Assert.Equal(2, provider.Runs);
		}

		private class FailingOnceProvider : SingleInformationDiagnosticCaseProviderBase
		{
			public int Runs;

			public FailingOnceProvider() : base(new SystemInformationDiagnosticCase { Id = Guid.NewGuid() })
			{
			}

			protected override void RunInternal(CancellationToken cancellationToken)
			{
				if (Interlocked.Increment(ref Runs) == 1)
				{
					throw new IOException("read timeout");
				}

				lock (DiagnosticCase)
				{
					DiagnosticCase.State = DiagnosticCaseState.Completed;
				}
			}

			protected override NamedByteDataCollection GetPersistentDataInternal() => new NamedByteDataCollection();
		}

		/// <summary>
		/// Writing a spectrum over a CSV file that the same instance wrote before leaves only the
		/// new spectrum in the file.
		/// </summary>
		[Fact]
		public void CsvWrite_OverwriteOnSameInstance_HoldsOnlyTheNewSpectrum()
		{
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
			var wavelengths = new[] { 400.0, 410, 420 };
			try
			{
				var csv = new CsvSpectralFilePersistence { Filename = file };
				csv.Write(new MetaDataSpectrum(new Spectrum(new[] { 1.0, 2, 3 }, wavelengths), new SpectralMetaDataBase()), true);
				csv.Write(new MetaDataSpectrum(new Spectrum(new[] { 4.0, 5, 6 }, wavelengths), new SpectralMetaDataBase()), true);

				var reader = new CsvSpectralFilePersistence { Filename = file };
				reader.Read();
				var spectrum = Assert.Single(reader.Spectra);
				Assert.Equal(new[] { 4.0, 5, 6 }, (double[])spectrum);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Absorptance from a fraction transmittance and a percent reflectance: the fraction is
		/// scaled to percent and the percent value is used as is, 100 - 30 - 8 = 62 %.
		/// </summary>
		[Fact]
		public void Absorptance_FractionTAndPercentR_GivesPercent()
		{
			var wavelengths = new[] { 400.0, 410, 420, 430, 440 };
			var idR = Guid.NewGuid();
			var idT = Guid.NewGuid();
			var calculation = new AbsorptanceCalculation();
			calculation.Init();
			var description = calculation.GetDescription();
			description.Inputs["Spectrum Reflectance"].Output = new ResultDescription(idR, "R", null, "Measurement");
			description.Inputs["Spectrum Transmittance"].Output = new ResultDescription(idT, "T", null, "Measurement");
			calculation.SetDescription(description);

			var r = new Spectrum(wavelengths.Select(x => 8.0).ToArray(), wavelengths) { Type = SpectrumType.RPercent };
			var t = new Spectrum(wavelengths.Select(x => 0.3).ToArray(), wavelengths) { Type = SpectrumType.T };
			var inputs = new ResultCollection(new SpectrumResult(r, new ResultDescription { ResultID = idR }), new SpectrumResult(t, new ResultDescription { ResultID = idT }));
			var result = (ISpectrumResult)calculation.Calculate(inputs, CancellationToken.None).Single();

			Assert.All(result.Value.Data[0], a => Assert.Equal(62, a, 6));
		}

		/// <summary>
		/// CMC colour difference between a standard and a sample of the same hue and twice its
		/// chroma is a number, not NaN.
		/// </summary>
		[Fact]
		public void CmcDeltaE_SameHueDoubleChroma_IsANumber()
		{
			var result = ColorDifferenceAlgorithm.Calculate_CMC_DeltaE(50, 10, 10, 50, 20, 20, 2, 1);

			Assert.False(double.IsNaN(result.dE));
			Assert.True(result.dE > 0);
		}

		/// <summary>
		/// Refractive index files: a material file in µm gives wavelengths in nm, and the yml
		/// formulas 6 (gas) and 9 give the documented index at 0.5 µm.
		/// </summary>
		[Fact]
		public void RefractiveIndexFiles_MaterialInMicrometresAndYmlFormulas6And9_AreRead()
		{
			CalrefenFft.ReadRefractiveIndexFile(Text("glass.mat", "2\n0.4 1.47 0\n0.8 1.45 0\n"), out var matX, out var matN);
			Assert.Equal(new[] { 400.0, 800.0 }, matX);
			Assert.Equal(new[] { 1.47, 1.45 }, matN);

			CalrefenFft.ReadRefractiveIndexFile(Text("gas.yml", "DATA:\n  - type: formula 6\n    wavelength_range: 0.5 0.5\n    coefficients: 0 1 5\n"), out var x6, out var n6);
			Assert.Equal(500, Assert.Single(x6));
			Assert.Equal(2, Assert.Single(n6), 9); // n = 1 + 1 / (5 - 0.5^-2)

			CalrefenFft.ReadRefractiveIndexFile(Text("f9.yml", "DATA:\n  - type: formula 9\n    wavelength_range: 0.5 0.5\n    coefficients: 2 1 0 0 0 1\n"), out _, out var n9);
			Assert.Equal(System.Math.Sqrt(6), Assert.Single(n9), 9); // n² = 2 + 1 / 0.5²
		}

		/// <summary>
		/// A tabulated yml file whose data table is followed by another top-level section: the table
		/// ends there.
		/// </summary>
		[Fact]
		public void RefractiveIndexFiles_TabulatedYmlFollowedByAnotherSection_IsRead()
		{
			CalrefenFft.ReadRefractiveIndexFile(Text("table.yml", "DATA:\n  - type: tabulated n\n    data: |\n        0.4 1.47\n        0.8 1.45\nCONDITIONS:\n    temperature: 293.15\n"), out var x, out var n);

			Assert.Equal(new[] { 400.0, 800.0 }, x);
			Assert.Equal(new[] { 1.47, 1.45 }, n);
		}

		private static NamedByteData Text(string name, string text) => new NamedByteData { Name = name, Data = System.Text.Encoding.UTF8.GetBytes(text) };

		/// <summary>
		/// Resampling with the range-only constructor and Akima: a corner between two straight runs
		/// (|x - 404|) gets slope 0 at the corner, so the curve stays symmetric.
		/// </summary>
		[Fact]
		public void PrepareSpectrum_RangeOnlyAkima_CornerStaysSymmetric()
		{
			var x = new[] { 401.0, 402, 403, 404, 405, 406, 407 };
			var algorithm = new PrepareSpectrumAlgorithm(403, 405, 0.5, InterpolationType.Akima)
			{
				InputSpectrum = new Spectrum(x.Select(v => System.Math.Abs(v - 404)).ToArray(), x)
			};
			algorithm.Calculate();

			var y = algorithm.OutputSpectrum.Data[0];
			Assert.Equal(0.375, y[1], 9);
			Assert.Equal(y[1], y[3], 9);
		}

		/// <summary>
		/// Nagy distance correction below the first data column and row extrapolates from the
		/// first two data columns and rows, not from the axes.
		/// </summary>
		[Fact]
		public void NagyCorrection_BelowFirstDataColumnAndRow_UsesData()
		{
			var table = new[]
			{
				new[] { 0.0, 1, 2 },
				new[] { 10.0, 10, 20 },
				new[] { 20.0, 20, 40 },
			};

			Assert.Equal(7.5, NagyCorrectionInterpolation.GetCorrectedResult(table, 0.5, 15), 9);
			Assert.Equal(5, NagyCorrectionInterpolation.GetCorrectedResult(table, 1, 5), 9);
		}

		/// <summary>
		/// A formula with a number in exponent notation names no variable for the exponent.
		/// </summary>
		[Fact]
		public void FormulaInfo_ExponentLiteral_IsNoVariable()
		{
			var info = FormulaInfo.GetFormulaInfo("Value*1e3+2.5E-2");

			Assert.Equal(new[] { "Value" }, info.Variables);
			Assert.Equal("Value*1e3+2.5E-2", info.Formula);
		}

		/// <summary>
		/// An output definition without an Output description (as deserialized) is skipped by label
		/// lookups and copied by Clone.
		/// </summary>
		[Fact]
		public void OutputDefinitions_WithoutOutput_AreSkippedAndCloned()
		{
			var outputs = new OutputResultDefinitionCollection
			{
				new OutputResultDefinition { OldType = ResultType.Double },
				new OutputResultDefinition(ResultType.Spectrum, true, new ResultDescription { ResultLabel = "A" }),
			};

			Assert.True(outputs.Contains("A"));
			Assert.False(outputs.Contains("B"));
			var copy = outputs.Clone();
			Assert.Equal(ResultType.Double, copy[0].OutputType);
			Assert.Equal("A", copy[1].Output.ResultLabel);
		}

		/// <summary>
		/// A phase inside the error phase band (10 to 20 degrees, or 350 to 10 across zero) passes
		/// the phase check; a phase outside it is an error.
		/// </summary>
		[Theory]
		[InlineData(10, 20, 15, false)]
		[InlineData(10, 20, 90, true)]
		[InlineData(350, 10, 5, false)]
		[InlineData(350, 10, 180, true)]
		public void ComplexEvaluation_PhaseLimits_ErrorOnlyOutsideTheBand(double min, double max, double phase, bool error)
		{
			var description = new ComplexEvaluationDescription { MinErrorPhaseValue = min, MaxErrorPhaseValue = max };

			var level = description.EvaluatePolar(System.Numerics.Complex.FromPolarCoordinates(1, phase * System.Math.PI / 180), CALREFEN.Common.Constants.ToleranceLevel.Undetermined);

			Assert.Equal(error, level == CALREFEN.Common.Constants.ToleranceLevel.Error);
		}

		/// <summary>
		/// A linear resampling onto targets that lie wholly above the source range holds the
		/// source's last value, as the cubic resampling does.
		/// </summary>
		[Fact]
		public void AdaptSpectrumLinear_TargetsBeyondSource_TakeEdgeValue()
		{
			var linear = CALREFEN.Math.Compensation.AdaptSpectrumToTargetLambdas.CalculateLinear(new[] { 1.0, 2.0, 3.0 }, new[] { 400.0, 500.0, 600.0 }, new[] { 700.0, 750.0 });

			Assert.Equal(new[] { 3.0, 3.0 }, linear);
		}

		/// <summary>
		/// A rear edge below the lower target and still falling is bent onto the lower target at the
		/// last wavelength, not onto the upper one.
		/// </summary>
		[Fact]
		public void TsrExtrapolation_RearEdgeFallingBelowLowerTarget_EndsOnLowerTarget()
		{
			var x = Enumerable.Range(0, 425).Select(i => 380.0 + i * 5).ToArray();
			var y = x.Select(w => 40 - 0.01 * (w - 1500)).ToArray();
			int endOfOrig = Array.IndexOf(x, 2150.0);

			var result = CALREFEN.Math.Solar.Algorithms.TsrExtrapolation.Extrapolate(x, y, 0, endOfOrig, new[] { 100.0, 0.0, 15.0 }, new[] { 100.0, 50.0, 20.0 });

			Assert.Equal(2500.0, x[x.Length - 1]);
			Assert.Equal(50.0, result[result.Length - 1], 6);
		}

		/// <summary>
		/// A cubic resampling of a spectrum whose last value is infinite treats that value as a gap,
		/// as a NaN there: the segments before it keep their values.
		/// </summary>
		[Fact]
		public void AdaptSpectrumCubic_LastValueInfinite_IsAGapAtTheEnd()
		{
			var x = new[] { 400.0, 500.0, 600.0, 700.0, 800.0 };
			var targets = new[] { 450.0, 550.0, 650.0, 750.0 };

			var infinite = CALREFEN.Math.Compensation.AdaptSpectrumToTargetLambdas.CalculateCubic(new[] { 1.0, 2.0, 4.0, 3.0, double.PositiveInfinity }, x, targets);
			var gap = CALREFEN.Math.Compensation.AdaptSpectrumToTargetLambdas.CalculateCubic(new[] { 1.0, 2.0, 4.0, 3.0, double.NaN }, x, targets);

			Assert.True(double.IsFinite(infinite[0]));
			Assert.Equal(gap, infinite);
		}

		/// <summary>
		/// Closing a UDP socket that was never connected, its normal state, frees its port.
		/// </summary>
		[Fact]
		public void AsciiUdpSocket_ClosedWithoutConnection_FreesItsPort()
		{
			var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			var port = (ushort)((IPEndPoint)probe.Client.LocalEndPoint).Port;
			probe.Close();
			var socket = new CALREFEN.Driver.Spectrometer.HardwareScan.AsciiUdpSocket();
			Assert.Equal(0L, socket.Open(port, "127.0.0.1"));

			socket.Close();

			using var again = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			again.Bind(new IPEndPoint(IPAddress.Loopback, port));
		}
	}
}
