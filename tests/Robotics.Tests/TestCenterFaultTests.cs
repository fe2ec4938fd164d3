using System;
using System.Configuration;
using System.IO;
using System.Linq;
using CALREFEN.Common.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Workflow.FieldService;
using Tool.TestCenter.Workflow.Tasks;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>The settings test rewrites the test host's config file, which every part reads: no other test runs meanwhile.</summary>
	[CollectionDefinition(nameof(TestCenterFaultTests), DisableParallelization = true)]
	[Collection(nameof(TestCenterFaultTests))]
	public class TestCenterFaultTests
	{
		/// <summary>
		/// QV-08 with the measurement step replaced, as the Braccio task replaces it: the standards "measured" are the given
		/// spectra, and with no reference files the deviation is the spectrum itself.
		/// </summary>
		private sealed class Qv08WithoutDevice : TcTaskPhotometricVerification
		{
			private readonly double[][] _measured;

			public Qv08WithoutDevice(params double[][] measured)
			{
				_measured = measured;
				_fileNamesReferenceStandards = new string[3];
				_saveMeasurementsPath = Path.Combine(Path.GetTempPath(), "TestCenterFaultTests", Guid.NewGuid().ToString("N"));
			}

			protected override bool ExecuteMeasurementOperations(DateTime dateTime)
			{
				MeasuredSpectralData.AddRange(_measured.Select(v => new Spectrum(v, new[] { 400.0, 500.0 })));
				return true;
			}
		}

		[Fact]
		public void Qv08_ADeviationAtTheLimitPassesAndOneFailedStandardFailsTheRun()
		{
			// Black at its limit (0.78125 %), gray over its limit, white within it.
			var all = new Qv08WithoutDevice(new[] { -0.0078125, 0.00390625 }, new[] { 0.015625, 0 }, new[] { 0.00390625, 0 })
			{
				Qv8Useref = "1", Qv8NomMinRefMin = 0.78125, Qv8NomMax = 1, Qv8NomMaxRefMax = 1
			};
			var grayOnly = new Qv08WithoutDevice(new[] { 0.0078125, 0 }) { Qv8NomMax = 0.78125 };

			all.ExecuteOperations();
			grayOnly.ExecuteOperations();

			Assert.Equal(new bool?[] { true, false, true }, all.PhotometricVerificationResult.Rows.Select(r => r.Qc));
			Assert.False(all.PhotometricVerificationResult.Qc);
			Assert.Equal(0.78125, grayOnly.PhotometricVerificationResult.Rows.Single().Actual);
			Assert.True(grayOnly.PhotometricVerificationResult.Qc);
		}

		[Fact]
		public void PhotometricDisableResultVerification_OnlyTrueTurnsVerificationOff()
		{
			const string key = "FieldService.Photometric.DisableResultVerification";
			var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			bool Read(string value)
			{
				config.AppSettings.Settings.Remove(key);
				config.AppSettings.Settings.Add(key, value);
				config.Save();
				ConfigurationManager.RefreshSection("appSettings");
				return TestCenterApplicationSettings.GetPhotoDisableResultVerification();
			}

			try
			{
				Assert.True(Read("True"));
				Assert.False(Read("false"));
				Assert.False(Read("0"));
			}
			finally
			{
				config.AppSettings.Settings.Remove(key);
				config.Save();
				ConfigurationManager.RefreshSection("appSettings");
			}
		}
	}
}
