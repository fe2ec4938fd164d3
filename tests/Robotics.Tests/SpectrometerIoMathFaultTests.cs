using System;
using System.IO;
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Interface;
using CALREFEN.IO;
using CALREFEN.IO.Csv;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Calculation.BasicMath;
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
	}
}
